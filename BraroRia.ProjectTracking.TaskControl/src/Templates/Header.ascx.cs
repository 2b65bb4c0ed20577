namespace BraroRia.ProjectTracking.TaskControl.Templates
{
	using System;
	using System.Drawing;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	
	/// <summary>
	/// Summary description for Header.
	/// </summary>
	public class Header : HeaderBase
	{
		protected System.Web.UI.WebControls.Image imgRight;
		protected System.Web.UI.WebControls.Label lblFirstName;
		protected System.Web.UI.WebControls.Label lblLastName;
		protected System.Web.UI.WebControls.Image Image1;
		protected System.Web.UI.WebControls.Label lblCaption;
		protected System.Web.UI.WebControls.Image imgLeft;
		protected System.Web.UI.WebControls.HyperLink lnkLogOff;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// The log-off link goes to the login page with the current URL encoded as ReturnUrl,
			// so the user comes back to this page after logging in again.
			lnkLogOff.NavigateUrl="~/Authentication/LogIn.aspx?ReturnUrl=" + 
				HttpUtility.UrlEncode(Request.RawUrl);

			// If reading CurrentUser throws, for example with no user logged in, the name labels
			// and the log-off link are hidden instead of the page failing.
			try
			{
				lblFirstName.Text=CurrentUser.FirstName;
				lblLastName.Text=CurrentUser.LastName;
				
				lnkLogOff.Visible=lblFirstName.Visible=lblLastName.Visible=true;
			}
			catch { lnkLogOff.Visible = lblFirstName.Visible = lblLastName.Visible = false;}
		}

		public override void SetCaption(string strNewCaption)
		{
			lblCaption.Text=strNewCaption;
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
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
