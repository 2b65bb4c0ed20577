/*
 * Lists the files the current user has checked out and lets them undo those check-outs. On first
 * load, DataBind picks where the list comes from: a FolderId query value fills it recursively
 * through one stored procedure, while a FileList value or the session's selected-file blocks fill
 * it through sp_scGetFileList, limited to OUT files owned by the user. An empty list sends the
 * user straight back. The client OK button runs a script check, then posts back as
 * btnUndoCheckOutSrv, whose handler undoes each comma-separated ID in hFileSelection on one open
 * connection.
 */
namespace BraroRia.ProjectTracking.SourceControl.UI.File
{
	using System;
	using System.Data;
	using System.Data.SqlClient;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.HtmlControls;
	using System.Web.UI.WebControls;

	using BraroRia.ProjectTracking.Common.Data;
	using BraroRia.ProjectTracking.SourceControl.Templates;
	
	/// <summary>
	/// Summary description for UndoCheckOut.
	/// </summary>
	public class UndoCheckOut : scPage
	{
		protected System.Web.UI.WebControls.Label lblError;
		protected System.Web.UI.WebControls.DataGrid uwgFiles;
		/// <summary>
		/// One connection shared by every command and adapter here; DataAdapter.Fill opens and
		/// closes it when it is closed, and the explicit Open and Close calls handle the rest.
		/// </summary>
		protected System.Data.SqlClient.SqlConnection dbc;
		protected BraroRia.ProjectTracking.SourceControl.ds.dsFileList dsFileList;
		protected System.Data.SqlClient.SqlCommand cmdUndoCheckOut;
		protected System.Web.UI.HtmlControls.HtmlForm frmUndoCheckOut;
		protected System.Data.SqlClient.SqlDataAdapter daFileList;
		protected System.Data.SqlClient.SqlCommand sqlCommand1;
		protected System.Data.SqlClient.SqlDataAdapter daUserProjectPath;
		protected System.Data.SqlClient.SqlCommand sqlInsertCommand2;
		protected System.Data.SqlClient.SqlCommand sqlCommand2;
		protected BraroRia.ProjectTracking.SourceControl.ds.dsUserProjectPath dsUserProjectPath;
		protected System.Web.UI.WebControls.Button btnUndoCheckOutSrv;
		protected System.Web.UI.HtmlControls.HtmlInputButton btnOk;
		/// <summary>
		/// Carries the comma-separated file IDs that btnUndoCheckOutSrv_Click splits and undoes one
		/// by one.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlInputHidden hFileSelection;
		protected System.Web.UI.WebControls.Button btnCancel;
	
		protected override String GetPageName()
		{
			return "Undo Check-Out File(s)";
		}

		protected override bool CompressPage() 
		{
			return true;
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			if (!IsPostBack) 
			{
				try
				{
					DataBind();
					// No rows means nothing is checked out for this request, so the page leaves at
					// once.
					if (uwgFiles.Items.Count == 0)
					{
						NavigateBack();
					}
				}				
				catch (Exception exc) 
				{
					lblError.Text = exc.Message;
					lblError.Visible = true;
				}
				finally 
				{
					// Runs even after DataBind throws; calling Close on a connection that is
					// already closed is harmless.
					dbc.Close();
				}
			}
			// Set on every request, postbacks included, so the attribute is never missing; the
			// generated postback reference fires btnUndoCheckOutSrv's server Click only when
			// btnOk_onclick returns true.
			btnOk.Attributes["onclick"]="if (btnOk_onclick()) " + Page.GetPostBackEventReference(btnUndoCheckOutSrv, "");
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
			this.dsFileList = new BraroRia.ProjectTracking.SourceControl.ds.dsFileList();
			this.cmdUndoCheckOut = new System.Data.SqlClient.SqlCommand();
			this.daFileList = new System.Data.SqlClient.SqlDataAdapter();
			this.sqlCommand1 = new System.Data.SqlClient.SqlCommand();
			this.daUserProjectPath = new System.Data.SqlClient.SqlDataAdapter();
			this.sqlInsertCommand2 = new System.Data.SqlClient.SqlCommand();
			this.sqlCommand2 = new System.Data.SqlClient.SqlCommand();
			this.dsUserProjectPath = new BraroRia.ProjectTracking.SourceControl.ds.dsUserProjectPath();
			((System.ComponentModel.ISupportInitialize)(this.dsFileList)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dsUserProjectPath)).BeginInit();
			this.uwgFiles.ItemDataBound += new System.Web.UI.WebControls.DataGridItemEventHandler(this.uwgFiles_ItemDataBound);
			this.btnUndoCheckOutSrv.Click += new System.EventHandler(this.btnUndoCheckOutSrv_Click);
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// dbc
			// 
			this.dbc.ConnectionString = ((string)(configurationAppSettings.GetValue("ConnectionString", typeof(string))));
			// 
			// dsFileList
			// 
			this.dsFileList.DataSetName = "dsFileList";
			this.dsFileList.Locale = new System.Globalization.CultureInfo("en-US");
			// 
			// cmdUndoCheckOut
			// 
			this.cmdUndoCheckOut.CommandText = "[sp_scFileUndoCheckOut]";
			this.cmdUndoCheckOut.CommandType = System.Data.CommandType.StoredProcedure;
			this.cmdUndoCheckOut.Connection = this.dbc;
			this.cmdUndoCheckOut.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			this.cmdUndoCheckOut.Parameters.Add(new System.Data.SqlClient.SqlParameter("@UserId", System.Data.SqlDbType.Int, 4));
			this.cmdUndoCheckOut.Parameters.Add(new System.Data.SqlClient.SqlParameter("@FileId", System.Data.SqlDbType.Int, 4));
			// 
			// daFileList
			// 
			this.daFileList.SelectCommand = this.sqlCommand1;
			this.daFileList.TableMappings.AddRange(new System.Data.Common.DataTableMapping[] {
																								 new System.Data.Common.DataTableMapping("Table", "sp_scGetFileList", new System.Data.Common.DataColumnMapping[] {
																																																	 new System.Data.Common.DataColumnMapping("IdFile", "IdFile"),
																																																	 new System.Data.Common.DataColumnMapping("Relative Path", "Relative Path"),
																																																	 new System.Data.Common.DataColumnMapping("Full Path", "Full Path"),
																																																	 new System.Data.Common.DataColumnMapping("MD5", "MD5")})});
			// 
			// sqlCommand1
			// 
			this.sqlCommand1.CommandText = "[sp_scGetRecursiveUndoCheckOutList]";
			this.sqlCommand1.CommandType = System.Data.CommandType.StoredProcedure;
			this.sqlCommand1.Connection = this.dbc;
			this.sqlCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			this.sqlCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@UserId", System.Data.SqlDbType.Int, 4));
			this.sqlCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@FolderId", System.Data.SqlDbType.Int, 4));
			// 
			// daUserProjectPath
			// 
			this.daUserProjectPath.InsertCommand = this.sqlInsertCommand2;
			this.daUserProjectPath.SelectCommand = this.sqlCommand2;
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
			this.sqlInsertCommand2.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RootPath", System.Data.SqlDbType.NVarChar, 200, "RootPath"));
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

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			NavigateBack();
		}

		public override void DataBind()
		{
			// Sources are tried in a fixed order: FolderId first, then FileList, then the
			// session's selected files.
			if (Request["FolderId"]!=null) 
			{
				daFileList.SelectCommand.Parameters["@UserId"].Value = SourceControl.CurrentUser.UserId;	
				daFileList.SelectCommand.Parameters["@FolderId"].Value = Convert.ToInt32(Request["FolderId"]);
				daFileList.Fill(this.dsFileList);
			}
			else 
			{
				if (Request["FileList"]!=null) 
				{
					// Clearing first makes the grid show only this request's rows.
					dsFileList.Clear();
					SqlCommand myCommand = this.dbc.CreateCommand();
					myCommand.CommandType = CommandType.StoredProcedure;
					myCommand.CommandText = "sp_scGetFileList";
					myCommand.Parameters.Add("@UserId", this.SourceControl.CurrentUser.UserId);
					myCommand.Parameters.Add("@FileList", Request["FileList"]);
					// Passed to the procedure as SQL text; it keeps only files whose status code
					// is OUT, whose CurrentOwner is this user, and whose folder has a null
					// MasterId.
					myCommand.Parameters.Add("@Condition", "(FileStatusId IN (SELECT IdFileStatus FROM scFileStatus WHERE Code='OUT')) AND (CurrentOwner=" + this.SourceControl.CurrentUser.UserId.ToString() + ") and fld.MasterId is null");
					SqlDataAdapter adapter = new SqlDataAdapter(myCommand);
					adapter.Fill(dsFileList, "sp_scGetFileList");
				}
				else 
				{				
					// With no FolderId, no FileList and nothing selected, the exception below
					// reaches Page_Load, which shows its message in lblError.
					if (this.SourceControl.SelectedFilesReadInit()) 
					{
						string strFileList = "";
						// Cleared once before the loop, so the rows from every block add up in one
						// table.
						dsFileList.Clear();
						// Each call puts the next block of the selection into strFileList and
						// returns false when none are left.
						while (this.SourceControl.SelectedFilesReadBlock(ref strFileList)) 
						{
							SqlCommand myCommand = this.dbc.CreateCommand();
							myCommand.CommandType = CommandType.StoredProcedure;
							myCommand.CommandText = "sp_scGetFileList";
							myCommand.Parameters.Add("@UserId", this.SourceControl.CurrentUser.UserId);
							myCommand.Parameters.Add("@FileList", strFileList);
							myCommand.Parameters.Add("@Condition", "(FileStatusId IN (SELECT IdFileStatus FROM scFileStatus WHERE Code='OUT')) AND (CurrentOwner=" + this.SourceControl.CurrentUser.UserId.ToString() + ") and fld.MasterId is null");
							SqlDataAdapter adapter = new SqlDataAdapter(myCommand);
							adapter.Fill(dsFileList, "sp_scGetFileList");
						}
					}
					else 
					{
						throw new Exception("Page received no parameter.");
					}
				}
			}
			base.DataBind();
		}

		private void uwgFiles_ItemDataBound(object sender, System.Web.UI.WebControls.DataGridItemEventArgs e)
		{
			// Only the header row loads the user's root path for the current project, so the query
			// runs once per bind; the path goes into the label at control index 1 of the first
			// cell.
			if (e.Item.ItemType==ListItemType.Header) 
			{
				daUserProjectPath.SelectCommand.Parameters["@UserId"].Value = this.SourceControl.CurrentUser.UserId;
				daUserProjectPath.SelectCommand.Parameters["@ProjectId"].Value = this.SourceControl.CurrentProject;
				daUserProjectPath.Fill(this.dsUserProjectPath);
				((Label)e.Item.Cells[0].Controls[1]).Text = dsUserProjectPath.sp_scUserProjectPathGet[0].RootPath;
			}
		}

		private void btnUndoCheckOutSrv_Click(object sender, System.EventArgs e)
		{
			string strUnCheckedOutFiles="";
			lblError.Visible = false;
			lblError.Text = "";
			try 
			{
				this.dbc.Open();
				// For example, "12,15" yields "12" and "15". An empty value yields one empty
				// string, which int.Parse rejects, and that entry counts as a failure.
				foreach (string strFileID in hFileSelection.Value.Split(',')) 
				{
					try 
					{
						cmdUndoCheckOut.Parameters["@UserId"].Value = this.SourceControl.CurrentUser.UserId;
						cmdUndoCheckOut.Parameters["@FileId"].Value = int.Parse(strFileID);		
						cmdUndoCheckOut.ExecuteNonQuery();					
						// A return value of -1 means the procedure did not undo this file.
						if ((int)cmdUndoCheckOut.Parameters["@RETURN_VALUE"].Value==-1) 
						{
							strUnCheckedOutFiles += strFileID + ", ";						
						}
					} 
					catch 
					{
						strUnCheckedOutFiles += strFileID + ", ";
					}
				}
			} 
			catch (Exception exc) 
			{
				lblError.Text = exc.Message;
				lblError.Visible = true;
			}
			finally 
			{
				this.dbc.Close();
			}

			if (strUnCheckedOutFiles.Length>0) 
			{
				lblError.Text += "\r\nSome of the files couldn't be un-checked-out. Probably other user changed file status while you were checking files out.";
				lblError.Visible = true;
			}
				
			// The page navigates back only when neither a connection error nor a per-file failure
			// put text in lblError.
			if (lblError.Text.Length==0) 
			{
				NavigateBack();
			}
		}
	}
}
