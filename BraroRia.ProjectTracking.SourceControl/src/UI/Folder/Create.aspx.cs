/*
 * Creates a subfolder under the current folder. The handler reads the current folder's relative
 * path, appends the typed name, and inserts the result through sp_scFolderInsert for the current
 * project. It navigates back on success; otherwise it shows the error label and stays.
 */
namespace BraroRia.ProjectTracking.SourceControl.UI.Folder
{
	using System;
	using System.Data;
	using System.Data.SqlClient;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.HtmlControls;
	using System.Web.UI.WebControls;

	using BraroRia.ProjectTracking.SourceControl.Templates;

	/// <summary>
	/// Summary description for Create.
	/// </summary>
	public class Create : scPage
	{
		protected System.Web.UI.HtmlControls.HtmlForm frm;
		protected System.Web.UI.WebControls.Button btnOk;
		protected System.Web.UI.WebControls.Label lblName;
		protected System.Web.UI.WebControls.TextBox tbName;
		protected System.Data.SqlClient.SqlConnection dbc;
		protected System.Web.UI.WebControls.Label lblError;
		protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator1;
		/// <summary>
		/// Its return-value parameter is named "ReturnValue" without an @, and btnOk_Click reads it
		/// back under that exact name.
		/// </summary>
		protected System.Data.SqlClient.SqlCommand cmdFolderInsert;
		protected System.Web.UI.WebControls.Button btnCancel;
	
		protected override String GetPageName()
		{
			return "Create New Folder";
		}

		private void Page_Load(object sender, System.EventArgs e)
		{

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
			this.dbc = new System.Data.SqlClient.SqlConnection();
			this.cmdFolderInsert = new System.Data.SqlClient.SqlCommand();
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// dbc
			// 
			this.dbc.ConnectionString = ((string)(configurationAppSettings.GetValue("ConnectionString", typeof(string))));
			// 
			// cmdFolderInsert
			// 
			this.cmdFolderInsert.CommandText = "[sp_scFolderInsert]";
			this.cmdFolderInsert.CommandType = System.Data.CommandType.StoredProcedure;
			this.cmdFolderInsert.Connection = this.dbc;
			this.cmdFolderInsert.Parameters.Add(new System.Data.SqlClient.SqlParameter("ReturnValue", System.Data.SqlDbType.Int, 0, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			this.cmdFolderInsert.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ProjectId", System.Data.SqlDbType.Int, 4));
			this.cmdFolderInsert.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RelativePath", System.Data.SqlDbType.NVarChar, 300));
			this.Load += new System.EventHandler(this.Page_Load);		
		}
		#endregion

		private void btnOk_Click(object sender, System.EventArgs e)
		{
			// Stays -1 if any step throws, and is also -1 when the procedure itself returns -1;
			// either way the page shows the error instead of leaving.
			int ret=-1;
			// Set before the try so that a -1 return with no exception still has a message to
			// show.
			lblError.Text = "Can't create folder, because unexpected error occurred.";
			try 
			{
				dbc.Open();
				SqlCommand cmdGetPath = new SqlCommand("sp_scGetFolderRelativePath",dbc);
				cmdGetPath.CommandType = CommandType.StoredProcedure;
				cmdGetPath.Parameters.Add(new SqlParameter("@FolderId",SqlDbType.Int)).Value = this.SourceControl.CurrentFolder;
				// ExecuteScalar returns the first column of the first row; the typed name is
				// appended directly, with no separator.
				string strPath = cmdGetPath.ExecuteScalar().ToString();
			
				this.cmdFolderInsert.Parameters["@ProjectId"].Value = this.SourceControl.CurrentProject;
				this.cmdFolderInsert.Parameters["@RelativePath"].Value = strPath + tbName.Text;
				cmdFolderInsert.ExecuteNonQuery();
				ret = (int)(this.cmdFolderInsert.Parameters["ReturnValue"].Value);
			} 
			catch (Exception exc) 
			{
				lblError.Text = "Can't create folder, because unexpected error occurred. Details: " + exc.Message;
			}
			finally{
				// Closing in finally frees the connection whether the insert succeeded or threw.
				dbc.Close();
			}
			if (ret!=-1) NavigateBack();
			else lblError.Visible = true;			
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{		
			NavigateBack();
		}
	}
}
