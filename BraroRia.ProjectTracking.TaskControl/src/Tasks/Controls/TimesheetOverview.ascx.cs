/*
 * Lists the time sheet entries of one task and sums their TimeSpent. OnInit wires a SqlDataAdapter
 * over sp_tmTaskSheetsSelectByTask. On the first request Page_Load calls DataBind, and
 * OnDataBinding fills a table for TaskId and for a @UserId chosen from the current user's right on
 * ProjectId. It then binds the grid and writes the total through Utility.FormatTime. With no
 * entries, the total is FormatTime(0) and lblError says so.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI.WebControls;
using System.Configuration;

namespace BraroRia.ProjectTracking.TaskControl.Tasks.Controls
{
	/// <summary>
	///		The time sheet entries booked on a task and their total. A user holding ViewAllTasks on
	///		the task's project sees every user's entries, any other user only his own.
	/// </summary>
	public class TimesheetOverview : UserControlBase
	{
		protected System.Data.SqlClient.SqlConnection sqlConnection1;
		protected System.Data.SqlClient.SqlDataAdapter daGetTaskSheets;
		protected System.Data.SqlClient.SqlCommand sqlSelectCommand1;
		protected System.Web.UI.WebControls.DataGrid DataGrid1;
		protected System.Web.UI.WebControls.Label lblTotal;
		protected System.Web.UI.WebControls.Label lblError;

		public int TaskId
		{
			get 
			{
				if(ViewState["TaskId"] == null)
					return -1;
				else
					return (int)ViewState["TaskId"];
			}
			set { ViewState["TaskId"] = value; }
		}

		/// <summary>
		/// 0 when not set, and that 0 is then the project id handed to HasRight.
		/// </summary>
		public int ProjectId
		{
			get 
			{
				if(ViewState["ProjectId"] == null)
					return 0;
				else
					return (int)ViewState["ProjectId"];
			}
			set { ViewState["ProjectId"] = value; }
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			lblError.Visible = false;

			if(!IsPostBack)
				DataBind();
		}

		#region Web Form Designer generated code
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit( e );
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			AppSettingsReader configurationAppSettings = new AppSettingsReader();
			this.sqlConnection1 = new System.Data.SqlClient.SqlConnection();
			this.daGetTaskSheets = new System.Data.SqlClient.SqlDataAdapter();
			this.sqlSelectCommand1 = new System.Data.SqlClient.SqlCommand();
			this.sqlConnection1.ConnectionString = ((string)(configurationAppSettings.GetValue("ConnectionString", typeof(string))));
			this.daGetTaskSheets.SelectCommand = this.sqlSelectCommand1;
			this.sqlSelectCommand1.CommandText = "[sp_tmTaskSheetsSelectByTask]";
			this.sqlSelectCommand1.CommandType = System.Data.CommandType.StoredProcedure;
			this.sqlSelectCommand1.Connection = this.sqlConnection1;
			this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@TaskId", System.Data.SqlDbType.Int, 4));
			this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@UserId", System.Data.SqlDbType.Int, 4));
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		protected override void OnDataBinding(EventArgs e)
		{
			try
			{
				DataTable dt = new DataTable();

				dt.Columns.Add(new DataColumn("UserName", typeof(string)));
				dt.Columns.Add(new DataColumn("ProgressDate", typeof(DateTime)));
				// TimeSpent is declared as int before Fill so the loop below can unbox each value
				// with (int). A NULL TimeSpent would fail that cast and end in the catch.
				dt.Columns.Add(new DataColumn("TimeSpent", typeof(int)));
				dt.Columns.Add(new DataColumn("Description", typeof(string)));
				dt.Columns.Add(new DataColumn("Comment", typeof(string)));

				this.daGetTaskSheets.SelectCommand.Parameters["@TaskId"].Value = this.TaskId;
				// 0 asks for the entries of every user.
				this.daGetTaskSheets.SelectCommand.Parameters["@UserId"].Value =
					CurrentUser.HasRight("ViewAllTasks", this.ProjectId) ? 0 : CurrentUser.UserId;

				this.daGetTaskSheets.Fill(dt);

				if (dt.Rows.Count > 0)
				{
					// For example, entries of 30, 45 and 90 give a total of 165, which is passed
					// to FormatTime.
					int total = 0;
					foreach (DataRow dr in dt.Rows)
						total += (int)dr["TimeSpent"];
					this.lblTotal.Text = Utility.FormatTime(total);

					this.DataGrid1.DataSource = dt;
					this.DataGrid1.DataBind();
				}
				else
				{
					this.lblTotal.Text = Utility.FormatTime(0);
					this.lblError.Text = "No Time Sheets.<br>";
					this.lblError.Visible = true;
				}
			}
			catch(Exception ex)
			{
				// An exception after the grid or total was set leaves them as they were; only
				// lblError changes here.
				this.lblError.Text = "Unexpected error occurred. Details: " + ex.Message + "<br>";
				this.lblError.Visible = true;
			}
		}
	}
}
