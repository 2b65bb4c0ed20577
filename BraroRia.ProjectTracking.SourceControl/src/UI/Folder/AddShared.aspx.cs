/*
 * Shares folders from another project into the current folder. On first load the project dropdown
 * is filled from sp_scGetProjectsToShare. Show Folders loads the chosen project's folders into the
 * grid. OK walks the grid rows. For each checked row it either inserts one folder in the current
 * project linked to the source through MasterId, or, when cbSubfolders is checked, calls
 * sp_scFolderAddSubfolder to bring in the folder with its subfolders. Errors are shown in lblError
 * rather than thrown.
 */
namespace BraroRia.ProjectTracking.SourceControl.UI.Folder
{
	using System;
	using System.Data;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.HtmlControls;
	using System.Web.UI.WebControls;

	using BraroRia.ProjectTracking.Common.Data;
	using BraroRia.ProjectTracking.SourceControl.Templates;

	/// <summary>
	/// Summary description for AddShared.
	/// </summary>
	public class AddShared : scPage
	{
		protected System.Web.UI.WebControls.Label lblError;
		protected System.Web.UI.WebControls.Label lblProjects;
		protected System.Web.UI.WebControls.DropDownList ddlProjects;
		protected System.Web.UI.WebControls.Button btnCancel;
		protected BraroRia.ProjectTracking.SourceControl.ds.dsFolders dsFolders1;
		protected System.Web.UI.WebControls.DataGrid dgrFolders;
		protected System.Web.UI.WebControls.Button btnShowFolders;
		protected System.Web.UI.WebControls.Button btnOk;
		protected System.Web.UI.WebControls.CheckBox cbSubfolders;
		protected System.Web.UI.HtmlControls.HtmlForm frm;
	
		private void Page_Load(object sender, System.EventArgs e)
		{
			if (!IsPostBack) 
			{
				lblError.Visible = false;
				try
				{
					SqlProcedure myProc = new SqlProcedure("sp_scGetProjectsToShare");
					myProc.AddParameter("@UserId", SqlDbType.Int, this.SourceControl.CurrentUser.UserId);
					DataTable myTable = new DataTable();
					myProc.FillDataTable(myTable);
					ddlProjects.DataSource = myTable;
					// Value and text are chosen by column position, so the procedure's first
					// column must be the ID and its second the display name.
					ddlProjects.DataValueField = myTable.Columns[0].ColumnName;
					ddlProjects.DataTextField = myTable.Columns[1].ColumnName;
					ddlProjects.DataBind();
				}				
				catch (Exception exc) 
				{
					lblError.Text = exc.Message;
					lblError.Visible = true;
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
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.dsFolders1 = new BraroRia.ProjectTracking.SourceControl.ds.dsFolders();
			((System.ComponentModel.ISupportInitialize)(this.dsFolders1)).BeginInit();
			this.btnShowFolders.Click += new System.EventHandler(this.btnShowFolders_Click);
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// dsFolders1
			// 
			this.dsFolders1.DataSetName = "dsFolders";
			this.dsFolders1.Locale = new System.Globalization.CultureInfo("en-US");
			this.Load += new System.EventHandler(this.Page_Load);
			((System.ComponentModel.ISupportInitialize)(this.dsFolders1)).EndInit();
		}
		#endregion

		private void btnShowFolders_Click(object sender, System.EventArgs e)
		{
			lblError.Visible = false;
			try 
			{
				SqlProcedure myProc = new SqlProcedure("sp_scGetFoldersForProject");
				// With an empty dropdown, SelectedValue is empty and int.Parse throws; the catch
				// below shows the message.
				myProc.AddParameter("@ProjectId", SqlDbType.Int, int.Parse(ddlProjects.SelectedValue));
				myProc.FillDataset(dsFolders1);
				// The grid is rebound only after the fill, so it shows the folders just loaded.
				dgrFolders.DataBind();				
			}				
			catch (Exception exc) 
			{
				lblError.Text = exc.Message;
				lblError.Visible = true;
			}
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			NavigateBack();		
		}

		private void btnOk_Click(object sender, System.EventArgs e)
		{
			try 
			{
				SqlProcedure myProc = new SqlProcedure("sp_scGetFolderRelativePath");
				myProc.AddParameter("@FolderId", SqlDbType.Int, this.SourceControl.CurrentFolder);
				DataTable myTable = new DataTable();
				myProc.FillDataTable(myTable);
				// Base path of the current folder; Rows[0] needs the procedure to return at least
				// one row, or the catch shows the error.
				string strBaseFolderRelativePath = myTable.Rows[0]["RelativePath"].ToString();				

				foreach (DataGridItem dgi in dgrFolders.Items) 
				{
					CheckBox cbSelect = (CheckBox)dgi.FindControl("cbSelect");
					// Grid cells are read by position: cell 1 is the source folder ID, cell 2 its
					// relative path, cell 4 its project. The paths are joined with no separator
					// added, so the stored paths must carry their own.
					string strNewFolderRelativePath = strBaseFolderRelativePath + dgi.Cells[2].Text;
					// Parsed for every row, checked or not, so a non-numeric cell in any row stops
					// the loop.
					int iIdFolder = int.Parse(dgi.Cells[1].Text);
					int iProjectId = int.Parse(dgi.Cells[4].Text);
					if (cbSelect.Checked) 
					{
						// Without subfolders, one folder row is created whose MasterId points at
						// the source folder; with subfolders, the procedure receives both project
						// IDs and the destination folder.
						if (!cbSubfolders.Checked) 
						{
							SqlProcedure myProc2 = new SqlProcedure("sp_scFolderInsert");
							myProc2.AddParameter("@ProjectId", SqlDbType.Int, this.SourceControl.CurrentProject);
							myProc2.AddParameter("@RelativePath", SqlDbType.NVarChar, strNewFolderRelativePath, 300);
							myProc2.AddParameter("@MasterId", SqlDbType.Int, iIdFolder);
							myProc2.ExecuteNonQuery();
						}
						else 
						{
							SqlProcedure myProc2 = new SqlProcedure("sp_scFolderAddSubfolder");
							myProc2.AddParameter("@FolderToAddId", SqlDbType.Int, iIdFolder);
							myProc2.AddParameter("@DestFolderId", SqlDbType.Int, this.SourceControl.CurrentFolder);
							myProc2.AddParameter("@DestProjectId", SqlDbType.Int, this.SourceControl.CurrentProject);
							myProc2.AddParameter("@SourceProjectId", SqlDbType.Int, iProjectId);							
							myProc2.ExecuteNonQuery();
						}
					}
				}
				// Reached only when every row succeeds; an exception part-way leaves the rows
				// already processed in place and keeps the user on the page.
				NavigateBack();
			}				
			catch (Exception exc) 
			{
				lblError.Text = exc.Message;
				lblError.Visible = true;
			}
		}
	}
}
