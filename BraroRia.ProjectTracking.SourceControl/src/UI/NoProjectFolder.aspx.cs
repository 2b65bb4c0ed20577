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
    /// Page shown when the current project has no local folder; it lets the user go and set one.
    /// </summary>
    public class NoProjectFolder : scPage
	{
        protected System.Web.UI.WebControls.LinkButton LinkButton1;
        protected System.Web.UI.HtmlControls.HtmlForm frm;
        /// <summary>
        /// User checks are turned off for this page.
        /// </summary>
        protected override bool AutoCheckUser()
        {
            return false;
        }

        private void Page_Load(object sender, System.EventArgs e)
		{
            Utility.DontTrack();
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
            this.LinkButton1.Click += new System.EventHandler(this.LinkButton1_Click);
            this.Load += new System.EventHandler(this.Page_Load);

        }
        #endregion

        private void LinkButton1_Click(object sender, System.EventArgs e)
        {
            // A value of -1 means no current project, so the click then does nothing and the page
            // stays.
            if(this.SourceControl.CurrentProject != -1) 
            {
                Response.Redirect("Project/SetLocalFolder.aspx?IdProject="+this.SourceControl.CurrentProject.ToString());
            }
            
        }

	}
}
