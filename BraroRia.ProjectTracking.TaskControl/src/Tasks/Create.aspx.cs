/*
 * Web form for creating a task in a project. On the first request, Page_Load fills the drop-downs
 * and the assignee list, checks the user's rights, proposes the next task code and sets default
 * dates. It disables OK when there is no current project or the project has no categories.
 * Choosing another project in ddlProject reloads the categories, task code and assignees for that
 * project. OK inserts the task and its assignments in one SQL transaction, then mails the users
 * whose assignment changed on a background thread. All queries share sqlConnection1, which methods
 * open and close around their own work.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using BraroRia.Authentication.Common;
using BraroRia.ProjectTracking.TaskControl.Templates;
using System.Threading;

namespace BraroRia.ProjectTracking.TaskControl.Tasks
{
	/// <summary>
	/// Access requires the right returned by GetUserRightForAccess for the project being used;
	/// CheckUserRights enforces it.
	/// </summary>
	public class Create : PageBase
	{
		protected System.Data.SqlClient.SqlConnection sqlConnection1;
		protected System.Data.SqlClient.SqlDataAdapter daGetTaskType;
		protected System.Data.SqlClient.SqlCommand sqlSelectCommand1;
		protected System.Data.SqlClient.SqlDataAdapter daGetTaskPriority;
		protected System.Data.SqlClient.SqlCommand sqlSelectCommand2;
		protected System.Data.SqlClient.SqlDataAdapter daGetTaskStatus;
		protected System.Data.SqlClient.SqlCommand sqlSelectCommand3;
		protected System.Data.SqlClient.SqlDataAdapter daGetCategories;
		protected System.Data.SqlClient.SqlCommand sqlSelectCommand4;
		protected System.Web.UI.WebControls.Label lblError;
		protected System.Web.UI.WebControls.TextBox txbTaskCode;
		protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator1;
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.WebControls.DropDownList ddlTaskType;
		protected System.Web.UI.WebControls.Label Label7;
		protected System.Web.UI.WebControls.DropDownList ddlTaskStatus;
		protected System.Web.UI.WebControls.Label Label8;
		protected System.Web.UI.WebControls.DropDownList ddlTaskPriority;
		protected System.Web.UI.WebControls.Label Label9;
		protected System.Web.UI.WebControls.DropDownList ddlTaskCategory;
		protected System.Web.UI.WebControls.Label Label6;
		protected System.Web.UI.WebControls.Label Label4;
		protected System.Web.UI.WebControls.Button btnOk;
		protected System.Web.UI.WebControls.Button btnCancel;
		protected System.Web.UI.WebControls.CompareValidator CompareValidator1;
		protected System.Web.UI.WebControls.CompareValidator CompareValidator2;
		protected System.Web.UI.WebControls.CompareValidator CompareValidator3;
		protected System.Web.UI.WebControls.CompareValidator CompareValidator4;
		protected BraroRia.ProjectTracking.TaskControl.ds.dsTaskCreate dsTaskCreate1;
		protected BraroRia.ProjectTracking.TaskControl.Templates.DateTimeSelector StartFrom;
		protected BraroRia.ProjectTracking.TaskControl.Templates.DateTimeSelector FinishTo;
		protected System.Data.SqlClient.SqlDataAdapter daGetUsers;
		protected System.Data.SqlClient.SqlCommand sqlSelectCommand5;
		protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator3;
		protected System.Web.UI.WebControls.Label Label10;
		protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator2;
		protected System.Web.UI.WebControls.TextBox txbTaskName;
		protected System.Web.UI.WebControls.Label Label2;
		protected System.Web.UI.WebControls.TextBox txbDescription;
		protected System.Web.UI.WebControls.Label Label3;
		protected System.Web.UI.WebControls.TextBox txbEstimationTime;
		protected System.Web.UI.WebControls.DropDownList ddlTimeUnit;
		protected System.Web.UI.WebControls.Label Label5;
		protected System.Web.UI.WebControls.TextBox txbCompare;
		protected System.Web.UI.HtmlControls.HtmlTable TaskDetails;
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.WebControls.Label Label11;
		protected System.Web.UI.WebControls.CheckBoxList cblTaskAssignment;
		protected System.Web.UI.HtmlControls.HtmlTable tblAssignments;
		/// <summary>
		/// Comma-separated user ids, for example "4,9", of the assignees as last rendered;
		/// btnOk_Click compares the submitted selection with it to decide who gets a notification.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlInputHidden hLastAssignments;
		protected System.Web.UI.WebControls.Label Label12;
		protected System.Web.UI.WebControls.DropDownList ddlProject;
		protected System.Data.SqlClient.SqlDataAdapter daGetProjectsForUser;
		protected System.Data.SqlClient.SqlCommand cmdGetProjectsForUser;
		protected System.Web.UI.WebControls.RegularExpressionValidator RegularExpressionValidator1;
		protected BraroRia.ProjectTracking.TaskControl.Templates.Header Header1;
		
		/// <summary>
		/// The error label is hidden on every request so a message shows only on the request that
		/// set it. LoadAssignments must run before CheckUserRights, because that check hides the
		/// assignment table when the list is empty.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			// Put user code to initialize the page here
			lblError.Visible = false;

			if(!IsPostBack)
			{
				Header1.SetCaption("Create New Task");
				BindDDL();
				LoadAssignments(ProjectTrackingState.ProjectId);					
                CheckUserRights(ProjectTrackingState.ProjectId);
                if(ProjectTrackingState.ProjectId==-1)
                {
                    lblError.Text="Current project is not defined. Please go to home page and select project";
                    lblError.Visible=true;
                    btnOk.Enabled = false;
                    return;
                }
				// BindDDL always inserts a " - Select - " entry, so a count below 2 means no real
				// categories. This includes a bind that failed and left the list empty.
				if(ddlTaskCategory.Items.Count<2)
				{
					lblError.Text="Current Project does not have Categories. Please create project categories or contact your administrator.";
					lblError.Visible=true;
					btnOk.Enabled = false;
					return;
				}

				GetTaskCode(ProjectTrackingState.ProjectId);

				// btnOk_Click sends each date only when its selector's Enabled is true.
				StartFrom.Date = DateTime.Now;
				StartFrom.EnableCheckBox = true;
				FinishTo.Date = DateTime.Now;
				FinishTo.EnableCheckBox = true;
			}
		}

		protected override string GetPageName()
		{
			return "Create New Task";
		}

		/// <summary>
		/// Right name that CheckUserRights tests against the project id.
		/// </summary>
		protected override string GetUserRightForAccess()
		{
			return "CreateTask";
		}

		private DataTable CreateTable()
		{
			DataTable dt = new DataTable();
			dt.Columns.Add(new DataColumn("UserId", System.Type.GetType("System.Int32")));
			dt.Columns.Add(new DataColumn("Username", System.Type.GetType("System.String")));
			return dt;
		}

		private DataTable CreateProjects()
		{
			DataTable dt = new DataTable();
			dt.Columns.Add(new DataColumn("CategoryId", System.Type.GetType("System.Int32")));
			dt.Columns.Add(new DataColumn("ProjectId", System.Type.GetType("System.Int32")));
			return dt;
		}

		#region Web Form Designer generated code
		/// <summary>
		/// InitializeComponent builds the data objects and wires the handlers, including Page_Load,
		/// before the base init continues the page life cycle.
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
			this.daGetTaskPriority = new System.Data.SqlClient.SqlDataAdapter();
			this.sqlSelectCommand2 = new System.Data.SqlClient.SqlCommand();
			this.daGetTaskStatus = new System.Data.SqlClient.SqlDataAdapter();
			this.sqlSelectCommand3 = new System.Data.SqlClient.SqlCommand();
			this.daGetCategories = new System.Data.SqlClient.SqlDataAdapter();
			this.sqlSelectCommand4 = new System.Data.SqlClient.SqlCommand();
			this.dsTaskCreate1 = new BraroRia.ProjectTracking.TaskControl.ds.dsTaskCreate();
			this.daGetUsers = new System.Data.SqlClient.SqlDataAdapter();
			this.sqlSelectCommand5 = new System.Data.SqlClient.SqlCommand();
			this.cmdGetProjectsForUser = new System.Data.SqlClient.SqlCommand();
			this.daGetProjectsForUser = new System.Data.SqlClient.SqlDataAdapter();
			((System.ComponentModel.ISupportInitialize)(this.dsTaskCreate1)).BeginInit();
			this.ddlProject.SelectedIndexChanged += new System.EventHandler(this.ddlProject_SelectedIndexChanged);
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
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
			this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Original, null));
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
			this.sqlSelectCommand2.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Original, null));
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
			this.sqlSelectCommand3.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Original, null));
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
			this.sqlSelectCommand4.CommandText = "sp_tmProjectCategorySelect";
			this.sqlSelectCommand4.CommandType = System.Data.CommandType.StoredProcedure;
			this.sqlSelectCommand4.Connection = this.sqlConnection1;
			this.sqlSelectCommand4.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ProjectId", System.Data.SqlDbType.Int, 4));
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
			this.sqlSelectCommand5.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Original, null));
			this.sqlSelectCommand5.Parameters.Add(new System.Data.SqlClient.SqlParameter("@CategoryId", System.Data.SqlDbType.Int, 4));
			// 
			// cmdGetProjectsForUser
			// 
			this.cmdGetProjectsForUser.CommandText = "sp_tmGetProjectsForUser";
			this.cmdGetProjectsForUser.CommandType = System.Data.CommandType.StoredProcedure;
			this.cmdGetProjectsForUser.Connection = this.sqlConnection1;
			this.cmdGetProjectsForUser.Parameters.Add(new System.Data.SqlClient.SqlParameter("@UserId", System.Data.SqlDbType.Int));
			// 
			// daGetProjectsForUser
			// 
			this.daGetProjectsForUser.SelectCommand = this.cmdGetProjectsForUser;
			this.Load += new System.EventHandler(this.Page_Load);
			((System.ComponentModel.ISupportInitialize)(this.dsTaskCreate1)).EndInit();

		}
		#endregion

		/// <summary>
		/// Fills the checkbox list with the users returned for the project: value is IdUser, text
		/// is Username. SqlDataAdapter.Fill opens and closes the connection itself. On failure the
		/// error is shown and the list keeps its previous items.
		/// </summary>
		private void LoadAssignments(int projectId)
		{
			try
			{
				SqlCommand cmdGetUsers = new SqlCommand();
				cmdGetUsers.Connection = sqlConnection1;
				cmdGetUsers.CommandType = CommandType.StoredProcedure;
				cmdGetUsers.CommandText = "sp_tmUsersSelectUponProject";
				cmdGetUsers.Parameters.Add("@ProjectId", projectId);

				SqlDataAdapter sda = new SqlDataAdapter(cmdGetUsers);
				DataTable dtTaskUsers = new DataTable();
				sda.Fill(dtTaskUsers);

				cblTaskAssignment.DataSource = dtTaskUsers;
				cblTaskAssignment.DataValueField = "IdUser";
				cblTaskAssignment.DataTextField = "Username";
				cblTaskAssignment.DataBind();

				hLastAssignments.Value = "";
				foreach (ListItem item in cblTaskAssignment.Items)
				{
					if (item.Selected)
					{
						// Joins ids with commas without a leading one. For example, selected 4
						// then 9 gives "4,9".
						hLastAssignments.Value = hLastAssignments.Value + ((hLastAssignments.Value.Length>0)?",":"") + item.Value;
					}
				}

			}
			catch(Exception error)
			{
				lblError.Text="Unexpected error occurred. Details: " + error.Message;
				lblError.Visible=true;
			}
		}

		/// <summary>
		/// Response.Redirect ends the current response, so nothing after it runs for an
		/// unauthorized user. The assignment table shows only with the "AddAssignment" right and at
		/// least one listed user.
		/// </summary>
		private void CheckUserRights(int projectId)
		{
			if(!CurrentUser.HasRight(GetUserRightForAccess(), projectId)) 
			{
				Response.Redirect("~/Authentication/Common/NotAllowed.aspx");
			}
			tblAssignments.Visible = CurrentUser.HasRight("AddAssignment", projectId);
			if (cblTaskAssignment.Items.Count == 0)
				tblAssignments.Visible = false;

		}
		/// <summary>
		/// The scan walks right to left. Trailing non-digits go to code_right, the next run of
		/// digits goes to code_num, and everything left of that run becomes code_left. "TSK-099a"
		/// gives "TSK-", "099", "a", which becomes "TSK-100a". "A009" becomes "10", is padded back
		/// to "010", and gives "A010". "99" becomes "100"; widthDiff would be negative, so there is
		/// no padding. A code with no digits leaves the box empty.
		/// </summary>
		private void GetTaskCode(int projectId)
		{
			// Gets last Task Code for Project and incrementas. If no Task for project => returns null
			SqlCommand cmdGetData = new SqlCommand();
			cmdGetData.Connection = sqlConnection1;
			cmdGetData.CommandType = CommandType.StoredProcedure;
			cmdGetData.CommandText = "sp_tmTaskCodeSelectLast";
			// A project without a numbered last code gets no proposed code.
			txbTaskCode.Text = "";

			try
			{
				// ExecuteScalar needs an open connection; the finally block closes it even when
				// the query or the parsing throws.
				sqlConnection1.Open();
				cmdGetData.Parameters.Add("@ProjectId", projectId);

				object obj;
				obj = cmdGetData.ExecuteScalar();

				// A database NULL comes back as DBNull, whose ToString() is empty, so it is
				// treated like no result.
				if (obj != null && obj.ToString().Length>0)
				{
					string lastTaskCode = obj.ToString();
					string code_left = "";
					string code_num = "";
					string code_right = "";

					bool IsNum = false;
					for (int i=lastTaskCode.Length;i>0;i--)
					{
						if (IsInteger(lastTaskCode.Substring(i-1,1)))
						{
							code_num = lastTaskCode.Substring(i-1,1) + code_num;
							IsNum = true;
						}
						else
						{
							if (!IsNum)
								code_right = lastTaskCode.Substring(i-1,1) + code_right;
							else
							{
								code_left = lastTaskCode.Substring(0,i);
								break;
							}
						}
					}
					if (code_num.Length >0)
					{
						int oldlen = code_num.Length;
						// A digit run too large for Int32 makes Parse throw. The catch then shows
						// the error, and the code box stays empty.
						code_num = (Int32.Parse(code_num)+1).ToString();
						
						int widthDiff;
						if (oldlen != code_num.Length)
						{
							widthDiff = oldlen-code_num.Length;
							for(int i=0;i<widthDiff; i++)
								code_num = "0"+code_num; 	
						}

						txbTaskCode.Text = code_left + code_num + code_right;
					}
				}

			}
			catch(Exception error) 
			{
				lblError.Text="Unexpected Error occurred. Details: " + error.Message;
				lblError.Visible=true;
			}
			finally 
			{
				sqlConnection1.Close();
			}
		}

		/// <summary>
		/// True when Convert.ToInt32 accepts the value. It is called only with one-character
		/// strings, so in practice it acts as a digit test, and it pays for an exception on every
		/// non-digit.
		/// </summary>
		private bool IsInteger(object Object)
		{
			try
			{
				Convert.ToInt32(Object);
				return true;
			}
			catch
			{
				return false;
			}
		}

		private void btnOk_Click(object sender, System.EventArgs e)
		{
			// Validators must pass before anything is written.
			if(Page.IsValid)
			{
				bool CommitedTransaction = false;
				SqlCommand cmdInsert = new SqlCommand();
				cmdInsert.Connection = sqlConnection1;
				cmdInsert.CommandType = CommandType.StoredProcedure;
				cmdInsert.CommandText = "sp_tmTaskInsert";

				sqlConnection1.Open();
				SqlTransaction sqlTransaction = sqlConnection1.BeginTransaction();

				try
				{
					// The check is inside the try block, so a rejected name rolls back the
					// still-empty transaction and its message shows in lblError.
					if((txbTaskName.Text.IndexOf("<") != -1) ||
						(txbTaskName.Text.IndexOf(">") != -1))
						throw new Exception("Characters '&lt;' and '&gt;' are not alowed in 'Task Name' field.");

					cmdInsert.Transaction = sqlTransaction;

					cmdInsert.Parameters.Add("@TaskTypeId", ddlTaskType.SelectedValue);
					cmdInsert.Parameters.Add("@TaskStatusId", ddlTaskStatus.SelectedValue);
					cmdInsert.Parameters.Add("@TaskPriorityId", ddlTaskPriority.SelectedValue);
					cmdInsert.Parameters.Add("@CategoryId", ddlTaskCategory.SelectedValue);
					cmdInsert.Parameters.Add("@TaskCode", txbTaskCode.Text);

					cmdInsert.Parameters.Add("@TaskName", txbTaskName.Text);
					cmdInsert.Parameters.Add("@Description", txbDescription.Text);
					int time = CalculateTime();

					// Zero means the estimate was blank, unparsable, had an unknown unit or was
					// not positive, and the parameter is then left out.
					if (time > 0) cmdInsert.Parameters.Add("@EstimationTime", time);
					if (StartFrom.Enabled)
						cmdInsert.Parameters.Add("@StartFrom", StartFrom.Date);
					if (FinishTo.Enabled)
						cmdInsert.Parameters.Add("@FinishTo", FinishTo.Date);

					// The stored procedure's RETURN value is read from here after execution and
					// taken as the new task id.
					cmdInsert.Parameters.Add(new SqlParameter("@RETURN_VALUE", SqlDbType.Int, 4, ParameterDirection.ReturnValue, false, (System.Byte)0, (System.Byte)0, "", DataRowVersion.Original, null));

					// who creates task
					cmdInsert.Parameters.Add("@CreatedBy",CurrentUser.UserId);
					// run
					cmdInsert.ExecuteNonQuery();

					// get new Id
					int NewTaskId = (int)(cmdInsert.Parameters["@RETURN_VALUE"].Value);

					// A: write to database assignments
					SqlCommand cmdInsertAssignments = new SqlCommand();
					cmdInsertAssignments.Connection = sqlConnection1;
					cmdInsertAssignments.CommandType = CommandType.StoredProcedure;
					cmdInsertAssignments.CommandText = "sp_tmTaskAssignmentInsert";

					cmdInsertAssignments.Transaction = sqlTransaction;
					cmdInsertAssignments.Parameters.Add("@TaskId", NewTaskId);
					// One @UserId parameter is reused; its value is replaced before each
					// execution, and all inserts share the task's transaction.
					cmdInsertAssignments.Parameters.Add("@UserId", SqlDbType.Int);

					// sending notification to mail
					string[] hids = hLastAssignments.Value.Split(new char[]{','});
					// Collects the users whose assignment differs from hids: newly checked ones,
					// and ones listed in hids but now unchecked. With hids "4,9" and 9 and 12
					// checked, 12 and 4 are added, and 9 is not.
					ArrayList tempUserList = new ArrayList();
					// Rebuilt from the current selection, so it matches what was submitted if the
					// page is shown again after an error.
					hLastAssignments.Value = "";

					for (int i=0; i< cblTaskAssignment.Items.Count; i++)
					{
						bool IdExisted = false;
						foreach(string id in hids)
						{
							if (id == cblTaskAssignment.Items[i].Value)
							{
								IdExisted = true;
								break;
							}

						}
						if (cblTaskAssignment.Items[i].Selected)
						{
							hLastAssignments.Value = hLastAssignments.Value + ((hLastAssignments.Value.Length>0)?",":"") + cblTaskAssignment.Items[i].Value;
							// sending notification to mail
							if (!IdExisted) tempUserList.Add(int.Parse(cblTaskAssignment.Items[i].Value));

							cmdInsertAssignments.Parameters["@UserId"].Value = Convert.ToInt32(cblTaskAssignment.Items[i].Value);
							cmdInsertAssignments.ExecuteNonQuery();
							
						}
						else
						{
							// sending notification to mail
							if (IdExisted) tempUserList.Add(int.Parse(cblTaskAssignment.Items[i].Value));
						}
					}


					// Commit comes before the mail is sent. The flag stops the catch from rolling
					// back an already committed transaction if a later step throws.
					sqlTransaction.Commit();
					CommitedTransaction = true;
					AssignmentMailSend notifier = new AssignmentMailSend();
					notifier.TaskId = NewTaskId;
					notifier.UserList = tempUserList;
					// Mail runs on its own thread so the request does not wait for it; the
					// notifier gets only the task id and the recipient list.
					Thread mailSender = new Thread(new ThreadStart(notifier.SendNotifications));
					mailSender.Start();
					NavigateBack();
				}
				catch(Exception error) 
				{
					if(!CommitedTransaction)
						sqlTransaction.Rollback();

					lblError.Text="Unexpected Error occurred. Details: " + error.Message;
					lblError.Visible=true;
				}
				finally 
				{
					sqlConnection1.Close();
				}
			}
		}

		/// <summary>
		/// Fills one dataset table per adapter, then binds the lists. The placeholder with value
		/// "-1" goes in after DataBind, since binding rebuilds the items. The same ListItem
		/// instance is inserted into all five lists.
		/// </summary>
		private void BindDDL()
		{
			try
			{
				daGetCategories.SelectCommand.Parameters["@ProjectId"].Value = ProjectTrackingState.ProjectId;	
				daGetProjectsForUser.SelectCommand.Parameters["@UserId"].Value = CurrentUser.UserId;	

				daGetCategories.Fill(dsTaskCreate1, "sp_tmGetCategory");
				daGetTaskType.Fill(dsTaskCreate1, "sp_tmGetTaskTypes");
				daGetTaskPriority.Fill(dsTaskCreate1, "sp_tmGetTaskPriorities");
				daGetTaskStatus.Fill(dsTaskCreate1, "sp_tmGetTaskStatuses");
				daGetProjectsForUser.Fill(dsTaskCreate1, "sp_tmGetProjectsForUser");
				ListItem select = new ListItem(" - Select - ", "-1");
				ddlTaskCategory.DataBind();
				ddlTaskPriority.DataBind();
				ddlTaskStatus.DataBind();
				ddlTaskType.DataBind();
				ddlProject.DataBind();
				ddlTaskCategory.Items.Insert(0,select);
				ddlTaskPriority.Items.Insert(0,select);
				ddlTaskStatus.Items.Insert(0,select);
				ddlTaskType.Items.Insert(0,select);
				ddlProject.Items.Insert(0,select);
				
				string currentProjectId = ProjectTrackingState.ProjectId.ToString();
				
				// Setting SelectedValue to an id not in the list throws, so the loop checks first;
				// if the current project is not listed, the placeholder stays selected.
				foreach (ListItem li in ddlProject.Items)
				{
					if (li.Value == currentProjectId)
					{
						ddlProject.SelectedValue = currentProjectId;
						break;
					}
				}
			}
			catch(Exception error) 
			{
				lblError.Text="Unexpected Error occurred. Details: " + error.Message;
				lblError.Visible=true;
			}
		}

		/// <summary>
		/// Converts the estimate to minutes. With "m" the fraction is dropped: 2.7 becomes 2. With
		/// "h", 1.5 becomes 60+30=90. With "d", a day counts 8 hours: 0.25 becomes 0+120=120. A
		/// negative -1.5 h floors to -2, giving -120+30=-90. An unparsable text or unknown unit
		/// returns 0.
		/// </summary>
		private int CalculateTime()
		{
			int temptime=0;
			try
			{
				int whole = (int) Math.Floor(double.Parse(txbEstimationTime.Text));
				double floating = double.Parse(txbEstimationTime.Text)-whole;

				switch (ddlTimeUnit.SelectedValue)
				{
					case "m":
						temptime = whole;
						break;
					case "h":
						temptime = whole*60+(int) Math.Round(floating*60);
						break;
					case "d":
						temptime = whole*60*8+(int) Math.Round(floating*60*8);
						break;
				}
				return temptime;
			}
			catch
			{
				return temptime;
			}
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			NavigateBack();
		}

		/// <summary>
		/// Loads the chosen project's categories, task code and assignees, then rechecks rights for
		/// it. OK is re-enabled first and disabled again only when no category exists. Choosing the
		/// placeholder just empties the category list back to the placeholder and leaves OK as it
		/// was.
		/// </summary>
		private void ddlProject_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (ddlProject.SelectedValue!="-1")
			{
				int projectId = Convert.ToInt32(ddlProject.SelectedValue);
				daGetCategories.SelectCommand.Parameters["@ProjectId"].Value = projectId;	

			
				daGetCategories.Fill(dsTaskCreate1, "sp_tmGetCategory");
				ddlTaskCategory.DataBind();
				ddlTaskCategory.Items.Insert(0,new ListItem(" - Select - ", "-1"));
				GetTaskCode(projectId);
				LoadAssignments(projectId);
				// Must follow LoadAssignments, since it reads the new list's item count.
				CheckUserRights(projectId);
				btnOk.Enabled = true;
				if(ddlTaskCategory.Items.Count<2)
				{
					lblError.Text="Current Project does not have Categories. Please create project categories or contact your administrator.";
					lblError.Visible=true;
					btnOk.Enabled = false;
					return;
				}

			}
			else
			{
				ddlTaskCategory.Items.Clear();	
				ddlTaskCategory.Items.Insert(0,new ListItem(" - Select - ", "-1"));
			}
		}
	}
}
