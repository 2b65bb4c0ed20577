/*
 * Edits the atRole table in a grid inside a user control. The rows are read through daRoles into
 * the typed dataset dsRoles1, which is kept in session between postbacks so every grid command
 * works on the same cached rows. Edits and additions are written back by daRoles.Update, and the
 * set is then reloaded. Deletions go through the sp_atRoleDelete procedure and only afterwards
 * touch the cached rows. Each grid command ends with the grid out of edit mode and the Add button
 * shown again, except Edit and Add, which hide it while a row is open.
 */
namespace BraroRia.Authentication.Roles
{
	using System;
	using System.Data;
	using System.Data.SqlClient;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using BraroRia.Authentication.ds;

	public class Roles : System.Web.UI.UserControl
	{
		protected System.Web.UI.WebControls.DataGrid dgrGrid;
		protected System.Web.UI.WebControls.Button btnAdd;
		protected System.Data.SqlClient.SqlDataAdapter daRoles;
		protected System.Data.SqlClient.SqlCommand sqlSelectCommand1;
		protected System.Data.SqlClient.SqlCommand sqlInsertCommand1;
		protected System.Data.SqlClient.SqlCommand sqlUpdateCommand1;
		protected System.Data.SqlClient.SqlCommand sqlDeleteCommand1;
		protected System.Data.SqlClient.SqlConnection sqlConnection1;
		protected System.Web.UI.WebControls.Label lblError;
		protected BraroRia.Authentication.ds.dsRoles dsRoles1;
		protected System.Web.UI.WebControls.Button btnBack;

		#region Form Events

		private void Page_Load(object sender, System.EventArgs e)
		{
			lblError.Visible = false;

			if (!IsPostBack)
			{
				FillDataSet();
				dgrGrid.DataBind();
			}
			else
			{
				// On a postback the cached set replaces the empty one built by
				// InitializeComponent; if the session lost it, FillDataSet first stores a fresh
				// copy under the same key, so the cast below always finds a set.
				if (Session["Roles.ascx.dsRoles1"] == null)
					FillDataSet();
				dsRoles1 = (dsRoles)Session["Roles.ascx.dsRoles1"];
			}
		}

		#endregion

		#region Web Controls Events

		private void FillDataSet()
		{
			daRoles.Fill(dsRoles1);
			Session["Roles.ascx.dsRoles1"] = dsRoles1;
		}

		private void dgrGrid_EditCommand(object source, DataGridCommandEventArgs e)
		{
			dgrGrid.EditItemIndex = e.Item.ItemIndex;
			// RejectChanges drops a row added by btnAdd_Click but never saved, so opening another
			// row leaves no blank row behind.
			dsRoles1.RejectChanges();
			dgrGrid.DataBind();

			btnAdd.Visible = false;
		}

		private void dgrGrid_UpdateCommand(object source, DataGridCommandEventArgs e)
		{
			int index = dgrGrid.EditItemIndex;
			// Grid item indexes are taken as row positions in the cached table, so the grid must
			// list the rows in table order.
			DataRow row = dsRoles1.Tables[0].Rows[index];

			long id = Convert.ToInt64(row["idRole"]);

			TextBox txt = (TextBox) e.Item.Cells[0].FindControl("txtDescription");
		
			DataRow[] rows = dsRoles1.Tables[0].Select("idRole = " + id);
			DataRow updatedrow = rows[0];

			updatedrow["Description"] = txt.Text;

			// Update inserts added rows and writes modified ones, and the update command also
			// matches the original Description. The set is then cleared and refilled so a new row
			// gets its database IdRole.
			daRoles.Update(dsRoles1);
		
			dgrGrid.EditItemIndex = -1;

			dsRoles1.Clear();
			FillDataSet();
			dgrGrid.DataBind();

			if (!btnAdd.Visible)
			{
				btnAdd.Visible = true;
			}
		}

		private void dgrGrid_CancelCommand(object source, DataGridCommandEventArgs e)
		{
			dgrGrid.EditItemIndex = -1;
			dsRoles1.RejectChanges();
			dgrGrid.DataBind();

			if (!btnAdd.Visible)
			{
				btnAdd.Visible = true;
			}
		}

		private void btnAdd_Click(object sender, EventArgs e)
		{
			// The new row goes at the end, so its position equals the old count: with 3 rows, row
			// 3 is added and opened for editing.
			int i = dsRoles1.Tables[0].Rows.Count;

			DataRow row = dsRoles1.Tables[0].NewRow();
			dsRoles1.Tables[0].Rows.Add(row);

			Session["Roles.ascx.dsRoles1"] = dsRoles1;

			dgrGrid.EditItemIndex = i;
			dgrGrid.DataBind();

			btnAdd.Visible = false;
		}

		private void dgrGrid_DeleteCommand(object source, DataGridCommandEventArgs e)
		{
			try
			{
				int index = e.Item.ItemIndex;
				DataRow row = dsRoles1.Tables[0].Rows[index];

				sqlConnection1.Open();

				SqlCommand cmd = new SqlCommand();
				cmd.Connection = sqlConnection1;
				cmd.CommandType = System.Data.CommandType.StoredProcedure;
				cmd.CommandText = "sp_atRoleDelete";

				cmd.Parameters.Add("@RoleId", row["IdRole"].ToString());
				cmd.Parameters.Add(new SqlParameter("@RETURN_VALUE", SqlDbType.Int, 4, ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", DataRowVersion.Current, null));

				cmd.ExecuteNonQuery();

				// The procedure returns 0 when a user still has the role; any other value means it
				// deleted the row.
				if ((int) cmd.Parameters["@RETURN_VALUE"].Value == 0)
				{
					lblError.Visible = true;
					lblError.Text = "Selected role is being used by at least one user. Only unused roles can be deleted";
				}
				else
				{
					// The procedure already removed the database row, so the cached row is only
					// dropped: Delete detaches a row that was never saved, and AcceptChanges
					// removes any other one, so a later daRoles.Update sends no second delete.
					row.Delete();
					if (row.RowState != DataRowState.Detached)
						row.AcceptChanges();
					Session["Roles.ascx.dsRoles1"] = dsRoles1;

					dgrGrid.DataBind();
				}
			}
			catch (Exception ex)
			{
				lblError.Visible = true;
				lblError.Text = "Unexpected error occurred. Details: " + ex.Message;

				// After a failure the cache is reloaded from the database so the grid matches it
				// again.
				dsRoles1.Clear();
				FillDataSet();
			}
			finally
			{
				sqlConnection1.Close();
			}

			if (!btnAdd.Visible)
			{
				btnAdd.Visible = true;
			}
		}

		#endregion

		#region Designer

		protected override void OnInit(EventArgs e)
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
			System.Configuration.AppSettingsReader configurationAppSettings = new System.Configuration.AppSettingsReader();
			this.daRoles = new System.Data.SqlClient.SqlDataAdapter();
			this.sqlDeleteCommand1 = new System.Data.SqlClient.SqlCommand();
			this.sqlConnection1 = new System.Data.SqlClient.SqlConnection();
			this.sqlInsertCommand1 = new System.Data.SqlClient.SqlCommand();
			this.sqlSelectCommand1 = new System.Data.SqlClient.SqlCommand();
			this.sqlUpdateCommand1 = new System.Data.SqlClient.SqlCommand();
			this.dsRoles1 = new BraroRia.Authentication.ds.dsRoles();
			((System.ComponentModel.ISupportInitialize)(this.dsRoles1)).BeginInit();
			this.dgrGrid.CancelCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.dgrGrid_CancelCommand);
			this.dgrGrid.EditCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.dgrGrid_EditCommand);
			this.dgrGrid.UpdateCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.dgrGrid_UpdateCommand);
			this.dgrGrid.DeleteCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.dgrGrid_DeleteCommand);
			this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
			this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
			// 
			// daRoles
			// 
			this.daRoles.DeleteCommand = this.sqlDeleteCommand1;
			this.daRoles.InsertCommand = this.sqlInsertCommand1;
			this.daRoles.SelectCommand = this.sqlSelectCommand1;
			this.daRoles.TableMappings.AddRange(new System.Data.Common.DataTableMapping[] {
																							   new System.Data.Common.DataTableMapping("Table", "atRole", new System.Data.Common.DataColumnMapping[] {
																																																		  new System.Data.Common.DataColumnMapping("IdRole", "IdRole"),
																																																		  new System.Data.Common.DataColumnMapping("Description", "Description")})});
			this.daRoles.UpdateCommand = this.sqlUpdateCommand1;
			// 
			// sqlDeleteCommand1
			// 
			this.sqlDeleteCommand1.CommandText = "DELETE FROM atRole WHERE (IdRole = @Original_IdRole) AND (Description = @Original_" +
				"Description OR @Original_Description IS NULL AND Description IS NULL)";
			this.sqlDeleteCommand1.Connection = this.sqlConnection1;
			this.sqlDeleteCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Original_IdRole", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.Input, false, ((System.Byte)(0)), ((System.Byte)(0)), "IdRole", System.Data.DataRowVersion.Original, null));
			this.sqlDeleteCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Original_Description", System.Data.SqlDbType.NVarChar, 50, System.Data.ParameterDirection.Input, false, ((System.Byte)(0)), ((System.Byte)(0)), "Description", System.Data.DataRowVersion.Original, null));
			// 
			// sqlConnection1
			// 
			this.sqlConnection1.ConnectionString = ((string)(configurationAppSettings.GetValue("ConnectionString", typeof(string))));
			// 
			// sqlInsertCommand1
			// 
			this.sqlInsertCommand1.CommandText = "INSERT INTO atRole(Description) VALUES (@Description); SELECT IdRole, Description" +
				" FROM atRole WHERE (IdRole = @@IDENTITY)";
			this.sqlInsertCommand1.Connection = this.sqlConnection1;
			this.sqlInsertCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Description", System.Data.SqlDbType.NVarChar, 50, "Description"));
			// 
			// sqlSelectCommand1
			// 
			this.sqlSelectCommand1.CommandText = "SELECT IdRole, Description FROM atRole order by Description";
			this.sqlSelectCommand1.Connection = this.sqlConnection1;
			// 
			// sqlUpdateCommand1
			// 
			this.sqlUpdateCommand1.CommandText = "UPDATE atRole SET Description = @Description WHERE (IdRole = @Original_IdRole) AND" +
				" (Description = @Original_Description OR @Original_Description IS NULL AND Desc" +
				"ription IS NULL); SELECT IdRole, Description FROM atRole WHERE (IdRole = @IdRole" +
				")";
			this.sqlUpdateCommand1.Connection = this.sqlConnection1;
			this.sqlUpdateCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Description", System.Data.SqlDbType.NVarChar, 50, "Description"));
			this.sqlUpdateCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Original_IdRole", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.Input, false, ((System.Byte)(0)), ((System.Byte)(0)), "IdRole", System.Data.DataRowVersion.Original, null));
			this.sqlUpdateCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Original_Description", System.Data.SqlDbType.NVarChar, 50, System.Data.ParameterDirection.Input, false, ((System.Byte)(0)), ((System.Byte)(0)), "Description", System.Data.DataRowVersion.Original, null));
			this.sqlUpdateCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@IdRole", System.Data.SqlDbType.Int, 4, "IdRole"));
			// 
			// dsRoles1
			// 
			this.dsRoles1.DataSetName = "dsRoles";
			this.dsRoles1.Locale = new System.Globalization.CultureInfo("en-US");
			this.Load += new System.EventHandler(this.Page_Load);
			((System.ComponentModel.ISupportInitialize)(this.dsRoles1)).EndInit();

		}
		#endregion

		private void btnBack_Click(object sender, EventArgs e)
		{
			BraroRia.ProjectTracking.Utility.NavigateBack();	
		}
    }
}
