/*
 * Lets a user filter a project's tasks by project, category, user, view, status and priority,
 * shows the result in a sortable grid, and sends the selected task on to other task pages. Filter
 * values travel in hidden inputs that client onchange scripts fill. On a postback Page_Load copies
 * them into a session snapshot keyed by ClientID, and on a first request it restores them from
 * that snapshot. The page-wide DataBind in Page_Load fills the combos from stored procedures, but
 * the grid binds only when Apply, a column sort or a restored flag sets FilterApplied. Apply
 * queries sp_tmGetTasks, while a sort only re-sorts the DataView kept in the session; PreRender
 * handlers then add placeholder items, select saved values and enable controls by selection and
 * rights.
 */
namespace BraroRia.ProjectTracking.TaskControl.Navigator
{
	using System;
	using System.Data;
	using System.Drawing;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using BraroRia.ProjectTracking.TaskControl.ds;
	using System.Data.SqlClient;
	using BraroRia.ProjectTracking.TaskControl;

	/// <summary>
	/// Uses CurrentUser and NavigateBack inherited from PageBase; its own state is split across
	/// hidden inputs, ViewState and session entries whose keys start with ClientID.
	/// </summary>
	public class TaskNavigator : PageBase
	{
		protected System.Web.UI.WebControls.DropDownList cboProjects;
		protected System.Web.UI.WebControls.DropDownList cboCategories;
		protected System.Web.UI.WebControls.DropDownList cboUsers;
		protected System.Web.UI.WebControls.CheckBox cbPlanning;
		protected System.Web.UI.WebControls.CheckBox cbStarting;
		protected System.Web.UI.WebControls.CheckBox cbInProcess;
		protected System.Web.UI.WebControls.CheckBox cbFinish;
		protected System.Web.UI.WebControls.CheckBox cbHasErrors;
		protected System.Web.UI.WebControls.CheckBox cbBlocker;
		protected System.Web.UI.WebControls.CheckBox cbCritical;
		protected System.Web.UI.WebControls.CheckBox cbMajor;
		protected System.Web.UI.WebControls.CheckBox cbMinor;
		protected System.Web.UI.WebControls.CheckBox cbTrivial;
		protected System.Web.UI.HtmlControls.HtmlInputCheckBox statusall;
		protected System.Web.UI.HtmlControls.HtmlInputCheckBox priorityall;
		protected System.Web.UI.WebControls.DropDownList cboTaskViews;
		/// <summary>
		/// These hidden inputs, together with hselTaskId, hold the filter values the server
		/// actually uses: the combos' onchange scripts write them, and the properties below parse
		/// them.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlInputHidden hselProject;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hselCategory;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hselUser;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hselTaskType;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hselTaskView;
		/// <summary>
		/// Typed datasets that the combo DataBinding handlers fill; InitializeComponent creates
		/// new, empty instances on every request.
		/// </summary>
		protected dsProjects dsProjects1;
		protected dsCategories dsCategories1;
		protected dsGetUsers dsGetUsers1;
		protected dsTaskCreate dsTaskCreate1;
		protected System.Data.SqlClient.SqlConnection sqlConnection1;
		/// <summary>
		/// Receives the sp_tmGetTasks rows through adaTasks and its table mappings.
		/// </summary>
		protected dsTasks dsTasks;
		/// <summary>
		/// Its select command holds the stored procedure parameters, and dgTasks_DataBinding
		/// assigns all of them before each Fill.
		/// </summary>
		protected System.Data.SqlClient.SqlDataAdapter adaTasks;
		protected System.Data.SqlClient.SqlCommand sqlSelectCommand1;
		protected System.Web.UI.WebControls.Button btnDetails;
		protected System.Web.UI.WebControls.Button btnEdit;
		protected System.Web.UI.WebControls.Button btnAssignments;
		protected System.Web.UI.WebControls.Button btnAttachments;
		protected System.Web.UI.WebControls.Button btnDelete;
		protected System.Web.UI.WebControls.Button btnBack;
		protected System.Web.UI.WebControls.Button btnApply;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hselTaskId;
		protected System.Web.UI.WebControls.DataGrid dgTasks;
		protected System.Web.UI.WebControls.RadioButton rbIssue;
		protected System.Web.UI.WebControls.RadioButton rbNewFeaure;
		protected System.Web.UI.WebControls.RadioButton rbImprovement;
		protected System.Web.UI.WebControls.RadioButton rbDocumentation;
		protected System.Web.UI.WebControls.RadioButton rbTesting;
		protected System.Web.UI.WebControls.RadioButton rbTaskTypesAll;
		protected System.Web.UI.WebControls.Image Image2;
		protected System.Web.UI.WebControls.Image Image1;
		protected System.Web.UI.WebControls.Button btnComments;
		protected BraroRia.ProjectTracking.TaskControl.Templates.Header Header1;
		
		protected override bool CompressPage() { return true; }

		/// <summary>
		/// FilterStateSave and FilterStateLoad both index FilterState by these values, so a stored
		/// snapshot is read back slot for slot.
		/// </summary>
		protected enum CheckBoxes
		{
			Planning, Starting, InProgress, Finish, HasErrors, Blocker, Critical,
			Major, Minor, Trivial
		}

		/// <summary>
		/// Snapshot of all filter inputs kept in the session under this control's ClientID, so two
		/// instances of the page do not share state.
		/// </summary>
		protected class FilterState
		{
			public int ProjectId;
			public int CategoryId;
			public int UserId;
			public int TaskTypeId;
			public string TaskViewCode;
			/// <summary>
			/// The field has the same name as the enum; in expressions the name means this array,
			/// while in the indexer's parameter type it means the enum.
			/// </summary>
			protected bool[] CheckBoxes;
			public int TaskId;
			/// <summary>
			/// Sorted and SortField mirror ViewState entries, Applied mirrors the session flag, and
			/// the remaining fields mirror hidden inputs.
			/// </summary>
			public bool Sorted;
			public string SortField;
			public bool Applied;

			public FilterState()
			{
				// Ten slots, one per CheckBoxes member; the indexer uses the enum value as the
				// index, so members must stay in 0..9.
				CheckBoxes = new bool[10];
			}

			/// <summary>
			/// An enum value outside 0..9 throws IndexOutOfRangeException.
			/// </summary>
			public bool this[CheckBoxes cb]
			{
				get { return CheckBoxes[(int)cb]; }
				set { CheckBoxes[(int)cb] = value; }
			}
		}

		public int ProjectId
		{
			// The hidden-field getters use int.Parse, so an empty or non-numeric value throws; the
			// fields are expected to be filled in markup or by the PreRender handlers.
			get {return int.Parse(hselProject.Value);}
			set {hselProject.Value = value.ToString();}
		}

		public int CategoryId
		{
			get {return int.Parse(hselCategory.Value);}
			set {hselCategory.Value = value.ToString();}
		}

		public int UserId
		{
			get {return int.Parse(hselUser.Value);}
			set {hselUser.Value = value.ToString();}
		}

		public int TaskTypeId
		{
			get {return int.Parse(hselTaskType.Value);}
			set {hselTaskType.Value = value.ToString();}
		}

		public string TaskViewCode
		{
			get {return hselTaskView.Value;}
			set {hselTaskView.Value = value;}
		}

		/// <summary>
		/// The filter of the chosen view (cboTaskViews values): "AssignedToMe" and "CreatedByMe" take
		/// the current user's tasks, "Last7Days" and "Last30Days" the tasks dated from that day on;
		/// "All" and any other code filter nothing (user 0, the no-date DateFrom).
		/// </summary>
		protected TaskViewStruct TaskView
		{
			get
			{
				// A new struct is built on every read, so dgTasks_DataBinding, which reads
				// TaskView several times, gets several independent copies derived from the same
				// TaskViewCode.
				TaskViewStruct view = new TaskViewStruct();
				// This timestamp must match the one dgTasks_DataBinding compares against; only an
				// exact match is sent to the query as DBNull.
				view.DateFrom = new DateTime(1999, 1, 1, 1, 1, 1, 1);
				switch(TaskViewCode)
				{
					case "AssignedToMe": view.UserId = CurrentUser.UserId; view.AssignedTo = true; break;
					case "CreatedByMe": view.UserId = CurrentUser.UserId; view.CreatedBy = true; break;
					case "Last7Days": view.DateFrom = DateTime.Today.AddDays(-7); break;
					case "Last30Days": view.DateFrom = DateTime.Today.AddDays(-30); break;
				}
				return view;
			}
		}

		public int TaskId
		{
			get {return int.Parse(hselTaskId.Value);}
			set {hselTaskId.Value = value.ToString();}
		}

		/// <summary>
		/// Kept in ViewState, so it travels with this page's postbacks, while the DataView it
		/// points to lives in the session.
		/// </summary>
		protected bool Sorted
		{
			get {return ViewState["Sorted"] == null ? false : (bool)ViewState["Sorted"];}
			set {ViewState["Sorted"] = value;}
		}

		protected string SortField
		{
			get {return ViewState["SortField"] == null ? "" : (string)ViewState["SortField"];}
			set {ViewState["SortField"] = value;}
		}

		/// <summary>
		/// The session key is ClientID plus "DataView"; the entry holds the view from the last
		/// database fill, which sort-only postbacks re-sort without querying again.
		/// </summary>
		protected DataView TasksDataView
		{
			get {return Session[ClientID + "DataView"] == null ? null :
				(DataView)Session[ClientID + "DataView"];}
			set {Session[ClientID + "DataView"] = value;}
		}

		/// <summary>
		/// A session flag. Page_Load clears it on every postback, and Apply, a sort click or a
		/// restored snapshot set it again.
		/// </summary>
		protected bool FilterApplied
		{
			get {return Session[ClientID + "Filtered"] == null ? false :
				(bool)Session[ClientID + "Filtered"];}
			set {Session[ClientID + "Filtered"] = value;}
		}

		protected override string GetPageName()
		{
			return "Task Navigator";
		}

		/// <summary>
		/// CheckUserRights also reads this value and tests the right against the selected project.
		/// </summary>
		protected override string GetUserRightForAccess()
		{
			return "CanNavigate";
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			// On a postback the current hidden-field and checkbox values are copied to the session
			// before anything else. FilterApplied is then cleared, so the grid binds only when
			// Apply or a sort click sets it again in this request.
			if(IsPostBack)
			{
				FilterStateSave();
				FilterApplied = false;
			}
			else
				FilterStateLoad();

			// DataBind runs for the whole page here, which fires the combo and grid DataBinding
			// handlers; those read ProjectId, so the hidden fields must already hold values.
			DataBind();
			
			// Runs after the combos are bound. Any user id it forces is therefore in hselUser
			// before the click handlers, which run after Load.
			SetComponentsVisibility();
			// The rights check comes after binding because a saved project the user can no longer
			// see is reset to -1 only in PreRender. With project -1 no check is done.
			CheckUserRights();
		}

		/// <summary>
		/// For any project other than -1, a user without the right is sent away by
		/// Response.Redirect, which stops the rest of the request.
		/// </summary>
		private void CheckUserRights()
		{
			if(ProjectId == -1)
				return;

			if(!CurrentUser.HasRight(GetUserRightForAccess(), ProjectId))
				Response.Redirect("~/Authentication/Common/NotAllowed.aspx");
		}

		private void SetComponentsVisibility()
		{
			// In this branch hselUser is left as it is; the user is forced only once a project is
			// chosen.
			if(ProjectId == -1)
			{
				cboCategories.Enabled = false;
				cboUsers.Enabled = false;
				btnApply.Enabled = false;
				return;
			}

			// ViewAllTasks is checked per project, so the same user may get the free user combo in
			// one project and be pinned to themselves in another.
			if(CurrentUser.HasRight("ViewAllTasks", ProjectId))
				cboUsers.Enabled = true;
			else
			{
				// Without ViewAllTasks the user filter is forced to the current user and the combo
				// is disabled, so the query only ever asks for that user's tasks.
				hselUser.Value = CurrentUser.UserId.ToString();
				cboUsers.Enabled = false;
			}

			cboCategories.Enabled = true;
			btnApply.Enabled = true;
		}

		/// <summary>
		/// Applied here is the value left by the previous request, because Page_Load clears the
		/// flag only after this call and the snapshot is not saved again later in the request.
		/// </summary>
		protected void FilterStateSave()
		{
			FilterState state = new FilterState();

			state.ProjectId = ProjectId;
			state.CategoryId = CategoryId;
			state.UserId = UserId;
			state.TaskTypeId = TaskTypeId;
			state.TaskViewCode = TaskViewCode;
			state.TaskId = TaskId;
			state.Sorted = Sorted;
			state.SortField = SortField;
			state.Applied = FilterApplied;

			state[CheckBoxes.Planning] = cbPlanning.Checked;
			state[CheckBoxes.Starting] = cbStarting.Checked;
			state[CheckBoxes.InProgress] = cbInProcess.Checked;
			state[CheckBoxes.Finish] = cbFinish.Checked;
			state[CheckBoxes.HasErrors] = cbHasErrors.Checked;

			state[CheckBoxes.Blocker] = cbBlocker.Checked;
			state[CheckBoxes.Critical] = cbCritical.Checked;
			state[CheckBoxes.Major] = cbMajor.Checked;
			state[CheckBoxes.Minor] = cbMinor.Checked;
			state[CheckBoxes.Trivial] = cbTrivial.Checked;

			// FilterStateLoad and cboProjects_DataBinding read this same key.
			Session[ClientID + "State"] = state;
		}

		protected void FilterStateLoad()
		{
			try
			{
				// A missing or unreadable session entry throws inside the try, and the catch
				// leaves every control at its markup default.
				FilterState state = (FilterState)Session[ClientID + "State"];

				ProjectId = state.ProjectId;
				CategoryId = state.CategoryId;
				UserId = state.UserId;
				TaskTypeId = state.TaskTypeId;
				TaskViewCode = state.TaskViewCode;
				TaskId = state.TaskId;
				Sorted = state.Sorted;
				SortField = state.SortField;
				// Restoring the flag means a first request after an applied filter binds the grid
				// again during Page_Load's DataBind.
				FilterApplied = state.Applied;

				cbPlanning.Checked = state[CheckBoxes.Planning];
				cbStarting.Checked = state[CheckBoxes.Starting];
				cbInProcess.Checked = state[CheckBoxes.InProgress];
				cbFinish.Checked = state[CheckBoxes.Finish];
				cbHasErrors.Checked = state[CheckBoxes.HasErrors];

				cbBlocker.Checked = state[CheckBoxes.Blocker];
				cbCritical.Checked = state[CheckBoxes.Critical];
				cbMajor.Checked = state[CheckBoxes.Major];
				cbMinor.Checked = state[CheckBoxes.Minor];
				cbTrivial.Checked = state[CheckBoxes.Trivial];
			}
			catch
			{
			}
		}

		#region Web Form Designer generated code
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// Handlers and the Load hook are attached before base.OnInit runs, so they are in
			// place for every later stage of the page.
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			System.Configuration.AppSettingsReader configurationAppSettings = new System.Configuration.AppSettingsReader();
			this.dsProjects1 = new BraroRia.ProjectTracking.TaskControl.ds.dsProjects();
			this.dsCategories1 = new BraroRia.ProjectTracking.TaskControl.ds.dsCategories();
			this.dsGetUsers1 = new BraroRia.ProjectTracking.TaskControl.ds.dsGetUsers();
			this.dsTaskCreate1 = new BraroRia.ProjectTracking.TaskControl.ds.dsTaskCreate();
			this.sqlConnection1 = new System.Data.SqlClient.SqlConnection();
			this.dsTasks = new BraroRia.ProjectTracking.TaskControl.ds.dsTasks();
			this.adaTasks = new System.Data.SqlClient.SqlDataAdapter();
			this.sqlSelectCommand1 = new System.Data.SqlClient.SqlCommand();
			((System.ComponentModel.ISupportInitialize)(this.dsProjects1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dsCategories1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dsGetUsers1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dsTaskCreate1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dsTasks)).BeginInit();
			this.cboProjects.DataBinding += new System.EventHandler(this.cboProjects_DataBinding);
			this.cboProjects.SelectedIndexChanged += new System.EventHandler(this.cboProjects_SelectedIndexChanged);
			this.cboProjects.PreRender += new System.EventHandler(this.cboProjects_PreRender);
			this.cboCategories.DataBinding += new System.EventHandler(this.cboCategories_DataBinding);
			this.cboCategories.SelectedIndexChanged += new System.EventHandler(this.OnFilterChanged);
			this.cboCategories.PreRender += new System.EventHandler(this.cboCategories_PreRender);
			this.cboUsers.DataBinding += new System.EventHandler(this.cboUsers_DataBinding);
			this.cboUsers.SelectedIndexChanged += new System.EventHandler(this.OnFilterChanged);
			this.cboUsers.PreRender += new System.EventHandler(this.cboUsers_PreRender);
			this.cboTaskViews.SelectedIndexChanged += new System.EventHandler(this.OnFilterChanged);
			this.cboTaskViews.PreRender += new System.EventHandler(this.cboTaskViews_PreRender);
			this.btnApply.Click += new System.EventHandler(this.btnApply_Click);
			this.dgTasks.PreRender += new System.EventHandler(this.dgTasks_PreRender);
			this.dgTasks.SortCommand += new System.Web.UI.WebControls.DataGridSortCommandEventHandler(this.dgTasks_SortCommand);
			this.dgTasks.DataBinding += new System.EventHandler(this.dgTasks_DataBinding);
			this.dgTasks.ItemDataBound += new System.Web.UI.WebControls.DataGridItemEventHandler(this.dgTasks_ItemDataBound);
			this.btnDetails.Click += new System.EventHandler(this.btnDetails_Click);
			this.btnEdit.Click += new System.EventHandler(this.btnEdit_Click);
			this.btnAssignments.Click += new System.EventHandler(this.btnAssignments_Click);
			this.btnAttachments.Click += new System.EventHandler(this.btnAttachments_Click);
			this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
			this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
			// 
			// dsProjects1
			// 
			this.dsProjects1.DataSetName = "dsProjects";
			this.dsProjects1.Locale = new System.Globalization.CultureInfo("en-US");
			// 
			// dsCategories1
			// 
			this.dsCategories1.DataSetName = "dsCategories";
			this.dsCategories1.Locale = new System.Globalization.CultureInfo("en-US");
			// 
			// dsGetUsers1
			// 
			this.dsGetUsers1.DataSetName = "dsGetUsers";
			this.dsGetUsers1.Locale = new System.Globalization.CultureInfo("en-US");
			// 
			// dsTaskCreate1
			// 
			this.dsTaskCreate1.DataSetName = "dsTaskCreate";
			this.dsTaskCreate1.Locale = new System.Globalization.CultureInfo("en-US");
			// 
			// sqlConnection1
			// 
			this.sqlConnection1.ConnectionString = ((string)(configurationAppSettings.GetValue("ConnectionString", typeof(string))));
			// 
			// dsTasks
			// 
			this.dsTasks.DataSetName = "dsTasks";
			this.dsTasks.Locale = new System.Globalization.CultureInfo("en-US");
			// 
			// adaTasks
			// 
			this.adaTasks.SelectCommand = this.sqlSelectCommand1;
			this.adaTasks.TableMappings.AddRange(new System.Data.Common.DataTableMapping[] {
																								new System.Data.Common.DataTableMapping("Table", "sp_tmGetTasks", new System.Data.Common.DataColumnMapping[] {
																																																	new System.Data.Common.DataColumnMapping("IdTask", "IdTask"),
																																																	new System.Data.Common.DataColumnMapping("TaskTypeId", "TaskTypeId"),
																																																	new System.Data.Common.DataColumnMapping("Description", "Description"),
																																																	new System.Data.Common.DataColumnMapping("TypeImageUrl", "TypeImageUrl"),
																																																	new System.Data.Common.DataColumnMapping("TaskStatusId", "TaskStatusId"),
																																																	new System.Data.Common.DataColumnMapping("StatusImageUrl", "StatusImageUrl"),
																																																	new System.Data.Common.DataColumnMapping("TaskPriorityId", "TaskPriorityId"),
																																																	new System.Data.Common.DataColumnMapping("PriorityImageUrl", "PriorityImageUrl"),
																																																	new System.Data.Common.DataColumnMapping("CreatedBy", "CreatedBy"),
																																																	new System.Data.Common.DataColumnMapping("CategoryId", "CategoryId"),
																																																	new System.Data.Common.DataColumnMapping("PCDescription", "PCDescription"),
																																																	new System.Data.Common.DataColumnMapping("TaskCode", "TaskCode"),
																																																	new System.Data.Common.DataColumnMapping("TaskName", "TaskName"),
																																																	new System.Data.Common.DataColumnMapping("EstimationTime", "EstimationTime"),
																																																	new System.Data.Common.DataColumnMapping("StartFrom", "StartFrom"),
																																																	new System.Data.Common.DataColumnMapping("FinishTo", "FinishTo"),
																																																	new System.Data.Common.DataColumnMapping("TimeSpent", "TimeSpent")}),
																								new System.Data.Common.DataTableMapping("Table1", "Table1", new System.Data.Common.DataColumnMapping[] {
																																																	new System.Data.Common.DataColumnMapping("IdTask", "IdTask"),
																																																	new System.Data.Common.DataColumnMapping("TaskTypeId", "TaskTypeId"),
																																																	new System.Data.Common.DataColumnMapping("Description", "Description"),
																																																	new System.Data.Common.DataColumnMapping("TypeImageUrl", "TypeImageUrl"),
																																																	new System.Data.Common.DataColumnMapping("TaskStatusId", "TaskStatusId"),
																																																	new System.Data.Common.DataColumnMapping("StatusImageUrl", "StatusImageUrl"),
																																																	new System.Data.Common.DataColumnMapping("TaskPriorityId", "TaskPriorityId"),
																																																	new System.Data.Common.DataColumnMapping("PriorityImageUrl", "PriorityImageUrl"),
																																																	new System.Data.Common.DataColumnMapping("CreatedBy", "CreatedBy"),
																																																	new System.Data.Common.DataColumnMapping("CategoryId", "CategoryId"),
																																																	new System.Data.Common.DataColumnMapping("PCDescription", "PCDescription"),
																																																	new System.Data.Common.DataColumnMapping("TaskCode", "TaskCode"),
																																																	new System.Data.Common.DataColumnMapping("TaskName", "TaskName"),
																																																	new System.Data.Common.DataColumnMapping("EstimationTime", "EstimationTime"),
																																																	new System.Data.Common.DataColumnMapping("StartFrom", "StartFrom"),
																																																	new System.Data.Common.DataColumnMapping("FinishTo", "FinishTo")}),
																								new System.Data.Common.DataTableMapping("Table2", "Table2", new System.Data.Common.DataColumnMapping[] {
																																																	new System.Data.Common.DataColumnMapping("IdTask", "IdTask"),
																																																	new System.Data.Common.DataColumnMapping("TaskTypeId", "TaskTypeId"),
																																																	new System.Data.Common.DataColumnMapping("Description", "Description"),
																																																	new System.Data.Common.DataColumnMapping("TypeImageUrl", "TypeImageUrl"),
																																																	new System.Data.Common.DataColumnMapping("TaskStatusId", "TaskStatusId"),
																																																	new System.Data.Common.DataColumnMapping("StatusImageUrl", "StatusImageUrl"),
																																																	new System.Data.Common.DataColumnMapping("TaskPriorityId", "TaskPriorityId"),
																																																	new System.Data.Common.DataColumnMapping("PriorityImageUrl", "PriorityImageUrl"),
																																																	new System.Data.Common.DataColumnMapping("CreatedBy", "CreatedBy"),
																																																	new System.Data.Common.DataColumnMapping("CategoryId", "CategoryId"),
																																																	new System.Data.Common.DataColumnMapping("PCDescription", "PCDescription"),
																																																	new System.Data.Common.DataColumnMapping("TaskCode", "TaskCode"),
																																																	new System.Data.Common.DataColumnMapping("TaskName", "TaskName"),
																																																	new System.Data.Common.DataColumnMapping("EstimationTime", "EstimationTime"),
																																																	new System.Data.Common.DataColumnMapping("StartFrom", "StartFrom"),
																																																	new System.Data.Common.DataColumnMapping("FinishTo", "FinishTo")}),
																								new System.Data.Common.DataTableMapping("Table3", "Table3", new System.Data.Common.DataColumnMapping[] {
																																																	new System.Data.Common.DataColumnMapping("IdTask", "IdTask"),
																																																	new System.Data.Common.DataColumnMapping("TaskTypeId", "TaskTypeId"),
																																																	new System.Data.Common.DataColumnMapping("Description", "Description"),
																																																	new System.Data.Common.DataColumnMapping("TypeImageUrl", "TypeImageUrl"),
																																																	new System.Data.Common.DataColumnMapping("TaskStatusId", "TaskStatusId"),
																																																	new System.Data.Common.DataColumnMapping("StatusImageUrl", "StatusImageUrl"),
																																																	new System.Data.Common.DataColumnMapping("TaskPriorityId", "TaskPriorityId"),
																																																	new System.Data.Common.DataColumnMapping("PriorityImageUrl", "PriorityImageUrl"),
																																																	new System.Data.Common.DataColumnMapping("CreatedBy", "CreatedBy"),
																																																	new System.Data.Common.DataColumnMapping("CategoryId", "CategoryId"),
																																																	new System.Data.Common.DataColumnMapping("PCDescription", "PCDescription"),
																																																	new System.Data.Common.DataColumnMapping("TaskCode", "TaskCode"),
																																																	new System.Data.Common.DataColumnMapping("TaskName", "TaskName"),
																																																	new System.Data.Common.DataColumnMapping("EstimationTime", "EstimationTime"),
																																																	new System.Data.Common.DataColumnMapping("StartFrom", "StartFrom"),
																																																	new System.Data.Common.DataColumnMapping("FinishTo", "FinishTo")}),
																								new System.Data.Common.DataTableMapping("Table4", "Table4", new System.Data.Common.DataColumnMapping[] {
																																																	new System.Data.Common.DataColumnMapping("IdTask", "IdTask"),
																																																	new System.Data.Common.DataColumnMapping("TaskTypeId", "TaskTypeId"),
																																																	new System.Data.Common.DataColumnMapping("Description", "Description"),
																																																	new System.Data.Common.DataColumnMapping("TaskStatusId", "TaskStatusId"),
																																																	new System.Data.Common.DataColumnMapping("StatusImageUrl", "StatusImageUrl"),
																																																	new System.Data.Common.DataColumnMapping("TaskPriorityId", "TaskPriorityId"),
																																																	new System.Data.Common.DataColumnMapping("PriorityImageUrl", "PriorityImageUrl"),
																																																	new System.Data.Common.DataColumnMapping("CreatedBy", "CreatedBy"),
																																																	new System.Data.Common.DataColumnMapping("CategoryId", "CategoryId"),
																																																	new System.Data.Common.DataColumnMapping("PCDescription", "PCDescription"),
																																																	new System.Data.Common.DataColumnMapping("TaskCode", "TaskCode"),
																																																	new System.Data.Common.DataColumnMapping("TaskName", "TaskName"),
																																																	new System.Data.Common.DataColumnMapping("EstimationTime", "EstimationTime"),
																																																	new System.Data.Common.DataColumnMapping("StartFrom", "StartFrom"),
																																																	new System.Data.Common.DataColumnMapping("FinishTo", "FinishTo")})});
			// 
			// sqlSelectCommand1
			// 
			this.sqlSelectCommand1.CommandText = "[sp_tmGetTasks]";
			this.sqlSelectCommand1.CommandType = System.Data.CommandType.StoredProcedure;
			this.sqlSelectCommand1.Connection = this.sqlConnection1;
			this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@IdUser", System.Data.SqlDbType.Int, 4));
			this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@IdCategory", System.Data.SqlDbType.Int, 4));
			this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@IdProject", System.Data.SqlDbType.Int, 4));
			this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@IdTaskType", System.Data.SqlDbType.Int, 4));
			this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@IdTaskPriority1", System.Data.SqlDbType.Int, 4));
			this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@IdTaskPriority2", System.Data.SqlDbType.Int, 4));
			this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@IdTaskPriority3", System.Data.SqlDbType.Int, 4));
			this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@IdTaskPriority4", System.Data.SqlDbType.Int, 4));
			this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@IdTaskPriority5", System.Data.SqlDbType.Int, 4));
			this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@IdTaskStatus1", System.Data.SqlDbType.Int, 4));
			this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@IdTaskStatus2", System.Data.SqlDbType.Int, 4));
			this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@IdTaskStatus3", System.Data.SqlDbType.Int, 4));
			this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@IdTaskStatus4", System.Data.SqlDbType.Int, 4));
			this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@IdTaskStatus5", System.Data.SqlDbType.Int, 4));
			this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@TaskDate", System.Data.SqlDbType.DateTime, 8));
			this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@TaskAssigned", System.Data.SqlDbType.Bit, 1));
			this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@TaskCreated", System.Data.SqlDbType.Bit, 1));
			this.btnComments.Click += new System.EventHandler(this.btnComments_Click);
			// 
			// TaskNavigator
			// 
			this.Load += new System.EventHandler(this.Page_Load);
			((System.ComponentModel.ISupportInitialize)(this.dsProjects1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dsCategories1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dsGetUsers1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dsTaskCreate1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dsTasks)).EndInit();

		}
		#endregion

		private void cboProjects_DataBinding(object sender, System.EventArgs e)
		{
			SqlCommand command = Utility.GetSqlConnection().CreateCommand();
			command.CommandType = CommandType.StoredProcedure;
			command.CommandText = "sp_tmGetProjectsForUser";
			command.Parameters.Add("@UserId", CurrentUser.UserId);
			
			SqlDataAdapter dataAdapter = new SqlDataAdapter(command);
			// The first result set is named "Table" by default; the mapping sends its rows into
			// the typed table of the procedure's name instead of a new table.
			dataAdapter.TableMappings.Add("Table", "sp_tmGetProjectsForUser");
			dataAdapter.Fill(dsProjects1);
			
			// The selection is cleared before the page binds the combo; otherwise a stale selected
			// value missing from the new item list would throw during binding.
			cboProjects.SelectedIndex = -1;
			cboProjects.SelectedValue = null;

			// If there is no session state available.
			if(Session[ClientID + "State"] == null)
				ProjectId = BraroRia.ProjectTrackingState.ProjectId;
		}

		/// <summary>
		/// PreRender runs after the DataBind in Page_Load has rebuilt the item list, so the
		/// placeholder is inserted once per request and does not pile up across postbacks.
		/// </summary>
		private void cboProjects_PreRender(object sender, System.EventArgs e)
		{
			// The client script copies the picked value into the hidden field, which is what the
			// server reads on the next postback; the combo's own selection is not used.
			cboProjects.Attributes["onchange"] = string.Format("document.all['{0}'].value=value;",
				hselProject.ClientID);
	
			// The "<select>" item maps to -1, which every handler treats as "no project". A saved
			// id that is not in the list raises ArgumentOutOfRangeException and falls back to it.
			cboProjects.Items.Insert(0, new ListItem("<select>", "-1"));
			try
			{
				cboProjects.SelectedValue = ProjectId.ToString();
			}
			catch(ArgumentOutOfRangeException)
			{
				cboProjects.SelectedIndex = 0;
				ProjectId = -1;
			}
		}

		private void cboCategories_DataBinding(object sender, System.EventArgs e)
		{
			// With no project the dataset stays empty, and the combo ends up holding only the
			// "<All>" item added in PreRender.
			if(ProjectId != -1)
			{
				SqlCommand command = Utility.GetSqlConnection().CreateCommand();
				command.CommandType = CommandType.StoredProcedure;
				command.CommandText = "sp_tmGetProjectCategories";
				command.Parameters.Add("@IdProject", ProjectId);
				
				SqlDataAdapter dataAdapter = new SqlDataAdapter(command);
				dataAdapter.TableMappings.Add("Table", "sp_tmGetProjectCategories");
				dataAdapter.Fill(dsCategories1);
			}
		}

		private void cboCategories_PreRender(object sender, System.EventArgs e)
		{
			cboCategories.Attributes["onchange"] = string.Format("document.all['{0}'].value=value;",
				hselCategory.ClientID);

			// "<All>" maps to 0; an unknown saved category falls back to it. The users combo below
			// follows the same rule.
			cboCategories.Items.Insert(0, new ListItem("<All>", "0"));
			try
			{
				cboCategories.SelectedValue = CategoryId.ToString();
			}
			catch(ArgumentOutOfRangeException)
			{
				cboCategories.SelectedIndex = 0;
				CategoryId = 0;
			}
		}

		private void cboUsers_DataBinding(object sender, System.EventArgs e)
		{
			if(ProjectId != -1)
			{
				SqlCommand command = Utility.GetSqlConnection().CreateCommand();
				command.CommandType = CommandType.StoredProcedure;
				command.CommandText = "sp_tmUsersSelectUponProject";
				command.Parameters.Add("@ProjectId", ProjectId);
				
				SqlDataAdapter dataAdapter = new SqlDataAdapter(command);
				// The rows go into the typed table sp_tmGetUsers even though the procedure has a
				// different name.
				dataAdapter.TableMappings.Add("Table", "sp_tmGetUsers");
				dataAdapter.Fill(dsGetUsers1);
			}			
		}

		private void cboUsers_PreRender(object sender, System.EventArgs e)
		{
			cboUsers.Attributes["onchange"] = string.Format("document.all['{0}'].value=value;",
				hselUser.ClientID);

			cboUsers.Items.Insert(0, new ListItem("<All>", "0"));
			try
			{
				// When SetComponentsVisibility has forced the current user, that id is selected
				// here. If the project's list lacks it, the fallback writes 0 until the next Load
				// forces the id again.
				cboUsers.SelectedValue = UserId.ToString();
			}
			catch(ArgumentOutOfRangeException)
			{
				cboUsers.SelectedIndex = 0;
				UserId = 0;
			}
		}

		private void cboTaskViews_PreRender(object sender, System.EventArgs e)
		{
			cboTaskViews.Attributes["onchange"] = string.Format("document.all['{0}'].value=value;",
				hselTaskView.ClientID);

			try
			{
				// TaskViewCode must match an item value in the markup; if it does not, the first
				// item is selected and the code becomes "All".
				cboTaskViews.SelectedValue = TaskViewCode;
			}
			catch(ArgumentOutOfRangeException)
			{
				cboTaskViews.SelectedIndex = 0;
				TaskViewCode = "All";
			}
		}

		/// <summary>
		/// These redirect handlers append the posted TaskId as a query string. dgTasks_PreRender
		/// enables Details, Edit, Assignments, Attachments and Delete only for a nonzero id.
		/// </summary>
		private void btnDetails_Click(object sender, System.EventArgs e)
		{
			Response.Redirect("../Tasks/View.aspx?TaskId=" + TaskId);
		}

		private void btnEdit_Click(object sender, System.EventArgs e)
		{
			Response.Redirect("../Tasks/Edit.aspx?Assignments=0&TaskId=" + TaskId);
		}

		private void btnAssignments_Click(object sender, System.EventArgs e)
		{
			// Opens the same Edit page as btnEdit, but with Assignments=1 instead of 0.
			Response.Redirect("../Tasks/Edit.aspx?Assignments=1&TaskId=" + TaskId);
		}

		private void btnAttachments_Click(object sender, System.EventArgs e)
		{
			Response.Redirect("../Tasks/TaskAttachment/Attach.aspx?TaskId=" + TaskId);
		}

		private void btnComments_Click(object sender, System.EventArgs e)
		{
			Response.Redirect("../Tasks/TaskComment/Comment.aspx?TaskId=" + TaskId);
		}

		private void btnDelete_Click(object sender, System.EventArgs e)
		{
			Response.Redirect("../Tasks/Obsolete.aspx?TaskId=" + TaskId);
		}

		private void btnBack_Click(object sender, System.EventArgs e)
		{
			NavigateBack();
		}

		private void btnApply_Click(object sender, System.EventArgs e)
		{
			FilterApplied = true;
			// Register a new filter setting
			Sorted = false;
			// Sorted was cleared first, so dgTasks_DataBinding skips the session view and queries
			// with the posted filters. SortField is kept, so the new rows come back in the last
			// chosen order.
			dgTasks.DataBind();
		}

		private void dgTasks_PreRender(object sender, System.EventArgs e)
		{
			// TaskId 0 means no row is selected; it is set on the client through the row onclick
			// script.
			bool isTaskSelected = (TaskId != 0);

			btnDetails.Enabled = isTaskSelected;
			btnEdit.Enabled = isTaskSelected;
			btnAssignments.Enabled = isTaskSelected;
			btnAttachments.Enabled = isTaskSelected;
			btnDelete.Enabled = isTaskSelected;

			// Column 11 is shown only to project managers of the current project; the index
			// depends on the column order in the markup.
			dgTasks.Columns[11].Visible = CurrentUser.HasRole(Role.ProjectManager, ProjectId);
		}
		private void dgTasks_ItemDataBound(object sender, System.Web.UI.WebControls.DataGridItemEventArgs e)
		{
			if( e.Item.ItemType == ListItemType.Pager ||
				e.Item.ItemType == ListItemType.Header ||
				e.Item.ItemType == ListItemType.Footer)
				return;

			// Cell 0 text is placed into the script call as is, so that cell must hold the numeric
			// task id.
			e.Item.Attributes["onclick"] = "OnRowSelected(" + e.Item.Cells[0].Text + ")";
			// Both casts need non-null int columns; a DBNull in either column would throw here.
			e.Item.Attributes["Priority"] = 
				((int)DataBinder.Eval(e.Item, "DataItem.TaskPriorityId")).ToString();
			e.Item.Attributes["TaskId"] = 
				((int)DataBinder.Eval(e.Item, "DataItem.IdTask")).ToString();
		}

		private void dgTasks_SortCommand(object source, System.Web.UI.WebControls.DataGridSortCommandEventArgs e)
		{
			// The column's SortExpression becomes DataView.Sort unchanged, so it must name a
			// column of sp_tmGetTasks, optionally followed by ASC or DESC.
			SortField = e.SortExpression;
			// FilterApplied is set so this bind is not skipped by the guard in
			// dgTasks_DataBinding.
			Sorted = true;
			FilterApplied = true;
			dgTasks.DataBind();
		}

		/// <summary>
		/// The method takes one of three paths: it skips the bind when no flag is set, re-sorts the
		/// session view for a sort click, or otherwise fills dsTasks from the database and binds
		/// its default view.
		/// </summary>
		private void dgTasks_DataBinding(object sender, System.EventArgs e)
		{
			// Ignore a databind that was not caused by the Apply button.
			if(!FilterApplied)
				return;

			// Reapply existing filter.
			if(Sorted && TasksDataView != null)
			{
				// Returns before the database branch, so a sort click never queries again; the
				// rows shown are those of the last fill stored in the session.
				TasksDataView.Sort = SortField;
				dgTasks.DataSource = TasksDataView;
				return;
			}
			
			// Fill tasks from database.
			if(dsTasks.sp_tmGetTasks.Count == 0)
			{
				SqlParameterCollection parameters = adaTasks.SelectCommand.Parameters;
			
				// When no user is picked in the combo (0), the user stored in TaskView takes its
				// place; a picked user always wins over TaskView.
				parameters["@IdUser"].Value = (UserId == 0 && TaskView.UserId != 0) ?
					TaskView.UserId : UserId; 
				parameters["@IdProject"].Value = ProjectId;
				parameters["@IdCategory"].Value = CategoryId;
				parameters["@IdTaskType"].Value = TaskTypeId;

				// Each priority box sends its own id (1 to 5) when checked and 0 when clear, so
				// the procedure gets five separate slots rather than a list. Example: only Blocker
				// and Minor checked sends 1, 0, 0, 4, 0.
				parameters["@IdTaskPriority1"].Value = cbBlocker.Checked ? (int)PriorityTask.Blocker : 0;
				parameters["@IdTaskPriority2"].Value = cbCritical.Checked ? (int)PriorityTask.Critical : 0;
				parameters["@IdTaskPriority3"].Value = cbMajor.Checked ? (int)PriorityTask.Major : 0;
				parameters["@IdTaskPriority4"].Value = cbMinor.Checked ? (int)PriorityTask.Minor : 0;
				parameters["@IdTaskPriority5"].Value = cbTrivial.Checked ? (int)PriorityTask.Trivial : 0;
				
				// Status boxes use the same scheme as priorities: ids 1 to 5 in the order
				// Planning, Starting, InProgress, Finish, HasErrors, and 0 for an unchecked box.
				parameters["@IdTaskStatus1"].Value = cbPlanning.Checked ? (int)StatusTask.Planning : 0;
				parameters["@IdTaskStatus2"].Value = cbStarting.Checked ? (int)StatusTask.Starting : 0;
				parameters["@IdTaskStatus3"].Value = cbInProcess.Checked ? (int)StatusTask.InProcess : 0;
				parameters["@IdTaskStatus4"].Value = cbFinish.Checked ? (int)StatusTask.Finish : 0;
				parameters["@IdTaskStatus5"].Value = cbHasErrors.Checked ? (int)StatusTask.HasErrors : 0;
				
				// This exact timestamp is treated as "no date filter" and is sent as DBNull; any
				// other DateFrom is passed on as the lower task date.
				parameters["@TaskDate"].Value = 
					TaskView.DateFrom == new DateTime(1999, 1, 1, 1, 1, 1, 1) ? DBNull.Value : 
					(object)TaskView.DateFrom;
				// The assigned and created flags are sent even when a picked user overrides
				// TaskView.UserId. Example: user 5 picked with AssignedToMe sends @IdUser 5 with
				// @TaskAssigned true, and with no user picked the current user's id is sent
				// instead.
				parameters["@TaskAssigned"].Value = TaskView.AssignedTo;
				parameters["@TaskCreated"].Value = TaskView.CreatedBy;

				// The table mappings put the first result set into sp_tmGetTasks and any further
				// sets, Table1 to Table4, into tables of their own names.
				adaTasks.Fill(dsTasks);
			}

			// Display filtered tasks.
			if(dsTasks.Tables.Count > 0)
			{
				// The sorted default view is stored in the session as well as bound, so a later
				// sort-only postback can find it.
				dsTasks.sp_tmGetTasks.DefaultView.Sort = SortField;
				dgTasks.DataSource = TasksDataView = dsTasks.sp_tmGetTasks.DefaultView;
			}
		}

		/// <summary>
		/// Attached to the category, user and view combos and does nothing. A change there only
		/// updates the hidden inputs and reaches the grid when Apply is clicked.
		/// </summary>
		private void OnFilterChanged(object sender, System.EventArgs e)
		{
		}

		private void cboProjects_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// A project change must refill from the database instead of re-sorting the session
			// view of the old project.
			Sorted = false;
		}

		/// <summary>
		/// Maps priority ids 1 to 5 to names, the same ids the priority checkboxes send; any other
		/// id gives an empty string.
		/// </summary>
		public string GetPriorityName(int TaskPriorityId)
		{
			switch(TaskPriorityId)
			{
				case (int)PriorityTask.Blocker: return "blocker";
				case (int)PriorityTask.Critical: return "critical";
				case (int)PriorityTask.Major: return "major";
				case (int)PriorityTask.Minor: return "minor";
				case (int)PriorityTask.Trivial: return "trivial";
				default: return "";
			}
		}

		/// <summary>
		/// Value type returned by TaskView. Fields left unset stay 0 and false, so by default no
		/// user replaces the picked one and the assigned and created flags go out as false.
		/// </summary>
		public struct TaskViewStruct
		{
			public int UserId;
			public bool AssignedTo;
			public bool CreatedBy;
			public DateTime DateFrom;
		}
	}
}
