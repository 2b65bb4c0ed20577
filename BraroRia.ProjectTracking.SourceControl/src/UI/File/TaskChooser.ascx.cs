/*
 * Shows a drop-down of the current user's active tasks in the current project, led by a "Select
 * Task" entry with value -1 that SelectedDefault detects. The list is filled only on the first
 * request. TaskId reads and sets the selection, and other properties expose the drop-down's client
 * id and auto-postback setting.
 */
namespace BraroRia.ProjectTracking.SourceControl.UI.File
{
    using System;
    using System.Data;
    using System.Web;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;

    using BraroRia.ProjectTracking.Common.Data;

    public class TaskChooser : BraroRia.ProjectTracking.SourceControl.Templates.scControl
    {
        protected System.Web.UI.WebControls.Label Label;
        protected System.Web.UI.WebControls.DropDownList cboTask;

        public string ComboClientID{ get { return cboTask.ClientID; } }

        /// <summary>
        /// The getter parses SelectedValue on every read, so with the placeholder selected it
        /// returns -1.
        /// </summary>
        public int TaskId
        {
            get
            {
                _TaskId = int.Parse( cboTask.SelectedValue );
                return _TaskId;
            }
            set { _TaskId = value; cboTask.SelectedValue = value.ToString(); }
        }

        public bool SelectedDefault { 
            get
            {
                if ( cboTask.SelectedValue == "-1" )
                    return true;
                return false; } }

        /// <summary>
        /// Holds the last value set or read; each TaskId read overwrites it from the drop-down.
        /// </summary>
        protected int _TaskId;

        public bool IsPostBacker
        {
            get { return cboTask.AutoPostBack; }
            set { cboTask.AutoPostBack = value; }
        }

        private void Page_Load(object sender, System.EventArgs e)
        {
            if ( !IsPostBack )
                BindData();
        }

        /// <summary>
        /// The placeholder is inserted after DataBind, because binding replaces the item list and
        /// would drop an entry added before it.
        /// </summary>
        protected void BindData()
        {
            SqlProcedure proc = new SqlProcedure("sp_scGetUserActiveTasks");
            proc.AddParameter ("@UserId", SqlDbType.Int, SourceControl.CurrentUser.UserId );
            proc.AddParameter ("@ProjectId", SqlDbType.Int, SourceControl.CurrentProject );

            DataTable dt = new DataTable();
            proc.FillDataTable( dt );

            cboTask.DataSource = dt;
            cboTask.DataTextField = "TaskName";
            cboTask.DataValueField = "IdTask";
            cboTask.DataBind();

            cboTask.Items.Insert(0, new ListItem("Select Task", "-1"));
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
            this.Load += new System.EventHandler(this.Page_Load);
        }
        #endregion
    }
}
