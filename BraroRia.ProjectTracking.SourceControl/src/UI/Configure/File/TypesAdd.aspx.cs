/*
 * Adds a file type by sending the form's extension and description to the sp_scFileTypeInsert
 * stored procedure, using a command and connection built in InitializeComponent, then goes back on
 * success or shows the error label otherwise.
 */
namespace BraroRia.ProjectTracking.SourceControl.UI.Configure.File
{
	using System;
	using System.Data;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	public class TypesAdd : BraroRia.ProjectTracking.SourceControl.Templates.scPage
	{
		protected System.Web.UI.WebControls.Label lblError;
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.WebControls.TextBox tbExtension;
		protected System.Web.UI.WebControls.TextBox tbDescription;
		protected System.Web.UI.WebControls.Label Label2;
		protected System.Web.UI.WebControls.Button btnOK;
		protected System.Web.UI.WebControls.Button btnCancel;
		protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator1;
		protected System.Data.SqlClient.SqlCommand cmdType;
		protected System.Data.SqlClient.SqlConnection dbc;
		protected System.Web.UI.HtmlControls.HtmlForm frm;

		protected override string GetPageName()
		{
			return "Add New File Type";
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// InitializeComponent runs before base.OnInit so the button and Load handlers are attached
		/// before the page raises Load and postback events.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}

		private void InitializeComponent()
		{
			System.Configuration.AppSettingsReader configurationAppSettings = new System.Configuration.AppSettingsReader();
			this.cmdType = new System.Data.SqlClient.SqlCommand();
			this.dbc = new System.Data.SqlClient.SqlConnection();
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// cmdType
			// 
			this.cmdType.CommandText = "[sp_scFileTypeInsert]";
			this.cmdType.CommandType = System.Data.CommandType.StoredProcedure;
			this.cmdType.Connection = this.dbc;
			this.cmdType.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, 0, 0, "", System.Data.DataRowVersion.Current, null));
			this.cmdType.Parameters.Add(new System.Data.SqlClient.SqlParameter("@IdFileType", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.Output, false, 0, 0, "", System.Data.DataRowVersion.Current, null));
			this.cmdType.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Extension", System.Data.SqlDbType.NVarChar, 20));
			this.cmdType.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Description", System.Data.SqlDbType.NVarChar, 100));
			// 
			// dbc
			// 
			this.dbc.ConnectionString = ((string)(configurationAppSettings.GetValue("ConnectionString", typeof(string))));
			this.Load += new System.EventHandler(this.Page_Load);
		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			int ret = -1;
			// Preset so that a call which affects no rows without throwing still shows a message;
			// an exception replaces it with its own text.
			lblError.Text = "Right not added because unexpected error occurred.";

			try
			{
				cmdType.Parameters["@Extension"].Value = tbExtension.Text;
				cmdType.Parameters["@Description"].Value = tbDescription.Text;

				dbc.Open();
				ret = cmdType.ExecuteNonQuery();
			}
			catch (Exception error)
			{
				lblError.Text = error.Message;
			}
			finally
			{
				dbc.Close();
			}

			// ret holds the rows affected, and stays -1 when the call throws.
			if (ret > 0)
			{
				NavigateBack();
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
