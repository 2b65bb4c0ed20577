/*
 * Shows the comments on one task and lets a user add or delete them, and choose who hears about a
 * new one. OnInit reads the task id from the query string before Page_Load runs. On first load the
 * page fills the task labels, binds the comment grid and the notification check list, then checks
 * rights. Saving runs an insert procedure, rebinds the grid and hands the new comment id and the
 * check list items to MailSender on a separate thread. Two connections are used: conn, opened and
 * closed by the helper methods, and the designer-built sqlConnection1, used by the adapter, the
 * insert and the preference commands.
 */
namespace BraroRia.ProjectTracking.TaskControl.Tasks.TaskComment
{
	using System;
	using System.Data;
	using System.Data.SqlClient;
	using System.Configuration;
	using System.Web;
	using System.Web.Security;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.WebControls.WebParts;
	using System.Web.UI.HtmlControls;

	public class Comment : PageBase
	{
		/// <summary>
		/// Fills dsComms from the comment select procedure each time the grid raises DataBinding.
		/// </summary>
		protected System.Data.SqlClient.SqlDataAdapter adaComms;
		protected System.Data.SqlClient.SqlCommand sqlSelectCommand1;
		protected System.Data.SqlClient.SqlCommand commTaskProject;
		protected System.Data.SqlClient.SqlCommand commTaskSelect;
		protected System.Data.SqlClient.SqlCommand commCommInsert;
		/// <summary>
		/// Created lazily by CreateAndOpenConnection and shared by SetTaskLabels and
		/// ResolveProjectId.
		/// </summary>
		protected System.Data.SqlClient.SqlConnection conn;

		#region WebControls

		protected System.Web.UI.WebControls.DataGrid dgComms;
		protected BraroRia.ProjectTracking.TaskControl.ds.dsComms dsComms;
		protected System.Web.UI.WebControls.Button ViewTask;
		protected System.Data.SqlClient.SqlConnection sqlConnection1;
		protected System.Web.UI.WebControls.Label UsrName;
		protected System.Web.UI.WebControls.Label TaskCode;
		protected System.Web.UI.WebControls.Label TaskName;
		protected System.Web.UI.WebControls.RequiredFieldValidator CommentFieldValidator;
		protected System.Web.UI.WebControls.TextBox CommentText;
		protected System.Web.UI.WebControls.Button CommentSaver;
		protected System.Web.UI.WebControls.Label lblComment;
		protected System.Web.UI.WebControls.Label lblComments;
		protected System.Web.UI.WebControls.Label lblError;
		protected System.Web.UI.WebControls.Label Label11;
		protected System.Web.UI.WebControls.CheckBoxList cblTaskAssignment;
		protected System.Web.UI.WebControls.CheckBox chkSavePreferences;

		#endregion

		/// <summary>
		/// Stays 0 unless the request carries a TaskId.
		/// </summary>
		private int taskId = 0;
        private string sortField = "UserName";

        #region Utility functions

        private void Page_Load(object sender, System.EventArgs e)
        {
            // Hidden on every request, so a message shows only for the request whose handler set
            // it.
            lblError.Visible = false;
            // On postbacks nothing is reloaded here; controls keep their values from view state
            // and the event handlers rebind as needed.
            if (!IsPostBack)
            {
                SetTaskLabels();
                BindData();
                CheckUserRights();
            }
        }

        private void CheckUserRights()
        {
            // Yields 0 when the task has no project row.
            int projectId = ResolveProjectId();

            bool canDelete = CurrentUser.HasRight("DeleteComment", projectId);
            bool canAdd = CurrentUser.HasRight("AddComment", projectId);

            // Either right is enough to stay on the page; only the add controls depend on
            // AddComment.
            if (!canDelete && !canAdd)
            {
                Response.Redirect("~/Authentication/Common/NotAllowed.aspx");
            }

            CommentText.Enabled = CommentSaver.Enabled = canAdd;
        }

        private void SetTaskLabels()
        {
            try
            {
                CreateAndOpenConnection();
                // The command was built on sqlConnection1, so it is pointed at conn, which the
                // line above opened.
                commTaskSelect.Connection = conn;
                commTaskSelect.Parameters["@IdTask"].Value = taskId;
                System.Data.SqlClient.SqlDataReader reader = commTaskSelect.ExecuteReader();
                reader.Read();
                // When the task is not found, the labels keep their markup values instead of
                // reading fields from an empty reader.
                if (reader.HasRows)
                {
                    TaskName.Text = reader["TaskName"].ToString();
                    TaskCode.Text = reader["TaskCode"].ToString();
                    UsrName.Text = CurrentUser.UserName;
                }
                reader.Close();
            }
            finally
            {
                CloseConnection();
            }
        }

        protected override string GetPageName()
        {
            return "Task Comments";
        }

        protected override string GetUserRightForAccess()
        {
            return "AddComment";
        }
        #endregion

        #region Web Form Designer generated code
        protected override void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            // InitializeComponent runs first so that Page_Load is already attached when the base
            // class continues.
            base.OnInit(e);

            if (Request.Params["TaskId"] != null)
            {
                // int.Parse throws on a value that is not an integer, so a malformed TaskId fails
                // the request.
                taskId = int.Parse(Request.QueryString["TaskId"]);
            }
        }

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Configuration.AppSettingsReader configurationAppSettings = new System.Configuration.AppSettingsReader();
			this.adaComms = new System.Data.SqlClient.SqlDataAdapter();
			this.sqlSelectCommand1 = new System.Data.SqlClient.SqlCommand();
			this.sqlConnection1 = new System.Data.SqlClient.SqlConnection();
			this.commCommInsert = new System.Data.SqlClient.SqlCommand();
			this.commTaskSelect = new System.Data.SqlClient.SqlCommand();
			this.dsComms = new BraroRia.ProjectTracking.TaskControl.ds.dsComms();
			((System.ComponentModel.ISupportInitialize)(this.dsComms)).BeginInit();
			this.CommentSaver.Click += new System.EventHandler(this.CommentSaver_Click);
			this.ViewTask.Click += new System.EventHandler(this.ViewTask_Click);
			this.dgComms.ItemCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.dgComms_ItemCommand);
			this.dgComms.DataBinding += new System.EventHandler(this.dgComms_DataBinding);
			// 
			// adaComms
			// 
			this.adaComms.SelectCommand = this.sqlSelectCommand1;
			this.adaComms.TableMappings.AddRange(new System.Data.Common.DataTableMapping[] {
            new System.Data.Common.DataTableMapping("Table", "sp_tmTaskCommentSelect", new System.Data.Common.DataColumnMapping[] {
                        new System.Data.Common.DataColumnMapping("TaskId", "TaskId"),
                        new System.Data.Common.DataColumnMapping("Comment", "Comment"),
                        new System.Data.Common.DataColumnMapping("CommentDate", "CommentDate"),
                        new System.Data.Common.DataColumnMapping("UserName", "UserName"),
                        new System.Data.Common.DataColumnMapping("TaskCode", "TaskCode"),
                        new System.Data.Common.DataColumnMapping("TaskName", "TaskName")})});
			// 
			// sqlSelectCommand1
			// 
			this.sqlSelectCommand1.CommandText = "[sp_tmTaskCommentSelect]";
			this.sqlSelectCommand1.CommandType = System.Data.CommandType.StoredProcedure;
			this.sqlSelectCommand1.Connection = this.sqlConnection1;
			this.sqlSelectCommand1.Parameters.Add(
				new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4,
				System.Data.ParameterDirection.ReturnValue,
				false, 0, 0, "", System.Data.DataRowVersion.Current, null));
			this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@TaskId", System.Data.SqlDbType.Int, 4));
			// 
			// sqlConnection1
			// 
			this.sqlConnection1.ConnectionString = ((string)(configurationAppSettings.GetValue("ConnectionString", typeof(string))));
			// 
			// commCommInsert
			// 
			this.commCommInsert.CommandText = "sp_tmTaskCommentInsert";
			this.commCommInsert.CommandType = System.Data.CommandType.StoredProcedure;
			this.commCommInsert.Connection = this.sqlConnection1;
			this.commCommInsert.Parameters.Add(new System.Data.SqlClient.SqlParameter("@TaskId", System.Data.SqlDbType.Int, 4));
			this.commCommInsert.Parameters.Add(new System.Data.SqlClient.SqlParameter("@UserId", System.Data.SqlDbType.Int, 4));
			this.commCommInsert.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Comment", System.Data.SqlDbType.NVarChar));
			// 
			// commTaskSelect
			// 
			this.commTaskSelect.CommandText = "sp_tmTaskSelect";
			this.commTaskSelect.CommandType = System.Data.CommandType.StoredProcedure;
			this.commTaskSelect.Connection = this.sqlConnection1;
			this.commTaskSelect.Parameters.Add(new System.Data.SqlClient.SqlParameter("@IdTask", System.Data.SqlDbType.Int, 4));
			// 
			// dsComms
			// 
			this.dsComms.DataSetName = "dsComms";
			this.dsComms.Locale = new System.Globalization.CultureInfo("sr-Latn-RS");
			this.Load += new System.EventHandler(this.Page_Load);
			((System.ComponentModel.ISupportInitialize)(this.dsComms)).EndInit();

		}
		#endregion

		private int ResolveProjectId()
		{
			// Opened before the try block, so a failed Open never reaches CloseConnection.
			CreateAndOpenConnection();
			try
			{
				// A new command replaces commTaskProject on each call. Without this, the @TaskId
				// parameter added next would pile up, since both CheckUserRights and the delete
				// handler call this method.
				PrepareSqlCommand(ref commTaskProject, "sp_tmTaskProjectSelect");
				commTaskProject.Parameters.Add("@TaskId", taskId);
				System.Data.SqlClient.SqlDataReader reader = commTaskProject.ExecuteReader();
				reader.Read();
				int projectId = 0;
				if (reader.HasRows)
				{
					// The cast expects an int ProjectId column.
					projectId = (int)reader["ProjectId"];
				}
				reader.Close();
				return projectId;
			}
			finally
			{
				CloseConnection();
			}
		}

		#region Utility functions
		/// <summary>
		/// Passed by ref so the caller's field is replaced. The command takes whatever conn holds
		/// at call time, so CreateAndOpenConnection must have run first.
		/// </summary>
		private void PrepareSqlCommand(ref System.Data.SqlClient.SqlCommand comm, string spName)
		{
			comm = new System.Data.SqlClient.SqlCommand();
			comm.Connection = conn;
			comm.CommandType = System.Data.CommandType.StoredProcedure;
			comm.CommandText = spName;
		}
		/// <summary>
		/// Reuses one connection object for the whole request and opens it only when it is closed.
		/// </summary>
		private void CreateAndOpenConnection()
		{
			// create database connection
			if (conn == null)
				conn = Utility.GetSqlConnection();

			// open connection
			if (conn.State == System.Data.ConnectionState.Closed)
				conn.Open();
		}
		private void CloseConnection()
		{
			// close connection if open
			if (conn.State != ConnectionState.Closed)
				conn.Close();
		}
		#endregion

		private void CommentSaver_Click(object sender, System.EventArgs e)
		{
			string comment = CommentText.Text;

			try
			{
				// The insert uses sqlConnection1, not conn.
				sqlConnection1.Open();
				commCommInsert.Connection = sqlConnection1;
				commCommInsert.Parameters["@TaskId"].Value = taskId;
				commCommInsert.Parameters["@UserId"].Value = CurrentUser.UserId;
				commCommInsert.Parameters["@Comment"].Value = comment;
				// Receives the procedure's RETURN value, read below as the new comment id. The
				// page and its commands are rebuilt on every request, so this is added once per
				// save.
				commCommInsert.Parameters.Add(
					new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4,
					System.Data.ParameterDirection.ReturnValue,
					false, 0, 0, "", System.Data.DataRowVersion.Current, null));
				commCommInsert.ExecuteNonQuery();
				// Rebinding raises dgComms_DataBinding, which refills dsComms and so shows the new
				// comment.
				dgComms.DataBind();
				// Cleared only after a successful insert, so on failure the text stays for another
				// try.
				CommentText.Text = string.Empty;

				MailSender mailSender = new MailSender();
				mailSender.TaskCommentId = (int)commCommInsert.Parameters["@RETURN_VALUE"].Value;
				// Hands over the live item collection; the thread reads each item's Selected flag.
				mailSender.UserList = cblTaskAssignment.Items;
				// Sending runs on its own thread so the response does not wait for it. The catch
				// block below does not cover work done on that thread.
				System.Threading.Thread thread = new System.Threading.Thread(mailSender.SendNotifications);
				thread.Start();

				if (chkSavePreferences.Checked)
				{
					// Runs while sqlConnection1 is still open, before the finally block closes it.
					SaveNotificationList();
				}
			}
			catch (Exception ex)
			{
				// Any failure, from the insert through saving preferences, is shown on the page
				// instead of ending the request.
				lblError.Text = "Unexpected Error occurred. Details: " + ex.Message;
				lblError.Visible = true;
			}
			finally
			{
				sqlConnection1.Close();
			}
		}

		private void SaveNotificationList()
		{
			// Delete then insert, so the stored list becomes exactly the currently ticked users
			// for ProjectTrackingState's project.
			SqlCommand deletePrefs = new SqlCommand();
			deletePrefs.Connection = sqlConnection1;
			deletePrefs.CommandType = CommandType.StoredProcedure;
			deletePrefs.CommandText = "sp_tmNotificationPreferencesDelete";
			deletePrefs.Parameters.Add("@ProjectId", ProjectTrackingState.ProjectId);
			deletePrefs.Parameters.Add("@UserId", ProjectTrackingState.User.UserId);
			deletePrefs.ExecuteNonQuery();

			SqlCommand command = new SqlCommand();
			command.Connection = sqlConnection1;
			command.CommandType = CommandType.StoredProcedure;
			command.CommandText = "sp_tmNotificationPreferencesInsert";
			command.Parameters.Add("@ProjectId", ProjectTrackingState.ProjectId);
			command.Parameters.Add("@UserId", ProjectTrackingState.User.UserId);
			command.Parameters.Add("@NotifyUserId", DbType.Int32);
			// One insert per ticked item; if nothing is ticked, the preferences are left empty.
			foreach (ListItem item in cblTaskAssignment.Items)
			{
				if (item.Selected)
				{
					command.Parameters["@NotifyUserId"].Value = item.Value;
					command.ExecuteNonQuery();
				}
			}
		}

		private void BindData()
		{
			// DataBind raises the grid's DataBinding event, which loads the rows.
			dgComms.DataBind();
			NotificationListDataBinding();
		}

		private void dgComms_DataBinding(object sender, System.EventArgs e)
		{
			// Takes the raw request value rather than the parsed taskId field.
			sqlSelectCommand1.Parameters["@TaskId"].Value = Request.Params["TaskId"];
			// Fill opens sqlConnection1 itself when it is closed and restores the closed state
			// afterwards; during a save the connection is already open and stays open.
			adaComms.Fill(dsComms);
		}

		private void NotificationListDataBinding()
		{
			try
			{
				SqlCommand getNotifyList = new SqlCommand();

				getNotifyList.Connection = sqlConnection1;
				getNotifyList.CommandType = System.Data.CommandType.StoredProcedure;
				getNotifyList.CommandText = "sp_tmNotificationPreferencesSelect";
				getNotifyList.Parameters.Add("@TaskId", Request.Params["TaskId"]);
				getNotifyList.Parameters.Add("@UserId", ProjectTrackingState.User.UserId);

				System.Data.SqlClient.SqlDataAdapter getNotifyAdapter = new System.Data.SqlClient.SqlDataAdapter(getNotifyList);
				System.Data.DataTable notifyTable = new System.Data.DataTable();
				getNotifyAdapter.Fill(notifyTable);
				cblTaskAssignment.DataSource = notifyTable;
				cblTaskAssignment.DataValueField = "IdUser";
				cblTaskAssignment.DataTextField = "Username";
				cblTaskAssignment.DataBind();
				// Assumes item i came from row i: DataBind creates one item per table row, in row
				// order.
				for(int i = 0; i < cblTaskAssignment.Items.Count; i++)
				{
					cblTaskAssignment.Items[i].Selected = Convert.ToBoolean(notifyTable.Rows[i]["Selected"]);
				}
			}
			catch(Exception ex)
			{
				// A failure leaves the check list unbound but lets the rest of the page render.
				lblError.Text = "Unexpected error occurred. Details: " + ex.Message;
				lblError.Visible = true;
			}
		}

		private void dgComms_SortCommand(object source, System.Web.UI.WebControls.DataGridSortCommandEventArgs e)
		{
			sortField = e.SortExpression;
			dgComms.DataBind();
		}

		private void ViewTask_Click(object sender, System.EventArgs e)
		{
			NavigateBack();
		}

		private void dgComms_ItemCommand(object source, System.Web.UI.WebControls.DataGridCommandEventArgs e)
		{
			// Only the Delete command is handled; other grid commands are ignored.
			if (e.CommandName == "Delete")
			{
				// The right is checked again on the server when the delete arrives.
				// Response.Redirect ends the response, so the delete below does not run for a user
				// without the right.
				if (!CurrentUser.HasRight("DeleteComment", ResolveProjectId()))
				{
					Response.Redirect("~/Authentication/Common/NotAllowed.aspx");
				}

				// A local connection that hides the conn field, opened and closed within this
				// handler.
				System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(ConfigurationSettings.AppSettings["ConnectionString"]);
				try
				{
					conn.Open();
					System.Data.SqlClient.SqlCommand comm = new System.Data.SqlClient.SqlCommand();
					comm.Connection = conn;
					comm.CommandType = System.Data.CommandType.StoredProcedure;
					comm.CommandText = "sp_tmTaskCommentDelete";
					// The comment id is read from the grid's second cell, so the column layout
					// must keep it there.
					comm.Parameters.Add("@IdTaskComment", e.Item.Cells[1].Text);
					comm.ExecuteNonQuery();
					// Refreshes both the grid and the notification list after the delete.
					BindData();
				}
				catch (Exception ex)
				{
					lblError.Text = "Unexpected error occurred. Details: " + ex.Message;
					lblError.Visible = true;
				}
				finally
				{
					conn.Close();
				}
			}
		}
	}
}
