namespace BraroRia.Authentication.Templates
{
	using System;
	using System.Drawing;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	/// <summary>
	///	Toolbar UserControl is responsible for application menu drawing
	/// </summary>
	public class Toolbar : System.Web.UI.UserControl
	{
		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// InitializeComponent runs before base.OnInit so the click and Load handlers are
			// attached before Init and Load are raised.
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.imgProjects.Click += new System.Web.UI.ImageClickEventHandler(this.imgProjects_Click);
			this.imgUsers.Click += new System.Web.UI.ImageClickEventHandler(this.imgUsers_Click);
			this.imgRoles.Click += new System.Web.UI.ImageClickEventHandler(this.imgRoles_Click);
			this.imgRights.Click += new System.Web.UI.ImageClickEventHandler(this.imgRights_Click);
			this.imgTaskControl.Click += new System.Web.UI.ImageClickEventHandler(this.imgTaskControl_Click);
			this.imgSourceControl.Click += new System.Web.UI.ImageClickEventHandler(this.imgSourceControl_Click);
			this.imgHome.Click += new System.Web.UI.ImageClickEventHandler(this.imgHome_Click);
			this.btnMenu.ServerClick += new System.EventHandler(this.btnMenu_ServerClick);
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion
	
		#region WebControls declarations
		protected System.Web.UI.WebControls.Panel pnlLeft;
		protected System.Web.UI.HtmlControls.HtmlInputButton btnMenu;
		protected System.Web.UI.WebControls.Image Image5;
		protected System.Web.UI.WebControls.ImageButton imgUsers;
		protected System.Web.UI.WebControls.Image Image1;
		protected System.Web.UI.WebControls.ImageButton imgSourceControl;
		protected System.Web.UI.WebControls.ImageButton imgTaskControl;
		protected System.Web.UI.WebControls.ImageButton imgProjects;
		protected System.Web.UI.WebControls.ImageButton imgRoles;
		protected System.Web.UI.WebControls.ImageButton imgRights;
		protected System.Web.UI.WebControls.ImageButton imgHome;		
		protected BraroRia.ProjectTracking.Common.Menu.Menu Menu;
		#endregion
		
		/// <summary>
		/// Page Load event handler
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			// This runs on every request, postbacks included. Load comes before postback events,
			// and btnMenu_ServerClick reads Menu.Command only after the menu is linked to this
			// button.
			Menu.CommandButton = btnMenu;
		}

		/// <summary>
		/// Menu button ServerClick event handler
		/// </summary>
		private void btnMenu_ServerClick(object sender, System.EventArgs e)
		{
			// The case labels must match the command strings the menu produces. An unmatched
			// command falls through with no redirect, and the page renders again.
			switch (Menu.Command) 
			{
				case "UserCreate":
					Response.Redirect("~/Authentication/User/Create.aspx");
					break;
				case "UserManage":
					Response.Redirect("~/Authentication/User/Management.aspx");
					break;
				case "ChangePassword":
					Response.Redirect("~/SourceControl/UI/User/ChangePassword.aspx");
					break;
				case "LogOff":
					// Unlike the header's log-off link, this redirect sends no ReturnUrl.
					Response.Redirect("~/Authentication/LogIn.aspx");
					break;
				case "ProjectCreate":
					Response.Redirect("~/Authentication/Project/Create.aspx");
					break;
				case "ProjectManage":
					Response.Redirect("~/Authentication/Project/ProjectList.aspx");
					break;
				case "RolesManagement":
					Response.Redirect("~/Authentication/Roles/Management.aspx");
					break;
				case "RolesAssignment":
					Response.Redirect("~/Authentication/Roles/Assignment.aspx");
					break;
				case "RightsManagement":
					Response.Redirect("~/Authentication/Rights/Management.aspx");
					break;
				case "RightsAssignment":
					Response.Redirect("~/Authentication/Rights/Assignment.aspx");
					break;
				case "SourceControl":
					Response.Redirect("~/SourceControl/");
					break;
				case "TaskControl":
					Response.Redirect("~/TaskControl/");
					break;
				case "HomePage":
					Response.Redirect("~/");
					break;
			}
		}

		/// <summary>
		/// Projects ImageButton OnClick event handler
		/// </summary>
		private void imgProjects_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			// Goes to the same page as the ProjectManage menu command.
			Response.Redirect("~/Authentication/Project/ProjectList.aspx");
		}
		
		/// <summary>
		/// Users ImageButton OnClick event handler
		/// </summary>
		private void imgUsers_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			Response.Redirect("~/Authentication/User/Management.aspx");
		}

		/// <summary>
		/// Roles ImageButton OnClick event handler
		/// </summary>
		private void imgRoles_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			// The Roles and Rights buttons open the assignment pages, not the management pages
			// that the menu also offers.
			Response.Redirect("~/Authentication/Roles/Assignment.aspx");
		}

		/// <summary>
		/// Rights ImageButton OnClick event handler
		/// </summary>
		private void imgRights_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			Response.Redirect("~/Authentication/Rights/Assignment.aspx");
		}
		
		/// <summary>
		/// SourceControl ImageButton OnClick event handler
		/// </summary>
		private void imgSourceControl_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			Response.Redirect("~/SourceControl/");		
		}	
		
		/// <summary>
		/// TaskControl ImageButton OnClick event handler
		/// </summary>
		private void imgTaskControl_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			Response.Redirect("~/TaskControl/");
		}

		/// <summary>
		/// Home ImageButtonOnClick event handler
		/// </summary>
		private void imgHome_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			Response.Redirect("~/");
		}
	}
}
