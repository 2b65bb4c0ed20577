using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace BraroRia.ProjectTracking.SourceControl.Client
{
	/// <summary>
	/// Summary description for VerifyUserCredentials.
	/// </summary>
	public class VerifyUserCredentials : System.Web.UI.Page
	{
		private void Page_Load(object sender, System.EventArgs e)
		{
			BraroRia.ProjectTracking.Utility.DontTrack();
			try
			{
				BraroRia.ProjectTracking.SourceControl.Common.scUser oUser=new BraroRia.ProjectTracking.SourceControl.Common.scUser();
				// On success the body is the numeric user id. Bad credentials and any error during
				// the load both answer -1.
				if(oUser.Load(Request["UserName"],Request["Password"]))
				{
					Response.Write(oUser.IdUser);
				}
				else
				{
					throw new Exception("Invalid credentials");
				}
			}
			catch
			{
				Response.Write("-1");
			}
			// End stays outside the try. It stops the request by throwing, and the catch would
			// turn that into -1.
			Response.End();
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
