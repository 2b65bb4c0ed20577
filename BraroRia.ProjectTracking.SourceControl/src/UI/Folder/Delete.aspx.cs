/*
 * Deletes the current folder and every folder in the project whose relative path begins with its
 * path, all inside one SQL transaction, then makes the project's Root folder current. On first
 * load the path is shown HTML-encoded in lblNameData. OK decodes that label text back and uses it
 * as the prefix to match. Any failure rolls back, shows a message and keeps the user on the page.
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
	using System.Collections;
	using BraroRia.ProjectTracking.SourceControl.Templates;

	/// <summary>
	/// Summary description for Delete.
	/// </summary>
	public class Delete : scPage
	{
		protected System.Web.UI.WebControls.Button btnOk;
		protected System.Web.UI.HtmlControls.HtmlForm frmProjectDelete;
		protected System.Web.UI.WebControls.Label lblNameData;
		protected System.Web.UI.WebControls.Label lblWarning;
		protected System.Data.SqlClient.SqlConnection dbc;
		protected System.Web.UI.WebControls.Label lblError;
		protected System.Web.UI.WebControls.Button btnCancel;

		protected int iIdFolder = -1;
		protected ArrayList FoldersList = new ArrayList();

		protected override String GetPageName()
		{
			return "Delete Folder";
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			if (!IsPostBack) 
			{
				try 
				{
					dbc.Open();
					SqlCommand cmdGetPath = new SqlCommand("sp_scGetFolderRelativePath",dbc);
					cmdGetPath.CommandType = CommandType.StoredProcedure;
					cmdGetPath.Parameters.Add(new SqlParameter("@FolderId",SqlDbType.Int)).Value = this.SourceControl.CurrentFolder;
					lblNameData.Text = HttpUtility.HtmlEncode(cmdGetPath.ExecuteScalar().ToString());
				} 
				catch(Exception exc) 
				{
					lblError.Text = exc.Message;
					lblError.Visible = true;
					// If the path cannot be read, the OK button is hidden along with the name and
					// warning, so nothing can be deleted.
					btnOk.Visible = lblNameData.Visible = lblWarning.Visible = false;
				}
				finally 
				{
					dbc.Close();
				}
			}
		}

		private void ShowError(bool bShow) 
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
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// dbc
			// 
			this.dbc.ConnectionString = ((string)(configurationAppSettings.GetValue("ConnectionString", typeof(string))));
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private void btnOk_Click(object sender, System.EventArgs e)
		{
			bool bRet = true;
			lblError.Text = "Can't delete folder because unexpected error occurred.";
			dbc.Open();
			try 
			{
				// The transaction is begun as plain text on dbc, and every later command uses that
				// same connection, so all of them run inside it until COMMIT or ROLLBACK.
				this.GetCommand("BEGIN TRANSACTION").ExecuteNonQuery();

				SqlCommand cmdRelPaths = new SqlCommand("sp_scGetFoldersForProject",dbc);
				cmdRelPaths.CommandType = CommandType.StoredProcedure;
				cmdRelPaths.Parameters.Add(new SqlParameter("@ProjectId",SqlDbType.Int)).Value = this.SourceControl.CurrentProject;
				SqlDataAdapter da = new SqlDataAdapter(cmdRelPaths);
				DataSet ds = new DataSet();
				da.Fill(ds);
			
				// Decoding undoes the HtmlEncode from Page_Load, so the prefix is the raw stored
				// path again.
				string strFolderDel = HttpUtility.HtmlDecode(lblNameData.Text);
				foreach (DataRow row in ds.Tables[0].Rows) 
				{
					string strCurr = row["RelativePath"].ToString();
					// && binds tighter than ||, so a row matches when its path starts with the
					// deleted path, or when the deleted path is "\", which matches every folder of
					// the project. For example, deleting "\A" also deletes "\A\B".
					if (strCurr.Length>=strFolderDel.Length && strCurr.Substring(0, strFolderDel.Length)==strFolderDel || strFolderDel=="\\" ) 
					{
						SqlCommand cmdDelete = new SqlCommand("sp_scFolderDelete",dbc);
						cmdDelete.CommandType = CommandType.StoredProcedure;
						cmdDelete.Parameters.Add(new SqlParameter("@IdFolder",SqlDbType.Int)).Value = row["IdFolder"];
						cmdDelete.ExecuteNonQuery();					
					}
				}

				SqlCommand cmdRoot = new SqlCommand("SELECT IdFolder FROM scFolder WHERE Name = 'Root' AND ProjectId = @ProjectId",dbc);
				cmdRoot.Parameters.Add(new SqlParameter("@ProjectId",SqlDbType.Int)).Value = this.SourceControl.CurrentProject;
				// The Root folder becomes current because the previous current folder was just
				// deleted; if no Root row exists, the int cast of a null result throws and
				// everything rolls back.
				this.SourceControl.CurrentFolder = (int)cmdRoot.ExecuteScalar();

				this.GetCommand("COMMIT").ExecuteNonQuery();
			}
				
			catch (Exception) 
			{
				lblError.Visible = true;
				// Whatever the actual cause, the user sees this fixed text.
				lblError.Text = "Some files are participating in a project build, and therefore cannot be deleted.";  
				try 
				{
					// Errors from the rollback are swallowed so that bRet is still cleared and the
					// connection still closed.
					this.GetCommand("ROLLBACK").ExecuteNonQuery();
				}
				catch {}
				bRet = false;
			}
			finally 
			{
				dbc.Close();
			}

			if (bRet) NavigateBack();
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			NavigateBack();	
		}

		/// <summary>
		/// Builds a text command on dbc with no transaction object attached; it is used here for
		/// the BEGIN, COMMIT and ROLLBACK statements.
		/// </summary>
		private SqlCommand GetCommand(string CommandText) 
		{
			SqlCommand cmd = new SqlCommand();
			cmd.CommandText =  CommandText;
			cmd.CommandType = System.Data.CommandType.Text;
			cmd.Connection = this.dbc;
			return cmd;
		}
	}
}
