namespace BraroRia.Authentication.Templates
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
		/// <summary>
		/// The three lists must use unpadded numbers as values, such as "3" for March, because the
		/// Date setter selects items by value.ToString().
		/// </summary>
		protected System.Web.UI.WebControls.DropDownList ddlDay;
		protected System.Web.UI.WebControls.DropDownList ddlMonth;
		protected System.Web.UI.WebControls.DropDownList ddlYear;
		protected System.Web.UI.WebControls.CheckBox chkEnabled;
		protected System.Web.UI.WebControls.Label lblError;
	
		private void Page_Load(object sender, System.EventArgs e)
		{    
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
			this.chkEnabled.CheckedChanged += new System.EventHandler(this.chkEnabled_CheckedChanged);
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

		/// <summary>
		/// Gets or sets selected Date
		/// </summary>
		public DateTime Date
		{
			get 
			{
				try 
				{
					lblError.Visible = false;
					// int.Parse throws on an empty or non-numeric value, and the DateTime
					// constructor throws on impossible days such as 2005, 2, 30. Both cases go to
					// the catch below.
					return new DateTime(
						int.Parse(ddlYear.SelectedValue),
						int.Parse(ddlMonth.SelectedValue),
						int.Parse(ddlDay.SelectedValue));
				}
				catch
				{
					lblError.Text = "Not valid date selected.";
					lblError.Visible = true;
					// Callers get a plain Exception rather than the original one, after the error
					// label has been shown.
					throw new Exception("Not valid date selected.");
				}
			}
			set 
			{
				// Assigning a value that no list item carries throws, so the lists must cover
				// every date that is assigned.
				ddlYear.SelectedValue = value.Year.ToString();
				ddlMonth.SelectedValue = value.Month.ToString();
				ddlDay.SelectedValue = value.Day.ToString();
			}
		}

		/// <summary>
		/// Gets or sets CheckBox state "checked"
		/// </summary>
		public bool Enabled 
		{
			get {return chkEnabled.Checked;}
			set 
			{
				chkEnabled.Checked = value;
				if (value == true) 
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

		/// <summary>
		/// CheckBox CheckedChanged Event Handler
		/// </summary>
		private void chkEnabled_CheckedChanged(object sender, System.EventArgs e)
		{
			Enabled = chkEnabled.Checked;
		}
	}
}
