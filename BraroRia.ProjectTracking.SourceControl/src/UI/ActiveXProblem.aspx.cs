using System;

namespace BraroRia.ProjectTracking.SourceControl.UI
{
	/// <summary>
	/// Summary description for ActiveXProblem.
	/// </summary>
	public class ActiveXProblem : BraroRia.ProjectTracking.SourceControl.Templates.scPage
	{
		#region Constructor(s)
		#endregion // Constructor(s)
		#region Protected field(s)
		protected 
			System.Web.UI.WebControls.Button		btnBack;
		protected 
			System.Web.UI.WebControls.Image			ActiveXLogo;
		protected	
			System.Web.UI.HtmlControls.HtmlForm		frm;
		#endregion // Protected field(s)
		#region Non-Serialized field(s)

		#endregion // Non-Serialized field(s)
		#region Protected virtual method(s)
		/// <summary>
		/// The title this page reports to the base page.
		/// </summary>
		protected override string GetPageName()
		{
			return "ActiveX Problem";
		}
		/// <summary>
		/// Returns false, opting this page out of the base page's automatic user check.
		/// </summary>
		protected override bool AutoCheckUser()
		{
			return false;
		}
		#endregion // Protected virtual method(s)
		#region Event handler(s)
		private void Page_Load(object sender, System.EventArgs e)
		{
			// Called on every load, including postbacks.
			Utility.DontTrack();
		}
		#endregion // Event handler(s)

		#region Web Form Designer generated code
		/// <summary>
		/// InitializeComponent runs before base.OnInit so the Load and Click handlers are attached
		/// before those events are raised.
		/// </summary>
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
			this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
		#region Event handler(s)
		private void btnBack_Click(object sender, System.EventArgs e)
		{
			NavigateBack();
		}
		#endregion // Event handler(s)
	}
}
