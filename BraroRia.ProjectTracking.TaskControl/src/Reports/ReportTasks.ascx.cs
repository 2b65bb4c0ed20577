/*
 * Runs one of several task report stored procedures for a set of projects and a date range, and
 * shows the rows in a sortable DataGrid. The host sets ProjectList, DateFrom, DateTo and Type,
 * then calls Generate, which rebinds the grid; the grid's DataBinding handler queries the database
 * and caches the resulting view in Session. A header sort only records the sort expression and
 * rebinds, so the handler re-sorts the cached view instead of querying again. Sort state lives in
 * ViewState and the view in Session, but the report parameters are held only in fields.
 */
namespace BraroRia.ProjectTracking.TaskControl.Reports
{
    using System;
    using System.Data;
    using System.Web;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;

	public class ReportTasks : UserControlBase
	{
		protected System.Web.UI.WebControls.DataGrid dgTasks;
		protected string _ProjectList;
		protected System.DateTime _DateFrom;
		protected System.Data.SqlClient.SqlConnection sqlConnection1;

		protected System.DateTime _DateTo;
		protected BraroRia.ProjectTracking.TaskControl.ds.dsReportTasks dsReportTasks1;
		protected ReportType _ReportType;

        public DateTime DateFrom
        {
            get { return _DateFrom; }
            set { _DateFrom = value; }
        }

        public DateTime DateTo
        {
            get { return _DateTo; }
            set { _DateTo = value; }
        }

        public ReportType Type
        {
            get { return _ReportType; }
            set { _ReportType = value; }
        }

        /// <summary>
        /// Keyed by ClientID so two instances of the control on one page keep separate views, and
        /// held in Session so a later sort can reuse the rows. It is null until a query has run in
        /// this session.
        /// </summary>
        protected DataView TasksDataView
        {
            get { return ((Session[ClientID+"DataView"])==null)? null:(DataView)Session[ClientID+"DataView"]; }
            set { Session[ClientID+"DataView"] = value; }
        }

        /// <summary>
        /// True only between a header sort and the next Generate; it tells dgTasks_DataBinding to
        /// reuse TasksDataView instead of querying.
        /// </summary>
        protected bool Sorted
        {
            get { return ((ViewState["Sorted"])==null)? false:(bool)ViewState["Sorted"]; }
            set { ViewState["Sorted"] = value; }
        }

        /// <summary>
        /// Empty until a sortable header is clicked. Generate does not clear it, so a new query
        /// comes back sorted by the last chosen column.
        /// </summary>
        protected string SortField
        {
            get { return ((ViewState["SortField"])==null)? "":(string)ViewState["SortField"]; }
            set { ViewState["SortField"] = value; }
        }

        public string ProjectList
        {
            get { return _ProjectList; }
            set { _ProjectList = value; }
        }

        private void Page_Load(object sender, System.EventArgs e)
        {

        }

		protected override void OnInit(EventArgs e)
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
            System.Configuration.AppSettingsReader configurationAppSettings = new System.Configuration.AppSettingsReader();
            this.sqlConnection1 = new System.Data.SqlClient.SqlConnection();
            this.dsReportTasks1 = new BraroRia.ProjectTracking.TaskControl.ds.dsReportTasks();
            ((System.ComponentModel.ISupportInitialize)(this.dsReportTasks1)).BeginInit();
            this.dgTasks.SortCommand += new System.Web.UI.WebControls.DataGridSortCommandEventHandler(this.dgTasks_SortCommand);
            this.dgTasks.DataBinding += new System.EventHandler(this.dgTasks_DataBinding);
            // 
            // sqlConnection1
            // 
            this.sqlConnection1.ConnectionString = ((string)(configurationAppSettings.GetValue("ConnectionString", typeof(string))));
            // 
            // dsReportTasks1
            // 
            this.dsReportTasks1.DataSetName = "dsReportTasks";
            this.dsReportTasks1.Locale = new System.Globalization.CultureInfo("en-US");
            this.Load += new System.EventHandler(this.Page_Load);
            ((System.ComponentModel.ISupportInitialize)(this.dsReportTasks1)).EndInit();

		}

        /// <summary>
        /// Set ProjectList, DateFrom, DateTo and Type before calling this. Sorted is cleared, so a
        /// Generate after a sort queries the database again instead of re-sorting the last rows.
        /// </summary>
        public void Generate()
        {
            Sorted = false;
            dgTasks.DataBind();
        }

        /// <summary>
        /// Records the clicked column's sort expression and rebinds; DataBinding then sorts the
        /// cached view without a database round trip.
        /// </summary>
        private void dgTasks_SortCommand(object source, System.Web.UI.WebControls.DataGridSortCommandEventArgs e)
        {
            SortField = e.SortExpression;
            Sorted = true;
            dgTasks.DataBind();
        }


        /// <summary>
        /// Supplies the grid's DataSource on every bind. The cached path needs both Sorted and a
        /// view in Session; if the Session entry is gone, the code falls through and queries again.
        /// </summary>
        private void dgTasks_DataBinding(object sender, System.EventArgs e)
        {
            if (Sorted && (TasksDataView!=null))
            {
                TasksDataView.Sort = SortField;
                dgTasks.DataSource = TasksDataView;
                return;
            }

            //get connection from web.config
            System.Data.SqlClient.SqlCommand cmdReports = new System.Data.SqlClient.SqlCommand();
            cmdReports.Connection = sqlConnection1;
            cmdReports.CommandType = CommandType.StoredProcedure;
            // Every report takes the project list. The switch adds two date parameters under the
            // names each procedure expects: Changes filters on last update and TimeSheets on
            // progress date.
            cmdReports.Parameters.Add("@ProjectList", this._ProjectList);
            switch (_ReportType)
            {
                case ReportType.BehindSchedule:  cmdReports.CommandText = "sp_tmReportBehindSchedule";
                    cmdReports.Parameters.Add("@FinishFrom",this.DateFrom);
                    cmdReports.Parameters.Add("@FinishTo",this.DateTo);
                    break;
                case ReportType.BehindEstimation:cmdReports.CommandText = "sp_tmReportBehindEstimation";
                    cmdReports.Parameters.Add("@FinishFrom",this.DateFrom);
                    cmdReports.Parameters.Add("@FinishTo",this.DateTo);
                    break;
                case ReportType.Changes:         cmdReports.CommandText = "sp_tmReportChanges";  
                    cmdReports.Parameters.Add("@LastUpdateFrom",this.DateFrom);
                    cmdReports.Parameters.Add("@LastUpdateTo",this.DateTo);
                    break;
                case ReportType.CodeChanges:         cmdReports.CommandText = "sp_tmReportCodeChanges";
                    cmdReports.Parameters.Add("@DateFrom", this.DateFrom);
                    cmdReports.Parameters.Add("@DateTo", this.DateTo);
                    break;
                case ReportType.TimeSheets:      cmdReports.CommandText = "sp_tmReportTimeSheets";  
                    cmdReports.Parameters.Add("@ProgressDateFrom",this.DateFrom);
                    cmdReports.Parameters.Add("@ProgressDateTo",this.DateTo);
                    break;
            }


            // The adapter opens and closes sqlConnection1 itself, so no explicit Open or Close is
            // needed.
            System.Data.SqlClient.SqlDataAdapter myDataAdapter = new System.Data.SqlClient.SqlDataAdapter(cmdReports);
            myDataAdapter.Fill(dsReportTasks1, "ReportTasks");

            if (dsReportTasks1.Tables.Count>0)
            {
                // Applies any remembered sort to the fresh rows; the same view is then both bound
                // and cached for later sorts.
                dsReportTasks1.ReportTasks.DefaultView.Sort = SortField;
                dgTasks.DataSource=TasksDataView=dsReportTasks1.ReportTasks.DefaultView;
            }
            
        }

        /// <summary>
        /// Maps a PriorityTask value to its lowercase label. An id outside the five listed values
        /// yields an empty string.
        /// </summary>
        public string GetPriorityName(int TaskPriorityId)
        {
            switch (TaskPriorityId)
            { 
				case (int)PriorityTask.Blocker : return "blocker";
				case (int)PriorityTask.Critical : return "critical";
				case (int)PriorityTask.Major : return "major";
				case (int)PriorityTask.Minor : return "minor";
				case (int)PriorityTask.Trivial : return "trivial";
				default: return "";
            }
        }

	}
}
