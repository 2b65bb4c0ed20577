/*
 * Lists the user's selected files with checkboxes and deploys the checked ones from the server. On
 * the first request Page_Load calls DataBind, and its DataBinding handlers fill dsFileList in
 * blocks of selected file ids. They also set the root path label and put the stored deploy URL
 * into txtDeployURL, and if the grid ends up empty the user is sent back. Deploy, which runs from
 * the Deploy button or can be called by a hosting page, turns the checked rows into a text list
 * and hands it, together with a download URL, to a new shared ServerDeployItem. HasCondition has
 * to be set before binding.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data;
using System.Text;
using System.Data.SqlClient;
using System.Data.OleDb;

using BraroRia.ProjectTracking.SourceControl;
using BraroRia.ProjectTracking.SourceControl.UI.Build;

namespace BraroRia.ProjectTracking.SourceControl.UI.File
{
	/// <summary>
	/// Summary description for DeployFromServer.
	/// </summary>
	public class DeployFromServer : Templates.scControl {
		#region Designer Fields
		protected System.Web.UI.WebControls.Label lblDeployURI;

		protected System.Web.UI.WebControls.RegularExpressionValidator RegularExpressionValidator1;

		protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator1;

		protected System.Web.UI.WebControls.TextBox txtDeployURL;

		protected System.Web.UI.WebControls.Button btnDeploy;

		protected System.Web.UI.WebControls.Button btnBack;

		protected System.Data.SqlClient.SqlDataAdapter daFileList;

		protected System.Data.SqlClient.SqlCommand sqlSelectCommand2;

		protected System.Data.SqlClient.SqlConnection dbc;

		protected BraroRia.ProjectTracking.SourceControl.ds.dsQuickDeployFiles dsFileList;

		protected System.Web.UI.WebControls.Label lblLocalFolderSrv;

		protected System.Data.SqlClient.SqlDataAdapter daUserProjectPath;

		protected System.Data.SqlClient.SqlCommand sqlInsertCommand2;

		protected System.Data.SqlClient.SqlCommand sqlCommand2;

		protected BraroRia.ProjectTracking.SourceControl.ds.dsUserProjectPath dsUserProjectPath;

		protected System.Web.UI.WebControls.DataGrid dgFiles;
		#endregion

		private void Page_Load(object sender, System.EventArgs e)
		{			
			// Binding only on the first request means a postback does not reload the list, so
			// Deploy reads the checkbox states that were posted back.
			if(!IsPostBack)
			{
				DataBind();
				// An empty grid means none of the selected files matched, for example when
				// HasCondition is set and none are checked out to the user; the user is then sent
				// back instead of being shown an empty list.
				if(dgFiles.Items.Count==0)
				{
					Utility.NavigateBack();
				}
			}
		}
	
		#region VisibleButtons
		public bool VisibleButtons
		{
			get { return btnBack.Visible; }
			set { btnDeploy.Visible = btnBack.Visible = value; }
		}
		#endregion VisibleButtons
	
		#region HasCondition
		protected bool _HasCondition = false;
		public bool HasCondition
		{
			get { return _HasCondition;  }
			set { _HasCondition = value; }
		}
		#endregion
	
		#region GridClientID
		public string GridClientID
		{
			get { return dgFiles.ClientID; }
		}
		#endregion
	
		#region DataGridItemsCount
		/// <summary>
		/// Lets a host check the same empty-grid case that Page_Load checks.
		/// </summary>
		public int DataGridItemsCount
		{
			get { return dgFiles.Items.Count; }
		}
		#endregion
	
		#region Designer generated code
		override protected void OnInit(EventArgs e) {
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
		private void InitializeComponent() {    
			System.Configuration.AppSettingsReader configurationAppSettings = new System.Configuration.AppSettingsReader();
			this.daFileList = new System.Data.SqlClient.SqlDataAdapter();
			this.sqlSelectCommand2 = new System.Data.SqlClient.SqlCommand();
			this.dbc = new System.Data.SqlClient.SqlConnection();
			this.dsFileList = new BraroRia.ProjectTracking.SourceControl.ds.dsQuickDeployFiles();
			this.daUserProjectPath = new System.Data.SqlClient.SqlDataAdapter();
			this.sqlInsertCommand2 = new System.Data.SqlClient.SqlCommand();
			this.sqlCommand2 = new System.Data.SqlClient.SqlCommand();
			this.dsUserProjectPath = new BraroRia.ProjectTracking.SourceControl.ds.dsUserProjectPath();
			((System.ComponentModel.ISupportInitialize)(this.dsFileList)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dsUserProjectPath)).BeginInit();
			this.txtDeployURL.DataBinding += new System.EventHandler(this.txtDeployURL_DataBinding);
			this.btnDeploy.Click += new System.EventHandler(this.btnDeploy_Click);
			this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
			// 
			// daFileList
			// 
			this.daFileList.SelectCommand = this.sqlSelectCommand2;
			this.daFileList.TableMappings.AddRange(new System.Data.Common.DataTableMapping[] {
																								 new System.Data.Common.DataTableMapping("Table", "sp_scGetFileList", new System.Data.Common.DataColumnMapping[] {
																																																					  new System.Data.Common.DataColumnMapping("IdFile", "IdFile"),
																																																					  new System.Data.Common.DataColumnMapping("Relative Path", "Relative Path"),
																																																					  new System.Data.Common.DataColumnMapping("Full Path", "Full Path"),
																																																					  new System.Data.Common.DataColumnMapping("MD5", "MD5")})
																							 });
			// 
			// sqlSelectCommand2
			// 
			this.sqlSelectCommand2.CommandText = "[sp_scGetRecursiveGetLatestVersionList]";
			this.sqlSelectCommand2.CommandType = System.Data.CommandType.StoredProcedure;
			this.sqlSelectCommand2.Connection = this.dbc;
			this.sqlSelectCommand2.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			this.sqlSelectCommand2.Parameters.Add(new System.Data.SqlClient.SqlParameter("@UserId", System.Data.SqlDbType.Int, 4));
			this.sqlSelectCommand2.Parameters.Add(new System.Data.SqlClient.SqlParameter("@FolderId", System.Data.SqlDbType.Int, 4));
			// 
			// dbc
			// 
			this.dbc.ConnectionString = ((string)(configurationAppSettings.GetValue("ConnectionString", typeof(string))));
			// 
			// dsFileList
			// 
			this.dsFileList.DataSetName = "dsQuickDeployFiles";
			this.dsFileList.Locale = new System.Globalization.CultureInfo("en-US");
			this.dgFiles.DataBinding += new System.EventHandler(this.dgFiles_DataBinding);
			// 
			// daUserProjectPath
			// 
			this.daUserProjectPath.InsertCommand = this.sqlInsertCommand2;
			this.daUserProjectPath.SelectCommand = this.sqlCommand2;
			this.daUserProjectPath.TableMappings.AddRange(new System.Data.Common.DataTableMapping[] {
																										new System.Data.Common.DataTableMapping("Table", "sp_scUserProjectPathGet", new System.Data.Common.DataColumnMapping[] {
																																																					  new System.Data.Common.DataColumnMapping("UserId", "UserId"),
																																																					  new System.Data.Common.DataColumnMapping("ProjectId", "ProjectId"),
																																																					  new System.Data.Common.DataColumnMapping("RootPath", "RootPath")})
																									 });
			// 
			// sqlInsertCommand2
			// 
			this.sqlInsertCommand2.CommandText = "[sp_scUserProjectPathInsert]";
			this.sqlInsertCommand2.CommandType = System.Data.CommandType.StoredProcedure;
			this.sqlInsertCommand2.Connection = this.dbc;
			this.sqlInsertCommand2.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			this.sqlInsertCommand2.Parameters.Add(new System.Data.SqlClient.SqlParameter("@UserId", System.Data.SqlDbType.Int, 4, "UserId"));
			this.sqlInsertCommand2.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ProjectId", System.Data.SqlDbType.Int, 4, "ProjectId"));
			this.sqlInsertCommand2.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RootPath", System.Data.SqlDbType.NChar, 200, "RootPath"));
			// 
			// sqlCommand2
			// 
			this.sqlCommand2.CommandText = "[sp_scUserProjectPathGet]";
			this.sqlCommand2.CommandType = System.Data.CommandType.StoredProcedure;
			this.sqlCommand2.Connection = this.dbc;
			this.sqlCommand2.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			this.sqlCommand2.Parameters.Add(new System.Data.SqlClient.SqlParameter("@UserId", System.Data.SqlDbType.Int, 4));
			this.sqlCommand2.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ProjectId", System.Data.SqlDbType.Int, 4));
			// 
			// dsUserProjectPath
			// 
			this.dsUserProjectPath.DataSetName = "dsUserProjectPath";
			this.dsUserProjectPath.Locale = new System.Globalization.CultureInfo("en-US");
			this.Load += new System.EventHandler(this.Page_Load);
			((System.ComponentModel.ISupportInitialize)(this.dsFileList)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dsUserProjectPath)).EndInit();
		}
		#endregion
	
		#region DataBind
		/// <summary>
		/// Clears the table, then runs one sp_scGetQuickDeployFiles call for each block returned by
		/// SelectedFilesReadBlock, with each call adding rows to the same table; if there is no
		/// selection it throws instead.
		/// </summary>
		private void dgFiles_DataBinding(object sender, System.EventArgs e) {
			if(SourceControl.SelectedFilesReadInit()) {
				string fileIdList = "";
				dsFileList.Clear();
				while(SourceControl.SelectedFilesReadBlock(ref fileIdList)) {
					SqlCommand		dbcCommand		= dbc.CreateCommand();
					dbcCommand.CommandType			= CommandType.StoredProcedure;
					dbcCommand.CommandText			= "sp_scGetQuickDeployFiles";
					dbcCommand.Parameters.Add("@UserId", SourceControl.CurrentUser.UserId);
					dbcCommand.Parameters.Add("@FileList", fileIdList);
					dbcCommand.Parameters.Add("@RelativePath", 1);
					// Limits the list to files with status code OUT whose CurrentOwner is the
					// current user's id.
					if(_HasCondition == true) {
						dbcCommand.Parameters.Add("@Condition", "FileStatusId IN (SELECT IdFileStatus FROM scFileStatus WHERE Code='OUT') AND (CurrentOwner="+SourceControl.CurrentUser.UserId+")");
					} // if
					SqlDataAdapter		daAdapter	= new SqlDataAdapter(dbcCommand);
					daAdapter.Fill(dsFileList, "sp_scGetQuickDeployFiles");
				} // while
			}
			else
				throw new Exception("Page received no parameter.");
			daUserProjectPath.SelectCommand.Parameters["@UserId"].Value				= SourceControl.CurrentUser.UserId;
			daUserProjectPath.SelectCommand.Parameters["@ProjectId"].Value			= SourceControl.CurrentProject;
			daUserProjectPath.Fill(dsUserProjectPath);
			// Only the first row's RootPath is shown; if there is no row, the label is left
			// unchanged.
			if(dsUserProjectPath.sp_scUserProjectPathGet.Count > 0)
				lblLocalFolderSrv.Text												= dsUserProjectPath.sp_scUserProjectPathGet[0].RootPath;
		}

		#endregion
	
		#region txtDeployURL_DataBinding
		/// <summary>
		/// Opens and closes dbc itself. If sp_scGetDeploy returns a row, the text box takes
		/// DeployUrl from the first row; otherwise it keeps its current text.
		/// </summary>
		private void txtDeployURL_DataBinding(object sender, System.EventArgs e)
		{
			SqlCommand dbcCommand = dbc.CreateCommand();      
			dbcCommand.CommandType = CommandType.StoredProcedure;
			dbcCommand.CommandText = "sp_scGetDeploy";
			dbcCommand.Parameters.Add("@UserId",SourceControl.CurrentUser.UserId);
			dbcCommand.Parameters.Add("@ProjectId",ProjectTrackingState.ProjectId);
			try
			{
				dbc.Open();
				SqlDataReader dbcReader	= dbcCommand.ExecuteReader();
				if(dbcReader.HasRows)
				{
					dbcReader.Read();
					txtDeployURL.Text = dbcReader["DeployUrl"].ToString();
					dbcReader.Close();
				}
			}
			catch(Exception ex) { throw ex; }
			finally { dbc.Close(); }
		}
		#endregion
	
		#region btnDeploy_Click
		private void btnDeploy_Click(object sender, System.EventArgs e)
		{
			Deploy();
		}
		#endregion
	
		#region btnBack_Click
		private void btnBack_Click(object sender, System.EventArgs e)
		{
			Utility.NavigateBack();
		}
		#endregion
	
		#region Deploy
		public void Deploy()
		{
			StringBuilder	fileList		= new StringBuilder();
			// Each checked row becomes one line of the form cell4?cell5*cell6 plus CRLF, with the
			// first character of cell 4 removed. For example, cells "/src/a.cs", "12" and "x" give
			// "src/a.cs?12*x", and unchecked rows are skipped.
			foreach(DataGridItem item in dgFiles.Items) {
				HtmlInputCheckBox chkFile	= (HtmlInputCheckBox)item.FindControl("chkFile");
				if(chkFile.Checked) {
					fileList.Append(
						item.Cells[4].Text.Substring(1) +"?"+
						item.Cells[5].Text +"*"+
						item.Cells[6].Text +"\r\n"
					);
				} // if
			} // foreach
			// The base is everything in the current URL before "/UI", so
			// ".../app/UI/File/Deploy.aspx" gives
			// ".../app/Client/Download.aspx?type=auto&usr=..&pwd=.." with
			// ProjectTrackingState.User's name and password. A URL without "/UI" makes Substring
			// throw.
			string			deployUrl		= string.Format("{0}/Client/Download.aspx?type=auto&usr={1}&pwd={2}", Page.Request.Url.AbsoluteUri.Substring(0, Page.Request.Url.AbsoluteUri.IndexOf("/UI")), ProjectTrackingState.User.UserName, ProjectTrackingState.User.Password);
			
			// ServerDeployItem.Current is shared through a static property, so a deploy still
			// executing from an earlier request sends the user back through Utility.NavigateBack.
			if(ServerDeployItem.Current!=null && ServerDeployItem.Current.Executing) {
				Utility.NavigateBack();
			}
			ServerDeployItem.Current	= null;
			// The new item replaces the previous one, and QuickDeploy receives the project id,
			// user id, download URL, the target URL from txtDeployURL and the newline-separated
			// file list.
			ServerDeployItem.Current	= new ServerDeployItem();
			ServerDeployItem.Current.QuickDeploy(ProjectTrackingState.ProjectId, ProjectTrackingState.User.UserId, deployUrl, txtDeployURL.Text, fileList.ToString());
			// When the buttons are hidden, navigation is left to the hosting page.
			if(VisibleButtons)
				Utility.NavigateBack();
		}
		#endregion
	}
}
