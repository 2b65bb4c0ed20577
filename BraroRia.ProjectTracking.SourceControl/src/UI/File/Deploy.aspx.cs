using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using BraroRia.ProjectTracking.SourceControl.Templates;

namespace BraroRia.ProjectTracking.SourceControl.UI.File
{
	/// <summary>
	/// Summary description for Deploy.
	/// </summary>
	public class Deploy : scPage
	{
		protected System.Web.UI.WebControls.Label lblError;
		protected System.Web.UI.WebControls.RadioButtonList rbFrom;
		protected System.Web.UI.WebControls.Label lblFrom;
		protected System.Web.UI.HtmlControls.HtmlForm frmGetLatestVersion;
		protected DeployFromServer DeployFromServer1;

		protected DeployFromClient DeployFromClient1;
		

		private void Page_Load(object sender, System.EventArgs e)
		{

		}

		protected override string GetPageName()
		{
			return "Deploy Selected File(s)";
		}

		protected override bool CompressPage()
		{
			return true;
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			this.InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.rbFrom.SelectedIndexChanged += new System.EventHandler(this.rbFrom_SelectedIndexChanged);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		/// <summary>
		/// Shows only the deploy control for the chosen source and rebinds the page so it loads its
		/// files.
		/// </summary>
		private void rbFrom_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			switch (this.rbFrom.SelectedValue)
			{
				case "Client":
					this.DeployFromClient1.Visible = true;
					this.DeployFromServer1.Visible = false;
					this.DataBind();
					break;
				case "Server":
					this.DeployFromClient1.Visible = false;
					this.DeployFromServer1.Visible = true;
					this.DataBind();
					break;

			}
		}
	}
}
