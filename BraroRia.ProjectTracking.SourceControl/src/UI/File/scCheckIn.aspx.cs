/*
 * Lists the files the current user has checked out, so they can be checked in with a comment. The
 * files come from one of three sources, chosen by the request: a FolderId value, a FileList value,
 * or a file selection that SourceControl reads in blocks. Each source loads the same typed table,
 * and each grid row shows the user's root path for the current project. An empty list sends the
 * user back. The server check-in button stores the comment against the chosen task unless the
 * default task is chosen, then returns unless that insert failed.
 */
namespace BraroRia.ProjectTracking.SourceControl.UI.File
{
	using System;
	using System.Data;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Data.SqlClient;
	using BraroRia.ProjectTracking.SourceControl.Templates;

	public class CheckIn : scPage
	{
		protected System.Web.UI.WebControls.Label lblError;
		protected System.Web.UI.WebControls.Button btnCancel;
		/// <summary>
		/// Shared by the file list, project path and ad hoc commands. The tasks insert uses its own
		/// connection.
		/// </summary>
		protected System.Data.SqlClient.SqlConnection dbc;
		protected BraroRia.ProjectTracking.SourceControl.ds.dsFileList dsFileList;
		protected System.Data.SqlClient.SqlDataAdapter daFileList;
		protected System.Web.UI.HtmlControls.HtmlForm frmCheckIn;
		protected System.Web.UI.WebControls.TextBox tbComment;
		protected System.Web.UI.WebControls.Label Label2;
		protected System.Web.UI.WebControls.Label lblLocalFolderSrv;
		protected System.Web.UI.WebControls.DataGrid dgFiles;
		protected System.Data.SqlClient.SqlDataAdapter daUserProjectPath;
		protected System.Data.SqlClient.SqlCommand sqlInsertCommand2;
		protected System.Data.SqlClient.SqlCommand sqlCommand1;
		protected BraroRia.ProjectTracking.SourceControl.ds.dsUserProjectPath dsUserProjectPath;
		protected System.Web.UI.HtmlControls.HtmlInputButton btnOk;
		protected System.Web.UI.WebControls.Button btnCheckInSrv;
		protected System.Data.SqlClient.SqlCommand sqlSelectCommand2;
		protected TaskChooser TaskChooser1;

		protected override string GetPageName(){return "Check In File(s)";}
		protected override bool CompressPage() { return true; }

		private void Page_Load(object sender, System.EventArgs e)
		{
			if (!IsPostBack)
			{
				try
				{
					// DataBind throws when the request carries no usable source; the message is
					// shown in lblError.
					DataBind();
					// No checked-out files means there is nothing to check in, so the page leaves
					// at once.
					if (dgFiles.Items.Count == 0)
					{
						NavigateBack();
					}
				}
				catch (Exception ex)
				{
					lblError.Text = ex.Message;
					lblError.Visible = true;
				}
				finally
				{
					this.dbc.Close();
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
			base.OnInit(e);
		}
		
		/// <summary>
		///		Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			System.Configuration.AppSettingsReader configurationAppSettings = new System.Configuration.AppSettingsReader();
			this.dbc = new System.Data.SqlClient.SqlConnection();
			this.dsFileList = new BraroRia.ProjectTracking.SourceControl.ds.dsFileList();
			this.daFileList = new System.Data.SqlClient.SqlDataAdapter();
			this.sqlSelectCommand2 = new System.Data.SqlClient.SqlCommand();
			this.daUserProjectPath = new System.Data.SqlClient.SqlDataAdapter();
			this.sqlInsertCommand2 = new System.Data.SqlClient.SqlCommand();
			this.sqlCommand1 = new System.Data.SqlClient.SqlCommand();
			this.dsUserProjectPath = new BraroRia.ProjectTracking.SourceControl.ds.dsUserProjectPath();
			((System.ComponentModel.ISupportInitialize)(this.dsFileList)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dsUserProjectPath)).BeginInit();
			this.dgFiles.ItemDataBound += new System.Web.UI.WebControls.DataGridItemEventHandler(this.dgFiles_ItemDataBound);
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			this.btnCheckInSrv.Click += new System.EventHandler(this.btnCheckInSrv_Click);
			this.dbc.ConnectionString = ((string)(configurationAppSettings.GetValue("ConnectionString", typeof(string))));
			// 
			// dsFileList
			// 
			this.dsFileList.DataSetName = "dsFileList";
			this.dsFileList.Locale = new System.Globalization.CultureInfo("en-US");
			// 
			// daFileList
			// 
			this.daFileList.SelectCommand = this.sqlSelectCommand2;
			this.daFileList.TableMappings.AddRange(new System.Data.Common.DataTableMapping[] {
																								 new System.Data.Common.DataTableMapping("Table", "sp_scGetFileList", new System.Data.Common.DataColumnMapping[] {
																																														   new System.Data.Common.DataColumnMapping("IdFile", "IdFile"),
																																														   new System.Data.Common.DataColumnMapping("Relative Path", "Relative Path"),
																																														   new System.Data.Common.DataColumnMapping("Full Path", "Full Path"),
																																														   new System.Data.Common.DataColumnMapping("MD5", "MD5")})});
			// 
			// sqlSelectCommand2
			// 
			this.sqlSelectCommand2.CommandText = "[sp_scGetRecursiveCheckInList]";
			this.sqlSelectCommand2.CommandType = System.Data.CommandType.StoredProcedure;
			this.sqlSelectCommand2.Connection = this.dbc;
			this.sqlSelectCommand2.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			this.sqlSelectCommand2.Parameters.Add(new System.Data.SqlClient.SqlParameter("@UserId", System.Data.SqlDbType.Int, 4));
			this.sqlSelectCommand2.Parameters.Add(new System.Data.SqlClient.SqlParameter("@FolderId", System.Data.SqlDbType.Int, 4));
			// 
			// daUserProjectPath
			// 
			this.daUserProjectPath.InsertCommand = this.sqlInsertCommand2;
			this.daUserProjectPath.SelectCommand = this.sqlCommand1;
			this.daUserProjectPath.TableMappings.AddRange(new System.Data.Common.DataTableMapping[] {
																										new System.Data.Common.DataTableMapping("Table", "sp_scUserProjectPathGet", new System.Data.Common.DataColumnMapping[] {
																																																  new System.Data.Common.DataColumnMapping("UserId", "UserId"),
																																																  new System.Data.Common.DataColumnMapping("ProjectId", "ProjectId"),
																																																  new System.Data.Common.DataColumnMapping("RootPath", "RootPath")})});
			// 
			// sqlInsertCommand2
			// 
			this.sqlInsertCommand2.CommandText = "[sp_scUserProjectPathInsert]";
			this.sqlInsertCommand2.CommandType = System.Data.CommandType.StoredProcedure;
			this.sqlInsertCommand2.Connection = this.dbc;
			this.sqlInsertCommand2.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			this.sqlInsertCommand2.Parameters.Add(new System.Data.SqlClient.SqlParameter("@UserId", System.Data.SqlDbType.Int, 4, "UserId"));
			this.sqlInsertCommand2.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ProjectId", System.Data.SqlDbType.Int, 4, "ProjectId"));
			this.sqlInsertCommand2.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RootPath", System.Data.SqlDbType.VarChar, 200, "RootPath"));
			// 
			// sqlCommand1
			// 
			this.sqlCommand1.CommandText = "[sp_scUserProjectPathGet]";
			this.sqlCommand1.CommandType = System.Data.CommandType.StoredProcedure;
			this.sqlCommand1.Connection = this.dbc;
			this.sqlCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			this.sqlCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@UserId", System.Data.SqlDbType.Int, 4));
			this.sqlCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ProjectId", System.Data.SqlDbType.Int, 4));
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

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			this.NavigateBack();
		}
		
		/// <summary>
		/// Overloads DataBind Method
		/// Query to retrieve either current selected files on client or folder
		/// and their children depending on the incoming values, FileList and FolderId
		/// </summary>
		public override void DataBind()
		{
			// If FolderId is not null, then database retrieves all files
			// and files in folder and children folders which are checked-out at the moment.
			if (Request["FolderId"] != null)
			{
				// FolderId wins over FileList, which wins over the stored selection. Only the
				// first source present is used.
				daFileList.SelectCommand.Parameters["@UserId"].Value=this.SourceControl.CurrentUser.UserId;
				daFileList.SelectCommand.Parameters["@FolderId"].Value=Convert.ToInt32(Request["FolderId"]);
				// The table mapping sends this result into sp_scGetFileList, the same table the
				// other two branches fill by name.
				daFileList.Fill(dsFileList);
			}
			// If FileList is not empty, then the database represents identifiers of files
			// it wants details on.  "Select's" all checked-out files currently on Directory.
			else if (Request["FileList"] != null)
			{
				// Empties the dataset first, so rows from an earlier bind on this page instance
				// are not repeated.
				dsFileList.Clear();
				
				SqlCommand cmd=dbc.CreateCommand();
				cmd.CommandType=CommandType.StoredProcedure;
				cmd.CommandText="sp_scGetFileList";
				cmd.Parameters.Add("@UserId", this.SourceControl.CurrentUser.UserId);
				cmd.Parameters.Add("@FileList", Request["FileList"]);
				// The filter is passed as text, and the procedure applies it to limit rows to
				// status OUT, owned by the current user, with a null fld.MasterId.
				cmd.Parameters.Add("@Condition", "FileStatusId IN (SELECT " +
					"IdFileStatus FROM scFileStatus WHERE Code='OUT') AND " +
					"(CurrentOwner=" +this.SourceControl.CurrentUser.UserId +") AND fld.MasterId is null");
				
				SqlDataAdapter localAdapter=new SqlDataAdapter(cmd);
				localAdapter.Fill(dsFileList, "sp_scGetFileList");
			}
			else if (this.SourceControl.SelectedFilesReadInit())
			{
				string fileIdList="";
				dsFileList.Clear();
				// Each call puts the next block of ids in fileIdList and returns false when none
				// remain. Every block runs its own query and adds its rows to the same table.
				while (this.SourceControl.SelectedFilesReadBlock(ref fileIdList))
				{
					SqlCommand cmd=dbc.CreateCommand();
					cmd.CommandType=CommandType.StoredProcedure;
					cmd.CommandText="sp_scGetFileList";
					cmd.Parameters.Add("@UserId", this.SourceControl.CurrentUser.UserId);
					cmd.Parameters.Add("@FileList", fileIdList);
					cmd.Parameters.Add("@Condition", "FileStatusId IN (SELECT " +
						"IdFileStatus FROM scFileStatus WHERE Code='OUT') AND " +
						"(CurrentOwner=" +this.SourceControl.CurrentUser.UserId +") AND fld.MasterId is null");

					SqlDataAdapter localAdapter=new SqlDataAdapter(cmd);
					localAdapter.Fill(dsFileList, "sp_scGetFileList");
				}
			}
			else
			{
				// Reached when none of the three sources is present; Page_Load catches it.
				throw new Exception("Page received no parameter.");
			}
			// Binds the grid after the table is filled, which raises dgFiles_ItemDataBound for
			// each row.
			base.DataBind();
		}

		private void dgFiles_ItemDataBound(object sender, System.Web.UI.WebControls.DataGridItemEventArgs e)
		{
			if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
			{
				daUserProjectPath.SelectCommand.Parameters["@UserId"].Value=this.SourceControl.CurrentUser.UserId;
				// The query uses only the user and current project, so every row gets the root
				// path from row 0.
				daUserProjectPath.SelectCommand.Parameters["@ProjectId"].Value=this.SourceControl.CurrentProject;
				daUserProjectPath.Fill(dsUserProjectPath);
				((Label) e.Item.Cells[0].Controls[1]).Text=dsUserProjectPath.sp_scUserProjectPathGet[0].RootPath;
			}
		}

		private void btnCheckInSrv_Click(object sender, System.EventArgs e)
		{
			bool isError=false;
			// With the default task chosen, no comment is stored and the page goes straight back.
			if (!TaskChooser1.SelectedDefault)
			{
				SqlCommand cmd=new SqlCommand();
				// Uses a connection from Utility rather than dbc, and the user id from
				// ProjectTrackingState rather than SourceControl.
				cmd.Connection=Utility.GetSqlConnection();
				cmd.CommandType=CommandType.StoredProcedure;
				cmd.CommandText="sp_tmTaskcommentInsert";
				cmd.Parameters.Add("@TaskId", TaskChooser1.TaskId);
				cmd.Parameters.Add("@UserId", BraroRia.ProjectTrackingState.User.UserId);
				cmd.Parameters.Add("@Comment", tbComment.Text);
				cmd.Parameters.Add("@CommentTypeCode", "FILE");
				try
				{
					cmd.Connection.Open();
					cmd.ExecuteNonQuery();
				}
				catch (Exception ex)
				{
					lblError.Text = ex.Message;
					lblError.Visible = true;
					isError=true;
				}
				finally
				{
					cmd.Connection.Close();
				}
			}
			// After a failed insert the page stays, so the error message remains visible.
			if (!isError)
				NavigateBack();
		}
	}
}
