/*
 * Searches the current project's source-control files and hands the user's chosen results on to
 * the check-out, check-in, get-latest, undo, history and remove pages. On the first request it
 * fills the user and action lists and prefills the file-name box from the query string. Find
 * resets paging and binds the grid, and the grid's DataBinding handler runs sp_scFileFind with
 * only the filters whose checkboxes are ticked. Each action button parses the comma-separated file
 * ids in hFileSelection into SourceControl.SelectedFiles before redirecting, so that shared list
 * is what passes the selection between pages.
 */
namespace BraroRia.ProjectTracking.SourceControl.UI.File
{
	using System;
	using System.Data;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Data.SqlClient;
	using System.Collections;
	using BraroRia.ProjectTracking.SourceControl.ds;
	
	using BraroRia.ProjectTracking.SourceControl.Templates;

	/// <summary>
	///		Summary description for Find.
	/// </summary>
	public class Find : scPage
	{
		protected System.Web.UI.WebControls.Button btnBack;
		protected System.Web.UI.WebControls.Button btnFind;
		protected BraroRia.ProjectTracking.SourceControl.ds.dsFileFind dsFileFind1;
		protected System.Data.SqlClient.SqlConnection sqlConnection1;
		protected System.Web.UI.WebControls.DataGrid dgResults;
		protected System.Web.UI.WebControls.DropDownList ddlUser;
		protected System.Web.UI.HtmlControls.HtmlForm frmUsers;
		protected BraroRia.ProjectTracking.TaskControl.Templates.DateTimeSelector FileModifiedFrom;
		protected System.Web.UI.WebControls.CheckBox chkUser;
		protected System.Web.UI.WebControls.Button btnCheckOut;
		protected System.Web.UI.WebControls.Button btnCheckIn;
		protected System.Web.UI.WebControls.Button btnGetLatest;
		protected System.Web.UI.WebControls.Button btnUndoCheckOut;
		protected System.Web.UI.WebControls.Button btnHistory;
		protected System.Web.UI.WebControls.Button btnRemove;
		protected System.Web.UI.WebControls.Label lblError;
		protected System.Data.SqlClient.SqlDataAdapter daFileFind;
		protected System.Data.SqlClient.SqlCommand sqlSelectCommand1;
		protected System.Web.UI.WebControls.Panel pnlButtons;
		protected System.Web.UI.HtmlControls.HtmlGenericControl cboUsers;
		protected System.Web.UI.HtmlControls.HtmlGenericControl dtsDateRange;
		protected System.Web.UI.WebControls.DropDownList ddlAction;
		protected System.Web.UI.WebControls.TextBox txbComment;
		protected System.Web.UI.WebControls.CheckBox chkAction;
		protected System.Web.UI.WebControls.CheckBox chkDateInterval;
		protected System.Web.UI.WebControls.CheckBox chkComment;
		protected System.Web.UI.HtmlControls.HtmlGenericControl cboActions;
		protected System.Web.UI.WebControls.CheckBox chkLimit;
		protected System.Web.UI.WebControls.CheckBox chkFileName;
		protected System.Web.UI.WebControls.TextBox txbFileName;
		protected System.Web.UI.HtmlControls.HtmlGenericControl tbFileName;
		protected System.Web.UI.WebControls.CheckBox chkOnlyLatest;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hFileSelection;
		protected System.Web.UI.HtmlControls.HtmlGenericControl tbComment;
		protected BraroRia.ProjectTracking.TaskControl.Templates.DateTimeSelector FileModifiedTo;

		protected override string GetPageName()
		{
			return("Find File(s)");
		}

		protected override bool CompressPage()
		{
			return true;
		}

		/// <summary>
		/// Gives the URL-decoded FileFilter request value, or an empty string when the request has
		/// none, so the file-name box never receives null.
		/// </summary>
		protected string FileFilter
		{
			get
			{
				if (this.Request["FileFilter"] != null)
				{
					return(HttpUtility.UrlDecode(this.Request["FileFilter"]));
				}
				else
				{
					return("");
				}
			}
		}


		private void Page_Load(object sender, System.EventArgs e)
		{
			// Reset on every request so a message from an earlier postback does not linger; the
			// handlers that run later turn it back on when needed.
			lblError.Visible = false;
			if (!IsPostBack)
			{
				// The grid and the action-button panel stay hidden until a search returns at least
				// one row.
				ShowGrid(false);
				BindData();
				txbFileName.Text = FileFilter;
			}
		}

		/// <summary>
		/// Runs after the click handlers, so each filter block's visibility matches its checkbox as
		/// it stands after this postback.
		/// </summary>
		protected override void OnPreRender(EventArgs e)
		{
			// This is for maintaining the state of the <div>
			cboUsers.Attributes["style"] = chkUser.Checked?"":"display:none";
			cboActions.Attributes["style"] = chkAction.Checked?"":"display:none";
			dtsDateRange.Attributes["style"] = chkDateInterval.Checked?"":"display:none";
			tbComment.Attributes["style"] = chkComment.Checked?"":"display:none";
			tbFileName.Attributes["style"] = chkFileName.Checked?"":"display:none";
			// Every action button runs the client function GetFileSelection before posting back;
			// GetSelectedFiles then reads the comma-separated ids from hFileSelection.
			btnCheckIn.Attributes["onclick"] = "GetFileSelection();";
			btnCheckOut.Attributes["onclick"] = "GetFileSelection();";
			btnGetLatest.Attributes["onclick"] = "GetFileSelection();";
			btnHistory.Attributes["onclick"] = "GetFileSelection();";
			btnRemove.Attributes["onclick"] = "GetFileSelection();";
			btnUndoCheckOut.Attributes["onclick"] = "GetFileSelection();";

			base.OnPreRender (e);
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
			this.dsFileFind1 = new BraroRia.ProjectTracking.SourceControl.ds.dsFileFind();
			this.sqlConnection1 = new System.Data.SqlClient.SqlConnection();
			this.daFileFind = new System.Data.SqlClient.SqlDataAdapter();
			this.sqlSelectCommand1 = new System.Data.SqlClient.SqlCommand();
			((System.ComponentModel.ISupportInitialize)(this.dsFileFind1)).BeginInit();
			// 
			// dsFileFind1
			// 
			this.dsFileFind1.DataSetName = "dsFileFind";
			this.dsFileFind1.Locale = new System.Globalization.CultureInfo("en-US");
			// 
			// sqlConnection1
			// 
			this.sqlConnection1.ConnectionString = ((string)(configurationAppSettings.GetValue("ConnectionString", typeof(string))));
			// 
			// daFileFind
			// 
			this.daFileFind.SelectCommand = this.sqlSelectCommand1;
			this.daFileFind.TableMappings.AddRange(new System.Data.Common.DataTableMapping[] {
																								 new System.Data.Common.DataTableMapping("Table", "sp_scFileFind", new System.Data.Common.DataColumnMapping[] {
																																																  new System.Data.Common.DataColumnMapping("IdFile", "IdFile"),
																																																  new System.Data.Common.DataColumnMapping("Name", "Name"),
																																																  new System.Data.Common.DataColumnMapping("Description", "Description"),
																																																  new System.Data.Common.DataColumnMapping("CreatedBy", "CreatedBy"),
																																																  new System.Data.Common.DataColumnMapping("CreatedOn", "CreatedOn"),
																																																  new System.Data.Common.DataColumnMapping("ModifiedOn", "ModifiedOn"),
																																																  new System.Data.Common.DataColumnMapping("CurrentOwner", "CurrentOwner"),
																																																  new System.Data.Common.DataColumnMapping("Folder", "Folder"),
																																																  new System.Data.Common.DataColumnMapping("Status", "Status"),
																																																  new System.Data.Common.DataColumnMapping("Extension", "Extension")})});
			// 
			// sqlSelectCommand1
			// 
			this.sqlSelectCommand1.CommandText = "[sp_scFileFind]";
			this.sqlSelectCommand1.CommandType = System.Data.CommandType.StoredProcedure;
			this.sqlSelectCommand1.Connection = this.sqlConnection1;
			this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ProjectId", System.Data.SqlDbType.Int, 4));
			this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@LimitOutput", System.Data.SqlDbType.Bit, 1));
			this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@OnlyLatest", System.Data.SqlDbType.Bit, 1));
			this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ModifiedBy", System.Data.SqlDbType.Int, 4));
			this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ModifiedFrom", System.Data.SqlDbType.DateTime, 8));
			this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ModifiedTo", System.Data.SqlDbType.DateTime, 8));
			this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ActionCode", System.Data.SqlDbType.NVarChar, 4));
			this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Comment", System.Data.SqlDbType.NVarChar, 300));
			this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@FileName", System.Data.SqlDbType.NVarChar, 600));
			this.dgResults.PageIndexChanged += new System.Web.UI.WebControls.DataGridPageChangedEventHandler(this.dgResults_PageIndexChanged);
			this.dgResults.DataBinding += new System.EventHandler(this.OnDataBinding);
			this.dgResults.ItemDataBound += new System.Web.UI.WebControls.DataGridItemEventHandler(this.dgResults_ItemDataBound);
			this.btnCheckOut.Click += new System.EventHandler(this.btnCheckOut_Click);
			this.btnCheckIn.Click += new System.EventHandler(this.btnCheckIn_Click);
			this.btnGetLatest.Click += new System.EventHandler(this.btnGetLatest_Click);
			this.btnUndoCheckOut.Click += new System.EventHandler(this.btnUndoCheckOut_Click);
			this.btnHistory.Click += new System.EventHandler(this.btnHistory_Click);
			this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
			this.btnFind.Click += new System.EventHandler(this.btnFind_Click);
			this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
			this.Load += new System.EventHandler(this.Page_Load);
			((System.ComponentModel.ISupportInitialize)(this.dsFileFind1)).EndInit();

		}

		/// <summary>
		/// Builds its own command on a new connection taken from the ConnectionString setting. A
		/// filter whose checkbox is unticked adds no parameter, so the stored procedure receives no
		/// value for it.
		/// </summary>
		private void OnDataBinding(object sender, System.EventArgs e)
		{
			SqlConnection cnnLink = new SqlConnection(System.Configuration.ConfigurationSettings.AppSettings["ConnectionString"]);
			try
			{
				cnnLink.Open();
				SqlCommand cmd = new SqlCommand();
				cmd.Connection = cnnLink;
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.CommandText = "sp_scFileFind";
				cmd.Parameters.Add("@UserId", SourceControl.CurrentUser.UserId);
				cmd.Parameters.Add("@ProjectId", SourceControl.CurrentProject);
				cmd.Parameters.Add("@LimitOutput", chkLimit.Checked?1:0);
				cmd.Parameters.Add("@OnlyLatest", chkOnlyLatest.Checked?1:0);
				if (chkUser.Checked)
				{
					cmd.Parameters.Add("@ModifiedBy", ddlUser.SelectedValue);
				}
				if (chkAction.Checked)
				{
					cmd.Parameters.Add("@ActionCode", ddlAction.SelectedValue);
				}
				if (chkDateInterval.Checked)
				{
					cmd.Parameters.Add("@ModifiedFrom", FileModifiedFrom.Date);
					// Moves the upper bound one day later, so a To value at midnight of day D
					// becomes midnight of D+1 and changes made during day D still fall in range.
					cmd.Parameters.Add("@ModifiedTo", FileModifiedTo.Date.AddDays(1));
				}
				if (chkComment.Checked)
				{
					cmd.Parameters.Add("@Comment", txbComment.Text);
				}
				if (chkFileName.Checked)
				{
					cmd.Parameters.Add("@FileName", txbFileName.Text);
				}

				SqlDataAdapter da = new SqlDataAdapter(cmd);
				da.Fill(dsFileFind1,"sp_scFileFind");
				// With zero rows the grid and buttons are hidden and a message is shown instead.
				if (dsFileFind1.sp_scFileFind.Rows.Count == 0)
				{
					ShowGrid(false);
					lblError.Text = "No results found. Please try again.";
					lblError.Visible = true;
				}
				else
				{
					ShowGrid(true);
				}
			}
			catch(Exception ex)
			{
				// Errors are shown in the label rather than thrown, and grid visibility is left as
				// it was before the search.
				lblError.Text = "Unexpected error occurred. Details: " + ex.Message;
				lblError.Visible = true;
			}
			finally
			{
				// Runs on success and failure alike, so the connection is closed either way.
				cnnLink.Close();
			}
		}


		/// <summary>
		/// Runs only on the first request. It fills the user list from the users of
		/// ProjectTrackingState.ProjectId, then reuses the same command and adapter for the action
		/// list.
		/// </summary>
		private void BindData()
		{
			SqlConnection cnnLink = new SqlConnection(System.Configuration.ConfigurationSettings.AppSettings["ConnectionString"]);
			try
			{
				cnnLink.Open();
				SqlCommand cmd = new SqlCommand();
				cmd.Connection = cnnLink;
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.CommandText = "sp_tmUsersSelectUponProject";
				cmd.Parameters.Add(new SqlParameter("@ProjectId", BraroRia.ProjectTrackingState.ProjectId));
				SqlDataAdapter da = new SqlDataAdapter(cmd);
				DataTable dtUsers = new DataTable();
				da.Fill(dtUsers);
				ddlUser.DataSource = dtUsers;
				ddlUser.DataValueField = dtUsers.Columns["IdUser"].ColumnName;
				ddlUser.DataTextField = dtUsers.Columns["UserName"].ColumnName;
				ddlUser.DataBind();
				DataTable dtActions = new DataTable();
				cmd.CommandText = "sp_scGetAllActions";
				// Removes @ProjectId so sp_scGetAllActions is not sent a parameter meant for the
				// previous procedure.
				cmd.Parameters.Clear();
				da.Fill(dtActions);
				ddlAction.DataSource = dtActions;
				ddlAction.DataValueField = dtActions.Columns["Code"].ColumnName;
				ddlAction.DataTextField = dtActions.Columns["Description"].ColumnName;
				ddlAction.DataBind();
				// The date range's upper bound defaults to the current moment.
				FileModifiedTo.Date = System.DateTime.Now;
			}
			catch(Exception ex)
			{
				lblError.Text = "Unexpected error occurred. Details: " + ex.Message;
				lblError.Visible = true;
			}
			finally
			{
				cnnLink.Close();
			}
		}

		/// <summary>
		/// This is used to prevent displaying duplicate files in the results grid
		/// </summary>
		public bool IsDuplicate(int Index, string FileName)
		{
				// Compares the name with the third cell of the previous grid item. For Index 0 the
				// lookup Items[-1] throws, and the catch returns false, so the first row is never
				// a duplicate.
				try
				{
					return(FileName.Trim().CompareTo(dgResults.Items[Index-1].Cells[2].Text.Trim()) == 0);
				}
				catch
				{
					return false;
				}
		}
		#endregion



		private void ShowGrid(bool show)
		{
			dgResults.Visible = show;
			pnlButtons.Visible = show;
		}

		private void btnFind_Click(object sender, System.EventArgs e)
		{
			// Returns to page 0 so a new search that has fewer pages does not leave the grid on a
			// page past its end.
			dgResults.CurrentPageIndex = 0;
			dgResults.DataBind();
		}

		private void dgResults_PageIndexChanged(object source, System.Web.UI.WebControls.DataGridPageChangedEventArgs e)
		{
			// Rebinding reruns the whole search with the filter values currently on the form, not
			// the ones used for the previous page.
			dgResults.CurrentPageIndex = e.NewPageIndex;
			dgResults.DataBind();
		}

		private void AlertNoFileSelected()
		{
			lblError.Visible = true;
			lblError.Text = "Please select file!";
			// Rebinds the whole page, which reruns the search through OnDataBinding so the grid is
			// shown again beside the message.
			this.DataBind();
		}

		/// <summary>
		/// Stores the selection in SourceControl.SelectedFiles, then redirects only if it holds at
		/// least one id; the other multi-file buttons follow the same pattern.
		/// </summary>
		private void btnCheckOut_Click(object sender, System.EventArgs e)
		{
			GetSelectedFiles();
			if (SourceControl.SelectedFiles.Count == 0)
			{
				AlertNoFileSelected();
			}
			else
			{
				Response.Redirect("CheckOut.aspx");
			}
		}

		private void btnCheckIn_Click(object sender, System.EventArgs e)
		{
			GetSelectedFiles();
			if (SourceControl.SelectedFiles.Count == 0)
			{
				AlertNoFileSelected();
			}
			else
			{
				Response.Redirect("CheckIn.aspx");
			}
		}

		private void btnGetLatest_Click(object sender, System.EventArgs e)
		{
			GetSelectedFiles();
			if (SourceControl.SelectedFiles.Count == 0)
			{
				AlertNoFileSelected();
			}
			else
			{
				Response.Redirect("GetLatestVersion.aspx");
			}
		}

		private void btnUndoCheckOut_Click(object sender, System.EventArgs e)
		{
			GetSelectedFiles();
			if (SourceControl.SelectedFiles.Count == 0)
			{
				AlertNoFileSelected();
			}
			else
			{
				Response.Redirect("UndoCheckOut.aspx");
			}
		}

		private void btnHistory_Click(object sender, System.EventArgs e)
		{
			
			GetSelectedFiles();
			// History takes exactly one file. One id redirects with that id in the query string,
			// zero ids shows the select-file alert, and two or more ids shows the one-file
			// message.
			if (SourceControl.SelectedFiles.Count == 1)
			{
				Response.Redirect("History.aspx?FileId="+ SourceControl.SelectedFiles[0]);
			}
			else
			{
				if (SourceControl.SelectedFiles.Count == 0)
				{
					AlertNoFileSelected();
				}
				else
				{
					lblError.Text = "Select one file only.";
					lblError.Visible = true;
					this.DataBind();
				}
			}
		}

		private void btnBack_Click(object sender, System.EventArgs e)
		{
			NavigateBack();
		}

		private void btnRemove_Click(object sender, System.EventArgs e)
		{
			GetSelectedFiles();
			if (SourceControl.SelectedFiles.Count == 0)
			{
				AlertNoFileSelected();
			}
			else
			{
				Response.Redirect("Remove.aspx");
			}
		}

		/// <summary>
		/// Splits the hidden field on commas and parses each part, so "3,7,12" gives [3, 7, 12]. An
		/// empty field gives an empty list, and that list still replaces any earlier selection.
		/// </summary>
		private void GetSelectedFiles()
		{
			ArrayList selFiles = new ArrayList();
			if (hFileSelection.Value != String.Empty)
			{
				string strIds = hFileSelection.Value;
				char[] seps = {','};
				string[] ids = strIds.Split(seps);
				foreach (string id in ids)
				{
					selFiles.Add(int.Parse(id));
				}
			}
			SourceControl.SelectedFiles = selFiles;
		}

		/// <summary>
		/// Header, footer and pager rows have no data item and are skipped.
		/// </summary>
		private void dgResults_ItemDataBound(object sender, System.Web.UI.WebControls.DataGridItemEventArgs e)
		{
			if (e.Item.ItemType == ListItemType.Header || e.Item.ItemType == ListItemType.Footer || e.Item.ItemType == ListItemType.Pager)
			{
				return;
			}
			
			// The checkbox is the second control in the first cell. It is given the row's IdFile
			// as an attribute, so the id is rendered together with the checkbox.
			CheckBox cbListBox = (CheckBox) e.Item.Cells[0].Controls[1];
			cbListBox.Attributes["IdFile"] = ((int) DataBinder.Eval(e.Item, "DataItem.IdFile")).ToString();
		}
	}
}
