/*
 * Code-behind for a page that checks out a list of files for the current user. On the first
 * request DataBind fills the list from one of three sources and binds it to dgFiles, calling
 * NavigateBack when the grid stays empty. btnOk posts back as btnCheckOutSrv only if the browser
 * function btnOk_onclick returns true. That handler checks out each file ID listed in hCheckedOut
 * over one open connection, and goes back only if nothing failed.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using BraroRia.ProjectTracking.SourceControl.Templates;

namespace BraroRia.ProjectTracking.SourceControl.UI.File
{
	/// <summary>
	/// Summary description for CheckOut.
	/// </summary>
	public class CheckOut : scPage
	{
		protected System.Web.UI.WebControls.Label lblError;
		protected System.Web.UI.WebControls.Button btnCancel;
		protected System.Data.SqlClient.SqlConnection dbc;
		protected BraroRia.ProjectTracking.SourceControl.ds.dsFileList dsFileList;
		protected System.Data.SqlClient.SqlDataAdapter daFileList;
		protected System.Web.UI.HtmlControls.HtmlForm frmCheckOut;
		/// <summary>
		/// Reused for every file in btnCheckOutSrv_Click, on dbc, which that handler opens once
		/// before the loop.
		/// </summary>
		protected System.Data.SqlClient.SqlCommand cmdCheckOut;
		protected System.Web.UI.WebControls.TextBox tbComment;
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.WebControls.DataGrid dgFiles;
		protected System.Data.SqlClient.SqlCommand sqlSelectCommand2;
		protected BraroRia.ProjectTracking.SourceControl.ds.dsUserProjectPath dsUserProjectPath;
		protected System.Data.SqlClient.SqlDataAdapter daUserProjectPath;
		protected System.Data.SqlClient.SqlCommand sqlInsertCommand2;
		protected System.Web.UI.WebControls.Button btnCheckOutSrv;
		protected System.Web.UI.HtmlControls.HtmlInputButton btnOk;
		/// <summary>
		/// Comma-separated file IDs to check out, for example "12,15"; read only by
		/// btnCheckOutSrv_Click.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlInputHidden hCheckedOut;
		protected System.Data.SqlClient.SqlCommand sqlCommand1;

		protected override string GetPageName()
		{
			return "Check-Out File(s)";
		}

		protected override bool CompressPage()
		{
			return true;
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			if (! IsPostBack)
			{
				try
				{
					this.DataBind();
					if (this.dgFiles.Items.Count == 0)
						NavigateBack();

				}
				catch (Exception ex)
				{
					// Failures such as a missing source or a non-numeric FolderId are shown here
					// instead of propagating.
					this.lblError.Text = ex.Message;
					this.lblError.Visible = true;
				}

				finally 
				{
					this.dbc.Close();
				}
			}

			// Set on every request so the button keeps its script after postbacks; a false result
			// from btnOk_onclick cancels the check-out.
			this.btnOk.Attributes["onclick"] = "if (btnOk_onclick()) " + this.Page.GetPostBackClientHyperlink(this.btnCheckOutSrv, "");

		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			this.InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Configuration.AppSettingsReader settingsReader = new System.Configuration.AppSettingsReader();
			this.dbc = new System.Data.SqlClient.SqlConnection();
			this.dsFileList = new BraroRia.ProjectTracking.SourceControl.ds.dsFileList();
			this.daFileList = new System.Data.SqlClient.SqlDataAdapter();
			this.sqlSelectCommand2 = new System.Data.SqlClient.SqlCommand();
			this.cmdCheckOut = new System.Data.SqlClient.SqlCommand();
			this.dsUserProjectPath = new BraroRia.ProjectTracking.SourceControl.ds.dsUserProjectPath();
			this.daUserProjectPath = new System.Data.SqlClient.SqlDataAdapter();
			this.sqlInsertCommand2 = new System.Data.SqlClient.SqlCommand();
			this.sqlCommand1 = new System.Data.SqlClient.SqlCommand();
			((System.ComponentModel.ISupportInitialize)(this.dsFileList)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dsUserProjectPath)).BeginInit();
			this.dgFiles.ItemDataBound += new System.Web.UI.WebControls.DataGridItemEventHandler(this.dgFiles_ItemDataBound);
			this.btnCheckOutSrv.Click += new System.EventHandler(this.btnCheckOutSrv_Click);
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// dbc
			// 
			this.dbc.ConnectionString = ((string)(settingsReader.GetValue("ConnectionString", typeof(string))));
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
			this.sqlSelectCommand2.CommandText = "[sp_scGetRecursiveCheckOutList]";
			this.sqlSelectCommand2.CommandType = System.Data.CommandType.StoredProcedure;
			this.sqlSelectCommand2.Connection = this.dbc;
			this.sqlSelectCommand2.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			this.sqlSelectCommand2.Parameters.Add(new System.Data.SqlClient.SqlParameter("@UserId", System.Data.SqlDbType.Int, 4));
			this.sqlSelectCommand2.Parameters.Add(new System.Data.SqlClient.SqlParameter("@FolderId", System.Data.SqlDbType.Int, 4));
			// 
			// cmdCheckOut
			// 
			this.cmdCheckOut.CommandText = "[sp_scFileCheckOut]";
			this.cmdCheckOut.CommandType = System.Data.CommandType.StoredProcedure;
			this.cmdCheckOut.Connection = this.dbc;
			this.cmdCheckOut.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			this.cmdCheckOut.Parameters.Add(new System.Data.SqlClient.SqlParameter("@IdFile", System.Data.SqlDbType.Int, 4));
			this.cmdCheckOut.Parameters.Add(new System.Data.SqlClient.SqlParameter("@UserId", System.Data.SqlDbType.Int, 4));
			this.cmdCheckOut.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Comment", System.Data.SqlDbType.NVarChar, 300));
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

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			this.NavigateBack();
		}

		/// <summary>
		/// Only the first present source is used, in this order: FolderId, FileList, then the
		/// SourceControl selected-file reader; with none of them the method throws.
		/// </summary>
		public override void DataBind()
		{

				if (this.Request["FolderId"] != null)
				{
					this.daFileList.SelectCommand.Parameters["@UserId"].Value = this.SourceControl.CurrentUser.UserId;
					this.daFileList.SelectCommand.Parameters["@FolderId"].Value = Convert.ToInt32(this.Request["FolderId"]);
					this.daFileList.Fill(this.dsFileList);
				}
				else if (this.Request["FileList"] != null)
				{
					this.dsFileList.Clear();


					SqlCommand cmd = this.dbc.CreateCommand();
					cmd.CommandType = CommandType.StoredProcedure;
					cmd.CommandText = "sp_scGetFileList";
					cmd.Parameters.Add("@UserId",this.SourceControl.CurrentUser.UserId);
					cmd.Parameters.Add("@FileList",this.Request["FileList"]);
					// Limits the list to files whose status code is IN and whose fld.MasterId is
					// null.
					cmd.Parameters.Add("@Condition","FileStatusId IN (SELECT IdFileStatus FROM scFileStatus WHERE Code='IN') AND fld.MasterId is null" );

					SqlDataAdapter da = new SqlDataAdapter(cmd);
					ds.dsFileList tmp = new ds.dsFileList();
					da.Fill(tmp,"sp_scGetFileList");

					this.dsFileList.Merge(tmp);
				}
				else if (this.SourceControl.SelectedFilesReadInit())
				{
					string fileIdList = "";

					this.dsFileList.Clear();


					// Each call yields one block of IDs in fileIdList and returns false when none
					// is left; every block is filled into dsFileList, so rows accumulate.
					while (this.SourceControl.SelectedFilesReadBlock(ref fileIdList))
					{
						SqlCommand cmd = this.dbc.CreateCommand();
						cmd.CommandType = CommandType.StoredProcedure;
						cmd.CommandText = "sp_scGetFileList";
						cmd.Parameters.Add("@UserId",this.SourceControl.CurrentUser.UserId);
						cmd.Parameters.Add("@FileList",fileIdList);
						cmd.Parameters.Add("@Condition","FileStatusId IN (SELECT IdFileStatus FROM scFileStatus WHERE Code='IN') AND fld.MasterId is null" );

						SqlDataAdapter da = new SqlDataAdapter(cmd);
						da.Fill(this.dsFileList,"sp_scGetFileList");
					}


				}
				else
				{
					// Page_Load catches this and shows the message.
					throw new Exception("Page received no parameter.");
				}
				base.DataBind();

		}

		private void dgFiles_ItemDataBound(object sender, System.Web.UI.WebControls.DataGridItemEventArgs e)
		{
			// Data rows are Item and AlternatingItem rows; both get the label.
			if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
			{
				this.daUserProjectPath.SelectCommand.Parameters["@UserId"].Value = this.SourceControl.CurrentUser.UserId;
				this.daUserProjectPath.SelectCommand.Parameters["@ProjectId"].Value = this.SourceControl.CurrentProject;
				// The fill repeats per data row and the label takes the first result row; if the
				// procedure returns no row the indexer throws, and Page_Load's catch gets the
				// error.
				this.daUserProjectPath.Fill(this.dsUserProjectPath);
				((Label)e.Item.Cells[0].Controls[1]).Text = this.dsUserProjectPath.sp_scUserProjectPathGet[0].RootPath;
			}
		}

		private void btnCheckOutSrv_Click(object sender, System.EventArgs e)
		{
			this.lblError.Text = "";
			this.lblError.Visible = false;
			string ErrorFiles = "";

			try
			{
				this.dbc.Open();
				// An empty hidden value still gives one empty entry, which fails Int32.Parse and
				// counts as a failed file.
				string[] CheckedFiles = this.hCheckedOut.Value.Split(',');
				foreach (string F in CheckedFiles)
				{
					try
					{
						this.cmdCheckOut.Parameters["@UserId"].Value = this.SourceControl.CurrentUser.UserId;
						this.cmdCheckOut.Parameters["@IdFile"].Value = Int32.Parse(F);
						this.cmdCheckOut.Parameters["@Comment"].Value = this.tbComment.Text;
						this.cmdCheckOut.ExecuteNonQuery();
						// A return value of -1 marks the file as not checked out; any other value
						// counts as success.
						if ((int) this.cmdCheckOut.Parameters["@RETURN_VALUE"].Value == -1)
							ErrorFiles += F + ", ";
						
					}
					catch
					{
						// Per-file errors are swallowed so the remaining files are still tried.
						ErrorFiles += F + ", ";
					}
				}
			}
			catch (Exception ex)
			{
				this.lblError.Text += ex.Message;
			}
			finally 
			{
				this.dbc.Close();
			}
			if (ErrorFiles.Length > 0)
			{
				this.lblError.Text += "\r\nSome of the files couldn't be checked-out. Probably other user modified them while you were checking them out.";
			}
			// E.g. with "12,15" where 15 returns -1, the message is added and the page stays with
			// lblError shown.
			if (this.lblError.Text.Length == 0)
				this.NavigateBack();
			else
				this.lblError.Visible = true;
		

		}
	}
}
