using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using BraroRia.ProjectTracking.SourceControl.Templates;
namespace BraroRia.ProjectTracking.SourceControl.UI
{
	/// <summary>
	/// Entry page that only redirects; it renders nothing of its own.
	/// </summary>
	public class scMain : scPage
	{		


		private void Page_Load(object sender, System.EventArgs e)
		{
			// A style of 0 selects the full view; any other value goes to the simple view.
			if(SourceControl.MainPageStyle == (int)Common.sc.UIStyle.Full)
			    Response.Redirect("scMainFull.aspx");
			else
			    Response.Redirect("scMainSimple.aspx");				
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
