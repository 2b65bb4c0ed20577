/*
 * Edits one task, identified by the TaskId request value, in one of two modes chosen by the
 * Assignments request value. The standard mode edits the task's own fields, and the assignments
 * mode edits which users are assigned to it. On the first request, LoadData reads the task, fills
 * the lookup lists and builds a category-to-project table kept in view state. LoadAssignments then
 * ticks the assigned users and records their ids in a hidden field, and CheckUserRights checks
 * access against the project of the selected category. On OK, btnOk_Click runs its rights checks
 * and the update in one transaction, then starts a thread that sends notices about assignment
 * changes. ResolveProjectId only finds projects after LoadData has filled ProjectCategories.
 */
namespace BraroRia.ProjectTracking.TaskControl.Tasks
{
	using System;
	using System.Data;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Data.SqlClient;
	using System.Collections;
	using System.Resources;
	using System.Configuration;
	using System.Web.Mail;
	using System.Web.Configuration;
	using System.Threading;


	public class Update : PageBase
	{
		#region Controls
		/// <summary>
		/// Shared by every adapter and command on the page; each operation opens it if needed and
		/// closes it in a finally block.
		/// </summary>
		protected System.Data.SqlClient.SqlConnection sqlConnection1;
		protected System.Data.SqlClient.SqlDataAdapter daGetTaskType;
		protected System.Data.SqlClient.SqlCommand sqlSelectCommand1;
		protected System.Data.SqlClient.SqlDataAdapter daGetTaskStatus;
		protected System.Data.SqlClient.SqlCommand sqlSelectCommand3;
		protected System.Data.SqlClient.SqlDataAdapter daGetTaskPriority;
		protected System.Data.SqlClient.SqlCommand sqlSelectCommand2;
		/// <summary>
		/// Typed DataSet that LoadData fills through the adapters below before the drop-down lists
		/// are bound.
		/// </summary>
		protected BraroRia.ProjectTracking.TaskControl.ds.dsTaskCreate dsTaskCreate1;
		protected System.Data.SqlClient.SqlDataAdapter daGetUsers;
		protected System.Web.UI.WebControls.Label lblError;
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator1;
		protected System.Web.UI.WebControls.TextBox txbTaskCode;
		protected System.Web.UI.WebControls.Label Label10;
		protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator2;
		protected System.Web.UI.WebControls.TextBox txbTaskName;
		protected System.Web.UI.WebControls.Label Label7;
		protected System.Web.UI.WebControls.CompareValidator CompareValidator1;
		protected System.Web.UI.WebControls.DropDownList ddlTaskType;
		protected System.Web.UI.WebControls.Label Label8;
		protected System.Web.UI.WebControls.CompareValidator CompareValidator2;
		protected System.Web.UI.WebControls.DropDownList ddlTaskStatus;
		protected System.Web.UI.WebControls.Label Label9;
		protected System.Web.UI.WebControls.CompareValidator CompareValidator3;
		protected System.Web.UI.WebControls.DropDownList ddlTaskPriority;
		protected System.Web.UI.WebControls.Label Label2;
		protected System.Web.UI.WebControls.TextBox txbDescription;
		protected System.Web.UI.WebControls.Label Label4;
		protected System.Web.UI.WebControls.Label Label5;
		protected System.Web.UI.WebControls.TextBox txbCompare;
		protected System.Web.UI.WebControls.Button btnOk;
		protected System.Web.UI.WebControls.Button btnCancel;
		protected System.Data.SqlClient.SqlCommand sqlSelectCommand5;
		protected BraroRia.ProjectTracking.TaskControl.Templates.DateTimeSelector StartFrom;
		protected BraroRia.ProjectTracking.TaskControl.Templates.DateTimeSelector FinishTo;
		protected System.Web.UI.WebControls.Label Label6;
		protected System.Web.UI.WebControls.CompareValidator CompareValidator4;
		protected System.Web.UI.WebControls.DropDownList ddlTaskCategory;
		protected System.Web.UI.HtmlControls.HtmlTable TaskDetails;
		protected System.Web.UI.HtmlControls.HtmlTable TaskDescription;
		protected System.Web.UI.HtmlControls.HtmlTable Assignments;
		protected System.Web.UI.WebControls.Label Label3;
		protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator3;
		protected System.Web.UI.WebControls.TextBox txbEstimationTime;
		protected System.Web.UI.WebControls.DropDownList ddlTimeUnit;

		protected System.Data.SqlClient.SqlDataAdapter daGetCategories;
		protected System.Data.SqlClient.SqlCommand sqlSelectCommand4;
		protected System.Web.UI.HtmlControls.HtmlTableCell tdTaskDescription;
		protected System.Web.UI.WebControls.CheckBoxList cblTaskAssignment;
		protected System.Web.UI.WebControls.Label Label11;
		/// <summary>
		/// Hidden input holding the comma-separated ids of the users that were ticked when the page
		/// was last rendered, for example "3,7"; AssignmentsUpdate compares the posted ticks
		/// against it.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlInputHidden hLastAssignments;
		protected System.Web.UI.WebControls.Label lblNoAssignments;
		protected System.Web.UI.WebControls.RegularExpressionValidator RegularExpressionValidator1;
		protected BraroRia.ProjectTracking.TaskControl.Templates.Header Header1;
		#endregion
		
		/// <summary>
		/// True only when Assignments parses to 1; a missing value (int.Parse(null) throws) or a
		/// non-numeric one falls into the catch and gives false.
		/// </summary>
		protected bool AssignmentsView
		{
			get
			{
				try
				{
					return int.Parse(Request["Assignments"]) == 1;
				}
				catch{return false;}
			}
		}

		/// <summary>
		/// True when Assignments is absent or 0. A value such as 2 makes both this and
		/// AssignmentsView false, so neither update branch in btnOk_Click runs.
		/// </summary>
		protected bool StandardView
		{
			get
			{
				return Request["Assignments"] == null || int.Parse(Request["Assignments"]) == 0;
			}
		}

		/// <summary>
		/// Fixed title reported to PageBase.
		/// </summary>
		protected override string GetPageName()
		{
			return "Edit Task";
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			this.lblError.Visible = false;
			
			// Outside the standard view the tables are switched by mode; with Assignments=1 only
			// the assignment table shows and the description cell is collapsed to zero width.
			if (!StandardView)
			{
				Assignments.Visible = AssignmentsView;
				TaskDetails.Visible = !AssignmentsView;
				TaskDescription.Visible = !AssignmentsView;
				
				if (AssignmentsView)
				{
					this.tdTaskDescription.Width = "0%";
				}
			}

			// Runs on the first request only; later postbacks rely on view state for the control
			// values and for ProjectCategories. ProjectCategories must exist before LoadData adds
			// rows to it, and CheckUserRights must follow LoadData because it reads the selected
			// category and resolves it through that table.
			if (!IsPostBack)
			{
				ProjectCategories = CreateProjects();
				this.LoadData();
				this.LoadAssignments();
				CheckUserRights();
				this.StartFrom.EnableCheckBox = true;
				this.FinishTo.EnableCheckBox = true;
			}
		}

		/// <summary>
		/// Kept in ViewState so the category-to-project pairs survive postbacks without another
		/// query; it is null until Page_Load assigns it on the first request.
		/// </summary>
		public DataTable ProjectCategories
		{
			get
			{
				return (DataTable)this.ViewState["ProjectCategories"];
			}
			set
			{
				this.ViewState["ProjectCategories"] = value;
			}
		}

		/// <summary>
		/// Empty table with int CategoryId and ProjectId columns; LoadData fills it and
		/// ResolveProjectId reads it.
		/// </summary>
		private DataTable CreateProjects()
		{
			DataTable t = new DataTable();
			t.Columns.Add(new DataColumn("CategoryId", typeof(int)));
			t.Columns.Add(new DataColumn("ProjectId", typeof(int)));
			return t;
		}	

		#region Web Form Designer generated code
		/// <summary>
		/// Builds the data components and attaches the handlers before base.OnInit, so Page_Load is
		/// already registered when the Load event fires.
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
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			System.Configuration.AppSettingsReader configurationAppSettings = new System.Configuration.AppSettingsReader();
			this.sqlConnection1 = new System.Data.SqlClient.SqlConnection();
			this.daGetTaskType = new System.Data.SqlClient.SqlDataAdapter();
			this.sqlSelectCommand1 = new System.Data.SqlClient.SqlCommand();
			this.daGetTaskStatus = new System.Data.SqlClient.SqlDataAdapter();
			this.sqlSelectCommand3 = new System.Data.SqlClient.SqlCommand();
			this.daGetTaskPriority = new System.Data.SqlClient.SqlDataAdapter();
			this.sqlSelectCommand2 = new System.Data.SqlClient.SqlCommand();
			this.dsTaskCreate1 = new BraroRia.ProjectTracking.TaskControl.ds.dsTaskCreate();
			this.daGetUsers = new System.Data.SqlClient.SqlDataAdapter();
			this.sqlSelectCommand5 = new System.Data.SqlClient.SqlCommand();
			this.daGetCategories = new System.Data.SqlClient.SqlDataAdapter();
			this.sqlSelectCommand4 = new System.Data.SqlClient.SqlCommand();
			((System.ComponentModel.ISupportInitialize)(this.dsTaskCreate1)).BeginInit();
			// 
			// sqlConnection1
			// 
			this.sqlConnection1.ConnectionString = ((string)(configurationAppSettings.GetValue("ConnectionString", typeof(string))));
			// 
			// daGetTaskType
			// 
			this.daGetTaskType.SelectCommand = this.sqlSelectCommand1;
			this.daGetTaskType.TableMappings.AddRange(new System.Data.Common.DataTableMapping[] {
																									new System.Data.Common.DataTableMapping("Table", "sp_tmGetTaskTypes", new System.Data.Common.DataColumnMapping[] {
																																																						  new System.Data.Common.DataColumnMapping("IdTaskType", "IdTaskType"),
																																																						  new System.Data.Common.DataColumnMapping("Description", "Description")})});
			// 
			// sqlSelectCommand1
			// 
			this.sqlSelectCommand1.CommandText = "[sp_tmGetTaskTypes]";
			this.sqlSelectCommand1.CommandType = System.Data.CommandType.StoredProcedure;
			this.sqlSelectCommand1.Connection = this.sqlConnection1;
			this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			// 
			// daGetTaskStatus
			// 
			this.daGetTaskStatus.SelectCommand = this.sqlSelectCommand3;
			this.daGetTaskStatus.TableMappings.AddRange(new System.Data.Common.DataTableMapping[] {
																									  new System.Data.Common.DataTableMapping("Table", "sp_tmGetTaskStatuses", new System.Data.Common.DataColumnMapping[] {
																																																								new System.Data.Common.DataColumnMapping("IdTaskStatus", "IdTaskStatus"),
																																																								new System.Data.Common.DataColumnMapping("Description", "Description"),
																																																								new System.Data.Common.DataColumnMapping("StatusImageUrl", "StatusImageUrl")})});
			// 
			// sqlSelectCommand3
			// 
			this.sqlSelectCommand3.CommandText = "[sp_tmGetTaskStatuses]";
			this.sqlSelectCommand3.CommandType = System.Data.CommandType.StoredProcedure;
			this.sqlSelectCommand3.Connection = this.sqlConnection1;
			this.sqlSelectCommand3.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			// 
			// daGetTaskPriority
			// 
			this.daGetTaskPriority.SelectCommand = this.sqlSelectCommand2;
			this.daGetTaskPriority.TableMappings.AddRange(new System.Data.Common.DataTableMapping[] {
																										new System.Data.Common.DataTableMapping("Table", "sp_tmGetTaskPriorities", new System.Data.Common.DataColumnMapping[] {
																																																									  new System.Data.Common.DataColumnMapping("IdTaskPriority", "IdTaskPriority"),
																																																									  new System.Data.Common.DataColumnMapping("Description", "Description"),
																																																									  new System.Data.Common.DataColumnMapping("PriorityImageUrl", "PriorityImageUrl")})});
			// 
			// sqlSelectCommand2
			// 
			this.sqlSelectCommand2.CommandText = "[sp_tmGetTaskPriorities]";
			this.sqlSelectCommand2.CommandType = System.Data.CommandType.StoredProcedure;
			this.sqlSelectCommand2.Connection = this.sqlConnection1;
			this.sqlSelectCommand2.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			// 
			// dsTaskCreate1
			// 
			this.dsTaskCreate1.DataSetName = "dsTaskCreate";
			this.dsTaskCreate1.Locale = new System.Globalization.CultureInfo("en-US");
			// 
			// daGetUsers
			// 
			this.daGetUsers.SelectCommand = this.sqlSelectCommand5;
			this.daGetUsers.TableMappings.AddRange(new System.Data.Common.DataTableMapping[] {
																								 new System.Data.Common.DataTableMapping("Table", "sp_tmGetUsers", new System.Data.Common.DataColumnMapping[] {
																																																				   new System.Data.Common.DataColumnMapping("IdUser", "IdUser"),
																																																				   new System.Data.Common.DataColumnMapping("UserName", "UserName")})});
			// 
			// sqlSelectCommand5
			// 
			this.sqlSelectCommand5.CommandText = "[sp_tmUsersSelectUponCategory]";
			this.sqlSelectCommand5.CommandType = System.Data.CommandType.StoredProcedure;
			this.sqlSelectCommand5.Connection = this.sqlConnection1;
			this.sqlSelectCommand5.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			this.sqlSelectCommand5.Parameters.Add(new System.Data.SqlClient.SqlParameter("@CategoryId", System.Data.SqlDbType.Int, 4));
			// 
			// daGetCategories
			// 
			this.daGetCategories.SelectCommand = this.sqlSelectCommand4;
			this.daGetCategories.TableMappings.AddRange(new System.Data.Common.DataTableMapping[] {
																									  new System.Data.Common.DataTableMapping("Table", "sp_tmGetCategory", new System.Data.Common.DataColumnMapping[] {
																																																					   new System.Data.Common.DataColumnMapping("IdCategory", "IdCategory"),
																																																					   new System.Data.Common.DataColumnMapping("Description", "Description"),
																																																					   new System.Data.Common.DataColumnMapping("ProjectName", "ProjectName"),
																																																					   new System.Data.Common.DataColumnMapping("ProjectCategory", "ProjectCategory")})});
			// 
			// sqlSelectCommand4
			// 
			this.sqlSelectCommand4.CommandText = "sp_tmTaskCategoriesSelect";
			this.sqlSelectCommand4.CommandType = System.Data.CommandType.StoredProcedure;
			this.sqlSelectCommand4.Connection = this.sqlConnection1;
			this.sqlSelectCommand4.Parameters.Add(new System.Data.SqlClient.SqlParameter("@TaskId", System.Data.SqlDbType.Int, 4));

			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			this.Load += new System.EventHandler(this.Page_Load);
			((System.ComponentModel.ISupportInitialize)(this.dsTaskCreate1)).EndInit();

		}
		#endregion

		/// <summary>
		/// Picks the largest unit that gives a whole number, with a day counted as 8 hours, and
		/// sets ddlTimeUnit to match. For example 960 gives "2" with "d", 120 gives "2" with "h",
		/// and 90 gives "90" with "m". Zero passes the first test and shows as "0" days.
		/// CalculateTime performs the reverse conversion.
		/// </summary>
		private string CheckTimeForDisplay(int minutes)
		{
			//First check if minutes result in full days
			if (minutes%(8*60) == 0)
			{this.ddlTimeUnit.SelectedValue = "d"; int days = minutes/(8*60); return days.ToString();}

			//Then, check if minutes result in full hours
			if (minutes%(60) == 0)
			{ this.ddlTimeUnit.SelectedValue = "h"; return (minutes/60).ToString();}

			//Otherwise display just minutes
			this.ddlTimeUnit.SelectedValue = "m"; return minutes.ToString();
		}


		/// <summary>
		/// Reads the task named by TaskId and fills the form. If no row comes back it returns
		/// before any list is filled. The selected values are set while the lists are still empty;
		/// ListControl keeps them and applies them when DataBind runs further down.
		/// </summary>
		private void LoadData()
		{
			SqlCommand LoadCommand = new SqlCommand();
			LoadCommand.Connection = this.sqlConnection1;
			LoadCommand.CommandType = CommandType.StoredProcedure;
			LoadCommand.CommandText = "sp_tmTaskSelect";
			
			LoadCommand.Parameters.Add("@IdTask", Request.Params["TaskId"]);

			try
			{
				if(this.sqlConnection1.State != ConnectionState.Open) this.sqlConnection1.Open();

				SqlDataReader dataReader = LoadCommand.ExecuteReader();
				if (dataReader.HasRows)
				{
					dataReader.Read();

					this.txbTaskCode.Text = dataReader["TaskCode"].ToString();
					this.txbTaskName.Text = dataReader["TaskName"].ToString();
					this.ddlTaskCategory.SelectedValue = dataReader["CategoryId"].ToString();
					this.ddlTaskPriority.SelectedValue = dataReader["TaskPriorityId"].ToString();
					this.ddlTaskStatus.SelectedValue = dataReader["TaskStatusId"].ToString();
					this.ddlTaskType.SelectedValue = dataReader["TaskTypeId"].ToString();
					this.txbDescription.Text = dataReader["Description"].ToString();

					int est_time = 0;
					// A null estimate is treated as 0 minutes.
					if (dataReader["EstimationTime"] != System.DBNull.Value)
						est_time = System.Convert.ToInt32(dataReader["EstimationTime"]);

			
					this.txbEstimationTime.Text = CheckTimeForDisplay(est_time);

					// A missing date disables its selector and shows the current time. TaskUpdate
					// then leaves that date out of the update call.
					if (dataReader["StartFrom"] != System.DBNull.Value)
						this.StartFrom.Date = System.Convert.ToDateTime(dataReader["StartFrom"]);
					else
					{
						this.StartFrom.Enabled = false;
						this.StartFrom.Date = System.DateTime.Now;
					}

					if (dataReader["FinishTo"] != System.DBNull.Value)
						this.FinishTo.Date = System.Convert.ToDateTime(dataReader["FinishTo"]);
					else
					{
						this.FinishTo.Enabled = false;
						this.FinishTo.Date = System.DateTime.Now;
					}

					// The reader must be closed before the adapters run, because a SqlConnection
					// cannot run another command while a reader is open on it, unless multiple
					// active result sets are enabled.
					dataReader.Close();
				}
				else return;

				// The category query is filtered by the task id, so the category list and the
				// project lookup both come from the same result.
				this.daGetCategories.SelectCommand.Parameters["@TaskId"].Value = Request.Params["TaskId"];
                this.daGetCategories.Fill(this.dsTaskCreate1, "sp_tmGetCategory");
				this.daGetTaskType.Fill(this.dsTaskCreate1,"sp_tmGetTaskTypes");
				this.daGetTaskPriority.Fill(this.dsTaskCreate1,"sp_tmGetTaskPriorities");
				this.daGetTaskStatus.Fill(this.dsTaskCreate1,"sp_tmGetTaskStatuses");

				this.ddlTaskCategory.DataBind();
				// Copies each IdCategory/ProjectId pair into ProjectCategories, so later requests
				// can map a category to its project without querying the database.
				foreach (DataRow dr in this.dsTaskCreate1.Tables["sp_tmGetCategory"].Rows)
				{
					DataRow newRow = this.ProjectCategories.NewRow();
					newRow["ProjectId"] = dr["ProjectId"];
					newRow["CategoryId"] = dr["IdCategory"];
					this.ProjectCategories.Rows.Add(newRow);
				}
				this.ddlTaskPriority.DataBind();
				this.ddlTaskStatus.DataBind();
				this.ddlTaskType.DataBind();
			}
			catch(Exception ee)
			{
				// Any failure is shown on the page instead of being thrown; the finally block
				// still closes the connection.
				this.lblError.Text = "Unexpected Error occurred. Details: " + ee.Message;
				this.lblError.Visible = true;
			}
			finally{this.sqlConnection1.Close();}
		}


		/// <summary>
		/// The stored procedure returns the candidate users together with a Selected flag. Each
		/// user is ticked from that flag, and the ticked ids are then saved as the baseline that
		/// AssignmentsUpdate compares against on the next postback.
		/// </summary>
		private void LoadAssignments()
		{
			try
			{
				SqlCommand myCommand = new SqlCommand();
				myCommand.Connection = this.sqlConnection1;
				myCommand.CommandType = CommandType.StoredProcedure;
				myCommand.CommandText = "sp_tmTaskAssignmentsGetSelected";

				myCommand.Parameters.Add("@TaskId",Request.Params["TaskId"]);
				SqlDataAdapter sqlDataAssignments = new SqlDataAdapter(myCommand);
				DataTable table = new DataTable();
				sqlDataAssignments.Fill(table);
				this.cblTaskAssignment.DataSource = table;
				this.cblTaskAssignment.DataValueField = "IdUser";
				this.cblTaskAssignment.DataTextField = "Username";
				this.cblTaskAssignment.DataBind();

				// Items[i] matches table.Rows[i] because the list was bound from this same table
				// in row order.
				for (int i = 0; i < this.cblTaskAssignment.Items.Count; i++)
				{
					this.cblTaskAssignment.Items[i].Selected = System.Convert.ToBoolean(table.Rows[i]["Selected"]);
				}

				this.hLastAssignments.Value = "";
				
				foreach(ListItem li in this.cblTaskAssignment.Items)
				{
					if (li.Selected)
						this.hLastAssignments.Value += (this.hLastAssignments.Value.Length > 0 ? "," : "") + li.Value;
				}

				// In a non-standard view with no candidate users, the assignment table is hidden
				// and OK is disabled, so no save can be posted.
				if (!StandardView && this.cblTaskAssignment.Items.Count == 0)
				{
					lblNoAssignments.Visible = true;
					Assignments.Visible = false;
					btnOk.Enabled = false;
				}
			}
			catch(Exception ee)
			{
				this.lblError.Text = "Unexpected error occurred. Details: " + ee.Message;
				this.lblError.Visible = true;
			}
		}


		/// <summary>
		/// Uses the EditTask right in the standard view and AddAssignment in the assignments view,
		/// each checked on the project of the selected category; when neither view applies nothing
		/// is checked. An unmapped category resolves to project -1. Response.Redirect(url) ends the
		/// response, so the rest of Page_Load does not run.
		/// </summary>
		private void CheckUserRights()
		{
			if (StandardView)
			{
				if (!this.CurrentUser.HasRight(GetUserRightForAccess(), ResolveProjectId(int.Parse(this.ddlTaskCategory.SelectedValue))))
                    Response.Redirect("~/Authentication/Common/NotAllowed.aspx");
			}
			else if (AssignmentsView)
			{
				if (!this.CurrentUser.HasRight("AddAssignment", ResolveProjectId(int.Parse(this.ddlTaskCategory.SelectedValue))))
					Response.Redirect("~/Authentication/Common/NotAllowed.aspx");
			}
		}

		#region AddData
		/// <summary>
		/// The same right is used by CheckUserRights and by the save checks in btnOk_Click.
		/// </summary>
		protected override string GetUserRightForAccess()
		{
			return "EditTask";
		}

		/// <summary>
		/// Runs only when every validator passed. In the standard view the user needs EditTask on
		/// the task's stored category, read in the transaction, and also on the posted category, so
		/// moving a task needs the right in both projects. Any exception rolls back the rights
		/// checks, the task update and the assignment changes together.
		/// </summary>
		private void btnOk_Click(object sender, System.EventArgs e)
		{
			if (this.Page.IsValid)
			{
				SqlTransaction transaction = null;
				bool has_error = false;
				ArrayList deleteUsers = new ArrayList();
				// Snapshot taken because AssignmentsUpdate rewrites the hidden field while it
				// works.
				string lastAssignments = this.hLastAssignments.Value;
				try
				{
					if (this.sqlConnection1.State != ConnectionState.Open) this.sqlConnection1.Open();
					transaction = this.sqlConnection1.BeginTransaction();

					int TaskId = System.Convert.ToInt32(Request.Params["TaskId"]);

					if (StandardView)
					{						
						if (!this.HasRightOnTask(this.sqlConnection1, transaction, TaskId, GetUserRightForAccess()) ||
							!this.CurrentUser.HasRight(GetUserRightForAccess(), ResolveProjectId(int.Parse(this.ddlTaskCategory.SelectedValue))))
							throw new Exception("You have no right to edit this task.");
						this.TaskUpdate(this.sqlConnection1, transaction, TaskId);
					}

					if (this.AssignmentsView)
					{
						if (!this.HasRightOnTask(this.sqlConnection1, transaction, TaskId, "AddAssignment"))
							throw new Exception("You have no right to edit task user assignments.");
                        // deleteUsers collects the names of users whose removal the delete
                        // procedure refused; those users stay ticked.
                        ArrayList notify = this.AssignmentsUpdate(this.sqlConnection1, transaction, TaskId, ref deleteUsers);

						AssignmentMailSend mailSend = new AssignmentMailSend();
						mailSend.TaskId = TaskId;
						mailSend.UserList = notify;
						// Notification runs on its own thread, so the request does not wait for
						// mail to be sent.
						Thread t = new Thread(new ThreadStart(mailSend.SendNotifications));
						t.Start();
					}

					transaction.Commit();
				}
				catch(Exception ee)
				{
					if (transaction != null) transaction.Rollback();
					// The rollback undid every change, so the ids recorded before the save still
					// match the database.
					this.hLastAssignments.Value = lastAssignments;
					has_error = true;
					this.lblError.Text = "Unexpected Error occurred. Details: " + ee.Message;
					this.lblError.Visible = true;
				}
				finally{this.sqlConnection1.Close();}

				// After a successful save the page stays open only to report refused removals;
				// otherwise it navigates back.
				if (!has_error)
				{
					if (deleteUsers.Count > 0)
					{
                        string errorMessage = "";
                        string deletedUsers = "";
						if (deleteUsers.Count == 1)
							errorMessage = "User ? is having timesheets entered and therefore can not be deleted.";
						else
							errorMessage = "Users ? are having timesheets entered and therefore can not be deleted.";

						// For refused users A and B the loop builds "'A', 'B', ". The Remove call
						// cuts the final ", " and the result replaces the "?" in the message.
						foreach (string s in deleteUsers)
							deletedUsers += "'" + s + "', ";

						this.lblError.Text = errorMessage.Replace("?", deletedUsers.Remove(deletedUsers.Length - 2, 2));
						this.lblError.Visible = true;
					}
					else this.NavigateBack();
				}
			}
		}

		/// <summary>
		/// Reads the category stored for the task inside the same transaction, not the posted one.
		/// A missing task or a null category leaves -1 and returns false without checking any
		/// right.
		/// </summary>
		private bool HasRightOnTask(SqlConnection conn, SqlTransaction transaction, int TaskId, string right)
		{
			SqlCommand command = new SqlCommand();
			command.Connection = conn;
			command.CommandType = CommandType.StoredProcedure;
			command.CommandText = "sp_tmTaskSelect";
			command.Transaction = transaction;
			command.Parameters.Add("@IdTask", TaskId);

			int categoryId = -1;
			SqlDataReader dataReader = command.ExecuteReader();
			try
			{
				if (dataReader.Read() && dataReader["CategoryId"] != System.DBNull.Value)
					categoryId = System.Convert.ToInt32(dataReader["CategoryId"]);
			}
			finally { dataReader.Close(); }

			return categoryId != -1 && this.CurrentUser.HasRight(right, ResolveProjectId(categoryId));
		}

		/// <summary>
		/// A task name containing &lt; or &gt; throws. btnOk_Click catches that exception, so the
		/// whole transaction rolls back.
		/// </summary>
		private void TaskUpdate(SqlConnection conn, SqlTransaction transaction, int TaskId)
		{
			SqlCommand command = new SqlCommand();
			command.Connection = conn;
			command.CommandType = CommandType.StoredProcedure;
			command.CommandText = "sp_tmTaskUpdate";
			command.Transaction = transaction;

			if (this.txbTaskName.Text.IndexOf("<") != -1 ||
				this.txbTaskName.Text.IndexOf(">") != -1)
			{
				throw new Exception("Characters '&lt;' and '&gt;' are not alowed in 'Task Name' field.");
			}

			command.Parameters.Add("@IdTask", TaskId);
			command.Parameters.Add("@TaskTypeId",this.ddlTaskType.SelectedValue);
			command.Parameters.Add("@TaskStatusId",this.ddlTaskStatus.SelectedValue);
			command.Parameters.Add("@TaskPriorityId",this.ddlTaskPriority.SelectedValue);
			command.Parameters.Add("@CategoryId",this.ddlTaskCategory.SelectedValue);
			command.Parameters.Add("@TaskCode",this.txbTaskCode.Text);
			command.Parameters.Add("@TaskName",this.txbTaskName.Text);
			command.Parameters.Add("@Description",this.txbDescription.Text);
			// Converts the entered amount and unit back to minutes.
			command.Parameters.Add("@EstimationTime",this.CalculateTime());
			if (this.StartFrom.Enabled)
				command.Parameters.Add("@StartFrom",this.StartFrom.Date);
			if (this.FinishTo.Enabled)
				command.Parameters.Add("@FinishTo",this.FinishTo.Date);

			command.ExecuteNonQuery();			
		}

        /// <summary>
        /// Adds or removes only the users whose tick differs from the ids recorded in
        /// hLastAssignments. It returns every added or removed user id so that user can be notified. It also
        /// rebuilds hLastAssignments from the final ticks for the next postback.
        /// </summary>
        private ArrayList AssignmentsUpdate(SqlConnection conn, SqlTransaction transaction, int TaskId, ref ArrayList UndeletedUsers)
		{
			// Delete command; its RETURN_VALUE reports whether the removal went through.
			SqlCommand myCommand = new SqlCommand();
			myCommand.Connection = conn;
			myCommand.CommandType = CommandType.StoredProcedure;
			myCommand.CommandText = "sp_tmTaskAssignmentDelete";
			myCommand.Transaction = transaction;
			myCommand.Parameters.Add("@TaskId",TaskId);
			myCommand.Parameters.Add("@UserId",SqlDbType.Int);
			myCommand.Parameters.Add(new SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));

			SqlCommand command = new SqlCommand();
			command.Connection = this.sqlConnection1;
			command.CommandType = CommandType.StoredProcedure;
			command.CommandText = "sp_tmTaskAssignmentInsert";
			command.Transaction = transaction;
			command.Parameters.Add("@TaskId",TaskId);
			command.Parameters.Add("@UserId",SqlDbType.Int);
			
			// Splitting an empty baseline gives one empty string, which matches no item, so every
			// ticked user counts as newly added.
			string [] lastSelected = this.hLastAssignments.Value.Split(',');
			ArrayList notifyUsers = new ArrayList();
			this.hLastAssignments.Value = "";
			for (int i = 0; i < this.cblTaskAssignment.Items.Count; i++)
			{
				bool was_selected_last = false;
				foreach (string s in lastSelected)
					if (s == this.cblTaskAssignment.Items[i].Value)
					{
						was_selected_last = true;
						break;
					}

				// Only items whose tick differs from the baseline are touched. With baseline "3,7"
				// and ticks on 7 and 9, user 3 is deleted and user 9 is inserted, the notice list
				// is [3, 9], and the hidden field ends as "7,9".
				if (this.cblTaskAssignment.Items[i].Selected != was_selected_last)
				{
					notifyUsers.Add(int.Parse(this.cblTaskAssignment.Items[i].Value));

					if (this.cblTaskAssignment.Items[i].Selected)
					{
						command.Parameters["@UserId"].Value = System.Convert.ToInt32(this.cblTaskAssignment.Items[i].Value);
						command.ExecuteNonQuery();
					}
					else
					{
						// Without the DeleteAssignment right, the item is re-ticked and an
						// exception aborts the save. btnOk_Click then rolls back and restores the
						// hidden field from its snapshot.
						if (!this.CurrentUser.HasRight("DeleteAssignment", ResolveProjectId(int.Parse(this.ddlTaskCategory.SelectedValue))))
						{
							this.hLastAssignments.Value += (this.hLastAssignments.Value.Length > 0 ? "," : "") + this.cblTaskAssignment.Items[i].Value;
							this.cblTaskAssignment.Items[i].Selected = true;
							throw new Exception("You have no right to delete task user assignment.");
						}
						myCommand.Parameters["@UserId"].Value = System.Convert.ToInt32(this.cblTaskAssignment.Items[i].Value);
						myCommand.ExecuteNonQuery();
						// A return value of 0 means the row was not deleted. The user is dropped
						// from the notice list, re-ticked and reported by name.
						if ((int)myCommand.Parameters["@RETURN_VALUE"].Value == 0)
						{
							notifyUsers.Remove(int.Parse(this.cblTaskAssignment.Items[i].Value));
							this.cblTaskAssignment.Items[i].Selected = true;
							UndeletedUsers.Add(this.cblTaskAssignment.Items[i].Text);
						}
					}
				}

				// Rebuilds the baseline from the final ticks, including any re-ticked after a
				// refused delete, so it matches what the database now holds.
				if (this.cblTaskAssignment.Items[i].Selected)
					this.hLastAssignments.Value += (this.hLastAssignments.Value.Length > 0 ? "," : "") + this.cblTaskAssignment.Items[i].Value;
			}

            return notifyUsers;
		}

        /// <summary>
        /// Runs the notify procedure once per user id, using the caller's connection and
        /// transaction; an empty list runs nothing.
        /// </summary>
        private void NotifyUserOfChanges(SqlConnection conn, SqlTransaction transaction, int TaskId, ArrayList arrToBeNotified)
		{
			SqlCommand mySmtpCommand = conn.CreateCommand();
            mySmtpCommand.CommandText = "sp_tmSendAssignmentNotifyEmail";
			mySmtpCommand.Transaction = transaction;
			mySmtpCommand.CommandType = CommandType.StoredProcedure;
			mySmtpCommand.Parameters.Add("@UserId",SqlDbType.Int);
			mySmtpCommand.Parameters.Add("@TaskId",TaskId);

			foreach (int id in arrToBeNotified)
			{
				mySmtpCommand.Parameters["@UserId"].Value = id;
				mySmtpCommand.ExecuteNonQuery();
			}
		}


		/// <summary>
		/// Minutes to hours rounded to two decimals; 90 gives 1.5 and 100 gives 1.67.
		/// </summary>
		private double GetTimeInHours(object time)
		{
			return System.Math.Round(System.Convert.ToDouble(time)/60, 2);
		}


		/// <summary>
		/// The whole part of the entry is taken in the chosen unit. In minutes the fraction is
		/// dropped; in hours or days it is rounded to whole minutes. Examples: 1.5 h gives 60 + 30
		/// = 90, 2.25 d gives 960 + 120 = 1080, and 10.7 m gives 10. An unknown unit gives 0.
		/// double.Parse uses the current culture and throws on text it cannot parse.
		/// </summary>
		private int CalculateTime()
		{
			int result = 0;
			int wholeNumer = (int)System.Math.Floor(double.Parse(this.txbEstimationTime.Text));
			double afterDot = double.Parse(this.txbEstimationTime.Text) - wholeNumer;
			switch(this.ddlTimeUnit.SelectedValue)
			{
				case "m":
					result = wholeNumer;
					break;
				case "h":
					result = wholeNumer*60 + (int)System.Math.Round(afterDot*60);
					break;
				case "d":
					result = wholeNumer*60*8 + (int)System.Math.Round(afterDot*60*8);
					break;
			}
			return result;
		}
		#endregion

		#region CreateDataGrid
		/// <summary>
		/// Empty table with int UserId and string Username columns.
		/// </summary>
		private DataTable CreateTable()
		{
			DataTable result = new DataTable();
			result.Columns.Add(new DataColumn("UserId", typeof(int)));
			result.Columns.Add(new DataColumn("Username", typeof(string)));
			return result;
		}
		#endregion

		#region Delete command
		/// <summary>
		/// Deletes one assignment at once, outside any transaction, taking the user id from the
		/// first cell of the row; a return value of 0 shows the timesheet message.
		/// </summary>
		private void dgTaskAssignment_DeleteCommand(object source, System.Web.UI.WebControls.DataGridCommandEventArgs e)
		{
			try
			{
				this.sqlConnection1.Open();
				SqlCommand myCommand = new SqlCommand();
				myCommand.Connection = this.sqlConnection1;
				myCommand.CommandType = CommandType.StoredProcedure;
				myCommand.CommandText = "sp_tmTaskAssignmentDelete";

				myCommand.Parameters.Add("@TaskId",Request.Params["TaskId"]);
				myCommand.Parameters.Add("@UserId",e.Item.Cells[0].Text);
				myCommand.Parameters.Add(new SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
				myCommand.ExecuteNonQuery();
				if ((int)myCommand.Parameters["@RETURN_VALUE"].Value == 0)
				{
					this.lblError.Text = "User can not be deleted. Delete user timesheets first.";
					this.lblError.Visible = true;
				}
			}
			catch(Exception ee)
			{
				this.lblError.Text = "Unexpected Error occurred. Details: " + ee.Message;
				this.lblError.Visible = true;
			}
			finally{this.sqlConnection1.Close();}
		}
		#endregion		

		/// <summary>
		/// Leaves without saving anything.
		/// </summary>
		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			this.NavigateBack();
		}

		/// <summary>
		/// Looks up a category in ProjectCategories and returns -1 when it is absent. With a single
		/// row CategoryId 5, ProjectId 2, the call ResolveProjectId(5) gives 2 and
		/// ResolveProjectId(6) gives -1.
		/// </summary>
		private int ResolveProjectId(int categoryId)
		{
			DataRow[] rows = ProjectCategories.Select("CategoryId=" + categoryId);
			if (rows.Length == 0)
				return -1;
			else
				return (int)rows[0]["ProjectId"];
		}
	}
}
