/*
 * Shows a list of selected files for a deploy started from the browser. OnDataBinding loads the
 * files block by block into dsFileList, then loads the deploy settings into dsDeploy and the
 * user's root path into a label. The Deploy button first runs the client-side OnDeploy() script,
 * and only if that returns true does it post back as a click of btnDeploySrv. Set HasCondition
 * before binding; VisibleButtons and GridClientID let a hosting page hide the buttons and reach
 * the grid from script.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Web;

using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using BraroRia.ProjectTracking.SourceControl;

namespace BraroRia.ProjectTracking.SourceControl.UI.File {
	/// <summary>
	/// Summary description for DeployFromClient.
	/// </summary>
	public class DeployFromClient : Templates.scControl {
		#region Designer Fields
    protected System.Web.UI.WebControls.Label lblDeployURI;

    protected System.Web.UI.WebControls.RegularExpressionValidator RegularExpressionValidator1;

    protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator1;

    protected System.Web.UI.WebControls.Button btnDeploySrv;

    protected System.Web.UI.WebControls.Button btnBack;

    protected System.Web.UI.WebControls.ValidationSummary ValidationSummary1;

    protected System.Web.UI.HtmlControls.HtmlInputText tbDeployURI;

    protected System.Web.UI.HtmlControls.HtmlInputButton btnDeploy;

    protected System.Data.SqlClient.SqlConnection dbc;

    protected BraroRia.ProjectTracking.SourceControl.ds.dsDeploy dsDeploy;

    protected System.Data.SqlClient.SqlDataAdapter daDeploy;

    protected System.Data.SqlClient.SqlCommand sqlSelectCommand2;

    protected System.Data.SqlClient.SqlCommand sqlUpdateCommand2;

    protected System.Web.UI.WebControls.DataGrid dgFiles;

    protected System.Data.SqlClient.SqlDataAdapter daFileList;

    protected System.Data.SqlClient.SqlCommand sqlCommand1;

    protected BraroRia.ProjectTracking.SourceControl.ds.dsQuickDeployFiles dsFileList;

    protected BraroRia.ProjectTracking.SourceControl.ds.dsUserProjectPath dsUserProjectPath;

    protected System.Data.SqlClient.SqlDataAdapter daUserProjectPath;

    protected System.Data.SqlClient.SqlCommand sqlInsertCommand2;

    protected System.Data.SqlClient.SqlCommand sqlCommand2;

    protected System.Web.UI.WebControls.Label lblLocalFolderSrv;

		protected System.Web.UI.HtmlControls.HtmlInputHidden lblReturnValue;
		#endregion

		#region Page_Load
		private void Page_Load(object sender, System.EventArgs e) {
			// The onclick text is "if (OnDeploy())" followed directly by the postback call, so a
			// false result from OnDeploy stops the round trip to the server.
			btnDeploy.Attributes["onclick"] = "if (OnDeploy())" + Page.GetPostBackEventReference(btnDeploySrv, "");
		}
		#endregion

    #region VisibleButtons
    /// <summary>
    /// The getter reads only btnBack, but the setter shows or hides both buttons together.
    /// </summary>
    public bool VisibleButtons {
      get { return btnBack.Visible; }
      set {
        btnDeploy.Visible = btnBack.Visible = value;
      }
    }
    #endregion VisibleButtons

    #region HasCondition
    protected bool _HasCondition = false;
    /// <summary>
    /// This is read only while binding, so a change takes effect on the next DataBind.
    /// </summary>
    public bool HasCondition {
      get { return _HasCondition; }
      set { _HasCondition = value; }
    }
    #endregion

    #region GridClientID
    public string GridClientID {
      get { return dgFiles.ClientID; }
    }
    #endregion

    #region Designer generated code
		/// <summary>
		/// InitializeComponent creates the data objects and wires the Load and Click handlers
		/// before base.OnInit runs.
		/// </summary>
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
      this.btnDeploySrv.Click += new System.EventHandler(this.btnDeploySrv_Click);
      this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
      this.dbc = new System.Data.SqlClient.SqlConnection();
      this.dsDeploy = new BraroRia.ProjectTracking.SourceControl.ds.dsDeploy();
      this.daDeploy = new System.Data.SqlClient.SqlDataAdapter();
      this.sqlSelectCommand2 = new System.Data.SqlClient.SqlCommand();
      this.sqlUpdateCommand2 = new System.Data.SqlClient.SqlCommand();
      this.daFileList = new System.Data.SqlClient.SqlDataAdapter();
      this.sqlCommand1 = new System.Data.SqlClient.SqlCommand();
      this.dsFileList = new BraroRia.ProjectTracking.SourceControl.ds.dsQuickDeployFiles();
      this.dsUserProjectPath = new BraroRia.ProjectTracking.SourceControl.ds.dsUserProjectPath();
      this.daUserProjectPath = new System.Data.SqlClient.SqlDataAdapter();
      this.sqlInsertCommand2 = new System.Data.SqlClient.SqlCommand();
      this.sqlCommand2 = new System.Data.SqlClient.SqlCommand();
      ((System.ComponentModel.ISupportInitialize)(this.dsDeploy)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.dsFileList)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.dsUserProjectPath)).BeginInit();
      // 
      // dbc
      // 
      this.dbc.ConnectionString = ((string)(configurationAppSettings.GetValue("ConnectionString", typeof(string))));
      // 
      // dsDeploy
      // 
      this.dsDeploy.DataSetName = "dsDeploy";
      this.dsDeploy.Locale = new System.Globalization.CultureInfo("en-US");
      // 
      // daDeploy
      // 
      this.daDeploy.SelectCommand = this.sqlSelectCommand2;
      this.daDeploy.TableMappings.AddRange(new System.Data.Common.DataTableMapping[] {
                                                                                        new System.Data.Common.DataTableMapping("Table", "sp_scGetDeploy", new System.Data.Common.DataColumnMapping[] {
                                                                                                                                                                                                      new System.Data.Common.DataColumnMapping("ProjectId", "ProjectId"),
                                                                                                                                                                                                      new System.Data.Common.DataColumnMapping("UserId", "UserId"),
                                                                                                                                                                                                      new System.Data.Common.DataColumnMapping("DeployURL", "DeployURL"),
                                                                                                                                                                                                      new System.Data.Common.DataColumnMapping("ReceiveNotifications", "ReceiveNotifications")}),
                                                                                        new System.Data.Common.DataTableMapping("Table1", "Table1", new System.Data.Common.DataColumnMapping[] {
                                                                                                                                                                                                  new System.Data.Common.DataColumnMapping("ProjectId", "ProjectId"),
                                                                                                                                                                                                  new System.Data.Common.DataColumnMapping("UserId", "UserId"),
                                                                                                                                                                                                  new System.Data.Common.DataColumnMapping("DeployURL", "DeployURL"),
                                                                                                                                                                                                  new System.Data.Common.DataColumnMapping("ReceiveNotifications", "ReceiveNotifications")})
                                                                                      });
      this.daDeploy.UpdateCommand = this.sqlUpdateCommand2;
      // 
      // sqlSelectCommand2
      // 
      this.sqlSelectCommand2.CommandText = "[sp_scGetDeploy]";
      this.sqlSelectCommand2.CommandType = System.Data.CommandType.StoredProcedure;
      this.sqlSelectCommand2.Connection = this.dbc;
      this.sqlSelectCommand2.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
      this.sqlSelectCommand2.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ProjectId", System.Data.SqlDbType.Int, 4));
      this.sqlSelectCommand2.Parameters.Add(new System.Data.SqlClient.SqlParameter("@UserId", System.Data.SqlDbType.Int, 4));
      // 
      // sqlUpdateCommand2
      // 
      this.sqlUpdateCommand2.CommandText = "[sp_scDeployUpdate]";
      this.sqlUpdateCommand2.CommandType = System.Data.CommandType.StoredProcedure;
      this.sqlUpdateCommand2.Connection = this.dbc;
      this.sqlUpdateCommand2.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
      this.sqlUpdateCommand2.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ProjectId", System.Data.SqlDbType.Int, 4, "ProjectId"));
      this.sqlUpdateCommand2.Parameters.Add(new System.Data.SqlClient.SqlParameter("@UserId", System.Data.SqlDbType.Int, 4, "UserId"));
      this.sqlUpdateCommand2.Parameters.Add(new System.Data.SqlClient.SqlParameter("@DeployURI", System.Data.SqlDbType.NChar, 2000, "DeployURL"));
      this.sqlUpdateCommand2.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ReceiveNotifications", System.Data.SqlDbType.Bit, 1, "ReceiveNotifications"));
      // 
      // daFileList
      // 
      this.daFileList.SelectCommand = this.sqlCommand1;
      this.daFileList.TableMappings.AddRange(new System.Data.Common.DataTableMapping[] {
                                                                                         new System.Data.Common.DataTableMapping("Table", "sp_scGetFileList", new System.Data.Common.DataColumnMapping[] {
                                                                                                                                                                                              new System.Data.Common.DataColumnMapping("IdFile", "IdFile"),
                                                                                                                                                                                              new System.Data.Common.DataColumnMapping("Relative Path", "Relative Path"),
                                                                                                                                                                                              new System.Data.Common.DataColumnMapping("Full Path", "Full Path"),
                                                                                                                                                                                              new System.Data.Common.DataColumnMapping("MD5", "MD5")})
                                                                                       });
      // 
      // sqlCommand1
      // 
      this.sqlCommand1.CommandText = "[sp_scGetRecursiveGetLatestVersionList]";
      this.sqlCommand1.CommandType = System.Data.CommandType.StoredProcedure;
      this.sqlCommand1.Connection = this.dbc;
      this.sqlCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
      this.sqlCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@UserId", System.Data.SqlDbType.Int, 4));
      this.sqlCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@FolderId", System.Data.SqlDbType.Int, 4));
      // 
      // dsFileList
      // 
      this.dsFileList.DataSetName = "dsQuickDeployFiles";
      this.dsFileList.Locale = new System.Globalization.CultureInfo("en-US");
      // 
      // dsUserProjectPath
      // 
      this.dsUserProjectPath.DataSetName = "dsUserProjectPath";
      this.dsUserProjectPath.Locale = new System.Globalization.CultureInfo("en-US");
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
      this.Load += new System.EventHandler(this.Page_Load);
      ((System.ComponentModel.ISupportInitialize)(this.dsDeploy)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.dsFileList)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.dsUserProjectPath)).EndInit();
		}
		#endregion

    #region DataBind
    /// <summary>
    /// dsFileList is cleared first so that a repeated bind does not add the rows twice. Each block
    /// of file ids then gets its own stored-procedure call, and every call fills the same table, so
    /// the result is the union of all blocks.
    /// </summary>
    protected override void OnDataBinding(EventArgs e) {
      // If SelectedFilesReadInit returns false, binding throws before any deploy or path data is
      // loaded.
      if (SourceControl.SelectedFilesReadInit()) {
        string fileIdList = "";
        dsFileList.Clear();
        while(SourceControl.SelectedFilesReadBlock(ref fileIdList)) {
          SqlCommand dbcCommand = dbc.CreateCommand();
          dbcCommand.CommandType = CommandType.StoredProcedure;
          dbcCommand.CommandText = "sp_scGetQuickDeployFiles";
          dbcCommand.Parameters.Add("@UserId", SourceControl.CurrentUser.UserId);
          dbcCommand.Parameters.Add("@FileList", fileIdList);
          dbcCommand.Parameters.Add("@RelativePath", 1);
          // The condition keeps only files whose status code is OUT and whose CurrentOwner equals
          // the current user id, which is written into the text as a number.
          if (_HasCondition) {
            dbcCommand.Parameters.Add("@Condition", "FileStatusId IN (SELECT IdFileStatus FROM scFileStatus WHERE Code='OUT') AND (CurrentOwner="+SourceControl.CurrentUser.UserId+")");
          }
          SqlDataAdapter daAdapter = new SqlDataAdapter(dbcCommand);
          daAdapter.Fill(dsFileList, "sp_scGetQuickDeployFiles");
        }
      }
      else
        throw new Exception("Page received no parameter.");
      // The deploy settings are keyed by ProjectTrackingState's project and user, while the path
      // query below uses SourceControl's current user and project.
      daDeploy.SelectCommand.Parameters["@ProjectId"].Value = ProjectTrackingState.ProjectId;
      daDeploy.SelectCommand.Parameters["@UserId"].Value = ProjectTrackingState.User.UserId;
      daDeploy.Fill(dsDeploy);
      daUserProjectPath.SelectCommand.Parameters["@UserId"].Value = SourceControl.CurrentUser.UserId;
      daUserProjectPath.SelectCommand.Parameters["@ProjectId"].Value = SourceControl.CurrentProject;
      daUserProjectPath.Fill(dsUserProjectPath);
      // If no root path is stored, the label keeps its existing text; if there are several rows,
      // only the first is shown.
      if (dsUserProjectPath.sp_scUserProjectPathGet.Count > 0)
        lblLocalFolderSrv.Text = dsUserProjectPath.sp_scUserProjectPathGet[0].RootPath;
    }
    #endregion

    #region btnBack_Click
    private void btnBack_Click(object sender, System.EventArgs e) {
      Utility.NavigateBack();      
    }
    #endregion

    #region btnDeploySrv_Click
    private void btnDeploySrv_Click(object sender, System.EventArgs e) {
    }
    #endregion
	}
}
