using System;
using System.ComponentModel;
using BraroRia.ProjectTracking.SourceControl.UI;
using BraroRia.ProjectTracking.SourceControl.Templates;

namespace BraroRia.ProjectTracking.SourceControl
{
	/// <summary>
	/// Summary description for _Default.
	/// </summary>
	public class _Default : scPage
	{
		#region Eventos de la página
		private void Page_Load(object sender, System.EventArgs e)
		{

            // Dropping this page from the navigation history before leaving keeps the entry page
            // out of back-navigation, so returning lands on the previous real view.
            PageNavigator.RemoveFromHistory(this.Request, this.Session);
            // Response.Redirect ends the response here by default, so nothing placed after this
            // line runs.
            Response.Redirect("~/SourceControl/UI/scMainFull.aspx");
        
        }
		#endregion Eventos de la página

		#region Código generado por el Diseñador de Web Form
		/// <summary>
		/// InitializeComponent must run before base.OnInit so Page_Load is attached before the Load
		/// event fires.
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
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
