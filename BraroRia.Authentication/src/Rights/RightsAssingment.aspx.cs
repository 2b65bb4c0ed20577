/*
 * Lets a user holding the RightManagement role choose a role and set which rights it has through a
 * check box list. On the first request, FillRoles loads the roles into ddlRoles and BindData then
 * loads the rights for the selected role, with the Selected column deciding which boxes are
 * ticked; changing the role calls BindData again. btnUpdate_Click replaces the role's mappings
 * inside a transaction by deleting all of them and inserting one per ticked box, then calls
 * SetCacheRoleRight.SetCache. Each database method opens and closes its own connection from the
 * ConnectionString app setting.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using System.Configuration;
using System.Data.SqlClient;

using BraroRia.Authentication;
using BraroRia.ProjectTracking;

namespace BraroRia.Authentication.Rights
{
	/// <summary>
	/// Summary description for RightsAssingment.
	/// </summary>
	public class RightsAssingment : BraroRia.Authentication.Common.PageBase
	{

		protected System.Web.UI.WebControls.Label lblError;
		protected System.Web.UI.WebControls.Button btnUpdate;
		protected System.Web.UI.WebControls.Button btnBack;
		protected System.Web.UI.WebControls.CheckBoxList cblRights;
		protected System.Web.UI.WebControls.DropDownList ddlRoles;
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.WebControls.CheckBox chkSelectAll;
		protected System.Web.UI.WebControls.Label Label5;

		protected Templates.Header Header1;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Put user code to initialize the page here
            if (!CurrentUser.HasRole(GlobalRole.RightManagement))
            {
                Response.Redirect("../Common/NotAllowed.aspx");
                return;
            }

            if (!IsPostBack) 
			{
				Header1.SetCaption("Rights Assignment");
            
				// FillRoles must run first: BindData reads ddlRoles.SelectedValue, which is only
				// set once the drop-down has items.
				FillRoles();
				BindData();
			}
		}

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
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.ddlRoles.SelectedIndexChanged += new System.EventHandler(this.ddlRoles_SelectedIndexChanged);
			this.chkSelectAll.CheckedChanged += new System.EventHandler(this.chkSelectAll_CheckedChanged);
			this.cblRights.DataBinding += new System.EventHandler(this.OnDataBinding);
			this.btnUpdate.Click += new System.EventHandler(this.btnUpdate_Click);
			this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

		/// <summary>
		/// Handler for cblRights.DataBinding; it sets the data source with Name text, as BindData
		/// does before it calls DataBind, which raises this handler too.
		/// </summary>
		private void OnDataBinding(object sender, System.EventArgs e)
		{
			// Runs on every cblRights.DataBind, including the one inside BindData, so the list
			// items are built from this handler's own query result rather than from the data set
			// BindData filled.
			SqlConnection sqlConnection = new SqlConnection(ConfigurationSettings.AppSettings["ConnectionString"]);
	
			try 
			{
				sqlConnection.Open();

				SqlCommand cmdSelect = new SqlCommand();
				cmdSelect.Connection = sqlConnection;
				cmdSelect.CommandType = CommandType.StoredProcedure;
				cmdSelect.CommandText = "sp_atRightsGetSelected";
				cmdSelect.Parameters.Add("@RoleId", ddlRoles.SelectedValue);
			
				SqlDataAdapter daRights = new SqlDataAdapter(cmdSelect);
				DataSet dsRights = new DataSet();

				daRights.Fill(dsRights);

				cblRights.DataSource = dsRights;
				cblRights.DataValueField = "IdRight";
				cblRights.DataTextField = "Name";

			}
			catch (Exception ex)
			{
				lblError.Text = "Unexpected error occurred. Details: " + ex.Message;
				lblError.Visible = true;
			}
			finally 
			{
				sqlConnection.Close();
			}

		}

 		private void BindData()
		{

			SqlConnection sqlConnection = new SqlConnection(ConfigurationSettings.AppSettings["ConnectionString"]);
	
			try 
			{
				sqlConnection.Open();

				SqlCommand cmdSelect = new SqlCommand();
				cmdSelect.Connection = sqlConnection;
				cmdSelect.CommandType = CommandType.StoredProcedure;
				cmdSelect.CommandText = "sp_atRightsGetSelected";
				cmdSelect.Parameters.Add("@RoleId", ddlRoles.SelectedValue);

				SqlDataAdapter daRights = new SqlDataAdapter(cmdSelect);
				DataSet dsRights = new DataSet();

				daRights.Fill(dsRights);

                cblRights.DataSource = dsRights;
                cblRights.DataValueField = "IdRight";
                cblRights.DataTextField = "Name";
                // DataBind raises DataBinding, so OnDataBinding reruns the query and replaces
                // DataSource before the items are created.
                cblRights.DataBind();

				// Item i takes its tick from row i of this method's own result, so the two queries
				// must return rows in the same order. Example: rows (IdRight 3, Selected 1) and
				// (IdRight 5, Selected 0) leave item 0 ticked and item 1 not.
				for (int i=0; i<cblRights.Items.Count; i++)
				{
					cblRights.Items[i].Selected = Convert.ToBoolean(dsRights.Tables[0].Rows[i]["Selected"]);
				}	

			}
			catch (Exception ex)
			{
				lblError.Text = "Unexpected error occurred. Details: " + ex.Message;
				lblError.Visible = true;
			}
			finally 
			{
				sqlConnection.Close();
			}

		}

		private void FillRoles()
		{
			SqlConnection sqlConnection = new SqlConnection(ConfigurationSettings.AppSettings["ConnectionString"]);
	
			try 
			{
				sqlConnection.Open();
			
				SqlCommand cmdSelect = new SqlCommand();
				cmdSelect.Connection = sqlConnection;
				cmdSelect.CommandType = CommandType.StoredProcedure;
				cmdSelect.CommandText = "sp_atRoleSelect";

				SqlDataAdapter daRoles = new SqlDataAdapter(cmdSelect);
				DataTable dtRoles = new DataTable();

				daRoles.Fill(dtRoles);
				
				ddlRoles.DataSource = dtRoles;
				ddlRoles.DataValueField = "IdRole";
				ddlRoles.DataTextField = "Description";
				ddlRoles.DataBind();
			}
			catch (Exception ex)
			{
				lblError.Text = "Unexpected error occurred. Details: " + ex.Message;
				lblError.Visible = true;
			}
			finally 
			{
				sqlConnection.Close();
			}
 		
 		}
		
		/// <summary>
		/// Rebinding rebuilds the items from the stored mappings, so ticks not yet saved for the
		/// previous role are dropped.
		/// </summary>
		private void ddlRoles_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			BindData();
		}

		private void btnUpdate_Click(object sender, System.EventArgs e)
		{

			SqlConnection sqlConnection = new SqlConnection(ConfigurationSettings.AppSettings["ConnectionString"]);
	
			try 
			{
				sqlConnection.Open();
				
				//Begin transaction
				TransactionBegin(sqlConnection);
             
				//delete old role-right mapping
				SqlCommand cmdDelete = new SqlCommand();
				cmdDelete.Connection = sqlConnection;
				cmdDelete.CommandType = CommandType.StoredProcedure;
				// Deleting every mapping first means a right the user unticked is removed without
				// comparing against the old state.
				cmdDelete.CommandText = "sp_atRoleRightDeleteAll";
				cmdDelete.Parameters.Add("@RoleId", ddlRoles.SelectedValue);

				cmdDelete.ExecuteNonQuery();

				//insert new role-right mapping
				SqlCommand cmdInsert = new SqlCommand();
				cmdInsert.Connection = sqlConnection;
				cmdInsert.CommandType = CommandType.StoredProcedure;
				cmdInsert.CommandText = "sp_atRoleRightInsert";
			
				foreach (ListItem item in cblRights.Items)
				{
					if (item.Selected)
					{
						// The same command is reused for each ticked item, so its parameters are
						// cleared before being added again; without that, a second item would add
						// a second @RoleId and @RightId.
						cmdInsert.Parameters.Clear();
						cmdInsert.Parameters.Add("@RoleId", ddlRoles.SelectedValue);
						cmdInsert.Parameters.Add("@RightId", item.Value);
						
						cmdInsert.ExecuteNonQuery();
					}
				}

				//Commit transaction
				TransactionCommit(sqlConnection);

				// Runs only after the commit succeeded; on any error the catch below rolls back
				// and this cache call is skipped.
				SetCacheRoleRight.SetCache();

			}
			catch (Exception ex)
			{
				lblError.Text = "Unexpected error occurred. Details: " + ex.Message;
				lblError.Visible = true;
				TransactionRollback(sqlConnection);
			}
			finally 
			{
				sqlConnection.Close();
			}

		}

		private void btnBack_Click(object sender, System.EventArgs e)
		{
            NavigateBack();
		}

		/// <summary>
		/// Changes only the ticks on the page; nothing is written until Update is clicked.
		/// </summary>
		private void chkSelectAll_CheckedChanged(object sender, System.EventArgs e)
		{
			if (chkSelectAll.Checked)
			{
				foreach (ListItem item in cblRights.Items)
					item.Selected = true;
				
				// The caption names what the next click does: once all boxes are ticked, the text
				// offers to clear them.
				chkSelectAll.Text = "Uncheck All";
			}
			else 
			{
				foreach (ListItem item in cblRights.Items)
					item.Selected = false;

				chkSelectAll.Text = "Check All";
			}
				

		}


}
}
