/*
 * Edits one file type. On the first request Page_Load passes the FileTypeId request value to
 * sp_scFileTypeGet, fills the dsFileType dataset and data-binds the form. On postback btnOK_Click
 * sends the id label and text boxes to sp_scFileTypeUpdate, then goes to Types.aspx on success or
 * shows the error label otherwise.
 */
namespace BraroRia.ProjectTracking.SourceControl.UI.Configure.File
{
	using System;
	using System.Data;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	public class TypesUpdate : BraroRia.ProjectTracking.SourceControl.Templates.scPage
	{
		protected System.Web.UI.WebControls.Label lblError;
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator1;
		protected System.Web.UI.WebControls.TextBox tbExtension;
		protected System.Web.UI.WebControls.Label Label2;
		protected System.Web.UI.WebControls.TextBox tbDescription;
		protected System.Web.UI.WebControls.Button btnOK;
		protected System.Web.UI.WebControls.Button btnCancel;
		protected System.Data.SqlClient.SqlDataAdapter daType;
		protected System.Data.SqlClient.SqlCommand sqlSelectCommand1;
		protected System.Data.SqlClient.SqlCommand sqlUpdateCommand1;
		protected System.Data.SqlClient.SqlConnection dbc;
		protected BraroRia.ProjectTracking.SourceControl.ds.dsFileType dsFileType;
		protected System.Web.UI.WebControls.Label lblIdFileType;
		protected System.Web.UI.HtmlControls.HtmlForm frm;

		protected override string GetPageName()
		{
			return "Update File Type";
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Loading only on the first request stops the stored row from overwriting the user's
			// edits on postback.
			if (!IsPostBack)
			{
				try
				{
					daType.SelectCommand.Parameters["@IdFileType"].Value = Request["FileTypeId"];
					// Fill opens and closes the connection itself when it is closed, and DataBind
					// then pushes the filled dataset into the bound controls.
					daType.Fill(dsFileType);
					DataBind();
				}
				catch(Exception error)
				{
					lblError.Text = error.Message;
					lblError.Visible = true;
				}
				finally
				{
					dbc.Close();
				}
			}
		}

		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}
		
		private void InitializeComponent()
		{
			System.Configuration.AppSettingsReader configurationAppSettings = new System.Configuration.AppSettingsReader();
			this.daType = new System.Data.SqlClient.SqlDataAdapter();
			this.sqlSelectCommand1 = new System.Data.SqlClient.SqlCommand();
			this.dbc = new System.Data.SqlClient.SqlConnection();
			this.sqlUpdateCommand1 = new System.Data.SqlClient.SqlCommand();
			this.dsFileType = new BraroRia.ProjectTracking.SourceControl.ds.dsFileType();
			((System.ComponentModel.ISupportInitialize)(this.dsFileType)).BeginInit();
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// daType
			// 
			this.daType.SelectCommand = this.sqlSelectCommand1;
			this.daType.TableMappings.AddRange(new System.Data.Common.DataTableMapping[] {
																							 new System.Data.Common.DataTableMapping("Table", "sp_scFileTypeGetAll", new System.Data.Common.DataColumnMapping[] {
																																																	  new System.Data.Common.DataColumnMapping("IdFileType", "IdFileType"),
																																																	  new System.Data.Common.DataColumnMapping("Extension", "Extension"),
																																																	  new System.Data.Common.DataColumnMapping("Description", "Description")})});
			this.daType.UpdateCommand = this.sqlUpdateCommand1;
			// 
			// sqlSelectCommand1
			// 
			this.sqlSelectCommand1.CommandText = "[sp_scFileTypeGet]";
			this.sqlSelectCommand1.CommandType = System.Data.CommandType.StoredProcedure;
			this.sqlSelectCommand1.Connection = this.dbc;
			this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, 0, 0, "", System.Data.DataRowVersion.Current, null));
			this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@IdFileType", System.Data.SqlDbType.Int, 4));
			// 
			// dbc
			// 
			this.dbc.ConnectionString = ((string)(configurationAppSettings.GetValue("ConnectionString", typeof(string))));
			// 
			// sqlUpdateCommand1
			// 
			this.sqlUpdateCommand1.CommandText = "[sp_scFileTypeUpdate]";
			this.sqlUpdateCommand1.CommandType = System.Data.CommandType.StoredProcedure;
			this.sqlUpdateCommand1.Connection = this.dbc;
			this.sqlUpdateCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, 0, 0, "", System.Data.DataRowVersion.Current, null));
			this.sqlUpdateCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@IdFileType", System.Data.SqlDbType.Int, 4, "IdFileType"));
			this.sqlUpdateCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Extension", System.Data.SqlDbType.NVarChar, 20, "Extension"));
			this.sqlUpdateCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Description", System.Data.SqlDbType.NVarChar, 100, "Description"));
			// 
			// dsFileType
			// 
			this.dsFileType.DataSetName = "dsFileType";
			this.dsFileType.Locale = new System.Globalization.CultureInfo("en-US");
			this.Load += new System.EventHandler(this.Page_Load);
			((System.ComponentModel.ISupportInitialize)(this.dsFileType)).EndInit();

		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			int ret = -1;
			lblError.Text = "Can't update file type data because unexpected error occurred."; 

			try
			{
				// The adapter's update command runs directly with values from the controls, not
				// through the dataset, which is not filled on postback.
				System.Data.SqlClient.SqlCommand cmdUpdate = daType.UpdateCommand;
				cmdUpdate.Parameters["@IdFileType"].Value = lblIdFileType.Text;
				cmdUpdate.Parameters["@Extension"].Value = tbExtension.Text;
				cmdUpdate.Parameters["@Description"].Value = tbDescription.Text;

				dbc.Open();
				ret = cmdUpdate.ExecuteNonQuery();
			}
			catch(Exception error)
			{
				lblError.Text = error.Message;
			}
			finally
			{
				dbc.Close();
			}

			// ret is the rows affected, or -1 if the call threw.
			if (ret > 0)
			{
				Response.Redirect ("Types.aspx");
			}
			else
			{
				lblError.Visible = true;
			}
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			NavigateBack();
		}
	}
}
