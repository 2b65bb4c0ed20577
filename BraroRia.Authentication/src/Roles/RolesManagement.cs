namespace BraroRia.Authentication.Roles
{
	using System;
	using System.Web;
	using System.Web.SessionState;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using BraroRia.ProjectTracking;
	using BraroRia.Authentication.Common;
	using BraroRia.Authentication.ds;

	public class RolesManagement : BraroRia.Authentication.Common.PageBase
	{
		#region Web Form Designer generated code

		protected BraroRia.Authentication.Templates.Header Header1;
		protected BraroRia.Authentication.Roles.Roles Roles1;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Only holders of the RolesManager global role may open this page. Everyone else is
			// redirected to NotAllowed before the caption is set.
			if (!CurrentUser.HasRole(GlobalRole.RolesManager))
			{
				Response.Redirect("../Common/NotAllowed.aspx");
				return;
			}

			if (!IsPostBack)
			{
				// The caption is set only on the first request, not on postbacks.
				Header1.SetCaption("Roles Management");
			}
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
			this.Load += new System.EventHandler(this.Page_Load);
		}

		#endregion
	}
}
