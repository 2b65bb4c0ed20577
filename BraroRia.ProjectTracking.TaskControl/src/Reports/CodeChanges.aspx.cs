/*
 * Runs the CodeChanges variant of ReportTasks over a finish-date range for projects chosen in
 * ProjectList. A first load sets the range to yesterday through today and passes the access right
 * to the picker. Generate hides the picker row and passes projects and dates to the report, or
 * shows an error when none is ticked.
 */
namespace BraroRia.ProjectTracking.TaskControl.Reports
{
	using System;
	using System.Data.SqlClient;
	using System.Web.UI.WebControls;

	/// <summary>
	///		Summary description for CodeChanges.
	/// </summary>
	public class CodeChanges : PageBase
	{
		protected System.Web.UI.WebControls.Label Label3;
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.WebControls.Button btnGenerate;
		protected System.Web.UI.WebControls.Button btnCancel;
		protected System.Web.UI.WebControls.Label lblError;
		protected System.Web.UI.WebControls.Button btnSelectProjects;
		protected System.Web.UI.HtmlControls.HtmlTableRow trProject;
		protected BraroRia.ProjectTracking.TaskControl.Reports.ReportTasks ReportTasks1;
		protected BraroRia.ProjectTracking.TaskControl.Templates.DateTimeSelector FinishFrom;
		protected BraroRia.ProjectTracking.TaskControl.Templates.DateTimeSelector FinishTo;
		protected BraroRia.ProjectTracking.TaskControl.Reports.ProjectList ProjectList1;

		/// <summary>
		/// The page's Load runs before the ProjectList control's, so the right name is set before
		/// the control loads its projects; the guard keeps user choices on postback.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			if ( !IsPostBack )
			{
				FinishFrom.Date = DateTime.Today.AddDays(-1);
				FinishTo.Date = DateTime.Today;
				ProjectList1.RightName = GetUserRightForAccess();
			}		}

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
			this.btnSelectProjects.Click += new System.EventHandler(this.btnSelectProjects_Click);
			this.btnGenerate.Click += new System.EventHandler(this.btnGenerate_Click);
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

		protected override string GetPageName()
		{
			return "Code Changes Report";
		}

		/// <summary>
		/// ProjectList is given this same right in Page_Load, so it offers only projects returned
		/// for it.
		/// </summary>
		protected override string GetUserRightForAccess()
		{
			return "CodeChangesReport";
		}

		private void btnGenerate_Click(object sender, System.EventArgs e)
		{
			if (ProjectList1.SelectedProjects.Length > 0)
			{
				ShowProjects(false);
				ReportTasks1.Type = ReportType.CodeChanges;
				ReportTasks1.ProjectList = ProjectList1.SelectedProjects;
				ReportTasks1.DateFrom = FinishFrom.Date;
				// Adding 23:59:59 covers the whole end day, so a FinishTo of the 5th runs to the
				// last second of the 5th.
				ReportTasks1.DateTo = FinishTo.Date.Add(new TimeSpan(0,23,59,59,0));
				ReportTasks1.Generate();
			}
			else
			{
				lblError.Text = "At least one project must be selected.";
				lblError.Visible = true ;
			}
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			NavigateBack();
		}

		private void btnSelectProjects_Click(object sender, System.EventArgs e)
		{
			ShowProjects(true);
		}

		/// <summary>
		/// Shows the picker row or its reopen button, one at a time.
		/// </summary>
		private void ShowProjects(bool visibility)
		{
			trProject.Visible = visibility;
			btnSelectProjects.Visible = !visibility;
		}
	}
}
