/*
 * Serves a time-sheet page where the current user records time spent on assigned tasks and reviews
 * the entries for one chosen day. The grid's DataBinding handler loads the entries through
 * daTimeSheet for the current user and the selected date, so every DataBind call fetches fresh
 * data. New entries are entered with the task list, the hour and minute lists and the status radio
 * buttons. Editing reuses the same inputs: UpdateMode switches the buttons, the grid's Update
 * command loads a row, and its ids are kept in view state for btnUpdate_Click. The add, update,
 * edit-load and delete handlers open sqlConnection and close it in finally, and they report
 * failures in lblError instead of throwing.
 */
namespace BraroRia.ProjectTracking.TaskControl.Tasks.TaskProgress
{
	using System;
	using System.Data;
	using System.Data.SqlClient;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
  using BraroRia.ProjectTracking.TaskControl.ds;
  using BraroRia.ProjectTracking.TaskControl.Templates;

	public class TimeSheet : PageBase
	{
    #region Permissions

    /// <summary>
    /// CheckUserRights also checks this right, against the project of the selected task.
    /// </summary>
    protected override string GetUserRightForAccess()
    {
      return "WriteTaskSheet";
    }

    #endregion

    #region Controls

    #region Web Form Designer generated code

    protected System.Web.UI.WebControls.RequiredFieldValidator CommentFieldValidator;
		protected System.Web.UI.WebControls.TextBox CommentText;
		protected System.Web.UI.WebControls.Button btnAdd;
		protected System.Web.UI.WebControls.Button btnBack;
		protected System.Web.UI.HtmlControls.HtmlTable tblMain;
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.WebControls.DropDownList ddlTaskId;
		protected System.Web.UI.WebControls.Label Label4;
		protected System.Web.UI.WebControls.DropDownList ddlHour;
		protected System.Web.UI.WebControls.DropDownList ddlMinute;
		protected System.Web.UI.WebControls.Label Label3;
		protected System.Web.UI.WebControls.Label lblDescription;
    protected System.Web.UI.WebControls.CompareValidator CompareValidator1;
		protected System.Web.UI.WebControls.Label lblError;
		protected System.Web.UI.WebControls.DataGrid dgTimeSheets;
		protected BraroRia.ProjectTracking.TaskControl.ds.dsTimeSheet dsTimeSheet1;
		protected System.Data.SqlClient.SqlDataAdapter daTimeSheet;
		protected System.Data.SqlClient.SqlCommand sqlSelectCommand1;
		protected System.Web.UI.WebControls.Button btnRefresh;
		protected System.Data.SqlClient.SqlConnection sqlConnection;
		protected System.Web.UI.WebControls.Button btnUpdate;
    protected System.Web.UI.WebControls.Button btnCancel;
		protected System.Web.UI.WebControls.RadioButton rbPlanning;
		protected System.Web.UI.WebControls.RadioButton rbStarting;
		protected System.Web.UI.WebControls.RadioButton rbInProgress;
		protected System.Web.UI.WebControls.RadioButton rbFinish;
		protected System.Web.UI.WebControls.RadioButton rbHasErrors;
		protected System.Web.UI.WebControls.CheckBox cbPlanning;
		protected System.Web.UI.WebControls.CheckBox cbStarting;
		protected System.Web.UI.WebControls.CheckBox cbInProcess;
		protected System.Web.UI.WebControls.CheckBox cbFinish;
		protected System.Web.UI.WebControls.CheckBox cbHasErrors;
		protected System.Web.UI.WebControls.TextBox txbTask;
    protected System.Web.UI.WebControls.TextBox txbCompare;
    protected System.Web.UI.HtmlControls.HtmlSelect ddlTask;
    protected System.Web.UI.WebControls.Label lblSpentTime;
    protected System.Web.UI.WebControls.Label lblMsg;
    protected BraroRia.ProjectTracking.TaskControl.Templates.DateTimeSelector DateTimeSelector1;

    /// <summary>
    /// Id of the time-sheet row being edited, kept in view state across postbacks. The grid's
    /// Update command sets it and ResetControls sets it to -1; reading it before either has run
    /// fails, because the cast unboxes a missing entry.
    /// </summary>
    public int IdTaskSheets
    {
      get
      {
        return (int) this.ViewState["IdTaskSheets"];
      }
      set
      {
        this.ViewState["IdTaskSheets"] = value;
      }
    }

    /// <summary>
    /// Maps the five status radio buttons to StatusTask values. The getter returns the value of the
    /// first checked button in the order listed, or -1 when none is checked, and the add and update
    /// handlers reject -1.
    /// </summary>
    public int TaskStatusId
    {
      get
      {
        if (rbPlanning.Checked)
          return (int)StatusTask.Planning;
        if (rbStarting.Checked)
          return (int)StatusTask.Starting;
        if (rbInProgress.Checked)
          return (int)StatusTask.InProcess;
        if (rbFinish.Checked)
          return (int)StatusTask.Finish;
        if (rbHasErrors.Checked)
          return (int)StatusTask.HasErrors;

        return -1;
      }

      set
      {
        // A matching value checks its button; any value that matches no case unchecks all five.
        switch (value)
        {
          case (int)StatusTask.Planning:
            rbPlanning.Checked = true;
            break;
          case (int)StatusTask.Starting:
            rbStarting.Checked = true;
            break;
          case (int)StatusTask.InProcess:
            rbInProgress.Checked = true;
            break;
          case (int)StatusTask.Finish:
            rbFinish.Checked = true;
            break;
          case (int)StatusTask.HasErrors:
            rbHasErrors.Checked = true;
            break;
          default:
            rbPlanning.Checked = false;
            rbStarting.Checked = false;
            rbInProgress.Checked = false;
            rbFinish.Checked = false;
            rbHasErrors.Checked = false;
            break;
        }
      }
    }

    /// <summary>
    /// Task of the row being edited, kept in view state because the task list is hidden in edit
    /// mode and btnUpdate_Click sends this id instead of a list selection. Like IdTaskSheets, it
    /// must be set before it is read.
    /// </summary>
    public int TaskId
    {
      get 
      { 
        return (int) this.ViewState["TaskId"]; 
      }
      set 
      { 
        this.ViewState["TaskId"] = value; 
      }

    }
    #endregion
	#endregion

    #region Page Methods

    private void Page_Load(object sender, System.EventArgs e)
    {
      // Hidden on every request, so an error message shows only on the request that produced it.
      lblError.Visible = false;

      // The lists and the grid are filled only on the first request; postbacks rely on the
      // controls' restored state.
      if (!IsPostBack)
      {
        try
        {
          BindControls();
          DateTimeSelector1.Date = DateTime.Today;
          // Binding fires dgTimeSheets_DataBinding, which loads today's entries because the date
          // was set on the line before.
          dgTimeSheets.DataBind();
        }
        catch (Exception exc)
        {
          lblError.Text = "Unexpected error occurred. Details: " + exc.Message;
          lblError.Visible = true;
        }
      }
    }

    protected override string GetPageName()
    {
      return "Time Sheet";
    }

   public bool CheckUserRights()
   {
     // The "- Select -" item added by DDLTaskDataBind has the value "-1", and that case grants
     // access. Any other task is checked against its project, which is 0 when the lookup finds no
     // row.
     int taskId = int.Parse(ddlTask.Value);
     if (taskId != -1)
     {
       return CurrentUser.HasRight(GetUserRightForAccess(), ResolveProjectId(taskId));
     }

     return true;
  }


    #endregion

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
      System.Configuration.AppSettingsReader configurationAppSettings = new System.Configuration.AppSettingsReader();
      this.sqlConnection = new System.Data.SqlClient.SqlConnection();
      this.dsTimeSheet1 = new BraroRia.ProjectTracking.TaskControl.ds.dsTimeSheet();
      this.daTimeSheet = new System.Data.SqlClient.SqlDataAdapter();
      this.sqlSelectCommand1 = new System.Data.SqlClient.SqlCommand();
      ((System.ComponentModel.ISupportInitialize)(this.dsTimeSheet1)).BeginInit();
      this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
      this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
      this.btnUpdate.Click += new System.EventHandler(this.btnUpdate_Click);
      this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
      this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
      this.dgTimeSheets.ItemCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.dgTimeSheets_ItemCommand);
      this.dgTimeSheets.DataBinding += new System.EventHandler(this.dgTimeSheets_DataBinding);
      this.dgTimeSheets.DeleteCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.dgTimeSheets_DeleteCommand);
      // 
      // sqlConnection
      // 
      this.sqlConnection.ConnectionString = ((string)(configurationAppSettings.GetValue("ConnectionString", typeof(string))));
      // 
      // dsTimeSheet1
      // 
      this.dsTimeSheet1.DataSetName = "dsTimeSheet";
      this.dsTimeSheet1.Locale = new System.Globalization.CultureInfo("en-US");
      // 
      // daTimeSheet
      // 
      this.daTimeSheet.SelectCommand = this.sqlSelectCommand1;
      this.daTimeSheet.TableMappings.AddRange(new System.Data.Common.DataTableMapping[] {
                                                                                          new System.Data.Common.DataTableMapping("Table", "sp_tmTaskSheetsSelectByUser", new System.Data.Common.DataColumnMapping[] {
                                                                                                                                                                                                                                                                           new System.Data.Common.DataColumnMapping("idTaskSheets", "idTaskSheets"),
                                                                                                                                                                                                                                                                           new System.Data.Common.DataColumnMapping("TaskName", "TaskName"),
                                                                                                                                                                                                                                                                           new System.Data.Common.DataColumnMapping("TimeSpent", "TimeSpent"),
                                                                                                                                                                                                                                                                           new System.Data.Common.DataColumnMapping("Comment", "Comment"),
                                                                                                                                                                                                                                                                           new System.Data.Common.DataColumnMapping("ProgressDate", "ProgressDate"),
                                                                                                                                                                                                                                                                           new System.Data.Common.DataColumnMapping("Description", "Description")})});
      // 
      // sqlSelectCommand1
      // 
      this.sqlSelectCommand1.CommandText = "[sp_tmTaskSheetsSelectByUser]";
      this.sqlSelectCommand1.CommandType = System.Data.CommandType.StoredProcedure;
      this.sqlSelectCommand1.Connection = this.sqlConnection;
      this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
      this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@UserId", System.Data.SqlDbType.Int, 4));
      this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@DateFrom", System.Data.SqlDbType.DateTime, 8));
      this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@DateTo", System.Data.SqlDbType.DateTime, 8));
      this.Load += new System.EventHandler(this.Page_Load);
      ((System.ComponentModel.ISupportInitialize)(this.dsTimeSheet1)).EndInit();

    }
		#endregion

    #region DataGrid
    
    /// <summary>
    /// Runs on every DataBind of the grid. The range covers the whole selected day: a date at
    /// midnight gives a From of 00:00:00 and a To of 23:59:59 on the same day.
    /// </summary>
    private void dgTimeSheets_DataBinding(object sender, System.EventArgs e)
    {
      daTimeSheet.SelectCommand.Parameters["@UserId"].Value = CurrentUser.UserId;
      daTimeSheet.SelectCommand.Parameters["@DateFrom"].Value = DateTimeSelector1.Date;
      daTimeSheet.SelectCommand.Parameters["@DateTo"].Value = DateTimeSelector1.Date.Add(new TimeSpan(0, 23, 59, 59, 0));
      daTimeSheet.Fill(dsTimeSheet1);

      // An empty result hides the grid and shows lblMsg in its place.
      if (dsTimeSheet1.Tables["sp_tmTaskSheetsSelectByUser"].Rows.Count == 0)
      {
        dgTimeSheets.Visible = false;
        lblMsg.Visible = true;
      }
      else
      {
        dgTimeSheets.Visible = true;
        lblMsg.Visible = false;
      }
    }


    /// <summary>
    /// Sums the TimeSpent column, read as hours and minutes split on ':', into total minutes and
    /// formats the total as hh:mm. Example: "1:30" and "0:45" give 90 + 45 = 135 minutes, DivRem
    /// gives 2 and 15, and the result is "02:15". Returns an empty string when there are no rows.
    /// Totals of 100 hours or more keep all their digits.
    /// </summary>
    public string GetTotalSpentTime()
    {
      long totalTimeSpent = 0;
      string result = "";
      if (dsTimeSheet1.Tables["sp_tmTaskSheetsSelectByUser"].Rows.Count > 0)
      {
        for (int i = 0; i < dsTimeSheet1.Tables["sp_tmTaskSheetsSelectByUser"].Rows.Count; i++)
        {
          string[] tempTimeSpent =
               dsTimeSheet1.Tables["sp_tmTaskSheetsSelectByUser"].Rows[i]["TimeSpent"].ToString().Split(":".ToCharArray());

          totalTimeSpent += long.Parse(tempTimeSpent[0]) * 60 + long.Parse(tempTimeSpent[1]);
        }

        long mm;
        long hh = Math.DivRem(totalTimeSpent, 60, out mm);
        string hours = hh.ToString();
        string min = mm.ToString();

        if (hh < 10)
        {
          hours = "0" + hours;
        }
        if (mm < 10)
        {
         min = "0" + min;
        }

        result = hours + ":" + min;

      }
      return result;
    }



    #endregion

    #region Methods

    /// <summary>
    /// Fills the task list and the time pickers: hours 0 to 23, and minutes in steps of 5 (0, 5,
    /// ..., 55), giving 12 items. Each item's value equals its text, so the handlers can parse
    /// SelectedValue directly.
    /// </summary>
    private void BindControls()
    {
      DDLTaskDataBind(); 

      for (int i = 0; i < 24; i++)
      {
        ddlHour.Items.Add(new ListItem(i.ToString(), i.ToString()));
      }

      for (int i = 0; i < 60; i += 5)
      {
        ddlMinute.Items.Add(new ListItem(i.ToString(), i.ToString()));
      }
    }

    /// <summary>
    /// Binds the current user's assigned tasks to ddlTask through its own Utility connection, then
    /// inserts "- Select -" with the value -1 at index 0. ResetControls and CheckUserRights depend
    /// on that placeholder.
    /// </summary>
    private void DDLTaskDataBind()
    {
      SqlCommand comm = Utility.GetSqlConnection().CreateCommand();
      comm.CommandType = CommandType.StoredProcedure;
      comm.CommandText = "sp_tmTaskAssignmentSelectByUser";
      comm.Parameters.Add("@UserId", CurrentUser.UserId);

      SqlDataAdapter da = new SqlDataAdapter(comm);
      DataTable tasks = new DataTable();
      da.Fill(tasks);
      ddlTask.DataSource = tasks;
      ddlTask.DataValueField = "TaskId";
      ddlTask.DataTextField = "TaskName";
      ddlTask.DataBind();

      ListItem item = new ListItem("- Select -", "-1");
      ddlTask.Items.Insert(0, item);
    }
    
    /// <summary>
    /// Checks the input, then inserts a new entry. At least one of hour or minute must be non-zero,
    /// and a status must be chosen.
    /// </summary>
    private void btnAdd_Click(object sender, System.EventArgs e)
		{
      if (ddlHour.SelectedValue == "0" && ddlMinute.SelectedValue == "0")
      {
        lblError.Text = "Enter spent time on selected task.";
        lblError.Visible = true;
        return;
      }

      if (TaskStatusId == -1)
      {
        lblError.Text = "Enter task status.";
        lblError.Visible = true;
        return;
      }
     
      try
      {
        sqlConnection.Open();

        SqlCommand sqlInsertCommand = new SqlCommand();
        sqlInsertCommand.Connection = sqlConnection;
        sqlInsertCommand.CommandType = CommandType.StoredProcedure;
        sqlInsertCommand.CommandText = "sp_tmTaskSheetsInsert";

        sqlInsertCommand.Parameters.Add("@UserId", CurrentUser.UserId);
        sqlInsertCommand.Parameters.Add("@TaskId", ddlTask.Items[ddlTask.SelectedIndex].Value);
        // TimeSpent is sent as total minutes: 1 hour and 30 minutes gives 1*60 + 30 = 90.
        sqlInsertCommand.Parameters.Add("@TimeSpent", int.Parse(ddlHour.SelectedValue) * 60 + int.Parse(ddlMinute.SelectedValue));
        // Comments are stored HTML-encoded and decoded again when dgTimeSheets_ItemCommand loads
        // them, so the edit box shows the text as it was typed.
        sqlInsertCommand.Parameters.Add("@Comment", HttpUtility.HtmlEncode(CommentText.Text));
        sqlInsertCommand.Parameters.Add("@TaskStatusId", TaskStatusId);
        sqlInsertCommand.ExecuteNonQuery();

        // After a successful insert, the grid switches back to today's entries.
        DateTimeSelector1.Date = DateTime.Today;
        dgTimeSheets.DataBind();

        // The task list is rebound before ResetControls, so the index 0 chosen by the reset is the
        // fresh "- Select -" placeholder.
        DDLTaskDataBind();
        ResetControls();
      }
      catch (Exception exc)
      {
        lblError.Text = "Unexpected error occurred. Details: " + exc.Message;
        lblError.Visible = true;
      }
      finally
      {
        sqlConnection.Close();
      }

     
		}

    private void btnBack_Click(object sender, System.EventArgs e)
		{
      NavigateBack();
		}

		/// <summary>
		/// Saves the entry that the grid's Update command loaded. It uses IdTaskSheets and TaskId
		/// from view state instead of the hidden task list, and applies the same checks and minute
		/// arithmetic as btnAdd_Click. On success it leaves edit mode, clears the form and rebinds
		/// the list and grid.
		/// </summary>
		private void btnUpdate_Click(object sender, System.EventArgs e)
		{
      if (ddlHour.SelectedValue == "0" && ddlMinute.SelectedValue == "0")
      {
        lblError.Text = "Enter spent time on selected task.";
        lblError.Visible = true;
        return;
      }

      if (TaskStatusId == -1)
      {
        lblError.Text = "Enter task status.";
        lblError.Visible = true;
        return;
      }
      
      try
      {
        sqlConnection.Open();

        SqlCommand sqlInsertCommand = new SqlCommand();
        sqlInsertCommand.Connection = sqlConnection;
        sqlInsertCommand.CommandType = CommandType.StoredProcedure;
        sqlInsertCommand.CommandText = "sp_tmTaskSheetsUpdate";

        sqlInsertCommand.Parameters.Add("@idTaskSheets", IdTaskSheets);
        sqlInsertCommand.Parameters.Add("@UserId", CurrentUser.UserId);
        sqlInsertCommand.Parameters.Add("@TaskId", TaskId);
        sqlInsertCommand.Parameters.Add("@TimeSpent", int.Parse(ddlHour.SelectedValue)*60 + int.Parse(ddlMinute.SelectedValue));
        sqlInsertCommand.Parameters.Add("@Comment", HttpUtility.HtmlEncode(CommentText.Text));
        sqlInsertCommand.Parameters.Add("@TaskStatusId", TaskStatusId);
        sqlInsertCommand.ExecuteNonQuery();

        UpdateMode(false);
        ResetControls();

        DDLTaskDataBind();
        dgTimeSheets.DataBind();
      }
      catch (Exception exc)
      {
        lblError.Text = "Unexpected error occurred. Details: " + exc.Message;
        lblError.Visible = true;
      }
      finally
      {
        sqlConnection.Close();
      }
		}

    /// <summary>
    /// Leaves edit mode without saving and clears the form, including both view-state ids.
    /// </summary>
    private void btnCancel_Click(object sender, System.EventArgs e)
		{
			UpdateMode(false);
      ResetControls();

    }

    private void btnRefresh_Click(object sender, System.EventArgs e)
    {
      dgTimeSheets.DataBind(); 
    }

		/// <summary>
		/// Only the "Update" command is handled here. It loads the row whose id is in the first
		/// cell and switches to edit mode.
		/// </summary>
		private void dgTimeSheets_ItemCommand(object source, System.Web.UI.WebControls.DataGridCommandEventArgs e)
		{
			if (e.CommandName == "Update")
			{
        try
        {
          sqlConnection.Open();

          SqlCommand sqlSelectCommand = new SqlCommand();
          sqlSelectCommand.Connection = sqlConnection;
          sqlSelectCommand.CommandType = CommandType.StoredProcedure;
          sqlSelectCommand.CommandText = "sp_tmTaskSheetsSelectById";
          sqlSelectCommand.Parameters.Add("@idTaskSheets", int.Parse(e.Item.Cells[0].Text));

          SqlDataReader dataReader = sqlSelectCommand.ExecuteReader();

          // If no row comes back for the id, the page stays in add mode and nothing changes.
          if (dataReader.HasRows)
          {
            UpdateMode(true);

            dataReader.Read();

            IdTaskSheets = int.Parse(dataReader["idTaskSheets"].ToString());
            TaskId = int.Parse(dataReader["TaskId"].ToString());
            txbTask.Text = dataReader["TaskName"].ToString();

            // TimeSpent arrives in minutes: 135 gives hour "2" and minute 135 - 120 = "15". Both
            // strings must match items in the hour and minute lists, so the hour must be in 0 to
            // 23 and the minutes a multiple of 5.
            int time = Convert.ToInt32(dataReader["TimeSpent"]);
            ddlHour.SelectedValue = Math.Floor((double) (time / 60)).ToString();
            ddlMinute.SelectedValue = (time - Math.Floor((double) (time / 60)) * 60).ToString();

            CommentText.Text = HttpUtility.HtmlDecode(dataReader["Comment"].ToString());

            TaskStatusId = int.Parse(dataReader["TaskStatusId"].ToString());

            dataReader.Close();
          }
        }
        catch (Exception exc)
        {
          lblError.Text = "Unexpected error occurred. Details: " + exc.Message;
          lblError.Visible = true;
        }
        finally
        {
          sqlConnection.Close();
        }
      }
		}

    /// <summary>
    /// Deletes the row whose id is in the first cell, then rebinds the grid and the task list.
    /// </summary>
    private void dgTimeSheets_DeleteCommand(object source, System.Web.UI.WebControls.DataGridCommandEventArgs e)
    {
      try
      {
        sqlConnection.Open();

        SqlCommand sqlDeleteCommand = new SqlCommand();
        sqlDeleteCommand.Connection = sqlConnection;
        sqlDeleteCommand.CommandType = CommandType.StoredProcedure;
        sqlDeleteCommand.CommandText = "sp_tmTaskSheetsDelete";

        sqlDeleteCommand.Parameters.Add("@IdTaskSheets", e.Item.Cells[0].Text);
        sqlDeleteCommand.ExecuteNonQuery();

        dgTimeSheets.DataBind();
        DDLTaskDataBind();
      }
      catch (Exception exc)
      {
        lblError.Text = "Unexpected error occurred. Details: " + exc.Message;
        lblError.Visible = true;
      }
      finally
      {
        sqlConnection.Close();
      }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Passing true swaps Add and Back for Update and Cancel, and disables the date selector, the
    /// grid and the refresh button. It also shows the task name in txbTask in place of the task
    /// list; passing false reverses all of this.
    /// </summary>
    private void UpdateMode(bool mode)
    {
      btnUpdate.Visible = mode;
      btnCancel.Visible = mode;

      btnAdd.Visible = !mode;
      btnBack.Visible = !mode;

      btnRefresh.Enabled = !mode;
      DateTimeSelector1.Enabled = !mode;
      dgTimeSheets.Enabled = !mode;

      txbTask.Visible = mode;
      ddlTask.Visible = !mode;
    }

    /// <summary>
    /// Clears the form and sets both view-state ids to -1, so their getters can be read after any
    /// reset.
    /// </summary>
    private void ResetControls()
    {
      IdTaskSheets = -1;
      ddlTask.SelectedIndex = 0;
      ddlHour.SelectedIndex = 0;
      ddlMinute.SelectedIndex = 0;
      CommentText.Text = "";
      TaskStatusId = -1;
      TaskId = -1;
    }
    
    /// <summary>
    /// Looks up the project of a task and returns 0 when the procedure returns no row. It uses its
    /// own connection from Utility rather than sqlConnection.
    /// </summary>
    private int ResolveProjectId(int taskId)
    {
      SqlCommand command = Utility.GetSqlConnection().CreateCommand();
      try
      {
        command.Connection.Open();
        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = "sp_tmTaskProjectSelect";
        command.Parameters.Add("@TaskId", taskId);
        SqlDataReader reader = command.ExecuteReader();
        reader.Read();
        int projectId = 0;
        if (reader.HasRows)
        {
          projectId = (int)reader["ProjectId"];
        }
        reader.Close();

        return projectId;
      }
      finally
      {
        command.Connection.Close();
      }
    }


    /// <summary>
    /// Builds JavaScript that declares two parallel arrays, at for task ids and ats for their
    /// status ids, indexed in the order the rows arrive. Example: rows (7, 2) and (9, 4) give "var
    /// at = new Array();at[0]=7;at[1]=9;var ats = new Array();ats[0]=2;ats[1]=4;". On failure it
    /// shows the error and returns an empty string.
    /// </summary>
    public string GenerateTasksArray()
    {
      string script;
      try
      {
        string taskIds = "var at = new Array();";
        string tskStatIds = "var ats = new Array();";
        int index = 0;
        sqlConnection.Open();
        SqlCommand sqlSelectTaskStatusesCommand = new SqlCommand();
        sqlSelectTaskStatusesCommand.Connection = sqlConnection;
        sqlSelectTaskStatusesCommand.CommandType = CommandType.StoredProcedure;
        sqlSelectTaskStatusesCommand.CommandText = "sp_tmTaskAssignmentSelectByUser";
        sqlSelectTaskStatusesCommand.Parameters.Add("@UserId", CurrentUser.UserId);

        SqlDataReader dataReader = sqlSelectTaskStatusesCommand.ExecuteReader();

        while (dataReader.Read())
        {
          taskIds += "at[" + index + "]=" + dataReader["TaskId"]  +";";
          tskStatIds += "ats[" + index + "]=" + dataReader["TaskStatusId"]  +";";
          index ++;
        }
        dataReader.Close();
        script = taskIds + tskStatIds;
      }
      catch(Exception exc)
      {
        lblError.Text = "Unexpected error occurred. Details: " + exc.Message;
        lblError.Visible = true;
        script = "";
      }
      finally
      {
        sqlConnection.Close();
			}
      return script;
    }


    #endregion
  }
}
