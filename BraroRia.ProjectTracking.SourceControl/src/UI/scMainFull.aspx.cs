using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using BraroRia.ProjectTracking.SourceControl.Templates;

namespace BraroRia.ProjectTracking.SourceControl.UI
{
	public class scMainFull : scPage
	{		

        protected System.Web.UI.HtmlControls.HtmlForm frmMain;
        protected scMainFullCtrl ucMain;
	
        /// <summary>
        /// Compression is turned on for this page.
        /// </summary>
        protected override bool CompressPage()
        {
            return true;
        }
        
        /// <summary>
        /// The page name comes from the main control's current folder; it depends on ucMain having
        /// been set.
        /// </summary>
        protected override string GetPageName()
        {
            return ucMain.CurrentFolderName;
        }

        /// <summary>
        /// Reassigns ucMain from the form's direct children; if several controls match, the last
        /// one wins, and nested controls are not found.
        /// </summary>
        private void Page_Load(object sender, System.EventArgs e)
		{
            foreach(System.Web.UI.Control c in frmMain.Controls)
            {
              if(c is scMainFullCtrl) ucMain = (scMainFullCtrl)c;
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
