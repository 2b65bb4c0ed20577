namespace BraroRia.ProjectTracking.SourceControl.UI.Build
{
	using System;
	using System.Data.SqlClient;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	/// <summary>
	/// Progress page that polls a deployment found in the session by the DeployKey query value.
	/// </summary>
	public class ServerDeployProgress : BraroRia.ProjectTracking.SourceControl.Templates.scPage
	{
		protected System.Web.UI.WebControls.Label lblDetail;
		protected System.Web.UI.WebControls.Label lblFileName;
		protected System.Web.UI.HtmlControls.HtmlTable tRuler;
		protected System.Web.UI.HtmlControls.HtmlGenericControl sPercent;

		/// <summary>
		/// Returns false so the base page skips its usual user check on this polled page.
		/// </summary>
		protected override bool AutoCheckUser ()
		{
			return false;
		}
		/// <summary>
		/// This is how we specify the percent done. The values
		/// sent here will directly control the width of the progress
		/// bar.
		/// </summary>
		public int Percent
		{
			set
			{
				// Values are clamped to 0..100, e.g. 130 becomes 100 and -5 becomes 0, so the bar
				// width stays a valid percentage.
				_Percent = value;

				// Over-run pass.
				if(_Percent > 100)
				{
					_Percent = 100;
				}
				// Under-run pass.
				else if(_Percent < 0)
				{
					_Percent = 0;
				}
				// Adjust the width of the progress indicator.
				sPercent.Attributes["style"] = "width:" + _Percent.ToString() + "%";
			}
		}

		public string FileName
		{
			get
			{
				return lblFileName.Text;
			}
			set
			{
				lblFileName.Text = value;
			}
		}

		protected System.Collections.Hashtable Deployments
		{
			get
			{
				if (Session["ServerDeploymentList"]==null)
					Session["ServerDeploymentList"] = new System.Collections.Hashtable();

				return (System.Collections.Hashtable)Session["ServerDeploymentList"];
			}
			set
			{
				Session["ServerDeploymentList"] = value;
			}
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			Utility.DontTrack();
			string DeployKey = Request["DeployKey"];
			if (DeployKey!=null)
			{
				// We're doing something.
				tRuler.Visible = true;
				ServerDeployItem DeployItem = (ServerDeployItem)Deployments[DeployKey];
				if (DeployItem != null)
				{
					if (DeployItem.Executing)
					{
						// Deployment in progress
						DeployItem.ReadStatus();
						Percent = DeployItem.Percent;
						// Percent is 0 until the status file has data, so "starting..." is shown
						// instead of an empty name.
						FileName = (DeployItem.Percent == 0) ? "starting..." : DeployItem.FileName;
					}
					else
					{
						// Deployment finished
						Percent = 100;
						FileName = "done.";

						if (!DeployItem.Succeeded)
							FileName = "Failed: " + DeployItem.ReturnValue;
						else
						{
							Utility.GetPreviousPage();
							// On success the parent window is sent to the previous page; on
							// failure the page stays and shows the error text.
							Response.Write("<script>window.open('" + Utility.GetPreviousPage() + "','_parent');</script>");
						}
					}
					return;
				}
			}
			// Reached when there is no key or no matching deployment; the bar is hidden.
			tRuler.Visible = false;
			Percent  = 0;
			FileName = "not started.";
		}
		protected override void OnPreRender (EventArgs e)
		{
			// An empty bar is hidden, since a zero-width element may still draw.
			if (_Percent == 0)
				sPercent.Visible = false;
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
		protected int _Percent = 0;
	}
}
