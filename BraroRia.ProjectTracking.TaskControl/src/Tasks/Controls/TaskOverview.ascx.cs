/*
 * Fills read-only labels with one task's details. OnInit wires a SqlDataAdapter over
 * sp_tmTaskSelect with @IdTask. On the first request Page_Load calls DataBind, and OnDataBinding
 * runs the query for TaskId and copies the first row's columns into the labels. If no row comes
 * back, or anything throws, the labels keep their markup text and lblError shows a message
 * instead.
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
	///		Read-only details of one task (code, name, project and category, type, status,
	///		priority, dates, estimate, description), from sp_tmTaskSelect.
	/// </summary>
	public class TaskOverview : System.Web.UI.UserControl
	{
		protected System.Data.SqlClient.SqlConnection sqlConnection1;
		protected System.Data.SqlClient.SqlDataAdapter daGetTask;
		protected System.Data.SqlClient.SqlCommand sqlSelectCommand1;
		protected System.Web.UI.WebControls.Label lblTaskCode;
		protected System.Web.UI.WebControls.Label lblTaskName;
		protected System.Web.UI.WebControls.Label lblProject;
		protected System.Web.UI.WebControls.Label lblCategory;
		protected System.Web.UI.WebControls.Label lblTaskType;
		protected System.Web.UI.WebControls.Label lblTaskStatus;
		protected System.Web.UI.WebControls.Label lblTaskPriority;
		protected System.Web.UI.WebControls.Label lblStartFrom;
		protected System.Web.UI.WebControls.Label lblFinishTo;
		protected System.Web.UI.WebControls.Label lblEstimationTime;
		protected System.Web.UI.WebControls.Label lblDescription;
		protected System.Web.UI.WebControls.Label lblError;

		// Kept in view state: Obsolete sets it only on the first load.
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

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Starts hidden on every request; OnDataBinding makes it visible when it has something
			// to report.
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
			this.daGetTask = new System.Data.SqlClient.SqlDataAdapter();
			this.sqlSelectCommand1 = new System.Data.SqlClient.SqlCommand();
			this.sqlConnection1.ConnectionString = ((string)(configurationAppSettings.GetValue("ConnectionString", typeof(string))));
			this.daGetTask.SelectCommand = this.sqlSelectCommand1;
			this.sqlSelectCommand1.CommandText = "sp_tmTaskSelect";
			this.sqlSelectCommand1.CommandType = System.Data.CommandType.StoredProcedure;
			this.sqlSelectCommand1.Connection = this.sqlConnection1;
			this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@IdTask", System.Data.SqlDbType.Int, 4));
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		protected override void OnDataBinding(EventArgs e)
		{
			try
			{
				DataTable dt = new DataTable();
				this.daGetTask.SelectCommand.Parameters["@IdTask"].Value = this.TaskId;
				this.daGetTask.Fill(dt);

				if (dt.Rows.Count == 0)
				{
					this.lblError.Text = "Task not found.<br>";
					this.lblError.Visible = true;
					return;
				}

				// Only the first row is read; any further rows are ignored.
				DataRow dr = dt.Rows[0];
				// Free-text columns are HTML-encoded because a Label writes its Text as markup.
				// TaskType, TaskStatus and TaskPriority are assigned without encoding.
				this.lblTaskCode.Text = HttpUtility.HtmlEncode(dr["TaskCode"].ToString());
				this.lblTaskName.Text = HttpUtility.HtmlEncode(dr["TaskName"].ToString());
				this.lblProject.Text = HttpUtility.HtmlEncode(dr["ProjectName"].ToString());
				this.lblCategory.Text = HttpUtility.HtmlEncode(dr["Category"].ToString());
				this.lblTaskType.Text = dr["TaskType"].ToString();
				this.lblTaskStatus.Text = dr["TaskStatus"].ToString();
				this.lblTaskPriority.Text = dr["TaskPriority"].ToString();
				// A NULL date leaves the label empty. Any other date drops its time of day and
				// uses the short date pattern of the current thread's culture.
				this.lblStartFrom.Text = dr["StartFrom"] == DBNull.Value ? "" : Convert.ToDateTime(dr["StartFrom"]).ToShortDateString();
				this.lblFinishTo.Text = dr["FinishTo"] == DBNull.Value ? "" : Convert.ToDateTime(dr["FinishTo"]).ToShortDateString();
				// Estimates are minutes; a working day is eight hours.
				this.lblEstimationTime.Text = dr["EstimationTime"] == DBNull.Value ? "" : Utility.FormatTime(Convert.ToInt32(dr["EstimationTime"]));
				// Encoding comes before the replace, so the description's own markup is shown as
				// text while its line feeds become real line breaks. A carriage return before a
				// line feed stays in the text and is collapsed as whitespace by the browser.
				this.lblDescription.Text = HttpUtility.HtmlEncode(dr["Description"].ToString()).Replace("\n", "<br>");
			}
			catch(Exception ex)
			{
				this.lblError.Text = "Unexpected error occurred. Details: " + ex.Message + "<br>";
				this.lblError.Visible = true;
			}
		}
	}
}
