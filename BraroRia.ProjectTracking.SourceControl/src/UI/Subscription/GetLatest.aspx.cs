/*
 * Lists the files of the subscription named by the SubscriptionId request parameter, excluding
 * files owned by the current user. Every load, postbacks included, calls GetFiles first. It stores
 * the subscription's file ids as the selected files. Only if there are any does it call DataBind,
 * which reads those ids back block by block and merges each block's stored-procedure result into
 * dsFileList for the grid. While the grid header binds, the subscription root path is fetched into
 * it. The shared connection dbc is used by the designer adapters and the root-path lookup, and
 * Page_Load closes it at the end.
 */
namespace BraroRia.ProjectTracking.SourceControl.UI.Subscription
{
	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.Data;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Data.SqlClient;
	using BraroRia.ProjectTracking.SourceControl.ds;

	/// <summary>
	/// Summary description for GetLatest.
	/// </summary>
	public class GetLatest : BraroRia.ProjectTracking.SourceControl.Templates.scPage
	{
		protected System.Web.UI.WebControls.Label lblError;
		protected System.Web.UI.WebControls.Button btnCancel;
		protected System.Web.UI.WebControls.DataGrid dgFiles;
		protected System.Data.SqlClient.SqlConnection dbc;
		protected System.Data.SqlClient.SqlDataAdapter daFileList;
		protected System.Data.SqlClient.SqlCommand sqlSelectCommand2;
		protected BraroRia.ProjectTracking.SourceControl.ds.dsFileList dsFileList;
		protected System.Web.UI.HtmlControls.HtmlForm frmGetLatest;
		protected System.Data.SqlClient.SqlDataAdapter daUserProjectPath;
		protected System.Data.SqlClient.SqlCommand sqlInsertCommand2;
		protected System.Data.SqlClient.SqlCommand sqlCommand1;
		protected BraroRia.ProjectTracking.SourceControl.ds.dsUserProjectPath dsUserProjectPath;

		protected System.Data.SqlClient.SqlDataAdapter daFolderPath;
		protected System.Data.SqlClient.SqlCommand sqlSelectCommand1;
		protected BraroRia.ProjectTracking.SourceControl.ds.dsFolderPath dsFolderPath;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Runs on every request, so clicking Cancel also reloads and rebinds the file list
			// before its handler runs.
			try
			{
				// show information about the selected items
				if (GetFiles())
				{
					DataBind();
				}
			}
			catch (Exception ex)
			{
				lblError.Text = ex.Message;
				lblError.Visible = true;
			}
			finally
			{
				dbc.Close();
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
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			System.Configuration.AppSettingsReader configurationAppSettings = new System.Configuration.AppSettingsReader();
			this.dbc = new System.Data.SqlClient.SqlConnection();
			this.daFileList = new System.Data.SqlClient.SqlDataAdapter();
			this.sqlSelectCommand2 = new System.Data.SqlClient.SqlCommand();
			this.dsFileList = new BraroRia.ProjectTracking.SourceControl.ds.dsFileList();
			this.daUserProjectPath = new System.Data.SqlClient.SqlDataAdapter();
			this.sqlInsertCommand2 = new System.Data.SqlClient.SqlCommand();
			this.sqlCommand1 = new System.Data.SqlClient.SqlCommand();
			this.daFolderPath = new System.Data.SqlClient.SqlDataAdapter();
			this.sqlSelectCommand1 = new System.Data.SqlClient.SqlCommand();
			this.dsUserProjectPath = new BraroRia.ProjectTracking.SourceControl.ds.dsUserProjectPath();
			this.dsFolderPath = new BraroRia.ProjectTracking.SourceControl.ds.dsFolderPath();
			((System.ComponentModel.ISupportInitialize)(this.dsFileList)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dsUserProjectPath)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dsFolderPath)).BeginInit();
			// 
			// dbc
			// 
			this.dbc.ConnectionString = ((string)(configurationAppSettings.GetValue("ConnectionString", typeof(string))));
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
			// dsFileList
			// 
			this.dsFileList.DataSetName = "dsFileList";
			this.dsFileList.Locale = new System.Globalization.CultureInfo("en-US");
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
			// 
			// daFolderPath
			// 
			this.daFolderPath.SelectCommand = this.sqlSelectCommand1;
			this.daFolderPath.TableMappings.AddRange(new System.Data.Common.DataTableMapping[] {
																								   new System.Data.Common.DataTableMapping("Table", "sp_scGetFolderPath", new System.Data.Common.DataColumnMapping[] {
																																																		new System.Data.Common.DataColumnMapping("Local Path", "Local Path")})});
			// 
			// sqlSelectCommand1
			// 
			this.sqlSelectCommand1.CommandText = "[sp_scGetFolderPath]";
			this.sqlSelectCommand1.CommandType = System.Data.CommandType.StoredProcedure;
			this.sqlSelectCommand1.Connection = this.dbc;
			this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@UserId", System.Data.SqlDbType.Int, 4));
			this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@FolderId", System.Data.SqlDbType.Int, 4));
			// 
			// dsUserProjectPath
			// 
			this.dsUserProjectPath.DataSetName = "dsUserProjectPath";
			this.dsUserProjectPath.Locale = new System.Globalization.CultureInfo("en-US");
			// 
			// dsFolderPath
			// 
			this.dsFolderPath.DataSetName = "dsFolderPath";
			this.dsFolderPath.Locale = new System.Globalization.CultureInfo("en-US");
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			this.dgFiles.ItemDataBound += new System.Web.UI.WebControls.DataGridItemEventHandler(this.dgFiles_ItemDataBound);
			this.Load += new System.EventHandler(this.Page_Load);
			((System.ComponentModel.ISupportInitialize)(this.dsFileList)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dsUserProjectPath)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dsFolderPath)).EndInit();

		}

		#endregion

		/// <summary>
		/// DataBind
		/// </summary>
		public override void DataBind()
		{
			// prepare the data source
			if (SourceControl.SelectedFilesReadInit())
			{
				// block by block load the subscription data source
				string fileList = "";
				// Cleared first so that rows from an earlier bind are not merged twice.
				dsFileList.Clear();
				// Each pass yields the next block of selected file ids as a list string. The
				// result of each block is merged, so the grid shows the union of all blocks.
				while (SourceControl.SelectedFilesReadBlock(ref fileList))
				{
					// show the data grid presenting the data
					SqlCommand cmd = dbc.CreateCommand();
					cmd.CommandType = System.Data.CommandType.StoredProcedure;
					cmd.CommandText = "sp_scGetFileList";
					cmd.Parameters.Add("@UserId", this.SourceControl.CurrentUser.UserId);
					cmd.Parameters.Add("@FileList", fileList);
					// Passes a filter that keeps files owned by another user or by no one.
					// Example: for user 7 the text is "(CurrentOwner != 7) OR (CurrentOwner IS
					// NULL)".
					cmd.Parameters.Add("@Condition", "(CurrentOwner != " + this.SourceControl.CurrentUser.UserId + ") OR (CurrentOwner IS NULL)");
					SqlDataAdapter da = new SqlDataAdapter(cmd);
					dsFileList ds = new dsFileList();
					// Fill opens and closes the command's connection itself when it is closed, so
					// no explicit Open is needed here.
					da.Fill(ds, "sp_scGetFileList");
					dsFileList.Merge(ds);					
				}
			}
			else
			{
				// never expected to happen
				throw new Exception();
			}
			// execute the overridden functions
			base.DataBind();
		}

		private bool GetFiles()
		{
			lblError.Visible = false;
			SqlConnection conn = Utility.GetSqlConnection();
			try
			{
				// build the files list
				ArrayList Files = new ArrayList();
				conn.Open();
				SqlCommand cmd = new SqlCommand();
				cmd.Connection = conn;
				cmd.CommandType = System.Data.CommandType.StoredProcedure;
				cmd.CommandText = "sp_scSubscriptionFilesSelect";
				// The parameter is passed as the raw request string; a missing SubscriptionId
				// reaches the procedure as null.
				cmd.Parameters.Add("@SubscriptionId", Request.Params["SubscriptionId"]);
				SqlDataReader rdr = cmd.ExecuteReader();
				while (rdr.Read())
				{
					Files.Add(Convert.ToInt32(rdr["FileId"]));
				}
				rdr.Close();

				// set the files list as selected option
				if (Files.Count > 0)
				{
					// set the files list
					SourceControl.SelectedFiles = Files;
					return true;
				}
				else
				{
					// should never happen
					lblError.Text = "Subsciption has no files defined.";
					lblError.Visible = true;
					return false;
				}
			}
			catch (Exception ex)
			{
				lblError.Text = "Unexpected error occurred. Details: " + ex.Message.ToString();
				lblError.Visible = true;
				return false;
			}
			finally
			{
				conn.Close();
			}
		}

		private void dgFiles_ItemDataBound(object sender, System.Web.UI.WebControls.DataGridItemEventArgs e)
		{
			// bind the path
			if (e.Item.ItemType == ListItemType.Header)
			{
				string SubscriptionRootPath = GetSubscriptionRootPath(Convert.ToInt32(Request.Params["SubscriptionId"]));
				// The procedure signals a subscription without files by returning "-1"; any other
				// value is shown as the root path in the header's label.
				if (SubscriptionRootPath != "-1")
				{
					((Label)(e.Item.Cells[0].Controls[1])).Text =SubscriptionRootPath;
				}
				else
				{
					lblError.Text = "Subscription does not contain any files";
					lblError.Visible = true;
					return;
				}
			}
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			// Clears the session's CurrentUser before leaving the page.
			Session["CurrentUser"] = null;

			NavigateBack();
		}


		#region Auxiliar
		private string GetSubscriptionRootPath(int SubscriptionId)
		{
			// get the subscription root path
			SqlCommand cmdGetSubscrRootPath = new SqlCommand();
			cmdGetSubscrRootPath.Connection = dbc;
			cmdGetSubscrRootPath.CommandType = CommandType.StoredProcedure;
			cmdGetSubscrRootPath.CommandText = "sp_scSubscriptionRootPathSelect";
			cmdGetSubscrRootPath.Parameters.Add("@SubscriptionId", SubscriptionId);

			try
			{
				// Opens the shared connection for this one call and closes it in finally, so the
				// connection is left closed for the later Close in Page_Load.
				dbc.Open();
				return cmdGetSubscrRootPath.ExecuteScalar().ToString();
			}
			catch (Exception ex)
			{
				throw ex;
			}
			finally
			{
				dbc.Close();
			}
		}
		#endregion


	}
}
