/*
 * Lists the files whose latest version the current user is about to fetch, with the user's root
 * path for the current project shown in the grid header. On the first request Page_Load calls the
 * overridden DataBind, which fills dsFileList from one of four request sources and then runs the
 * base binding. Binding dgFiles' header row then fills dsUserProjectPath through
 * dgFiles_ItemDataBound. The connection dbc is shared by the folder adapter, the root path adapter
 * and the ad hoc commands, and Page_Load closes it at the end. An empty list or Cancel returns
 * through NavigateBack.
 */
namespace BraroRia.ProjectTracking.SourceControl.UI.File
{
	using System;
	using System.Data;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Data.SqlClient;
	
	using BraroRia.ProjectTracking.SourceControl;
	using BraroRia.ProjectTracking.SourceControl.Templates;
	using BraroRia.ProjectTracking.SourceControl.ds;

	/// <summary>
	///		Summary description for GetLatestVersion.
	/// </summary>
	public class GetLatestVersion : scPage
	{
		protected System.Web.UI.WebControls.Label lblError;
		protected System.Web.UI.WebControls.Label Label2;
		protected System.Web.UI.WebControls.Button btnCancel;
		protected BraroRia.ProjectTracking.SourceControl.ds.dsFileList dsFileList;
		protected System.Data.SqlClient.SqlDataAdapter daFileList;
		protected System.Data.SqlClient.SqlCommand sqlSelectCommand2;
		protected System.Data.SqlClient.SqlConnection dbc;
		protected System.Web.UI.HtmlControls.HtmlForm frmGetLatestVersion;
		protected BraroRia.ProjectTracking.SourceControl.ds.dsUserProjectPath dsUserProjectPath;
		protected System.Data.SqlClient.SqlDataAdapter daUserProjectPath;
		protected System.Data.SqlClient.SqlCommand sqlInsertCommand2;
		protected System.Data.SqlClient.SqlCommand sqlCommand1;
		protected System.Web.UI.HtmlControls.HtmlInputButton btnOk;
		protected System.Web.UI.WebControls.DataGrid dgFiles;


		protected override string GetPageName()
		{
			return("Get Latest Version Of File(s)");
		}

		protected override bool CompressPage()
		{
			return true;
		}


		private void Page_Load(object sender, System.EventArgs e)
		{
			// Postbacks skip loading, so a Cancel click goes back without querying again.
			if (!IsPostBack)
			{
				try
				{
					DataBind();
					// With nothing to fetch the page goes straight back.
					if (dgFiles.Items.Count == 0)
					{
						NavigateBack();
					}
				}
				catch(Exception ex)
				{
					// Any failure shows only its raw message, including DataBind's "no parameter"
					// exception or a project without a 'Root' folder.
					lblError.Text = ex.Message;
					lblError.Visible = true;
				}
				finally
				{
					// Close on a connection that is already closed does nothing, so this is
					// harmless after the branches that closed it themselves.
					dbc.Close();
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
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{ 
			// All of these connection-related values are pulled from the web.config for easier maintenance.
			System.Configuration.AppSettingsReader configurationAppSettings = new System.Configuration.AppSettingsReader();

			this.dbc = new System.Data.SqlClient.SqlConnection();
			this.dsFileList = new BraroRia.ProjectTracking.SourceControl.ds.dsFileList();
			this.daFileList = new System.Data.SqlClient.SqlDataAdapter();
			this.sqlSelectCommand2 = new System.Data.SqlClient.SqlCommand();
			this.dsUserProjectPath = new BraroRia.ProjectTracking.SourceControl.ds.dsUserProjectPath();
			this.daUserProjectPath = new System.Data.SqlClient.SqlDataAdapter();
			this.sqlInsertCommand2 = new System.Data.SqlClient.SqlCommand();
			this.sqlCommand1 = new System.Data.SqlClient.SqlCommand();
			((System.ComponentModel.ISupportInitialize)(this.dsFileList)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dsUserProjectPath)).BeginInit();
			this.dgFiles.ItemDataBound += new System.Web.UI.WebControls.DataGridItemEventHandler(this.dgFiles_ItemDataBound);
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
			this.sqlSelectCommand2.CommandText = "[sp_scGetRecursiveGetLatestVersionList]";
			this.sqlSelectCommand2.CommandType = System.Data.CommandType.StoredProcedure;
			this.sqlSelectCommand2.Connection = this.dbc;
			this.sqlSelectCommand2.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			this.sqlSelectCommand2.Parameters.Add(new System.Data.SqlClient.SqlParameter("@UserId", System.Data.SqlDbType.Int, 4));
			this.sqlSelectCommand2.Parameters.Add(new System.Data.SqlClient.SqlParameter("@FolderId", System.Data.SqlDbType.Int, 4));
			// 
			// dsUserProjectPath
			// 
			this.dsUserProjectPath.DataSetName = "dsUserProjectPath";
			this.dsUserProjectPath.Locale = new System.Globalization.CultureInfo("en-US");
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
			this.sqlInsertCommand2.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RootPath", System.Data.SqlDbType.NVarChar, 200, "RootPath"));
			// 
			// sqlCommand1
			// 
			this.sqlCommand1.CommandText = "[sp_scUserProjectPathGet]";
			this.sqlCommand1.CommandType = System.Data.CommandType.StoredProcedure;
			this.sqlCommand1.Connection = this.dbc;
			this.sqlCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			this.sqlCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@UserId", System.Data.SqlDbType.Int, 4));
			this.sqlCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ProjectId", System.Data.SqlDbType.Int, 4));
			this.Load += new System.EventHandler(this.Page_Load);
			((System.ComponentModel.ISupportInitialize)(this.dsFileList)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dsUserProjectPath)).EndInit();
		}
		#endregion

		/// <summary>
		/// The source of the file list is picked in order: FolderId, then ProjectId, then an
		/// explicit FileList, then the session selection. Without any of them the page throws.
		/// </summary>
		public override void DataBind()
		{
			if (Request["FolderId"] != null)
			{
				daFileList.SelectCommand.Parameters["@UserId"].Value = SourceControl.CurrentUser.UserId;
				// Convert.ToInt32 throws on non-numeric text, which Page_Load then reports.
				daFileList.SelectCommand.Parameters["@FolderId"].Value = Convert.ToInt32(Request["FolderId"]);
				// The adapter's table mapping puts these rows into the sp_scGetFileList table, the
				// same table the other branches fill by name.
				daFileList.Fill(dsFileList);
			}
			else
				if (Request["ProjectId"] != null)
				{
					try
					{
						// Also switches the current project, which later code uses to read the
						// user's root path.
						SourceControl.CurrentProject = int.Parse(Request["ProjectId"]);
						dbc.Open();
						// The project is fetched from its folder named 'Root'; if there is none,
						// ExecuteScalar returns null and the int cast throws.
						SqlCommand cmd = new SqlCommand("SELECT IdFolder FROM scFolder WHERE Name = 'Root' AND ProjectId = @ProjectId", dbc);
						cmd.Parameters.Add("@ProjectId", SqlDbType.Int).Value = SourceControl.CurrentProject;
						int iFolderId = (int)cmd.ExecuteScalar();
						daFileList.SelectCommand.Parameters["@UserId"].Value = SourceControl.CurrentUser.UserId;
						daFileList.SelectCommand.Parameters["@FolderId"].Value = iFolderId;
						daFileList.Fill(dsFileList);
					}
					finally
					{
						dbc.Close();
					}
				}
				else
					if (Request["FileList"] != null)
					{
						dsFileList.Clear();
						SqlCommand cmd = dbc.CreateCommand();
						cmd.CommandType = CommandType.StoredProcedure;
						cmd.CommandText = "sp_scGetFileList";
						cmd.Parameters.Add("@UserId", SourceControl.CurrentUser.UserId);
						// Ids are parsed and rewritten as plain integers before being sent,
						// because the list travels as text to the procedure.
						cmd.Parameters.Add("@FileList", ToIdList(Request["FileList"]));
						// Only files not owned by the current user are listed; files the user has
						// checked out are left out.
						cmd.Parameters.Add("@Condition", "(CurrentOwner != " + SourceControl.CurrentUser.UserId + ") OR (CurrentOwner IS NULL)");
						SqlDataAdapter da = new SqlDataAdapter(cmd);
						da.Fill(dsFileList, "sp_scGetFileList");
					}
					else
						if (SourceControl.SelectedFilesReadInit())
						{
							// fileIdList is passed by ref, and the loop takes each block's ids
							// from what SelectedFilesReadBlock leaves in it; the loop stops when
							// that call returns false.
							string fileIdList = "";
							dsFileList.Clear();
							// The selection is read in blocks, each fetched separately and
							// appended into the same table.
							while (SourceControl.SelectedFilesReadBlock(ref fileIdList))
							{
								SqlCommand cmd = dbc.CreateCommand();
								cmd.CommandType = CommandType.StoredProcedure;
								cmd.CommandText = "sp_scGetFileList";
								cmd.Parameters.Add("@UserId", SourceControl.CurrentUser.UserId);
								cmd.Parameters.Add("@FileList", fileIdList);
								// The condition text is built from the integer user id, so user 12
								// gives "(CurrentOwner != 12) OR (CurrentOwner IS NULL)".
								cmd.Parameters.Add("@Condition", "(CurrentOwner != " + SourceControl.CurrentUser.UserId + ") OR (CurrentOwner IS NULL)");
								SqlDataAdapter da = new SqlDataAdapter(cmd);
								da.Fill(dsFileList, "sp_scGetFileList");
							}
						} 
						else
						{
							throw new Exception("Page received no parameter.");
						}

			// Binding runs only after a branch has filled the data, so the header handler sees any
			// project that the ProjectId branch switched to.
			base.DataBind ();
		}

		/// <summary>
		/// Normalises a comma-separated id list; int.Parse accepts surrounding spaces and leading
		/// zeros, so " 007, 5" becomes "7,5".
		/// </summary>
		private static string ToIdList(string list)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			foreach (string id in list.Split(','))
			{
				// Empty pieces are skipped, so "3,,5," gives "3,5"; any non-numeric piece makes
				// int.Parse throw.
				if (id.Trim().Length == 0)
				{
					continue;
				}
				// A comma is written only between ids, so the result never starts or ends with one
				// and is empty when the input has no ids.
				if (sb.Length > 0)
				{
					sb.Append(',');
				}
				sb.Append(int.Parse(id, System.Globalization.CultureInfo.InvariantCulture).ToString(System.Globalization.CultureInfo.InvariantCulture));
			}
			return sb.ToString();
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			NavigateBack();
		}

		private void dgFiles_ItemDataBound(object sender, System.Web.UI.WebControls.DataGridItemEventArgs e)
		{
			// Only the header row is handled, so the root path is queried once per binding rather
			// than once per file.
			if (e.Item.ItemType == ListItemType.Header)
			{
				// The current project here can be the one just set from the ProjectId request
				// value.
				daUserProjectPath.SelectCommand.Parameters["@UserId"].Value = SourceControl.CurrentUser.UserId;
				daUserProjectPath.SelectCommand.Parameters["@ProjectId"].Value = SourceControl.CurrentProject;
				// The root path is read when the header row is bound; row [0] must exist, or the
				// indexer throws.
				daUserProjectPath.Fill(dsUserProjectPath);
				((Label) e.Item.Cells[0].Controls[1]).Text = dsUserProjectPath.sp_scUserProjectPathGet[0].RootPath;
			}
		}
	}
}
