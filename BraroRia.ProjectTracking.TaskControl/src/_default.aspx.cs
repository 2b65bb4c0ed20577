namespace BraroRia.ProjectTracking.TaskControl
{
	using System;
	using System.ComponentModel;
	using System.Web;
	using System.Web.SessionState;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	/// <summary>
	/// This is the entry page of the TaskControl Module.
	/// </summary>
	public class _Default : PageBase
	{

		/// <summary>
		/// This entry page is not tracked, and it always forwards to the task navigator.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			// Disable page tracking
			Utility.DontTrack();
			
			// By default, send the user to the navigator..
			Response.Redirect("Navigator/TaskNavigator.aspx");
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
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion
	}
}
