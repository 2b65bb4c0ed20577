/*
 * Lets a user create a build definition for the current project or edit an existing one, and
 * optionally list the files the build covers. BuildId picks the mode: -1 or absent means create,
 * where the form is filled from per-project defaults; any other value loads that build. On first
 * load DataBind triggers OnDataBinding, which fills dsBuild and dsProject. The file grid fills
 * only after btnShowFiles makes it visible. Saving runs a license and active-user check, then
 * OnNew or OnUpdate through stored procedures on the shared connection dbc, then navigates back.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Security.Cryptography;
using System.IO;
using System.Text;
using System.Configuration;

using BraroRia.ProjectTracking.Common;
using BraroRia.ProjectTracking.SourceControl.ds;
using BraroRia.ProjectTracking.SourceControl.Templates;

namespace BraroRia.ProjectTracking.SourceControl.UI.Build
{
	/// <summary>
	/// The designer fields below are bound to controls in the markup, and the adapters and commands
	/// are wired up in InitializeComponent.
	/// </summary>
	public class Edit : scPage
  {
		protected System.Web.UI.WebControls.Label lblError;
		protected System.Web.UI.WebControls.Label lblName;
		protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator1;
		protected System.Web.UI.WebControls.TextBox tbName;
		protected System.Web.UI.WebControls.Label lblDescription;
		protected System.Web.UI.WebControls.TextBox tbDescription;
		protected System.Web.UI.WebControls.Label lblCommands;
		protected System.Web.UI.WebControls.Button btnOk;
		protected System.Web.UI.WebControls.Label lblFiles;
		protected System.Web.UI.WebControls.Button btnShowFiles;
		protected System.Data.SqlClient.SqlDataAdapter daBuild;
		protected System.Data.SqlClient.SqlCommand sqlSelectCommand1;
		protected System.Data.SqlClient.SqlConnection dbc;
		protected System.Data.SqlClient.SqlCommand sqlUpdateCommand1;
		protected System.Web.UI.WebControls.DataGrid dgFiles;
		protected System.Web.UI.WebControls.Button btnDone;
		protected BraroRia.ProjectTracking.SourceControl.ds.CurrentBuild dsBuildFiles;
		protected System.Data.SqlClient.SqlDataAdapter daCurrentBuildFiles;
		protected System.Data.SqlClient.SqlCommand sqlSelectCommand2;
		protected System.Data.SqlClient.SqlCommand cmdBuildInsert;
		protected System.Data.SqlClient.SqlCommand cmdBuildUpdate;
		protected System.Web.UI.WebControls.TextBox tbBuildCommand;
		protected System.Web.UI.HtmlControls.HtmlForm frmUpdate;
		protected BraroRia.ProjectTracking.SourceControl.ds.Build dsBuild;
		protected System.Web.UI.WebControls.Label lblBuildFolder;
		protected System.Web.UI.HtmlControls.HtmlInputText tbBuildFolder;
		protected System.Web.UI.HtmlControls.HtmlForm frmEdit;
		protected System.Web.UI.WebControls.CheckBox chkClearFolder;
		protected System.Data.SqlClient.SqlCommand sqlSelectCommand4;
		protected System.Data.SqlClient.SqlDataAdapter daBuildDefaults;
		protected System.Web.UI.WebControls.RegularExpressionValidator RegularExpressionValidator1;
		protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator2;
		protected System.Data.SqlClient.SqlDataAdapter daProject;
		protected System.Data.SqlClient.SqlCommand sqlDeleteCommand1;
		protected System.Data.SqlClient.SqlCommand sqlInsertCommand1;
		protected System.Data.SqlClient.SqlCommand sqlCommand1;
		protected System.Data.SqlClient.SqlCommand sqlCommand2;
		protected BraroRia.ProjectTracking.SourceControl.ds.dsProject dsProject;
		protected System.Web.UI.WebControls.Label lblDescriptionData;
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.WebControls.Label lblNameData;
		protected System.Web.UI.WebControls.Label Label2;
		protected System.Data.SqlClient.SqlDataAdapter daBuildFiles;
		protected System.Data.SqlClient.SqlCommand sqlSelectCommand3;

    protected override bool CompressPage() { return true; }

    /// <summary>
    /// Holds a build id set in code, either after an insert or reset to -1 on failure. -1 means
    /// nothing was set, so the getter falls back to the query string.
    /// </summary>
    private int _BuildId = -1;
    /// <summary>
    /// A value set in code wins, then the BuildId query parameter, else -1, the create-mode marker.
    /// A non-numeric query value makes int.Parse throw. Example: with ?BuildId=7 and nothing
    /// assigned it returns 7; after OnNew assigns 12 it returns 12.
    /// </summary>
    protected int BuildId
    {
      get
      {
        if ( _BuildId != -1 )
          return _BuildId;

        if ( Request[ "BuildId" ] == null )
          return _BuildId;

        return int.Parse( Request[ "BuildId" ] );
      }
      set
      {
        _BuildId = value;
      }
    }

    /// <summary>
    /// Read from the query string on every access, and -1 when absent. It loads the project row and
    /// builds the Done link, while inserts and the file list use SourceControl.CurrentProject
    /// instead.
    /// </summary>
    protected int ProjectId
    { 
      get
      {
        if ( Request[ "ProjectId" ] == null )
          return -1;

        return int.Parse( Request[ "ProjectId" ] );
      }
    }

    /// <summary>
    /// The title follows the mode: no build id means create.
    /// </summary>
    protected override string GetPageName()
    {
      if ( BuildId == -1 )
        return "Create New Build";
      return "Edit Build Info";
    }

    private void Page_Load( object sender, System.EventArgs e )
    {
      // Binds only on first load; on postback the controls keep the user's entered values from
      // view state instead of being refilled.
      if ( !IsPostBack )
      {
        lblError.Visible = false;
        try
        {
          DataBind();
        }
        catch ( Exception excp )
        {
          // Load errors are shown only in edit mode; in create mode a failure while fetching
          // defaults leaves the form unfilled with no message.
          if ( BuildId != -1 )
          {
            lblError.Text = excp.Message;
            lblError.Visible = true;
          }
        }
      }
    }

    #region Web Form Designer generated code
    override protected void OnInit(EventArgs e)
    {
      //
      // CODEGEN: This call is required by the ASP.NET Web Form Designer.
      //
      InitializeComponent();
      // InitializeComponent runs before base.OnInit so the Load and click handlers are attached
      // before those events fire.
      base.OnInit(e);
    }
		
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
			this.daBuild = new System.Data.SqlClient.SqlDataAdapter();
			this.sqlSelectCommand1 = new System.Data.SqlClient.SqlCommand();
			this.dbc = new System.Data.SqlClient.SqlConnection();
			this.sqlUpdateCommand1 = new System.Data.SqlClient.SqlCommand();
			this.dsBuildFiles = new BraroRia.ProjectTracking.SourceControl.ds.CurrentBuild();
			this.daCurrentBuildFiles = new System.Data.SqlClient.SqlDataAdapter();
			this.sqlSelectCommand2 = new System.Data.SqlClient.SqlCommand();
			this.cmdBuildInsert = new System.Data.SqlClient.SqlCommand();
			this.cmdBuildUpdate = new System.Data.SqlClient.SqlCommand();
			this.dsBuild = new BraroRia.ProjectTracking.SourceControl.ds.Build();
			this.daBuildDefaults = new System.Data.SqlClient.SqlDataAdapter();
			this.sqlSelectCommand4 = new System.Data.SqlClient.SqlCommand();
			this.daProject = new System.Data.SqlClient.SqlDataAdapter();
			this.sqlDeleteCommand1 = new System.Data.SqlClient.SqlCommand();
			this.sqlInsertCommand1 = new System.Data.SqlClient.SqlCommand();
			this.sqlCommand1 = new System.Data.SqlClient.SqlCommand();
			this.sqlCommand2 = new System.Data.SqlClient.SqlCommand();
			this.dsProject = new BraroRia.ProjectTracking.SourceControl.ds.dsProject();
			this.daBuildFiles = new System.Data.SqlClient.SqlDataAdapter();
			this.sqlSelectCommand3 = new System.Data.SqlClient.SqlCommand();
			( (System.ComponentModel.ISupportInitialize)( this.dsBuildFiles ) ).BeginInit();
			( (System.ComponentModel.ISupportInitialize)( this.dsBuild ) ).BeginInit();
			( (System.ComponentModel.ISupportInitialize)( this.dsProject ) ).BeginInit();
			this.btnOk.Click += new System.EventHandler( this.btnOk_Click );
			this.btnDone.Click += new System.EventHandler( this.btnDone_Click );
			this.btnShowFiles.Click += new System.EventHandler( this.btnShowFiles_Click );
			this.dgFiles.DataBinding += new System.EventHandler( this.dgFiles_DataBinding );
			this.daBuild.SelectCommand = this.sqlSelectCommand1;
			this.daBuild.TableMappings.AddRange( new System.Data.Common.DataTableMapping[] {
																																			 new System.Data.Common.DataTableMapping( "Table", "sp_scBuildGet", new System.Data.Common.DataColumnMapping[] {
																																																																																															new System.Data.Common.DataColumnMapping( "IdBuild", "IdBuild" ),
																																																																																															new System.Data.Common.DataColumnMapping( "ProjectId", "ProjectId" ),
																																																																																															new System.Data.Common.DataColumnMapping( "Name", "Name" ),
																																																																																															new System.Data.Common.DataColumnMapping( "Description", "Description" ),
																																																																																															new System.Data.Common.DataColumnMapping( "Timestamp", "Timestamp" ),
																																																																																															new System.Data.Common.DataColumnMapping( "BuildCommand", "BuildCommand" ),
																																																																																															new System.Data.Common.DataColumnMapping( "BuildFolder", "BuildFolder" ),
																																																																																															new System.Data.Common.DataColumnMapping( "BuildStatus", "BuildStatus" ),
																																																																																															new System.Data.Common.DataColumnMapping( "ClearBuildFolder", "ClearBuildFolder" ),
																																																																																															new System.Data.Common.DataColumnMapping( "BuildStatusDescription", "BuildStatusDescription" ),
																																																																																															new System.Data.Common.DataColumnMapping( "BuildFilesCount", "BuildFilesCount" ),
																																																																																															new System.Data.Common.DataColumnMapping( "BuildFilesSize", "BuildFilesSize" ),
																																																																																															new System.Data.Common.DataColumnMapping( "BuildFilesCompressedSize", "BuildFilesCompressedSize" ),
																																																																																															new System.Data.Common.DataColumnMapping( "TotalFilesCount", "TotalFilesCount" ),
																																																																																															new System.Data.Common.DataColumnMapping( "TotalFilesSize", "TotalFilesSize" ),
																																																																																															new System.Data.Common.DataColumnMapping( "TotalFilesCompressedSize", "TotalFilesCompressedSize" )} )} );
			this.daBuild.UpdateCommand = this.sqlUpdateCommand1;
			// 
			// sqlSelectCommand1
			// 
			this.sqlSelectCommand1.CommandText = "[sp_scBuildGet]";
			this.sqlSelectCommand1.CommandType = System.Data.CommandType.StoredProcedure;
			this.sqlSelectCommand1.Connection = this.dbc;
			this.sqlSelectCommand1.Parameters.Add( new System.Data.SqlClient.SqlParameter( "@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ( (System.Byte)( 0 ) ), ( (System.Byte)( 0 ) ), "", System.Data.DataRowVersion.Current, null ) );
			this.sqlSelectCommand1.Parameters.Add( new System.Data.SqlClient.SqlParameter( "@BuildId", System.Data.SqlDbType.Int, 4 ) );
			// 
			// dbc
			// 
			this.dbc.ConnectionString = ((string)(new System.Configuration.AppSettingsReader().GetValue("ConnectionString", typeof(string))));
			// 
			// sqlUpdateCommand1
			// 
			this.sqlUpdateCommand1.CommandText = "[sp_scBuildUpdate]";
			this.sqlUpdateCommand1.CommandType = System.Data.CommandType.StoredProcedure;
			this.sqlUpdateCommand1.Parameters.Add( new System.Data.SqlClient.SqlParameter( "@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ( (System.Byte)( 0 ) ), ( (System.Byte)( 0 ) ), "", System.Data.DataRowVersion.Current, null ) );
			this.sqlUpdateCommand1.Parameters.Add( new System.Data.SqlClient.SqlParameter( "@BuildId", System.Data.SqlDbType.Int, 4 ) );
			this.sqlUpdateCommand1.Parameters.Add( new System.Data.SqlClient.SqlParameter( "@Name", System.Data.SqlDbType.NVarChar, 30 ) );
			this.sqlUpdateCommand1.Parameters.Add( new System.Data.SqlClient.SqlParameter( "@Description", System.Data.SqlDbType.NVarChar, 300 ) );
			this.sqlUpdateCommand1.Parameters.Add( new System.Data.SqlClient.SqlParameter( "@BuildCommand", System.Data.SqlDbType.NVarChar, 256 ) );
			this.sqlUpdateCommand1.Parameters.Add( new System.Data.SqlClient.SqlParameter( "@BuildFolder", System.Data.SqlDbType.NVarChar, 300 ) );
			this.sqlUpdateCommand1.Parameters.Add( new System.Data.SqlClient.SqlParameter( "@BuildStatus", System.Data.SqlDbType.SmallInt, 4 ) );
			this.sqlUpdateCommand1.Parameters.Add( new System.Data.SqlClient.SqlParameter( "@ClearBuildFolder", System.Data.SqlDbType.Bit, 1 ) );
			// 
			// dsBuildFiles
			// 
			this.dsBuildFiles.DataSetName = "CurrentBuild";
			this.dsBuildFiles.Locale = new System.Globalization.CultureInfo( "en-US" );
			// 
			// daCurrentBuildFiles
			// 
			this.daCurrentBuildFiles.SelectCommand = this.sqlSelectCommand2;
			this.daCurrentBuildFiles.TableMappings.AddRange( new System.Data.Common.DataTableMapping[] {
																																																	new System.Data.Common.DataTableMapping( "Table", "sp_scGetCurrentBuild", new System.Data.Common.DataColumnMapping[] {
																																																																																																			 new System.Data.Common.DataColumnMapping( "IdRevision", "IdRevision" ),
																																																																																																			 new System.Data.Common.DataColumnMapping( "File Name", "File Name" ),
																																																																																																			 new System.Data.Common.DataColumnMapping( "Modified On", "Modified On" ),
																																																																																																			 new System.Data.Common.DataColumnMapping( "File Size", "File Size" ),
																																																																																																			 new System.Data.Common.DataColumnMapping( "MD5Sum", "MD5Sum" )} )} );
			// 
			// sqlSelectCommand2
			// 
			this.sqlSelectCommand2.CommandText = "[sp_scGetCurrentBuild]";
			this.sqlSelectCommand2.CommandType = System.Data.CommandType.StoredProcedure;
			this.sqlSelectCommand2.Connection = this.dbc;
			this.sqlSelectCommand2.Parameters.Add( new System.Data.SqlClient.SqlParameter( "@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ( (System.Byte)( 0 ) ), ( (System.Byte)( 0 ) ), "", System.Data.DataRowVersion.Current, null ) );
			this.sqlSelectCommand2.Parameters.Add( new System.Data.SqlClient.SqlParameter( "@ProjectId", System.Data.SqlDbType.Int, 4 ) );
			// 
			// cmdBuildInsert
			// 
			this.cmdBuildInsert.CommandText = "[sp_scBuildInsert]";
			this.cmdBuildInsert.CommandType = System.Data.CommandType.StoredProcedure;
			this.cmdBuildInsert.Connection = this.dbc;
			this.cmdBuildInsert.Parameters.Add( new System.Data.SqlClient.SqlParameter( "@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ( (System.Byte)( 0 ) ), ( (System.Byte)( 0 ) ), "", System.Data.DataRowVersion.Current, null ) );
			this.cmdBuildInsert.Parameters.Add( new System.Data.SqlClient.SqlParameter( "@ProjectId", System.Data.SqlDbType.Int, 4 ) );
			this.cmdBuildInsert.Parameters.Add( new System.Data.SqlClient.SqlParameter( "@Name", System.Data.SqlDbType.NVarChar, 30 ) );
			this.cmdBuildInsert.Parameters.Add( new System.Data.SqlClient.SqlParameter( "@Description", System.Data.SqlDbType.NVarChar, 300 ) );
			this.cmdBuildInsert.Parameters.Add( new System.Data.SqlClient.SqlParameter( "@BuildCommand", System.Data.SqlDbType.NVarChar, 256 ) );
			this.cmdBuildInsert.Parameters.Add( new System.Data.SqlClient.SqlParameter( "@BuildFolder", System.Data.SqlDbType.NVarChar, 300 ) );
			this.cmdBuildInsert.Parameters.Add( new System.Data.SqlClient.SqlParameter( "@ClearBuildFolder", System.Data.SqlDbType.Bit, 1 ) );
			// 
			// cmdBuildUpdate
			// 
			this.cmdBuildUpdate.CommandText = "[sp_scBuildUpdate]";
			this.cmdBuildUpdate.CommandType = System.Data.CommandType.StoredProcedure;
			this.cmdBuildUpdate.Connection = this.dbc;
			this.cmdBuildUpdate.Parameters.Add( new System.Data.SqlClient.SqlParameter( "@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ( (System.Byte)( 0 ) ), ( (System.Byte)( 0 ) ), "", System.Data.DataRowVersion.Current, null ) );
			this.cmdBuildUpdate.Parameters.Add( new System.Data.SqlClient.SqlParameter( "@BuildId", System.Data.SqlDbType.Int, 4 ) );
			this.cmdBuildUpdate.Parameters.Add( new System.Data.SqlClient.SqlParameter( "@Name", System.Data.SqlDbType.NVarChar, 30 ) );
			this.cmdBuildUpdate.Parameters.Add( new System.Data.SqlClient.SqlParameter( "@Description", System.Data.SqlDbType.NVarChar, 300 ) );
			this.cmdBuildUpdate.Parameters.Add( new System.Data.SqlClient.SqlParameter( "@BuildCommand", System.Data.SqlDbType.NVarChar, 256 ) );
			this.cmdBuildUpdate.Parameters.Add( new System.Data.SqlClient.SqlParameter( "@BuildFolder", System.Data.SqlDbType.NVarChar, 300 ) );
			this.cmdBuildUpdate.Parameters.Add( new System.Data.SqlClient.SqlParameter( "@BuildStatus", System.Data.SqlDbType.SmallInt, 4 ) );
			this.cmdBuildUpdate.Parameters.Add( new System.Data.SqlClient.SqlParameter( "@ClearBuildFolder", System.Data.SqlDbType.Bit, 1 ) );
			// 
			// dsBuild
			// 
			this.dsBuild.DataSetName = "Build";
			this.dsBuild.Locale = new System.Globalization.CultureInfo( "en-US" );
			// 
			// sqlSelectCommand4
			// 
			this.sqlSelectCommand4.CommandText = "[sp_scBuildGetDefaults]";
			this.sqlSelectCommand4.CommandType = System.Data.CommandType.StoredProcedure;
			this.sqlSelectCommand4.Connection = this.dbc;
			this.sqlSelectCommand4.Parameters.Add( new System.Data.SqlClient.SqlParameter( "@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ( (System.Byte)( 0 ) ), ( (System.Byte)( 0 ) ), "", System.Data.DataRowVersion.Current, null ) );
			this.sqlSelectCommand4.Parameters.Add( new System.Data.SqlClient.SqlParameter( "@ProjectId", System.Data.SqlDbType.Int, 4 ) );
			// 
			// daBuildDefaults
			// 
			this.daBuildDefaults.SelectCommand = this.sqlSelectCommand4;
			this.daBuildDefaults.TableMappings.AddRange( new System.Data.Common.DataTableMapping[] {
																																															 new System.Data.Common.DataTableMapping( "Table", "sp_scBuildGet", new System.Data.Common.DataColumnMapping[] {
																																																																																																	new System.Data.Common.DataColumnMapping( "IdBuild", "IdBuild" ),
																																																																																																	new System.Data.Common.DataColumnMapping( "ProjectId", "ProjectId" ),
																																																																																																	new System.Data.Common.DataColumnMapping( "Name", "Name" ),
																																																																																																	new System.Data.Common.DataColumnMapping( "Description", "Description" ),
																																																																																																	new System.Data.Common.DataColumnMapping( "Timestamp", "Timestamp" ),
																																																																																																	new System.Data.Common.DataColumnMapping( "BuildCommand", "BuildCommand" ),
																																																																																																	new System.Data.Common.DataColumnMapping( "BuildFolder", "BuildFolder" ),
																																																																																																	new System.Data.Common.DataColumnMapping( "BuildStatus", "BuildStatus" ),
																																																																																																	new System.Data.Common.DataColumnMapping( "ClearBuildFolder", "ClearBuildFolder" ),
																																																																																																	new System.Data.Common.DataColumnMapping( "BuildStatusDescription", "BuildStatusDescription" ),
																																																																																																	new System.Data.Common.DataColumnMapping( "BuildFilesCount", "BuildFilesCount" ),
																																																																																																	new System.Data.Common.DataColumnMapping( "BuildFilesSize", "BuildFilesSize" ),
																																																																																																	new System.Data.Common.DataColumnMapping( "BuildFilesCompressedSize", "BuildFilesCompressedSize" ),
																																																																																																	new System.Data.Common.DataColumnMapping( "TotalFilesCount", "TotalFilesCount" ),
																																																																																																	new System.Data.Common.DataColumnMapping( "TotalFilesSize", "TotalFilesSize" ),
																																																																																																	new System.Data.Common.DataColumnMapping( "TotalFilesCompressedSize", "TotalFilesCompressedSize" )} )} );
			// 
			// daProject
			// 
			this.daProject.DeleteCommand = this.sqlDeleteCommand1;
			this.daProject.InsertCommand = this.sqlInsertCommand1;
			this.daProject.SelectCommand = this.sqlCommand1;
			this.daProject.TableMappings.AddRange( new System.Data.Common.DataTableMapping[] {
																																												 new System.Data.Common.DataTableMapping( "Table", "sp_scProjectGetAll", new System.Data.Common.DataColumnMapping[] {
																																																																																																	new System.Data.Common.DataColumnMapping( "IdProject", "IdProject" ),
																																																																																																	new System.Data.Common.DataColumnMapping( "Name", "Name" ),
																																																																																																	new System.Data.Common.DataColumnMapping( "Description", "Description" ),
																																																																																																	new System.Data.Common.DataColumnMapping( "CreatedBy", "CreatedBy" ),
																																																																																																	new System.Data.Common.DataColumnMapping( "CreatedOn", "CreatedOn" ),
																																																																																																	new System.Data.Common.DataColumnMapping( "Active", "Active" ),
																																																																																																	new System.Data.Common.DataColumnMapping( "RightId", "RightId" ),
																																																																																																	new System.Data.Common.DataColumnMapping( "RootPath", "RootPath" ),
																																																																																																	new System.Data.Common.DataColumnMapping( "UserId", "UserId" )} )} );
			this.daProject.UpdateCommand = this.sqlCommand2;
			// 
			// sqlDeleteCommand1
			// 
			this.sqlDeleteCommand1.CommandText = "[sp_scProjectDelete]";
			this.sqlDeleteCommand1.CommandType = System.Data.CommandType.StoredProcedure;
			this.sqlDeleteCommand1.Connection = this.dbc;
			this.sqlDeleteCommand1.Parameters.Add( new System.Data.SqlClient.SqlParameter( "@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ( (System.Byte)( 0 ) ), ( (System.Byte)( 0 ) ), "", System.Data.DataRowVersion.Current, null ) );
			this.sqlDeleteCommand1.Parameters.Add( new System.Data.SqlClient.SqlParameter( "@IdProject", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.Input, false, ( (System.Byte)( 0 ) ), ( (System.Byte)( 0 ) ), "IdProject", System.Data.DataRowVersion.Original, null ) );
			this.sqlDeleteCommand1.Parameters.Add( new System.Data.SqlClient.SqlParameter( "@DeleteCommonProject", System.Data.SqlDbType.Bit, 1, System.Data.ParameterDirection.Input, false, ( (System.Byte)( 0 ) ), ( (System.Byte)( 0 ) ), "", System.Data.DataRowVersion.Original, null ) );
			// 
			// sqlInsertCommand1
			// 
			this.sqlInsertCommand1.CommandText = "[sp_scProjectInsert]";
			this.sqlInsertCommand1.CommandType = System.Data.CommandType.StoredProcedure;
			this.sqlInsertCommand1.Connection = this.dbc;
			this.sqlInsertCommand1.Parameters.Add( new System.Data.SqlClient.SqlParameter( "@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ( (System.Byte)( 0 ) ), ( (System.Byte)( 0 ) ), "", System.Data.DataRowVersion.Current, null ) );
			this.sqlInsertCommand1.Parameters.Add( new System.Data.SqlClient.SqlParameter( "@Name", System.Data.SqlDbType.NVarChar, 50, "Name" ) );
			this.sqlInsertCommand1.Parameters.Add( new System.Data.SqlClient.SqlParameter( "@Description", System.Data.SqlDbType.NVarChar, 1073741823, "Description" ) );
			this.sqlInsertCommand1.Parameters.Add( new System.Data.SqlClient.SqlParameter( "@CreatedBy", System.Data.SqlDbType.Int, 4, "CreatedBy" ) );
			this.sqlInsertCommand1.Parameters.Add( new System.Data.SqlClient.SqlParameter( "@Active", System.Data.SqlDbType.Bit, 1, "Active" ) );
			// 
			// sqlCommand1
			// 
			this.sqlCommand1.CommandText = "[sp_scProjectGet]";
			this.sqlCommand1.CommandType = System.Data.CommandType.StoredProcedure;
			this.sqlCommand1.Connection = this.dbc;
			this.sqlCommand1.Parameters.Add( new System.Data.SqlClient.SqlParameter( "@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ( (System.Byte)( 0 ) ), ( (System.Byte)( 0 ) ), "", System.Data.DataRowVersion.Current, null ) );
			this.sqlCommand1.Parameters.Add( new System.Data.SqlClient.SqlParameter( "@IdProject", System.Data.SqlDbType.Int, 4 ) );
			this.sqlCommand1.Parameters.Add( new System.Data.SqlClient.SqlParameter( "@UserId", System.Data.SqlDbType.Int, 4 ) );
			// 
			// sqlCommand2
			// 
			this.sqlCommand2.CommandText = "[sp_scProjectUpdate]";
			this.sqlCommand2.CommandType = System.Data.CommandType.StoredProcedure;
			this.sqlCommand2.Connection = this.dbc;
			this.sqlCommand2.Parameters.Add( new System.Data.SqlClient.SqlParameter( "@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ( (System.Byte)( 0 ) ), ( (System.Byte)( 0 ) ), "", System.Data.DataRowVersion.Current, null ) );
			this.sqlCommand2.Parameters.Add( new System.Data.SqlClient.SqlParameter( "@IdProject", System.Data.SqlDbType.Int, 4, "IdProject" ) );
			this.sqlCommand2.Parameters.Add( new System.Data.SqlClient.SqlParameter( "@Name", System.Data.SqlDbType.NVarChar, 50, "Name" ) );
			this.sqlCommand2.Parameters.Add( new System.Data.SqlClient.SqlParameter( "@Description", System.Data.SqlDbType.NVarChar, 1073741823, "Description" ) );
			this.sqlCommand2.Parameters.Add( new System.Data.SqlClient.SqlParameter( "@Active", System.Data.SqlDbType.Bit, 1, "Active" ) );
			this.sqlCommand2.UpdatedRowSource = System.Data.UpdateRowSource.FirstReturnedRecord;
			// 
			// dsProject
			// 
			this.dsProject.DataSetName = "dsProject";
			this.dsProject.Locale = new System.Globalization.CultureInfo( "en-US" );
			// 
			// daBuildFiles
			// 
			this.daBuildFiles.SelectCommand = this.sqlSelectCommand3;
			this.daBuildFiles.TableMappings.AddRange( new System.Data.Common.DataTableMapping[] {
																																														 new System.Data.Common.DataTableMapping( "Table1", "Table1", new System.Data.Common.DataColumnMapping[] {
																																																																																																			 new System.Data.Common.DataColumnMapping( "IdRevision", "IdRevision" ),
																																																																																																			 new System.Data.Common.DataColumnMapping( "File Name", "File Name" ),
																																																																																																			 new System.Data.Common.DataColumnMapping( "Modified On", "Modified On" ),
																																																																																																			 new System.Data.Common.DataColumnMapping( "File Size", "File Size" ),
																																																																																																			 new System.Data.Common.DataColumnMapping( "MD5Sum", "MD5Sum" )} ),
																																														 new System.Data.Common.DataTableMapping( "Table", "sp_scGetCurrentBuild", new System.Data.Common.DataColumnMapping[] {
																																																																																																	 new System.Data.Common.DataColumnMapping( "IdRevision", "IdRevision" ),
																																																																																																	 new System.Data.Common.DataColumnMapping( "File Name", "File Name" ),
																																																																																																	 new System.Data.Common.DataColumnMapping( "Modified On", "Modified On" ),
																																																																																																	 new System.Data.Common.DataColumnMapping( "File Size", "File Size" ),
																																																																																																	 new System.Data.Common.DataColumnMapping( "MD5Sum", "MD5Sum" )} )} );
			// 
			// sqlSelectCommand3
			// 
			this.sqlSelectCommand3.CommandText = "[sp_scGetBuild]";
			this.sqlSelectCommand3.CommandType = System.Data.CommandType.StoredProcedure;
			this.sqlSelectCommand3.Connection = this.dbc;
			this.sqlSelectCommand3.Parameters.Add( new System.Data.SqlClient.SqlParameter( "@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ( (System.Byte)( 0 ) ), ( (System.Byte)( 0 ) ), "", System.Data.DataRowVersion.Current, null ) );
			this.sqlSelectCommand3.Parameters.Add( new System.Data.SqlClient.SqlParameter( "@UserId", System.Data.SqlDbType.Int, 4 ) );
			this.sqlSelectCommand3.Parameters.Add( new System.Data.SqlClient.SqlParameter( "@BuildId", System.Data.SqlDbType.Int, 4 ) );
			this.sqlSelectCommand3.Parameters.Add( new System.Data.SqlClient.SqlParameter( "@RelativePath", System.Data.SqlDbType.Bit, 1 ) );
			this.Load += new System.EventHandler( this.Page_Load );
			( (System.ComponentModel.ISupportInitialize)( this.dsBuildFiles ) ).EndInit();
			( (System.ComponentModel.ISupportInitialize)( this.dsBuild ) ).EndInit();
			( (System.ComponentModel.ISupportInitialize)( this.dsProject ) ).EndInit();

		}
    #endregion

    #region Page Events
    /// <summary>
    /// Checks the stored license and the active-user count, and redirects to the license page when
    /// either fails. It then inserts or updates the build and returns to the previous page.
    /// </summary>
    private void btnOk_Click( object sender, System.EventArgs e )
    {
      // License checking...
      {
        bool bLicenseOk = false;

        int iLicenseType = 0, iNumberOfLicenses = 0;
        string sLicensee_FirstName = "", sLicensee_LastName = "", sLicensee_CompanyName = "";
        string sLicenseKey = "";

        SqlConnection objConn = Utility.GetSqlConnection();
        try
        {
          objConn.Open();
          SqlCommand cmd = objConn.CreateCommand();
          cmd.CommandType = System.Data.CommandType.Text;
          // Reads the six license properties as one row, each cast to the type and width the
          // signed record uses.
          cmd.CommandText = "select cast (dbo.fn_scGetAppProperty( 'License', 'LicenseType' ) as int) as LicenseType," +
            "cast (dbo.fn_scGetAppProperty( 'License', 'NumberOfLicenses' ) as int) as NumberOfLicenses," +
            "cast (dbo.fn_scGetAppProperty( 'License', 'FirstName' ) as nvarchar(16)) as FirstName," +
            "cast (dbo.fn_scGetAppProperty( 'License', 'LastName' ) as nvarchar(16)) as LastName," +
            "cast (dbo.fn_scGetAppProperty( 'License', 'CompanyName' ) as nvarchar(32)) as CompanyName," +
            "cast (dbo.fn_scGetAppProperty( 'License', 'LicenseKey' ) as varchar(172)) as LicenseKey";

          SqlDataReader r = cmd.ExecuteReader();
          try
          {
            // If no row comes back, the initial values stay, and license type 0 passes without a
            // signature.
            if ( r.Read() )
            {
              iLicenseType = ( int ) r[ "LicenseType" ];

              iNumberOfLicenses = ( int ) r[ "NumberOfLicenses" ];

              // Names are upper-cased before they go into the signed record, so their case in
              // storage does not affect the check.
              sLicensee_FirstName = ( ( string ) r[ "FirstName" ] ).ToUpper();

              sLicensee_LastName = ( ( string ) r[ "LastName" ] ).ToUpper();

              sLicensee_CompanyName = ( ( string ) r[ "CompanyName" ] ).ToUpper();

              sLicenseKey = ( string ) r[ "LicenseKey" ];
            }
          }
          finally
          {
            r.Close();
          }

          if ( iLicenseType == 0 )
          {
            bLicenseOk = true;
          }
          else
          {
            // Record layout is 1 type char, 4 count chars, 16 first-name, 16 last-name and 32
            // company chars, 69 in all. Longer values are cut and shorter ones are padded with
            // spaces.
            char[] arrLicensee = new char[ 4 + 16 + 16 + 32 + 1 ];

            // Writes the count as two hex bytes, low byte first, each right-aligned in width 2.
            // Example: 300 is 0x012C, so 0x2C gives "2C" and 0x01 gives " 1", making "2C 1".
            string sNumberOfLicenses = string.Format( "{0,2:X}{1,2:X}",
              ( iNumberOfLicenses & 0xFF ),
              ( ( iNumberOfLicenses >> 8 ) & 0xFF ) );

            int i = 0;
            // Slot 0 is '1' only for license type 1 and '0' for any other non-zero type. The loops
            // below reset i and use fixed offsets.
            arrLicensee[ i++ ] = ( iLicenseType == 1 ) ? '1' : '0';

            for ( i = 0; i < 4; i++ )
              arrLicensee[ 1 + i ] = ( i < sNumberOfLicenses.Length ) ? sNumberOfLicenses[ i ] : ' ';

            for ( i = 0; i < 16; i++ )
              arrLicensee[ 1 + 4 + i ] = ( i < sLicensee_FirstName.Length ) ? sLicensee_FirstName[ i ] : ' ';

            for ( i = 0; i < 16; i++ )
              arrLicensee[ 1 + 4 + 16 + i ] = ( i < sLicensee_LastName.Length ) ? sLicensee_LastName[ i ] : ' ';

            for ( i = 0; i < 32; i++ )
              arrLicensee[ 1 + 4 + 16 + 16 + i ] = ( i < sLicensee_CompanyName.Length ) ? sLicensee_CompanyName[ i ] : ' ';

            // The embedded public key checks that the stored key is an RSA signature over the MD5
            // hash of the record's ASCII bytes.
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
            rsa.FromXmlString( "<RSAKeyValue><Modulus>s043XRZP9O8QL0p89sq0hrWl+FDuaRoTR79ZqhIycnVnvTQacNPCktejX4EQ0WOuRolyOpbHcAY6jgzTbOiOFAnfR5lCzZAuLM7IUQsPc/DdofvBvBk49gmu0mFEkwO3z2O6UDYvtr+MnFUKompqP9W40jC94r0EAvl/9i4Fjf8=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>" );

            bLicenseOk = rsa.VerifyData( Encoding.ASCII.GetBytes( arrLicensee ),
              new MD5CryptoServiceProvider(),
              Convert.FromBase64String( sLicenseKey ) );
          }

          if ( !bLicenseOk )
          {
            Response.Redirect( "~/Authentication/Common/License.aspx" );
          }

          // Deletes expired sessions first, then counts users: active sessions for types 0 and 1,
          // or every user in vw_ctUser for other types.
          cmd = objConn.CreateCommand();
          cmd.CommandType = System.Data.CommandType.Text;
          cmd.CommandText =
            string.Format( "delete from ctActiveUsers where TimeStamp < @ExpiryTime; select count(*) from {0}",
            ( ( iLicenseType == 0 ) || ( iLicenseType == 1 ) ) ? "ctActiveUsers" : "vw_ctUser" );
          // ExpiryTime is in minutes, and the leading '-' makes AddMinutes go back. Example: 20
          // gives a cutoff 20 minutes before now.
          cmd.Parameters.Add( "@ExpiryTime", SqlDbType.DateTime ).Value =
            System.DateTime.Now.AddMinutes( double.Parse( "-" + ConfigurationSettings.AppSettings[ "ExpiryTime" ] ) );

          int iActualNumberOfUsers = ( int ) cmd.ExecuteScalar();
          // Compares the count with the stored NumberOfLicenses. Example: 5 licenses and 6 counted
          // users redirect.
          if ( iActualNumberOfUsers > iNumberOfLicenses )
          {
            Response.Redirect( "~/Authentication/Common/License.aspx" );
          }
        }
        catch ( Exception exc )
        {
          // The message is stored in the label, and execution continues to the save below.
          lblError.Text = exc.Message;
        }
        finally
        {
          objConn.Close();
        }
      }

      lblError.Visible = false;
      try
      {
        // BuildId decides the operation: -1 inserts and anything else updates.
        if ( BuildId == -1 )
          OnNew();
        else
          OnUpdate();

        NavigateBack();
      }
      catch ( Exception excp )
      {
        // Resetting to -1 drops any id OnNew assigned, so BuildId again comes from the query
        // string.
        BuildId = -1;
        lblError.Text = excp.Message;
        lblError.Visible = true;
      }
    }
    /// <summary>
    /// Inserts a build for SourceControl.CurrentProject from the form fields. The procedure's
    /// return value is taken as the new id, and any value below 1 becomes an exception. The
    /// connection closes in finally whether or not the insert succeeds.
    /// </summary>
    private void OnNew()
    {
      lblError.Visible = false;

      dbc.Open();
      try
      {
        cmdBuildInsert.Parameters[ "@ProjectId" ].Value = SourceControl.CurrentProject;
        cmdBuildInsert.Parameters[ "@Name" ].Value = tbName.Text;
        cmdBuildInsert.Parameters[ "@Description" ].Value = tbDescription.Text;
        cmdBuildInsert.Parameters[ "@BuildCommand" ].Value = tbBuildCommand.Text;
        cmdBuildInsert.Parameters[ "@BuildFolder" ].Value = tbBuildFolder.Value;
        cmdBuildInsert.Parameters[ "@ClearBuildFolder" ].Value = chkClearFolder.Checked;

        cmdBuildInsert.ExecuteNonQuery();

        BuildId = ( int ) cmdBuildInsert.Parameters[ "@RETURN_VALUE" ].Value;

        if ( BuildId < 1 )
        {
          throw new System.Exception( "Couldn't create build, because of an internal database error." );
        }
      }
      finally
      {
        dbc.Close();
      }
    }
    /// <summary>
    /// Updates the build named by BuildId from the form fields. Unlike the insert, here a return
    /// value of 0 means success and any other value raises an exception.
    /// </summary>
    private void OnUpdate()
    {
      dbc.Open();
      try
      {
        cmdBuildUpdate.Parameters[ "@BuildId" ].Value = BuildId;
        cmdBuildUpdate.Parameters[ "@Name" ].Value = tbName.Text;
        cmdBuildUpdate.Parameters[ "@Description" ].Value = tbDescription.Text;
        cmdBuildUpdate.Parameters[ "@BuildCommand" ].Value = tbBuildCommand.Text;
        cmdBuildUpdate.Parameters[ "@BuildFolder" ].Value = tbBuildFolder.Value;
        cmdBuildUpdate.Parameters[ "@ClearBuildFolder" ].Value = chkClearFolder.Checked;

        cmdBuildUpdate.ExecuteNonQuery();

        // BuildId takes the return code, so after a successful update it holds 0.
        BuildId = ( int ) cmdBuildUpdate.Parameters[ "@RETURN_VALUE" ].Value;

        if ( BuildId != 0 )
        {
          throw new System.Exception( "Couldn't update build, because of an internal database error." );
        }
      }
      finally
      {
        dbc.Close();
      }
    }

    /// <summary>
    /// Shows the grid once. DataBind on the grid raises dgFiles_DataBinding, which fetches rows
    /// only while the grid is visible.
    /// </summary>
    private void btnShowFiles_Click( object sender, System.EventArgs e )
    {
      btnShowFiles.Visible = false;

      lblFiles.Visible = dgFiles.Visible = true;

      dgFiles.DataBind();
    }

    private void btnDone_Click( object sender, System.EventArgs e )
    {
      // Goes to the build's own page when an id is known, otherwise back.
      if ( BuildId != -1 )
        Response.Redirect( "Build.aspx?ProjectId=" + ProjectId.ToString() + "&BuildId=" + BuildId );
      else
        NavigateBack();
    }
    #endregion

    #region Data Events
    /// <summary>
    /// Runs from the page's DataBind on first load. Edit mode loads the build by id, and create
    /// mode loads project defaults. Both adapters map their result into the same sp_scBuildGet
    /// table, so the form bindings work in either mode. The project row is loaded by the
    /// query-string ProjectId.
    /// </summary>
    protected override void OnDataBinding( System.EventArgs e )
    {
      if ( BuildId != -1 )
      {
        daBuild.SelectCommand.Parameters[ "@BuildId" ].Value = BuildId;
        daBuild.Fill( dsBuild );
      }
      else
      {
        daBuildDefaults.SelectCommand.Parameters[ "@ProjectId" ].Value = SourceControl.CurrentProject;
        daBuildDefaults.Fill( dsBuild );
      }

      daProject.SelectCommand.Parameters[ "@IdProject" ].Value = ProjectId;
      daProject.Fill( dsProject );
    }

    /// <summary>
    /// Create mode lists the project's current files through sp_scGetCurrentBuild, and edit mode
    /// lists the files recorded for the build through sp_scGetBuild. Both fill dsBuildFiles, and a
    /// hidden grid triggers no query.
    /// </summary>
    private void dgFiles_DataBinding( object sender, System.EventArgs e )
    {
      if ( dgFiles.Visible )
      {
        if ( BuildId == -1 )
        {
          daCurrentBuildFiles.SelectCommand.Parameters[ "@ProjectId" ].Value = SourceControl.CurrentProject;
          daCurrentBuildFiles.Fill( dsBuildFiles );
        }
        else
        {
          daBuildFiles.SelectCommand.Parameters[ "@BuildId" ].Value = BuildId;
          daBuildFiles.Fill( dsBuildFiles );
        }
      }
    }
    #endregion

  }
}
