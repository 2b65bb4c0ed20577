/*
 * Lists users in a grid for holders of the UserManagement role and runs actions on the selected
 * row. Binding the page raises the grid's DataBinding event, whose handler fills dsUsers1 from
 * sp_scUserGetAll through daUsers before rows are bound; ItemDataBound then makes each data row
 * fire the postback of the link in its first cell. Update and Reset Password redirect with the
 * selected user's id taken from cell 1, while Expired and Activation call stored procedures over
 * sqlConnection1 and rebind to show the change.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Configuration;

using BraroRia.ProjectTracking;
using BraroRia.Authentication.ds;

namespace BraroRia.Authentication.User
{
	/// <summary>
	/// Management summary.
	/// </summary>
	public class Management : BraroRia.Authentication.Common.PageBase
	{
		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
	
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			AppSettingsReader configurationAppSettings = new AppSettingsReader();
			this.dsUsers1 = new BraroRia.Authentication.ds.dsUsers();
			this.daUsers = new System.Data.SqlClient.SqlDataAdapter();
			this.sqlSelectCommand1 = new System.Data.SqlClient.SqlCommand();
			this.sqlConnection1 = new System.Data.SqlClient.SqlConnection();
			((System.ComponentModel.ISupportInitialize)(this.dsUsers1)).BeginInit();
			this.dgrGrid.DataBinding += new System.EventHandler(this.OnDataBinding);
			this.dgrGrid.ItemDataBound += new System.Web.UI.WebControls.DataGridItemEventHandler(this.dgrGrid_ItemDataBound);
			this.btnCreate.Click += new System.EventHandler(this.btnCreate_Click);
			this.btnUpdate.Click += new System.EventHandler(this.btnUpdate_Click);
			this.btnExpired.Click += new System.EventHandler(this.btnExpired_Click);
			this.btnResetPassword.Click += new System.EventHandler(this.btnResetPassword_Click);
			this.btnActivation.Click += new System.EventHandler(this.btnActivation_Click);
			this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
			// 
			// dsUsers1
			// 
			this.dsUsers1.DataSetName = "dsUsers";
			this.dsUsers1.Locale = new System.Globalization.CultureInfo("en-US");
			// 
			// daUsers
			// 
			this.daUsers.SelectCommand = this.sqlSelectCommand1;
			this.daUsers.TableMappings.AddRange(new System.Data.Common.DataTableMapping[] {
																							  new System.Data.Common.DataTableMapping("Table", "ctUser", new System.Data.Common.DataColumnMapping[] {
																																																		new System.Data.Common.DataColumnMapping("IdUser", "IdUser"),
																																																		new System.Data.Common.DataColumnMapping("UserName", "UserName"),
																																																		new System.Data.Common.DataColumnMapping("Password", "Password"),
																																																		new System.Data.Common.DataColumnMapping("FirstName", "FirstName"),
																																																		new System.Data.Common.DataColumnMapping("LastName", "LastName"),
																																																		new System.Data.Common.DataColumnMapping("Title", "Title"),
																																																		new System.Data.Common.DataColumnMapping("TimeZone", "TimeZone")})});
			// 
			// sqlSelectCommand1
			// 
			this.sqlSelectCommand1.CommandText = "sp_scUserGetAll";
			this.sqlSelectCommand1.CommandType = System.Data.CommandType.StoredProcedure;
			this.sqlSelectCommand1.Connection = this.sqlConnection1;
			// 
			// sqlConnection1
			// 
			this.sqlConnection1.ConnectionString = ((string)(configurationAppSettings.GetValue("ConnectionString", typeof(string))));
			this.Load += new System.EventHandler(this.Page_Load);
			((System.ComponentModel.ISupportInitialize)(this.dsUsers1)).EndInit();

		}
		#endregion
	
		#region WebControls declarations
		protected BraroRia.Authentication.ds.dsUsers dsUsers1;
		protected System.Data.SqlClient.SqlDataAdapter daUsers;
		protected System.Data.SqlClient.SqlConnection sqlConnection1;
		protected System.Data.SqlClient.SqlCommand sqlSelectCommand1;
		protected System.Web.UI.WebControls.Label lblError;
		protected System.Web.UI.WebControls.Button btnCreate;
		protected System.Web.UI.WebControls.Button btnUpdate;
		protected System.Web.UI.WebControls.Button btnBack;
		protected System.Web.UI.WebControls.DataGrid dgrGrid;
		protected System.Web.UI.WebControls.Button btnResetPassword;
		protected System.Web.UI.WebControls.Button btnActivation;
		protected System.Web.UI.WebControls.Button btnExpired;

		protected BraroRia.Authentication.Templates.Header Header1;

		#endregion
	
		#region Page Handlers
		/// <summary>
		/// Page Load
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			lblError.Visible = false;						// Error message hide

			// Checked on postbacks too, so the action handlers below run only for users who hold
			// the role.
			if (IsPostBack && !CurrentUser.HasRole(GlobalRole.UserManagement))
				Response.Redirect("../Common/NotAllowed.aspx");
			if (IsPostBack == false)
			{	
				if (CurrentUser.HasRole(GlobalRole.UserManagement))
				{
					// DataBind on the page reaches dgrGrid, whose DataBinding event runs
					// OnDataBinding first, so the dataset is filled before rows are bound.
					this.DataBind();

					Header1.SetCaption ("User Management");
				}
				else
					Response.Redirect ("../Common/NotAllowed.aspx");	
			}
		}

		/// <summary>
		/// Grid DataBinding handler fills the users DataSet from the database
		/// </summary>
		private void OnDataBinding(object sender, EventArgs e)
		{
			// Runs on every bind, so each DataBind call queries sp_scUserGetAll again.
			daUsers.Fill(dsUsers1, "sp_scUserGetAll");
		}
		#endregion

		#region EventHandlers
		/// <summary>
		/// DataGrid ItemDataBound EventHandler 
		/// </summary>
		private void dgrGrid_ItemDataBound(object sender, System.Web.UI.WebControls.DataGridItemEventArgs e)
		{
			// Header, footer and pager items have no link in their first cell, so they leave
			// before the cast below; data, alternating and selected rows go on.
			switch (e.Item.ItemType) 
			{
				case ListItemType.Footer:
				case ListItemType.Header:
				case ListItemType.Pager:	
					return;
			}
			LinkButton button = (LinkButton)(e.Item.Cells[0]).Controls[0];
			// Clicking anywhere on the row runs the same postback as clicking the link itself.
			e.Item.Attributes["onclick"] = this.Page.GetPostBackClientHyperlink(button, "");
		}

		/// <summary>
		/// Button Create EventHandler 
		/// </summary>
		private void btnCreate_Click(object sender, System.EventArgs e)
		{
			Response.Redirect("Create.aspx");
		}

		/// <summary>
		/// Button Update EventHandler 
		/// </summary>
		private void btnUpdate_Click(object sender, System.EventArgs e)
		{
			// Cell 1 holds the user id as text, which the target page receives in the query
			// string.
			if (dgrGrid.SelectedItem != null)
				Response.Redirect("Update.aspx?UserId=" + dgrGrid.SelectedItem.Cells[1].Text);
			else 
			{
				lblError.Text = "Select user first.";
				lblError.Visible = true;
			}
		}
		
		/// <summary>
		/// Button Reset Password EventHandler 
		/// </summary>
		private void btnResetPassword_Click(object sender, System.EventArgs e)
		{
			if (dgrGrid.SelectedItem != null)
				Response.Redirect("ResetPassword.aspx?UserId=" + dgrGrid.SelectedItem.Cells[1].Text);
			else 
			{
				lblError.Text = "Select user first.";
				lblError.Visible = true;
			}
		}
		

		/// <summary>
		/// Button Expired EventHandler 
		/// </summary>
		private void btnExpired_Click(object sender, System.EventArgs e)
		{
			if (dgrGrid.SelectedItem != null)
			{
				try
				{
					sqlConnection1.Open();
					SqlCommand sqlComm = new SqlCommand();

					sqlComm.Connection = sqlConnection1;
					sqlComm.CommandType = CommandType.StoredProcedure;
					sqlComm.CommandText = "sp_ctUserExpire";
					// int.Parse throws on non-numeric cell text, and the catch below shows that
					// message.
					sqlComm.Parameters.Add("@IdUser",int.Parse(dgrGrid.SelectedItem.Cells[1].Text));
					sqlComm.ExecuteNonQuery();
					// Rebinding reloads the grid so it reflects the expired user.
					this.DataBind();
				}
				catch (Exception ex)
				{
					lblError.Text = "Unexpected error occurred. Details: " + ex.Message;
					lblError.Visible = true;
				}
				finally
				{
					sqlConnection1.Close();
				}
			}
			else 
			{
				lblError.Text = "Select user first.";
				lblError.Visible = true;
			}
		}
		
		/// <summary>
		/// Button Activation EventHandler 
		/// </summary>
		private void btnActivation_Click(object sender, System.EventArgs e)
		{
			if (dgrGrid.SelectedItem != null)
			{
				try
				{
					sqlConnection1.Open();
					SqlCommand sqlComm = new SqlCommand();

					sqlComm.Connection = sqlConnection1;
					sqlComm.CommandType = CommandType.StoredProcedure;
					sqlComm.CommandText = "sp_ctUserActivation";
					sqlComm.Parameters.Add("@IdUser",int.Parse(dgrGrid.SelectedItem.Cells[1].Text));
					// Cell 10 holds the active flag as "True" or "False"; the procedure receives
					// the opposite, so the button toggles the state. Any other text makes
					// bool.Parse throw into the catch.
					sqlComm.Parameters.Add("@Active", !bool.Parse(dgrGrid.SelectedItem.Cells[10].Text));
					sqlComm.ExecuteNonQuery();
					this.DataBind();
				}
				catch (Exception ex)
				{
					lblError.Text = "Unexpected error occurred. Details: " + ex.Message;
					lblError.Visible = true;
				}
				finally
				{
					sqlConnection1.Close();
				}
			}
			else 
			{
				lblError.Text = "Select user first.";
				lblError.Visible = true;
			}
		}
		

		/// <summary>
		/// Button Back EventHandler 
		/// </summary>
		private void btnBack_Click(object sender, System.EventArgs e)
		{
			NavigateBack();
		}
		#endregion
	}
}
