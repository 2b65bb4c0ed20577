using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using BraroRia.Authentication;
using BraroRia.ProjectTracking;
using BraroRia.Authentication.Common;
using BraroRia.Authentication.Templates;

namespace BraroRia.Authentication.Rights
{
	/// <summary>
	/// Summary description for RightsManagement.
	/// </summary>
	public class RightsManagement : BraroRia.Authentication.Common.PageBase
	{
		protected System.Web.UI.WebControls.Panel Panel1;

		protected Templates.Header Header1;
	
		private void Page_Load(object sender, System.EventArgs e)
		{
			// Put user code to initialize the page here

            if (!CurrentUser.HasRole(GlobalRole.RightManagement))
            {
                Response.Redirect("../Common/NotAllowed.aspx");
                return;
            }

            if (!IsPostBack) 
			{
				// Only the caption is set here; the editing is done by the Users control on this
				// page.
				Header1.SetCaption("Rights Management");
			}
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
