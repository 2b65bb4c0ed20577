/*
 * Report page that lists unassigned tasks for a chosen project. On the first request it fills the
 * project drop-down, then binds the grid, and each Generate click binds the grid again. Binding
 * the grid runs sp_tmReportUnassignedTasks with the selected project id and the current user id,
 * and fills the typed dataset field dsReportUnassignedTasks1. Errors in either query are caught
 * and shown in lblError, which Page_Load hides at the start of every request.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using BraroRia.ProjectTracking.Common;
using BraroRia.ProjectTracking.TaskControl.ds;

namespace BraroRia.ProjectTracking.TaskControl.Reports
{
	/// <summary>
	/// Summary description for UnassignedTasks.
	/// </summary>
	public class UnassignedTasks : PageBase
	{	
		protected System.Web.UI.WebControls.Button btnGenerate;
		protected System.Web.UI.WebControls.Button btnCancel;
		protected BraroRia.ProjectTracking.TaskControl.ds.dsReportUnassignedTasks dsReportUnassignedTasks1;
		protected System.Web.UI.WebControls.DataGrid dgTasks;
		protected System.Web.UI.WebControls.DropDownList ddlProject;
		protected System.Web.UI.WebControls.Label Label4;
		protected System.Web.UI.WebControls.Label lblError;

		protected override string GetPageName()
		{
			return "Unassigned Tasks Report";
		}

		protected override string GetUserRightForAccess()
		{
			// BindDDL also passes this right name to sp_tmGetProjectsForUser, so the drop-down
			// only offers projects where the user holds the same right the page is accessed with.
			return "UnassignedTaskReport";
		}

		private void Page_Load(object sender, System.EventArgs e)
		{

			// Label visibility is kept in view state, so it is reset here on each request;
			// otherwise an error from an earlier postback would stay on screen.
			lblError.Visible = false;
			if (!IsPostBack)
			{
				// This must run before the grid is bound, because the grid's DataBinding handler
				// reads ddlProject.SelectedValue; with no items that value is empty and int.Parse
				// fails into the catch.
				BindDDL();				
				dgTasks.DataBind();
			}
			
		}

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
			this.dsReportUnassignedTasks1 = new BraroRia.ProjectTracking.TaskControl.ds.dsReportUnassignedTasks();
			((System.ComponentModel.ISupportInitialize)(this.dsReportUnassignedTasks1)).BeginInit();
			this.btnGenerate.Click += new System.EventHandler(this.btnGenerate_Click);
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			this.dgTasks.DataBinding += new System.EventHandler(this.dgTasks_DataBinding);
			// 
			// dsReportUnassignedTasks1
			// 
			this.dsReportUnassignedTasks1.DataSetName = "dsReportUnassignedTasks";
			this.dsReportUnassignedTasks1.Locale = new System.Globalization.CultureInfo("en-US");
			this.Load += new System.EventHandler(this.Page_Load);
			((System.ComponentModel.ISupportInitialize)(this.dsReportUnassignedTasks1)).EndInit();

		}

		private void btnGenerate_Click(object sender, System.EventArgs e)
		{		
			dgTasks.DataBind();
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			//Go back, the way we came...
			NavigateBack();
		}
	
		private void dgTasks_DataBinding(object sender, System.EventArgs e)
		{
			try
			{
				SqlCommand sqlSelectCommand1 = new SqlCommand();				
				sqlSelectCommand1.Connection = Utility.GetSqlConnection();
				sqlSelectCommand1.CommandType = CommandType.StoredProcedure;
				sqlSelectCommand1.CommandText = "sp_tmReportUnassignedTasks";
				// Choosing "<All>" sends -1 as the project id, and the stored procedure decides
				// what that means.
				sqlSelectCommand1.Parameters.Add("@ProjectId", int.Parse(ddlProject.SelectedValue));
				sqlSelectCommand1.Parameters.Add("@UserId", CurrentUser.UserId);

				SqlDataAdapter daUnassignedTasks = new SqlDataAdapter( sqlSelectCommand1 );
				// The dataset is created anew in InitializeComponent on every request, so rows
				// from earlier requests do not pile up in it.
				daUnassignedTasks.Fill(dsReportUnassignedTasks1, "sp_tmReportUnassignedTasks");
			}
			catch(Exception ex)
			{
				lblError.Text = "Unexpected error occurred. Details: " + ex.Message;
				lblError.Visible = true;
			}
		}

		private void BindDDL()
		{
			try
			{				
				SqlCommand sqlSelectCommand1 = new SqlCommand();
				sqlSelectCommand1.Connection = Utility.GetSqlConnection();
				sqlSelectCommand1.CommandType = CommandType.StoredProcedure;
				sqlSelectCommand1.CommandText = "sp_tmGetProjectsForUser";
				sqlSelectCommand1.Parameters.Add("@UserId", BraroRia.ProjectTrackingState.User.UserId);
				sqlSelectCommand1.Parameters.Add("@rightName", GetUserRightForAccess());

				SqlDataAdapter daProjects = new SqlDataAdapter(sqlSelectCommand1);
				DataTable dt = new DataTable();

				daProjects.Fill(dt);

                ddlProject.DataSource = dt;
				ddlProject.DataValueField = "IdProject";
				ddlProject.DataTextField = "Name";
				ddlProject.DataBind();
				// The item is inserted after DataBind because DataBind replaces the item list;
				// placed at index 0, it is selected by default.
				ddlProject.Items.Insert(0, new ListItem("<All>","-1"));
			}
			catch(Exception ex)
			{
				lblError.Text = "Unexpected error occurred. Details: " + ex.Message;
				lblError.Visible = true;
			}
		}
	}
}
