namespace BraroRia.ProjectTracking.TaskControl.Tasks
{
	using System;
	using System.ComponentModel;
	using System.Data;
	using System.Web;
	using System.Web.SessionState;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	/// <summary>
	///		Summary description for View.
	/// </summary>
	public class View : PageBase
	{

		#region Web Form Designer generated code
		protected BraroRia.ProjectTracking.TaskControl.Tasks.Controls.TaskOverview TaskOverview1;
		protected BraroRia.ProjectTracking.TaskControl.Tasks.Controls.TimesheetOverview TimesheetOverview1;
		protected BraroRia.ProjectTracking.TaskControl.Tasks.Controls.CommentOverview CommentOverview1;
		protected BraroRia.ProjectTracking.TaskControl.Tasks.Controls.AttachmentOverview AttachmentOverview1;
		protected BraroRia.ProjectTracking.TaskControl.Tasks.Controls.AssignmentOverview AssignmentOverview1;
		protected System.Data.SqlClient.SqlDataAdapter adaProjects;
		protected System.Data.SqlClient.SqlCommand sqlSelectCommand1;
		protected System.Data.SqlClient.SqlConnection sqlConnection1;
		protected System.Data.DataSet dsProjects;
		protected System.Web.UI.WebControls.LinkButton btnEditTask;
		protected System.Web.UI.WebControls.LinkButton btnEditComments;
		protected System.Web.UI.WebControls.LinkButton btnEditAttachments;
		protected System.Web.UI.WebControls.LinkButton btnEditAssignments;
		protected BraroRia.ProjectTracking.TaskControl.Templates.Header Header1;
		protected System.Web.UI.HtmlControls.HtmlForm Form1;
		
		
	
		//
		// CODEGEN: The control declarations below are necessary for
		// the Web Forms Designer to function properly.  Do not remove or rename
		// them without first modifying the designer.
		//
		// Allow page to be compressed.
		protected override bool CompressPage()
		{
			return true;
		}

		#endregion

		private void Page_Load(object sender, System.EventArgs e)
		{
			if(!IsPostBack)
			{
				// Overview controls, rights and caption are set only on the first load. Postbacks
				// rely on view state.
				Header1.SetCaption("View Task");
				// Specifying the properties for the 
				// overview controls
				int taskId=int.Parse(Request.Params["TaskId"]);
				TaskOverview1.TaskId=taskId;
				TimesheetOverview1.TaskId=taskId;
				CommentOverview1.TaskId=taskId;
				AttachmentOverview1.TaskId=taskId;
				AssignmentOverview1.TaskId=taskId;
				// Runs after the overview TaskIds are set. It may redirect, and it sets
				// TimesheetOverview1.ProjectId.
				CheckUserRights(taskId);
			}
		}

		/// <summary>
		/// Returns user right required for page access.
		/// </summary>
		/// <returns>User right for page.</returns>
		protected override string GetUserRightForAccess()
		{
			return "ViewTask";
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
			System.Configuration.AppSettingsReader configurationAppSettings = new System.Configuration.AppSettingsReader();
			this.adaProjects = new System.Data.SqlClient.SqlDataAdapter();
			this.sqlSelectCommand1 = new System.Data.SqlClient.SqlCommand();
			this.sqlConnection1 = new System.Data.SqlClient.SqlConnection();
			this.dsProjects = new System.Data.DataSet();
			((System.ComponentModel.ISupportInitialize)(this.dsProjects)).BeginInit();
			// 
			// adaProjects
			// 
			this.adaProjects.SelectCommand = this.sqlSelectCommand1;
			this.adaProjects.TableMappings.AddRange(new System.Data.Common.DataTableMapping[] {
																								  new System.Data.Common.DataTableMapping("Table", "sp_tmProjectCategorySelect", new System.Data.Common.DataColumnMapping[] {
																																																								 new System.Data.Common.DataColumnMapping("IdCategory", "IdCategory"),
																																																								 new System.Data.Common.DataColumnMapping("Category", "Category")})});

			// 
			// sqlSelectCommand1
			// 
			this.sqlSelectCommand1.CommandText = "[sp_tmTaskProjectSelect]";
			this.sqlSelectCommand1.CommandType = System.Data.CommandType.StoredProcedure;
			this.sqlSelectCommand1.Connection = this.sqlConnection1;
			this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@TaskId", System.Data.SqlDbType.Int, 4));
			// 
			// sqlConnection1
			// 
			this.sqlConnection1.ConnectionString = ((string)(configurationAppSettings.GetValue("ConnectionString", typeof(string))));
			// 
			// dsProjects
			// 
			this.dsProjects.DataSetName = "NewDataSet";
			this.dsProjects.Locale = new System.Globalization.CultureInfo("sr-Latn-RS");
			this.btnEditTask.Click += new System.EventHandler(this.btnEditTask_Click);
			this.btnEditAssignments.Click += new System.EventHandler(this.btnEditAssignments_Click);
			this.btnEditComments.Click += new System.EventHandler(this.btnEditComments_Click);
			this.btnEditAttachments.Click += new System.EventHandler(this.btnEditAttachments_Click);
			this.Load += new System.EventHandler(this.Page_Load);
			((System.ComponentModel.ISupportInitialize)(this.dsProjects)).EndInit();

		}
		#endregion

		private void CheckUserRights(int TaskId)
		{

			// Executing the Select Procedure to get the Project ID

			sqlSelectCommand1.Parameters["@TaskId"].Value=TaskId;
			// Fill opens and closes sqlConnection1 itself because it starts closed.
			adaProjects.Fill(dsProjects);

			int projectId=0;

			// Reading the Project ID if the row set is not empty

			if (dsProjects.Tables[0].Rows.Count>0)
			{
				// Reads the second column by position, not by name. A change in the column order
				// of sp_tmTaskProjectSelect changes which value is used as the project id.
				projectId=(int)dsProjects.Tables[0].Rows[0][1];
			}

			// If the user don't have Right to View the Task he is redirected

			if (!CurrentUser.HasRight(GetUserRightForAccess(), projectId))
			{
				// Response.Redirect ends the response here, so the edit-rights code below does not
				// run for a denied user.
				Response.Redirect("~/Authentication/Common/NotAllowed.aspx");
			}

			// Setting the Project ID for Timesheet Control
			TimesheetOverview1.ProjectId=projectId;

			// Adding Edit Rights

			btnEditTask.Enabled=(CurrentUser.HasRight("EditTask", projectId));

			// Add/View comments.

			bool blnEditComments=CurrentUser.HasRight("DeleteComment", projectId);

			bool blnAddComments=CurrentUser.HasRight("AddComment", projectId);

			btnEditComments.Enabled=blnEditComments||blnAddComments;

			// Comments are shown only to users who can add or delete them. Holding ViewTask alone
			// does not show them.
			CommentOverview1.Visible=blnEditComments||blnAddComments;

			btnEditAttachments.Enabled=CurrentUser.HasRight("AddAttach", projectId);

			// Attachment visibility depends on ViewAttach, while the edit button depends on
			// AddAttach. A user may see attachments without being able to add them.
			AttachmentOverview1.Visible=CurrentUser.HasRight("ViewAttach", projectId);
			
			btnEditAssignments.Enabled=CurrentUser.HasRight("AddAssignment", projectId);

		}

		private void btnEditAttachments_Click(object sender, System.EventArgs e)
		{
			Response.Redirect("TaskAttachment/Attach.aspx?TaskId=" + Request.Params["TaskId"]);
		}

		private void btnEditComments_Click(object sender, System.EventArgs e)
		{
			Response.Redirect("TaskComment/Comment.aspx?TaskId=" + Request.Params["TaskId"]); 
		}

		private void btnEditTask_Click(object sender, System.EventArgs e)
		{
			// Assignments=0 and Assignments=1 open the same Edit page in different modes.
			Response.Redirect("Edit.aspx?Assignments=0&TaskId=" + Request.Params["TaskId"]);
		}

		private void btnEditAssignments_Click(object sender, System.EventArgs e)
		{
			Response.Redirect("Edit.aspx?Assignments=1&TaskId=" + Request.Params["TaskId"]);	
		}

	}
}
