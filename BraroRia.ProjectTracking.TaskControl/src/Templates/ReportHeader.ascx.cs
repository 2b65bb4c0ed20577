namespace BraroRia.ProjectTracking.TaskControl.Templates
{
	using System;
	using System.Drawing;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	/// <summary>
	///		Summary description for ReportHeader.
	/// </summary>
	public class ReportHeader : HeaderBase
	{
		protected System.Web.UI.WebControls.Image imgLeft;
		protected System.Web.UI.WebControls.Label lblCaption;
		protected System.Web.UI.WebControls.Label lblFirstName;
		protected System.Web.UI.WebControls.Label lblLastName;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Getting current User
			lblFirstName.Text=CurrentUser.FirstName;
			lblLastName.Text=CurrentUser.LastName;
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

		/// <summary>
		/// Only changes the caption label. The name labels are filled in Page_Load.
		/// </summary>
		public override void SetCaption(string strNewCaption)
		{
			lblCaption.Text=strNewCaption;
		}

	}
}
