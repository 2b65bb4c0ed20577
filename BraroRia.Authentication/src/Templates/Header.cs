namespace BraroRia.Authentication.Templates
{
	using System;
	using System.Drawing;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	/// <summary>
	///		Header UserControl is responsible for application header drawing
	/// </summary>
	public class Header : System.Web.UI.UserControl
	{
		protected System.Web.UI.WebControls.Label lblCaption;
		protected System.Web.UI.WebControls.HyperLink lnkLogOff;
		protected System.Web.UI.WebControls.Label lblFirstName;
		protected System.Web.UI.WebControls.Label lblLastName;
		protected System.Web.UI.WebControls.Image imgLeft;	   

		private void Page_Load(object sender, System.EventArgs e)
		{
			// We always redirect to logon page if user currently not logged in, from any page.
			lnkLogOff.NavigateUrl = "~/Authentication/LogIn.aspx?ReturnUrl=" + HttpUtility.UrlEncode(Request.RawUrl);

			// If reading the user throws, the log-off link and both name labels are hidden instead
			// of failing the header.
			try
			{
				lblFirstName.Text = CurrentUser.FirstName;
				lblLastName.Text = CurrentUser.LastName;
				lnkLogOff.Visible = lblFirstName.Visible = lblLastName.Visible = true;
			}
			catch
			{
				lnkLogOff.Visible = lblFirstName.Visible = lblLastName.Visible = false;
			}
		}

		/// <summary>
		/// Return logged on user
		/// </summary>
		public UserManagement CurrentUser
		{
			get 
			{
				// With no CurrentUser in session, the request is sent to the login page with the
				// current URL as ReturnUrl. Response.End stops the request, so the return below is
				// reached only when a session user exists.
				if (Session["CurrentUser"] == null)
				{
					Response.Redirect("~/Authentication/Login.aspx?ReturnUrl=" + HttpUtility.UrlEncode(Request.RawUrl)); 
					// This is a hack to force Login.aspx.cs redirection
					Response.End();
				}
				else currentUser = (UserManagement) Session["CurrentUser"];

				return currentUser;
			}
		}

		/// <summary>
		/// Set main caption string
		/// </summary>
		/// <param name="strNewCaption"></param>
		public void SetCaption(string strNewCaption) 
		{
			lblCaption.Text = strNewCaption;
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

		#region Class Scope Variables
		/// <summary>
		/// Holds the user last read from session. A new control instance is created for each
		/// request.
		/// </summary>
		UserManagement currentUser = null;
		#endregion
	}
}
