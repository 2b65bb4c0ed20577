/*
 * Lets the user pick a date from day, month and year drop-downs, with a checkbox that enables or
 * disables all three. Page_Load adds a client-side script that does the toggling in the browser,
 * and the Enabled setter does the same on the server. Reading Date builds a DateTime from the
 * three selections; an impossible combination shows the error row and throws. EnableCheckBox only
 * hides or shows the checkbox.
 */
namespace BraroRia.ProjectTracking.TaskControl.Templates
{
	using System;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	/// <summary>
	///		Summary description for DateTimeSelector.
	/// </summary>
	public class DateTimeSelector : System.Web.UI.UserControl
	{
		protected System.Web.UI.WebControls.DropDownList ddlDay;
		protected System.Web.UI.WebControls.DropDownList ddlMonth;
		protected System.Web.UI.WebControls.DropDownList ddlYear;
		protected System.Web.UI.WebControls.CheckBox chkEnabled;
		protected System.Web.UI.HtmlControls.HtmlTableRow trError;
		protected System.Web.UI.WebControls.Label lblError;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Inside the onclick handler, "checked" is the checkbox's own state, so unchecking it
			// sets disabled=true on all three lists at once.
			chkEnabled.Attributes["onclick"]=string.Format("document.all.{0}.disabled=document.all.{1}.disabled=document.all.{2}.disabled=!checked;", 
				ddlDay.ClientID, 
				ddlMonth.ClientID, 
				ddlYear.ClientID);
		}

		#region Web Form Designer generated code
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
		#endregion

		public DateTime Date
		{
			set
			{
				// Values are unpadded strings, so March must be listed as "3". If no item matches,
				// ListControl.SelectedValue throws ArgumentOutOfRangeException.
				ddlYear.SelectedValue=value.Year.ToString();
				ddlMonth.SelectedValue=value.Month.ToString();
				ddlDay.SelectedValue=value.Day.ToString();
			}
			get
			{
				try
				{
					// Clearing the error messages
					trError.Attributes["style"]="display:none";

					// DateTime's constructor rejects combinations such as day 31 with month 2,
					// which sends control to the catch.
					return new DateTime(int.Parse(ddlYear.SelectedValue), 
						int.Parse(ddlMonth.SelectedValue), 
						int.Parse(ddlDay.SelectedValue));
				}
				catch
				{
					// Showing the error message
					lblError.Text="Not valid date selected.";
					trError.Attributes["style"]="display:block";
					// A plain Exception is thrown after the message is shown, so callers must
					// catch it to stop the request failing.
					throw new Exception("Not valid date selected.");
				}
			}
		}

		public bool Enabled
		{
			get
			{
				return chkEnabled.Checked;
			}
			set
			{
				chkEnabled.Checked = value;
				// This is the server-side match for the client script, so the lists render in the
				// same state as the checkbox.
				if(value)
				{
					ddlYear.Enabled = true;
					ddlMonth.Enabled = true;
					ddlDay.Enabled = true;
				}
				else
				{
					ddlYear.Enabled = false;
					ddlMonth.Enabled = false;
					ddlDay.Enabled = false;
				}
			}
		}

		public bool EnableCheckBox
		{
			get
			{
				return chkEnabled.Visible;
			}
			set
			{
				chkEnabled.Visible = value;
			}
		}
	}
}
