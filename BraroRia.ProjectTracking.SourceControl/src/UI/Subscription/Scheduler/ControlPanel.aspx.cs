namespace BraroRia.ProjectTracking.SourceControl.UI.Subscription.Scheduler
{
	using System;
	using System.Web.UI.WebControls;

	/// <summary>
	/// Shows whether the subscription scheduler runs, and starts or stops it (scPage.Scheduler,
	/// the application's one Engine).
	/// </summary>
	public class ControlPanel : BraroRia.ProjectTracking.SourceControl.Templates.scPage
	{
		protected System.Web.UI.WebControls.Label lblStatus;
		protected System.Web.UI.WebControls.Button btnStart;
		protected System.Web.UI.WebControls.Button btnStop;
		protected System.Web.UI.WebControls.Button btnBack;
		protected System.Web.UI.HtmlControls.HtmlForm frm;

		protected override string GetPageName()
		{
			return "Subscription Scheduler";
		}

		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}

		private void InitializeComponent()
		{
			this.btnStart.Click += new System.EventHandler(this.btnStart_Click);
			this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
			this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
		}

		private void btnStart_Click(object sender, System.EventArgs e)
		{
			Scheduler.Start();
		}

		private void btnStop_Click(object sender, System.EventArgs e)
		{
			Scheduler.Stop();
		}

		private void btnBack_Click(object sender, System.EventArgs e)
		{
			NavigateBack();
		}

		/// <summary>
		/// The state after the click's handler: only the button that changes it is enabled.
		/// </summary>
		protected override void OnPreRender(EventArgs e)
		{
			lblStatus.Text = Scheduler.Running ? "The scheduler is running." : "The scheduler is stopped.";
			btnStart.Enabled = !Scheduler.Running;
			btnStop.Enabled = Scheduler.Running;
			base.OnPreRender(e);
		}
	}
}
