/*
 * Takes a list of file paths from a hidden form field, asks the database for each path whether the
 * current user may add it, and shows the allowed paths in a grid. On a first request the page
 * shows the scan button. After a postback it shows the OK button and rebuilds the list from the
 * posted field. Each grid row also shows the local path of the folder named by the FolderId query
 * value, fetched while the row binds. All commands share the one connection, dbc.
 */
namespace BraroRia.ProjectTracking.SourceControl.UI.File
{
	using System;
	using System.Data;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using BraroRia.ProjectTracking.SourceControl.Templates;

	public class AddRecursive : scPage
	{
		protected System.Web.UI.WebControls.Label lblError;
		protected System.Web.UI.WebControls.Button btnCancel;
		protected System.Web.UI.WebControls.DataGrid uwgFiles;
		protected BraroRia.ProjectTracking.SourceControl.ds.dsFolderPath dsFolderPath;
		protected System.Data.SqlClient.SqlDataAdapter daFolderPath;
		protected System.Data.SqlClient.SqlCommand sqlSelectCommand1;
		protected System.Web.UI.HtmlControls.HtmlForm frmAdd;
		protected System.Web.UI.WebControls.Literal lUserId;
		protected System.Web.UI.HtmlControls.HtmlInputHidden ihFileListRaw;
		protected System.Web.UI.HtmlControls.HtmlInputButton btnScan;
		protected System.Web.UI.HtmlControls.HtmlInputButton btnOk;
		protected System.Web.UI.HtmlControls.HtmlInputText txt;
		protected System.Data.SqlClient.SqlCommand cmdFileAddValid;
		protected System.Data.SqlClient.SqlConnection dbc;

		
		protected override string GetPageName()
		{
			return "Add Files Recursive";
		}

		protected override bool CompressPage() { return true; }

		/// <summary>
		/// Folder id from the query string, or -1 when the value is absent; a non-numeric value
		/// makes int.Parse throw.
		/// </summary>
		protected int FolderId
		{
			get
			{
				if (Request["FolderId"] == null)
					return -1;
				return int.Parse(Request["FolderId"]);
			}
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Page.DataBind after FillList binds the grid again and also runs OnDataBinding, which
			// writes the user id element.
			if (!IsPostBack)
			{
				btnOk.Visible=false;
				btnScan.Visible=true;
				try
				{
					FillList();
					DataBind();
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
			else
			{
				// On postback only FillList binds the grid, so OnDataBinding does not run again.
				btnOk.Visible=true;
				btnScan.Visible=false;
				FillList();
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
			this.dsFolderPath = new BraroRia.ProjectTracking.SourceControl.ds.dsFolderPath();
			this.daFolderPath = new System.Data.SqlClient.SqlDataAdapter();
			this.sqlSelectCommand1 = new System.Data.SqlClient.SqlCommand();
			this.dbc = new System.Data.SqlClient.SqlConnection();
			this.cmdFileAddValid = new System.Data.SqlClient.SqlCommand();
			((System.ComponentModel.ISupportInitialize)(this.dsFolderPath)).BeginInit();
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// dsFolderPath
			// 
			this.dsFolderPath.DataSetName = "dsFolderPath";
			this.dsFolderPath.Locale = new System.Globalization.CultureInfo("en-US");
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
			// dbc
			// 
			this.dbc.ConnectionString = ((string)(configurationAppSettings.GetValue("ConnectionString", typeof(string))));
			// 
			// cmdFileAddValid
			// 
			this.cmdFileAddValid.CommandText = "[sp_scFileAddValid]";
			this.cmdFileAddValid.CommandType = System.Data.CommandType.StoredProcedure;
			this.cmdFileAddValid.Connection = this.dbc;
			this.cmdFileAddValid.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			this.cmdFileAddValid.Parameters.Add(new System.Data.SqlClient.SqlParameter("@UserId", System.Data.SqlDbType.Int, 4));
			this.cmdFileAddValid.Parameters.Add(new System.Data.SqlClient.SqlParameter("@FilePath", System.Data.SqlDbType.VarChar, 660));
			this.uwgFiles.ItemDataBound += new System.Web.UI.WebControls.DataGridItemEventHandler(this.uwgFiles_ItemDataBound);
			this.Load += new System.EventHandler(this.Page_Load);
			((System.ComponentModel.ISupportInitialize)(this.dsFolderPath)).EndInit();

		}
		#endregion

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			this.NavigateBack();
		}

		private void FillList()
		{
			int index=0;
			string sRawList=this.ihFileListRaw.Value;
			string delimiter="\r\n";
			// Hides any earlier error before the new pass, so only this pass's failure is shown.
			lblError.Visible=false;
			try 
			{
				dbc.Open();
				DataTable files=new DataTable();
				files.Columns.Add(new DataColumn("File Name",typeof(string)));
				// Each entry, the last one included, must end with CRLF. For example,
				// "a.txt\r\nb.txt\r\n" yields "a.txt" (index 0 to 5, then index becomes 7) and
				// then "b.txt".
				while (index<sRawList.Length)
				{
					int end=sRawList.IndexOf(delimiter,index);
					string file=sRawList.Substring(index,end-index);
					index=end+2;
					
					// Check permissions
					cmdFileAddValid.Parameters["@UserId"].Value=SourceControl.CurrentUser.UserId;
					cmdFileAddValid.Parameters["@FilePath"].Value=file;
					cmdFileAddValid.ExecuteNonQuery();
					// A return value of 0 admits the path; any other value leaves it out of the
					// grid.
					if ((int)cmdFileAddValid.Parameters["@RETURN_VALUE"].Value==0)
					{
						DataRow row=files.NewRow();
						row[0]=file;
						files.Rows.Add(row);
					}
				}
				// The grid binds inside the try block, so row binding runs while dbc is still
				// open.
				this.uwgFiles.DataSource=new DataView(files);
				this.uwgFiles.DataBind();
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

		protected override void OnDataBinding(EventArgs e)
		{
			// Writes a raw hidden input whose id is UserId and whose value is the current user's
			// id into the literal.
			lUserId.Text="<INPUT type=hidden id=UserId value="+
				this.SourceControl.CurrentUser.UserId.ToString()+">";
		}

		private void uwgFiles_ItemDataBound(object sender, System.Web.UI.WebControls.DataGridItemEventArgs e)
		{
			// Header and footer rows are skipped; only data rows carry the path label.
			if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
			{
				// Fill in Coming From Path
				daFolderPath.SelectCommand.Parameters["@UserId"].Value=this.SourceControl.CurrentUser.UserId;
				daFolderPath.SelectCommand.Parameters["@FolderId"].Value=FolderId;
				// The query depends only on the user and folder, not on the row, so every row gets
				// the same path, read from row 0 of the table.
				daFolderPath.Fill(dsFolderPath);
				((Label) e.Item.Cells[1].Controls[1]).Text=
					dsFolderPath.sp_scGetFolderPath[0].Local_Path;
			}
		}
	}
}
