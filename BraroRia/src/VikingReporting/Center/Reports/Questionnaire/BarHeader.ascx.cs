/*
 * Draws the numbered scale for questionnaire bars as a one-row table of MaxValue equal cells
 * labelled 0 to MaxValue - 1, next to a label sized by LabelWidth. It uses the same cell width
 * formula and the same 50px label default as Bar, so with equal settings its cells get the same
 * widths as the bar cells. Settings are kept in view state and the markup is rebuilt at each
 * PreRender.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace BraroRia.VikingReporting.Center.Reports.Questionnaire
{
	public class BarHeader : System.Web.UI.UserControl
	{
		//	Special control to display the numbered scale above questionnaire answer bars
		protected System.Web.UI.WebControls.Label lblValue;
		protected System.Web.UI.WebControls.Literal ltContent;

		protected string ElementId( string Element )
		{
			// Concatenates the page's, the parent's and this control's UniqueID, followed by the
			// given suffix.
			return Page.UniqueID+ Parent.UniqueID + UniqueID + Element ;
		}
		//	Properties ----------------------------------------------------------------
		//	------------------------------
		public int MaxValue
		{
			get
			{ 
				// The default is written into view state on first read, so later reads return that
				// stored value.
				if (this.ViewState["MaxValue"] == null)
				{
					this.ViewState["MaxValue"] = 0;
				}
				return (int)this.ViewState["MaxValue"];
			}
			set { this.ViewState["MaxValue"] = value; }
		}
		//	------------------------------
		public string LabelWidth
		{
			get
			{ 
				if (this.ViewState["LabelWidth"] == null)
				{
					this.ViewState["LabelWidth"] = "50px";
				}
				return (string)this.ViewState["LabelWidth"];
			}
			set { this.ViewState["LabelWidth"] = value; }
		}
		//	---------------------------------------------------------------------------
		private void Page_Load(object sender, System.EventArgs e)
		{
		}

		protected override void OnPreRender(EventArgs e)
		{
			ltContent.Text =	"";
			ltContent.Text +=	"<table width='100%' cellspacing='0' cellpadding='0' style='border-collapse: collapse'>";

			ltContent.Text +=	"<tr>";

			ltContent.Text +=	"</tr>";

			ltContent.Text +=	"<tr>";
			for ( int i = 0; i < MaxValue; i++ )
			{
				// For MaxValue 4, this gives cells of 25% labelled 0, 1, 2 and 3. With MaxValue 0
				// the loop does not run, so no division happens.
				ltContent.Text += "<td width='" + (100 / MaxValue).ToString() + "%'>" + i.ToString() + "</td>";
			}
			ltContent.Text +=	"</tr>";
			ltContent.Text +=	"</table>";

			lblValue.Width = new Unit( LabelWidth );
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
