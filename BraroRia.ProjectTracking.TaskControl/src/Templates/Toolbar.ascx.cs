/*
 * Provides site-wide navigation. Each image button redirects to one fixed app-relative page.
 * btnMenu hands control to the Menu control, whose Command string btnMenu_ServerClick maps to a
 * page. Several commands lead to the same pages as the image buttons.
 */
namespace BraroRia.ProjectTracking.TaskControl.Templates
{
	using System;
	using System.Drawing;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using BraroRia.ProjectTracking.Common.Menu;

	/// <summary>
	///		Summary description for Toolbar.
	/// </summary>
	public class Toolbar : System.Web.UI.UserControl
	{
		protected System.Web.UI.WebControls.Image Image3;
		protected System.Web.UI.WebControls.Image Image1;
		protected System.Web.UI.WebControls.Label lblQuick;
		protected System.Web.UI.WebControls.Panel pnlLeft;
		protected System.Web.UI.WebControls.ImageButton ibDailyReport;
		protected System.Web.UI.WebControls.ImageButton ibNavigator;
		protected System.Web.UI.WebControls.ImageButton ibCreateTask;
		protected System.Web.UI.WebControls.ImageButton ibTaskReport;
		protected System.Web.UI.HtmlControls.HtmlInputButton btnMenu;
		protected System.Web.UI.WebControls.Image Image4;
		protected System.Web.UI.WebControls.ImageButton ibAdministration;
		protected System.Web.UI.WebControls.ImageButton ibSourceControl;
		protected System.Web.UI.WebControls.ImageButton ibHomePage;
		protected BraroRia.ProjectTracking.Common.Menu.Menu Menu;

		/// <summary>
		/// This is set on every request, including postbacks. Postback events fire after Load, so
		/// Menu is wired to btnMenu before btnMenu_ServerClick reads Menu.Command.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			// Specifying the Buttons for the Menu Control
			Menu.CommandButton=btnMenu;
		}

		#region Web Form Designer generated code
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
			this.ibDailyReport.Click += new System.Web.UI.ImageClickEventHandler(this.ibDailyReport_Click);
			this.ibNavigator.Click += new System.Web.UI.ImageClickEventHandler(this.ibNavigator_Click);
			this.ibCreateTask.Click += new System.Web.UI.ImageClickEventHandler(this.ibCreateTask_Click);
			this.ibTaskReport.Click += new System.Web.UI.ImageClickEventHandler(this.ibTaskReport_Click);
			this.ibSourceControl.Click += new System.Web.UI.ImageClickEventHandler(this.ibSourceControl_Click);
			this.ibAdministration.Click += new System.Web.UI.ImageClickEventHandler(this.ibAdministration_Click);
			this.ibHomePage.Click += new System.Web.UI.ImageClickEventHandler(this.ibHomePage_Click);
			this.btnMenu.ServerClick += new System.EventHandler(this.btnMenu_ServerClick);
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

		private void ibDailyReport_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			Response.Redirect("~/TaskControl/Tasks/TaskProgress/TimeSheet.aspx");
		}

		private void ibNavigator_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			Response.Redirect("~/TaskControl/Navigator/TaskNavigator.aspx");
		}

		private void ibCreateTask_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			Response.Redirect("~/TaskControl/Tasks/Create.aspx");
		}

		private void ibTaskReport_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			// Leads to the same summary page as the "TimeSheetsSummary" menu command, not to the
			// "TimeSheets" page.
			Response.Redirect("~/TaskControl/Reports/TimeSheetsSummary.aspx");
		}

		/// <summary>
		/// A command that matches no case, including null, causes no redirect and the page simply
		/// renders again.
		/// </summary>
		private void btnMenu_ServerClick(object sender, System.EventArgs e)
		{
			// Resolving the command
			switch(Menu.Command)
			{
				case "ChangePassword":
					Response.Redirect("~/SourceControl/UI/User/ChangePassword.aspx");
					// Response.Redirect(string) ends the request by throwing ThreadAbortException,
					// so these breaks are reached only in theory and are there because C# forbids
					// fall-through between cases.
					break;
				case "LogOff":
					// The current raw URL is URL-encoded as ReturnUrl so that logging in again can
					// return here; for example "/a?b=1" becomes "%2fa%3fb%3d1".
					Response.Redirect("~/Authentication/LogIn.aspx?ReturnUrl=" + HttpUtility.UrlEncode(Request.RawUrl));
					break;
				case "TaskCreate":
					Response.Redirect("~/TaskControl/Tasks/Create.aspx");
					break;
				case "TaskNavigator":
					Response.Redirect("~/TaskControl/Navigator/TaskNavigator.aspx");
					break;
				case "DailyReport":
					Response.Redirect("~/TaskControl/Tasks/TaskProgress/TimeSheet.aspx");
					break;
				case "TimeSheets":
					Response.Redirect("~/TaskControl/Reports/TimeSheets.aspx");
					break;
				case "TimeSheetsSummary":
					Response.Redirect("~/TaskControl/Reports/TimeSheetsSummary.aspx");
					break;
				case "Assignments":
					// The command name differs from the page name. "Assignments" opens
					// CurrentAssignments, and "Estimation" and "Schedule" below open the
					// BehindEstimation and BehindSchedule pages.
					Response.Redirect("~/TaskControl/Reports/CurrentAssignments.aspx");
					break;
				case "Unassigned":
					Response.Redirect("~/TaskControl/Reports/UnassignedTasks.aspx");
					break;
				case "Estimation":
					Response.Redirect("~/TaskControl/Reports/BehindEstimation.aspx");
					break;
				case "Schedule":
					Response.Redirect("~/TaskControl/Reports/BehindSchedule.aspx");
					break;
				case "Changes":
					Response.Redirect("~/TaskControl/Reports/Changes.aspx");
					break;
				case "CodeChanges":
					Response.Redirect("~/TaskControl/Reports/CodeChanges.aspx");
					break;
				case "UserEfficiency":
					Response.Redirect("~/TaskControl/Reports/UserEfficiency.aspx");
					break;
				case "SourceControl":
					// These last three commands lead to the same pages as ibSourceControl,
					// ibAdministration and ibHomePage.
					Response.Redirect("~/SourceControl/");
					break;
				case "Administration":
					Response.Redirect("~/Authentication/");
					break;
				case "HomePage":
					Response.Redirect("~/");
					break;
			}
		}

		/// <summary>
		/// The administration entry point is the root of the Authentication area, the same one the
		/// "Administration" menu command uses.
		/// </summary>
		private void ibAdministration_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			Response.Redirect("~/Authentication/");
		}

		private void ibSourceControl_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			Response.Redirect("~/SourceControl/");
		}

		private void ibHomePage_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			Response.Redirect("~/");
		}
	}
}
