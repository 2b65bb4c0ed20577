/*
 * Shows the caption its host page sets. When the session holds a user, it also shows that user's
 * first and last name and a log-off link that goes through the login page. It also turns
 * application URLs into paths relative to the folder two levels above the control.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace BraroRia.ProjectTracking.SourceControl.Templates.UserControls {
	public class scHeader : System.Web.UI.UserControl{
		protected System.Web.UI.WebControls.Label lblCaption;
		protected System.Web.UI.WebControls.Image imgLeft;
		protected System.Web.UI.WebControls.Image imgRight;
		protected System.Web.UI.WebControls.Label lblFirstName;
		protected System.Web.UI.WebControls.HyperLink lnkLogOff;
		protected System.Web.UI.WebControls.Label lblLastName;
		
		private void Page_Load(object sender, System.EventArgs e){
			// The component check (scHeader.ascx) comes back with NoActiveX: the page leaves the history, as
			// opened and as come back, so that the help page's Back goes to the page before it.
			if( Request.QueryString["NoActiveX"] != null ){
				BraroRia.ProjectTracking.Utility.GetPreviousPage();
				Response.Redirect( "~/SourceControl/UI/ActiveXProblem.aspx" );
			}
			// The raw URL is URL-encoded into ReturnUrl, so "/app/a.aspx?id=3" becomes
			// "%2fapp%2fa.aspx%3fid%3d3".
			lnkLogOff.NavigateUrl = "~/Authentication/LogIn.aspx?ReturnUrl=" + HttpUtility.UrlEncode( Request.RawUrl );
			
			try{
				// A missing session user casts to null and the property read throws. A value of
				// another type throws on the cast. Either way the catch hides the names and the
				// link.
				lblFirstName.Text = ((BraroRia.Authentication.UserManagement)Session["CurrentUser"]).FirstName;
				lblLastName.Text = ((BraroRia.Authentication.UserManagement)Session["CurrentUser"]).LastName;
				lnkLogOff.Visible = lblFirstName.Visible = lblLastName.Visible = true;
				lnkLogOff.NavigateUrl = "~/Authentication/LogIn.aspx?ReturnUrl=" + HttpUtility.UrlEncode( Request.RawUrl );}
			catch{lnkLogOff.Visible = lblFirstName.Visible = lblLastName.Visible = false;}
		}
		
		public void SetCaption(string strNewCaption){
			this.lblCaption.Text = strNewCaption;
		}

		/// <summary>
		/// Takes the text before "scLogin.aspx" as a prefix and drops that many leading characters
		/// without checking they match. With "/app/SourceControl/" (19 characters),
		/// "/app/SourceControl/UI/x.aspx" gives "UI/x.aspx", and shorter input throws.
		/// </summary>
		public string MapLocalURL(string strLocalURL){
			string strPath = this.ResolveUrl("../../scLogin.aspx");
			string strProjectPath = strPath.Substring( 0, strPath.IndexOf("scLogin.aspx") );
			return strLocalURL.Substring( strProjectPath.Length );
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e){InitializeComponent(); base.OnInit(e); }
		private void InitializeComponent(){ Load += new System.EventHandler(Page_Load); }
		#endregion

		private void lbLogOff_Click(object sender, System.EventArgs e){
		}
	}
}
