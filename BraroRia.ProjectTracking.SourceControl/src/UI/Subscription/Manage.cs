/*
 * Lists the current user's subscriptions in a grid and lets the user open the create page, edit
 * the selected one, delete it, or go back. Page_Load binds only on the first request. The
 * page-wide DataBind raises the grid's DataBinding event, and its handler fills dsSubscription1
 * from the select procedure. ItemDataBound makes every data row clickable so it can be selected.
 * Update and delete both read the subscription id from the selected row's second cell, and show
 * lblError when no row is selected.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace BraroRia.ProjectTracking.SourceControl.UI.Subscription
{
	/// <summary>
	/// Summary description for Manage.
	/// </summary>
	public class Manage : SourceControl.Templates.scPage
	{
		protected System.Web.UI.WebControls.Button btnCreate;
		protected System.Web.UI.WebControls.Button btnUpdate;
		protected System.Web.UI.WebControls.Button btnDelete;
		protected System.Web.UI.WebControls.Button btnBack;
		protected System.Web.UI.WebControls.Label lblError;
		protected BraroRia.ProjectTracking.SourceControl.ds.dsSubscription dsSubscription1;
		protected System.Data.SqlClient.SqlConnection sqlConnection1;
		protected System.Data.SqlClient.SqlCommand sqlSelectCommand1;
		protected System.Web.UI.WebControls.DataGrid dgSubscriptions;
		protected System.Data.SqlClient.SqlDataAdapter daSubscription;
		protected System.Web.UI.HtmlControls.HtmlForm frmUsers;

		private void Page_Load(object sender, System.EventArgs e)
		{
            // The error label is hidden on every request, so a message shows only for the postback
            // that set it.
            lblError.Visible = false;
			if (!IsPostBack)
			{
				DataBind();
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
            System.Configuration.AppSettingsReader configurationAppSettings = new System.Configuration.AppSettingsReader();
            this.dsSubscription1 = new BraroRia.ProjectTracking.SourceControl.ds.dsSubscription();
            this.sqlConnection1 = new System.Data.SqlClient.SqlConnection();
            this.daSubscription = new System.Data.SqlClient.SqlDataAdapter();
            this.sqlSelectCommand1 = new System.Data.SqlClient.SqlCommand();
            ((System.ComponentModel.ISupportInitialize)(this.dsSubscription1)).BeginInit();
            this.dgSubscriptions.DataBinding += new System.EventHandler(this.OnDataBinding);
            this.dgSubscriptions.ItemDataBound += new System.Web.UI.WebControls.DataGridItemEventHandler(this.dgSubscriptions_ItemDataBound);
            this.btnCreate.Click += new System.EventHandler(this.btnCreate_Click);
            this.btnUpdate.Click += new System.EventHandler(this.btnUpdate_Click);
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
            // 
            // dsSubscription1
            // 
            this.dsSubscription1.DataSetName = "dsSubscription";
            this.dsSubscription1.Locale = new System.Globalization.CultureInfo("en-US");
            // 
            // sqlConnection1
            // 
            this.sqlConnection1.ConnectionString = ((string)(configurationAppSettings.GetValue("ConnectionString", typeof(string))));
            // 
            // daSubscription
            // 
            this.daSubscription.SelectCommand = this.sqlSelectCommand1;
            this.daSubscription.TableMappings.AddRange(new System.Data.Common.DataTableMapping[] {
                                                                                                     new System.Data.Common.DataTableMapping("Table", "sp_scSubscriptionSelect", new System.Data.Common.DataColumnMapping[] {
                                                                                                                                                                                                                 new System.Data.Common.DataColumnMapping("IdSubscription", "IdSubscription"),
                                                                                                                                                                                                                 new System.Data.Common.DataColumnMapping("UserId", "UserId"),
                                                                                                                                                                                                                 new System.Data.Common.DataColumnMapping("UserName", "UserName"),
                                                                                                                                                                                                                 new System.Data.Common.DataColumnMapping("Description", "Description"),
                                                                                                                                                                                                                 new System.Data.Common.DataColumnMapping("SendCredentials", "SendCredentials"),
                                                                                                                                                                                                                 new System.Data.Common.DataColumnMapping("Type", "Type"),
                                                                                                                                                                                                                 new System.Data.Common.DataColumnMapping("Weekday", "Weekday"),
                                                                                                                                                                                                                 new System.Data.Common.DataColumnMapping("Hour", "Hour"),
                                                                                                                                                                                                                 new System.Data.Common.DataColumnMapping("ChangesMax", "ChangesMax"),
                                                                                                                                                                                                                 new System.Data.Common.DataColumnMapping("ChangesCount", "ChangesCount"),
                                                                                                                                                                                                                 new System.Data.Common.DataColumnMapping("URL", "URL")})});
            // 
            // sqlSelectCommand1
            // 
            this.sqlSelectCommand1.CommandText = "[sp_scSubscriptionSelect]";
            this.sqlSelectCommand1.CommandType = System.Data.CommandType.StoredProcedure;
            this.sqlSelectCommand1.Connection = this.sqlConnection1;
            this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
            this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@IdSubscription", System.Data.SqlDbType.Int, 4));
            this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@UserId", System.Data.SqlDbType.Int, 4));
            this.Load += new System.EventHandler(this.Page_Load);
            ((System.ComponentModel.ISupportInitialize)(this.dsSubscription1)).EndInit();

        }
		#endregion

		private void OnDataBinding(object sender, System.EventArgs e)
		{	
			// Only @UserId is set here; @IdSubscription is left unset for this list.
			daSubscription.SelectCommand.Parameters["@UserId"].Value = SourceControl.CurrentUser.UserId;
            daSubscription.Fill(dsSubscription1, "sp_scSubscriptionSelect");
		}

		private void btnCreate_Click(object sender, System.EventArgs e)
		{
			Response.Redirect("Create.aspx");
		}


		private void btnUpdate_Click(object sender, System.EventArgs e)
		{			
			if (dgSubscriptions.SelectedItem != null)
			{
				// The id is the rendered text of cell 1 of the selected row, so the grid's column
				// order must keep the id in that cell.
				Response.Redirect("Update.aspx?SubscriptionId=" + dgSubscriptions.SelectedItem.Cells[1].Text);
			}
			else
			{
                lblError.Text = "Select subscription first.";
                lblError.Visible = true;
			}
		}

		private void btnDelete_Click(object sender, System.EventArgs e)
		{
			if (dgSubscriptions.SelectedItem != null)
			{
				try
				{
					sqlConnection1.Open();

					System.Data.SqlClient.SqlCommand sqlcmd = new System.Data.SqlClient.SqlCommand();
					sqlcmd.Connection = sqlConnection1;
					sqlcmd.CommandType = CommandType.StoredProcedure;
					sqlcmd.CommandText = "sp_scSubscriptionDelete";
					// int.Parse throws on a non-numeric cell. Like any database error, that goes
					// to the catch below and shows in lblError.
					sqlcmd.Parameters.Add("@IdSubscription", int.Parse(dgSubscriptions.SelectedItem.Cells[1].Text));
					sqlcmd.ExecuteNonQuery();

					// Binds again so the deleted row disappears from the grid, with no row selected.
					dgSubscriptions.SelectedIndex = -1;
					DataBind();
				}
				catch (Exception ex)
				{
                    lblError.Text = "Error on deleting subscription occurred. Details: " + ex.Message;
                    lblError.Visible = true;
				}
				finally
				{
					sqlConnection1.Close();
				}
			}
			else
			{
                lblError.Text = "Select subscription first.";
                lblError.Visible = true;
            }
		}

		private void btnBack_Click(object sender, System.EventArgs e)
		{
            NavigateBack();
		}

        private void dgSubscriptions_ItemDataBound(object sender, DataGridItemEventArgs e)
        {
            switch (e.Item.ItemType)
            {
                case ListItemType.Header:
                    break;
                case ListItemType.Footer:
                    break;
                case ListItemType.Separator:
                    break;
                // Only data rows (item, alternating, selected, edit) get here. The first control
                // of their first cell must be the select LinkButton, or the cast throws.
                default:
                    {
                        LinkButton selectButton =
                            (LinkButton)e.Item.Cells[0].Controls[0];
                        // A click anywhere in the row posts back as that link would, so it selects
                        // the row.
                        e.Item.Attributes["onclick"] =
                            Page.GetPostBackClientHyperlink(selectButton, "");
                        break;
                    }
            }
        }
	}
}
