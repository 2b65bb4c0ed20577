/*
 * Forwards cookies through its own sc instance on each load and offers a check that redirects to
 * the login page when sc has no current user.
 */
using System;
using System.Web;
using System.Web.UI;

namespace BraroRia.ProjectTracking.SourceControl.Templates {
	public class scControl : System.Web.UI.UserControl{
		protected BraroRia.ProjectTracking.SourceControl.Common.sc SourceControl;

		void Page_Load(object sender, System.EventArgs e){
			SourceControl.SendCookies( Response, Request );
		}

		/// <summary>
		/// Any exception while reading the user name counts as no user, and the redirect ends the
		/// request.
		/// </summary>
		public bool CheckUser(){
			bool blnUserFound = false;

			try{
				string username = SourceControl.CurrentUser.UserName;
				blnUserFound = true; }
			catch{}
			
			if( !blnUserFound )
				Response.Redirect("../Login.aspx");

			return blnUserFound;
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e){SourceControl = new BraroRia.ProjectTracking.SourceControl.Common.sc(); InitializeComponent(); base.OnInit(e); }
		private void InitializeComponent(){ Load += new System.EventHandler(Page_Load); }
		#endregion
	}
}
