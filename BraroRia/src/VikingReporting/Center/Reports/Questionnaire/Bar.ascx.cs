/*
 * Draws a horizontal bar for one questionnaire answer as a table of MaxValue equal cells, with a
 * label showing the number itself. Whole cells are filled for the integer part of Value, and one
 * split cell shows its fraction. All settings are kept in view state so they survive postbacks,
 * and the markup is rebuilt from them at every PreRender.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace BraroRia.VikingReporting.Center.Reports.Questionnaire
{
	public class Bar : System.Web.UI.UserControl
	{
		//	Special control to display a bar and the value it represents for a questionnaire answer
		protected System.Web.UI.WebControls.Label lblValue;
		protected System.Web.UI.WebControls.Literal ltContent;

		//	Properties ----------------------------------------------------------------
		//	------------------------------
		public int MaxValue
		{
			get
			{ 
				// Each getter stores its default in view state on first read, so later reads
				// return that same stored value.
				if (this.ViewState["MaxValue"] == null)
				{
					this.ViewState["MaxValue"] = 0;
				}
				return (int)this.ViewState["MaxValue"];
			}
			set { this.ViewState["MaxValue"] = value; }
		}
		//	------------------------------
		public double Value
		{
			get
			{ 
				if (this.ViewState["Value"] == null)
				{
					this.ViewState["Value"] = 0.0;
				}
				return (double)this.ViewState["Value"];
			}
			set { this.ViewState["Value"] = value; }
		}
		//	------------------------------
		public string Color
		{
			get
			{ 
				if (this.ViewState["Color"] == null)
				{
					this.ViewState["Color"] = "";
				}
				return (string)this.ViewState["Color"];
			}
			set { this.ViewState["Color"] = value; }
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
			int iFullQuantity;
			int iParcialQuantity;
			int i;

			// For Value 2.5 and MaxValue 4, this gives two full cells and a fraction of 50, then
			// one split cell, then 4 - 1 - 2 = 1 empty cell, four cells in all. The fraction is
			// truncated to whole percent.
			iFullQuantity		= (int)Math.Floor( Value );
			iParcialQuantity	= (int) ( ( Value - iFullQuantity ) * 100 );
			if ( iFullQuantity > MaxValue ) iFullQuantity = MaxValue;

			ltContent.Text =	"";
			ltContent.Text +=	"<table width='100%' cellspacing='0' cellpadding='0'>";

			ltContent.Text +=	"<tr>";

			ltContent.Text +=	"</tr>";

			ltContent.Text +=	"<tr>";
			for ( i = 0; i < iFullQuantity; i++ )
			{
				// Cell widths use integer division, so MaxValue 3 gives 33% per cell, and MaxValue
				// must be positive whenever any cell is written. The bgcolor attribute is emitted
				// only when Color is set.
				ltContent.Text += "<td style='border: 1px #000 solid;border-right: none' " +
					( Color=="" ? "" : "bgcolor='"+Color+"' " ) + 
					"width='" + (100 / MaxValue).ToString() + "%'>&nbsp</td>";
			}
			if ( iParcialQuantity != 0 )
			{
				//	Parcial quantity has to be drawn
				ltContent.Text +=	"<td width='" + (100 / MaxValue).ToString() + "%' style='padding:0;margin:0'>";

				ltContent.Text +=	"<table width='100%' cellspacing='0' cellpadding='0'>";

				ltContent.Text +=	"<tr>";

				// The split cell holds a nested two-column table. The coloured part is
				// iParcialQuantity percent wide, and the blank part takes the rest.
				ltContent.Text +=	"<td style='border: 1px #000 solid' width='" + iParcialQuantity.ToString() + "%' " + 
					( Color=="" ? "" : "bgcolor='"+Color+"' " ) + 
					">&nbsp";
				ltContent.Text +=	"</td>";

				ltContent.Text +=	"<td width='" + (100 - iParcialQuantity).ToString() + "%'>&nbsp";
				ltContent.Text +=	"</td>";

				ltContent.Text +=	"</tr>";

				ltContent.Text +=	"</table>";

				ltContent.Text +=	"</td>";

				// The split cell already uses one slot, hence the extra minus one compared with
				// the loop in the else branch.
				for ( i = 0; i < MaxValue - 1 - iFullQuantity; i++ )
				{
					ltContent.Text += "<td style='border-left: 1px #000 solid' width='" + (100 / MaxValue).ToString() + "%'>&nbsp</td>";
				}
			}
			else
			{
				for ( i = 0; i < MaxValue - iFullQuantity; i++ )
				{
					ltContent.Text += "<td style='border-left: 1px #000 solid' width='" + (100 / MaxValue).ToString() + "%'>&nbsp</td>";
				}
			}
			ltContent.Text +=	"</tr>";
			ltContent.Text +=	"</table>";

			// Unit parses strings such as "50px". Value is shown in the current culture's default
			// number format.
			lblValue.Width = new Unit( LabelWidth );
			lblValue.Text = Value.ToString();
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
