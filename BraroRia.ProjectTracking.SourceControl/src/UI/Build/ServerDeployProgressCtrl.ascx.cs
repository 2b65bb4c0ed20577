namespace BraroRia.ProjectTracking.SourceControl.UI.Build
{
	using System;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	/// <summary>
	/// Holds the key of the deployment to show; the key is kept in view state so it survives
	/// postbacks.
	/// </summary>
	public class ServerDeployProgressCtrl : System.Web.UI.UserControl
	{
		protected System.Web.UI.HtmlControls.HtmlTableCell tdProgress;
		protected System.Web.UI.HtmlControls.HtmlTableCell tdStatus;
		protected System.Web.UI.WebControls.Label lblStatus;

		public string DeployKey
		{
			get
			{
				// Returns an empty string when no key is set, never null.
				if (this.ViewState["DeployKey"]==null)
					return "";
				return (string)this.ViewState["DeployKey"];
			}
			set
			{
				this.ViewState["DeployKey"] = value;
			}
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
		}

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
	}
}
