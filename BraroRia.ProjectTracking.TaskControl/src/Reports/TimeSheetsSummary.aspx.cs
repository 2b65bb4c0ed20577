/*
 * Builds a time sheet summary for a month range, optionally narrowed to one user and one project,
 * and inserts subtotal and total rows into the result before binding it to a grid. The first
 * request fills the user and project lists and preselects the current month. Generate sets the
 * parameters on daTMSummary, fills dsTimeSheetsSummary1, and then, for the chosen grouping, walks
 * the rows and inserts a labelled row wherever the user, week or month changes. Each inserted row
 * carries a CSS class in its Class column, which the ItemDataBound handler copies onto the grid
 * row. Because each row is compared only with the one before it, a subtotal covers one contiguous
 * run of equal values.
 */
namespace BraroRia.ProjectTracking.TaskControl.Reports
{
    using System;
    using System.Data;
    using System.Web;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using System.Data.SqlClient;

	public class TimeSheetsSummary : BraroRia.ProjectTracking.TaskControl.PageBase
	{
        protected System.Web.UI.WebControls.Label lblError;
        protected System.Web.UI.WebControls.Label Label3;
        protected System.Web.UI.WebControls.Label Label1;
        protected System.Web.UI.WebControls.Button btnCancel;
        protected System.Web.UI.HtmlControls.HtmlTableCell trResults;
        protected BraroRia.ProjectTracking.TaskControl.ds.dsTimeSheetsSummary dsTimeSheetsSummary1;
        protected System.Data.SqlClient.SqlConnection sqlConnection1;
        protected System.Web.UI.WebControls.DataGrid dgTimeSheets;
        protected System.Web.UI.WebControls.DropDownList DropDownList1;

        protected System.Web.UI.WebControls.DropDownList DropDownList2;
        protected System.Web.UI.WebControls.Label Label4;
		protected System.Web.UI.WebControls.Label Label2;
		protected System.Web.UI.WebControls.DropDownList ddlUser;
        protected System.Web.UI.WebControls.DropDownList ddlProject;
        protected System.Web.UI.WebControls.DropDownList ddlMonthTo;
        protected System.Web.UI.WebControls.DropDownList ddlYearTo;
        protected System.Data.SqlClient.SqlDataAdapter daTMSummary;
        protected System.Data.SqlClient.SqlCommand sqlSelectCommand1;
        protected System.Web.UI.WebControls.Label Label5;
        protected System.Web.UI.WebControls.RadioButtonList rbGroupBy;
        protected System.Web.UI.WebControls.DropDownList ddlMonthFrom;
        protected System.Web.UI.WebControls.DropDownList ddlYearFrom;
        protected System.Web.UI.WebControls.Button btnGenerate;

        private void Page_Load(object sender, System.EventArgs e)
        {
            // Hidden at the start of every request so an error from an earlier postback does not
            // linger; BindData and btnGenerate_Click turn it back on.
            lblError.Visible = false;
            if (!IsPostBack)
            {
                BindData();
                ddlMonthFrom.SelectedValue = System.DateTime.Today.Month.ToString();
                ddlYearFrom.SelectedValue = System.DateTime.Today.Year.ToString();
                ddlMonthTo.SelectedValue = System.DateTime.Today.Month.ToString();
                ddlYearTo.SelectedValue = System.DateTime.Today.Year.ToString();
            }
        }

        protected override string GetPageName()
        {
            return "Time Sheet Summary Report";
        }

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
            this.dsTimeSheetsSummary1 = new BraroRia.ProjectTracking.TaskControl.ds.dsTimeSheetsSummary();
            this.sqlConnection1 = new System.Data.SqlClient.SqlConnection();
            this.daTMSummary = new System.Data.SqlClient.SqlDataAdapter();
            this.sqlSelectCommand1 = new System.Data.SqlClient.SqlCommand();
            ((System.ComponentModel.ISupportInitialize)(this.dsTimeSheetsSummary1)).BeginInit();
            // 
            // dsTimeSheetsSummary1
            // 
            this.dsTimeSheetsSummary1.DataSetName = "dsTimeSheetsSummary";
            this.dsTimeSheetsSummary1.Locale = new System.Globalization.CultureInfo("en-US");
            // 
            // sqlConnection1
            // 
            this.sqlConnection1.ConnectionString = ((string)(configurationAppSettings.GetValue("ConnectionString", typeof(string))));
            // 
            // daTMSummary
            // 
            this.daTMSummary.SelectCommand = this.sqlSelectCommand1;
            this.daTMSummary.TableMappings.AddRange(new System.Data.Common.DataTableMapping[] {
                                                                                                  new System.Data.Common.DataTableMapping("Table", "sp_tmReportTimeSheetsSummary", new System.Data.Common.DataColumnMapping[] {
                                                                                                                                                                                                                   new System.Data.Common.DataColumnMapping("Year", "Year"),
                                                                                                                                                                                                                   new System.Data.Common.DataColumnMapping("Month", "Month"),
                                                                                                                                                                                                                   new System.Data.Common.DataColumnMapping("Week", "Week"),
                                                                                                                                                                                                                   new System.Data.Common.DataColumnMapping("Day", "Day"),
                                                                                                                                                                                                                   new System.Data.Common.DataColumnMapping("UserName", "UserName"),
                                                                                                                                                                                                                   new System.Data.Common.DataColumnMapping("Timestamp", "Timestamp"),
                                                                                                                                                                                                                   new System.Data.Common.DataColumnMapping("Project", "Project"),
                                                                                                                                                                                                                   new System.Data.Common.DataColumnMapping("IdTask", "IdTask"),
                                                                                                                                                                                                                   new System.Data.Common.DataColumnMapping("Task", "Task"),
                                                                                                                                                                                                                   new System.Data.Common.DataColumnMapping("Spent", "Spent"),
                                                                                                                                                                                                                   new System.Data.Common.DataColumnMapping("SpentInHours", "SpentInHours"),
                                                                                                                                                                                                                   new System.Data.Common.DataColumnMapping("Class", "Class")}),
                                                                                                  new System.Data.Common.DataTableMapping("Table1", "Table1", new System.Data.Common.DataColumnMapping[] {
                                                                                                                                                                                                                   new System.Data.Common.DataColumnMapping("Year", "Year"),
                                                                                                                                                                                                                   new System.Data.Common.DataColumnMapping("Month", "Month"),
                                                                                                                                                                                                                   new System.Data.Common.DataColumnMapping("Week", "Week"),
                                                                                                                                                                                                                   new System.Data.Common.DataColumnMapping("Day", "Day"),
                                                                                                                                                                                                                   new System.Data.Common.DataColumnMapping("UserName", "UserName"),
                                                                                                                                                                                                                   new System.Data.Common.DataColumnMapping("Timestamp", "Timestamp"),
                                                                                                                                                                                                                   new System.Data.Common.DataColumnMapping("Project", "Project"),
                                                                                                                                                                                                                   new System.Data.Common.DataColumnMapping("IdTask", "IdTask"),
                                                                                                                                                                                                                   new System.Data.Common.DataColumnMapping("Task", "Task"),
                                                                                                                                                                                                                   new System.Data.Common.DataColumnMapping("Spent", "Spent"),
                                                                                                                                                                                                                   new System.Data.Common.DataColumnMapping("SpentInHours", "SpentInHours"),
                                                                                                                                                                                                                   new System.Data.Common.DataColumnMapping("Class", "Class")})});
            // 
            // sqlSelectCommand1
            // 
            this.sqlSelectCommand1.CommandText = "[sp_tmReportTimeSheetsSummary]";
            this.sqlSelectCommand1.CommandType = System.Data.CommandType.StoredProcedure;
            this.sqlSelectCommand1.Connection = this.sqlConnection1;
            this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
            this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@UserId", System.Data.SqlDbType.Int, 4));
            this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@UserParamId", System.Data.SqlDbType.Int, 4));
            this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ProjectId", System.Data.SqlDbType.Int, 4));
            this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@DateFrom", System.Data.SqlDbType.DateTime, 8));
            this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@DateTo", System.Data.SqlDbType.DateTime, 8));
            this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@OrderBy", System.Data.SqlDbType.NVarChar, 10));
            this.btnGenerate.Click += new System.EventHandler(this.btnGenerate_Click);
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            this.dgTimeSheets.ItemDataBound += new System.Web.UI.WebControls.DataGridItemEventHandler(this.dgTimeSheets_ItemDataBound);
            this.Load += new System.EventHandler(this.Page_Load);
            ((System.ComponentModel.ISupportInitialize)(this.dsTimeSheetsSummary1)).EndInit();

		}

        protected override string GetUserRightForAccess()
        {
            return "TimesheetsSummaryReport";
        }

        private void BindData()
        {
            try{
                //Fill users
                System.Data.SqlClient.SqlCommand cmdGetUsers = new System.Data.SqlClient.SqlCommand();
                cmdGetUsers.Connection = sqlConnection1;
                cmdGetUsers.CommandType = CommandType.StoredProcedure;
                cmdGetUsers.CommandText = "sp_tmGetUsers";

                System.Data.SqlClient.SqlDataAdapter myDataAdapter = new System.Data.SqlClient.SqlDataAdapter(cmdGetUsers);
                DataTable dtUsers = new DataTable();
                myDataAdapter.Fill(dtUsers);
                
                ddlUser.DataSource = dtUsers;
                ddlUser.DataValueField = "IdUser";
                ddlUser.DataTextField = "UserName";
                ddlUser.DataBind();
                // Index 0 is the <All> entry; btnGenerate_Click tests SelectedIndex > 0 to decide
                // whether to filter by user.
                ddlUser.Items.Insert(0, new ListItem("<All>", "-1"));    

                //Fill projects
                System.Data.SqlClient.SqlCommand cmdGetProjects = new System.Data.SqlClient.SqlCommand();
                cmdGetProjects.Connection = sqlConnection1;
                cmdGetProjects.CommandType = CommandType.StoredProcedure;
                cmdGetProjects.CommandText = "sp_tmGetProjectsForUser";
                // Only projects for which the current user holds the TimesheetsSummaryReport right
                // are offered.
                cmdGetProjects.Parameters.Add("@UserId", BraroRia.ProjectTrackingState.User.UserId);
                cmdGetProjects.Parameters.Add("@rightName", this.GetUserRightForAccess());
                System.Data.SqlClient.SqlDataAdapter projDataAdapter = new System.Data.SqlClient.SqlDataAdapter(cmdGetProjects);
                DataTable dtProjects = new DataTable();
                projDataAdapter.Fill(dtProjects);

                ddlProject.DataSource = dtProjects;
                ddlProject.DataValueField = "IdProject";
                ddlProject.DataTextField = "Name";
                ddlProject.DataBind();
                ddlProject.Items.Insert(0, new ListItem("<All>", "-1"));    
            }
            catch (Exception ex)
            {
                // A failure in either query is reported here instead of ending the request; a list
                // bound before the failure stays filled.
                lblError.Text = "Unexpected error occurred. Details: " + ex.Message;
                lblError.Visible = true;
            }
        }

        /// <summary>
        /// Header, pager and footer rows carry no data item, so only item rows read the Class
        /// column; inserted subtotal rows get the class passed to InsertSubtotalRow.
        /// </summary>
        private void dgTimeSheets_ItemDataBound(object sender, System.Web.UI.WebControls.DataGridItemEventArgs e)
        {
            switch (e.Item.ItemType)
            {
                case ListItemType.Header:
                case ListItemType.Pager:
                case ListItemType.Footer: break;
                default:
                    e.Item.CssClass = System.Web.UI.DataBinder.Eval(e.Item.DataItem,"Class").ToString();
                    break;                
            }
        }

        private void btnGenerate_Click(object sender, System.EventArgs e)
        {
            try{
                // @UserId is always the signed-in user. The user and project filters are left
                // unset when <All> is chosen.
                daTMSummary.SelectCommand.Parameters["@UserId"].Value = BraroRia.ProjectTrackingState.User.UserId;
                if (this.ddlUser.SelectedIndex > 0)
                    daTMSummary.SelectCommand.Parameters["@UserParamId"].Value = this.ddlUser.SelectedValue;
                if (this.ddlProject.SelectedIndex>0)
                    this.daTMSummary.SelectCommand.Parameters["@ProjectId"].Value = this.ddlProject.SelectedValue;
                // The range runs from the first day of the From month to the first day of the
                // month after the To month. A To month of 12 gives the first of January of the
                // next year, because AddMonths rolls the year.
                daTMSummary.SelectCommand.Parameters["@DateFrom"].Value        = new DateTime(int.Parse(ddlYearFrom.SelectedValue), int.Parse(ddlMonthFrom.SelectedValue),1);
                daTMSummary.SelectCommand.Parameters["@DateTo"].Value          = new DateTime(int.Parse(ddlYearTo.SelectedValue)  , int.Parse(ddlMonthTo.SelectedValue)  ,1).AddMonths(1);
                daTMSummary.SelectCommand.Parameters["@OrderBy"].Value         = rbGroupBy.SelectedValue;

                daTMSummary.Fill(dsTimeSheetsSummary1);

                // With no rows the grid is hidden and a message is shown, yet DataBind below still
                // runs.
                if (dsTimeSheetsSummary1.Tables[0].Rows.Count>0)
                {
                    dgTimeSheets.Visible = true;
                    // Month reuses the week routine, which groups by whichever column the radio
                    // value names. Any other value binds the rows without subtotals.
                    if (rbGroupBy.SelectedValue == "Week")
                        GroupByWeek();    
                    else if (rbGroupBy.SelectedValue == "Month")
                        GroupByMonth();
                    else if (rbGroupBy.SelectedValue == "MonthWeek")
                        GroupByMonthWeek();
                }
                else
                {
                    dgTimeSheets.Visible = false;
                    lblError.Text="Following request has produced no data. Please try again.";
                    lblError.Visible = true;
                }
                dgTimeSheets.DataBind();
            }
            catch(Exception ex)
            {
                lblError.Text = "Unexpected error occurred. Details: " + ex.Message;
                lblError.Visible = true;
            }
        }
	
        private void btnCancel_Click(object sender, System.EventArgs e)
        {
            NavigateBack();
        }

        /// <summary>
        /// Walks the rows once, inserting in place. minutes sums Spent for the current user, totalW
        /// sums the current group (the column named by rbGroupBy) and totalM sums the whole report.
        /// Rows.Count is re-read on each pass, and i is advanced past each insert so it lands back
        /// on a data row. A row whose UserName is empty is never compared with the next one.
        /// </summary>
        private void GroupByWeek()
        {
            int minutes = 0,
                totalW = 0,
                totalM = 0;
            for (int i=0;i<dsTimeSheetsSummary1.Tables[0].Rows.Count; i++)
            {
                // A group change closes both the user and the group subtotal. If the current row
                // sits at k, the first insert goes at k and pushes that row to k+1, so i-2 is k-1,
                // the last row of the finished group, which labels it. The second insert leaves i
                // at k+2, the current row, whose Spent starts the new sum.
                if (i>0 && dsTimeSheetsSummary1.Tables[0].Rows[i-1]["UserName"].ToString()!="" && dsTimeSheetsSummary1.Tables[0].Rows[i-1][rbGroupBy.SelectedValue].ToString() != dsTimeSheetsSummary1.Tables[0].Rows[i][rbGroupBy.SelectedValue].ToString())
                {
                    totalW += minutes;
                    totalM += totalW;
                    InsertSubtotalRow("",Utility.FormatTime(minutes),"DataTableSubtotal1",i++);
                    string mText = GetCellText(i-2,"Year") + ", " + rbGroupBy.SelectedValue + " " + GetCellText(i-2,rbGroupBy.SelectedValue);
                    InsertSubtotalRow(mText,Utility.FormatTime(totalW),"DataTableSubtotal2",i++);
                    
                    minutes = 0;
                    totalW=0;
                    
                    minutes+= System.Convert.ToInt32(dsTimeSheetsSummary1.Tables[0].Rows[i]["Spent"]);
                }
                else
                {
                    // Same group but a new user: only a user subtotal is inserted before the
                    // current row, and its minutes move into the group total.
                    if (i>0 && dsTimeSheetsSummary1.Tables[0].Rows[i-1]["UserName"].ToString()!="" && dsTimeSheetsSummary1.Tables[0].Rows[i-1]["UserName"].ToString()!=dsTimeSheetsSummary1.Tables[0].Rows[i]["UserName"].ToString())
                    {
                        InsertSubtotalRow("",Utility.FormatTime(minutes),"DataTableSubtotal1",i++);
                        totalW += minutes;
                        minutes=0;
                    }
                    minutes+= System.Convert.ToInt32(dsTimeSheetsSummary1.Tables[0].Rows[i]["Spent"]);
                }
            }
            // The last user and group are still open after the loop, so they are closed at the end
            // of the table, followed by the grand total; pos-2 after one insert is the last data
            // row.
            totalW += minutes;
            totalM+=totalW;
            int pos = dsTimeSheetsSummary1.Tables[0].Rows.Count;
            InsertSubtotalRow("",Utility.FormatTime(minutes),"DataTableSubtotal1",pos++);
            string mText1 = GetCellText(pos-2,"Year") + ", " + rbGroupBy.SelectedValue + " " + GetCellText(pos-2,rbGroupBy.SelectedValue);
            InsertSubtotalRow(mText1,Utility.FormatTime(totalW),"DataTableSubtotal2",pos++);
            InsertSubtotalRow("Total",Utility.FormatTime(totalM),"DataTableTotal",pos);
        }

        /// <summary>
        /// GroupByWeek reads the grouping column from rbGroupBy, so with Month selected it groups
        /// by the Month column.
        /// </summary>
        private void GroupByMonth()
        {
            GroupByWeek();
        }

        /// <summary>
        /// Uses three levels: user (Subtotal1), week (Subtotal2) and month (Subtotal3), with total
        /// as the grand total. The month test comes first because a month change also ends the week
        /// and the user, so it inserts three rows. A week change inserts two rows and a user change
        /// inserts one. totalM is reset only at a month change.
        /// </summary>
        private void GroupByMonthWeek()
        {
            int minutes = 0,
                totalW = 0,
                totalM = 0,
                total = 0;
            for (int i=0;i<dsTimeSheetsSummary1.Tables[0].Rows.Count; i++)
            {
                if (i>0 && dsTimeSheetsSummary1.Tables[0].Rows[i-1]["UserName"].ToString()!="" && dsTimeSheetsSummary1.Tables[0].Rows[i-1]["Month"].ToString() != dsTimeSheetsSummary1.Tables[0].Rows[i]["Month"].ToString())
                {
                    totalW += minutes;
                    totalM += totalW;
                    total += totalW;
                    InsertSubtotalRow("",Utility.FormatTime(minutes),"DataTableSubtotal1",i++);
                    string mText1 = "Week " + GetCellText(i-2,"Week");
                    InsertSubtotalRow(mText1,Utility.FormatTime(totalW),"DataTableSubtotal2",i++);
                    // After two inserts and increments, the previous data row is at i-3; it
                    // supplies the year and month of the finished month.
                    string mText2 = GetCellText(i-3,"Year") + " " + GetCellText(i-3,"Month");
                    InsertSubtotalRow(mText2,Utility.FormatTime(totalM),"DataTableSubtotal3",i++);
                    
                    minutes = 0;
                    totalW = 0;
                    totalM = 0;
                    
                    minutes+= System.Convert.ToInt32(dsTimeSheetsSummary1.Tables[0].Rows[i]["Spent"]);
                }

                else if (i>0 && dsTimeSheetsSummary1.Tables[0].Rows[i-1]["UserName"].ToString()!="" && dsTimeSheetsSummary1.Tables[0].Rows[i-1]["Week"].ToString() != dsTimeSheetsSummary1.Tables[0].Rows[i]["Week"].ToString())
                {
                    totalW += minutes;
                    totalM += totalW;
                    total += totalW;
                    InsertSubtotalRow("",Utility.FormatTime(minutes),"DataTableSubtotal1",i++);
                    string mText1 = "Week " + GetCellText(i-2,"Week");
                    InsertSubtotalRow(mText1,Utility.FormatTime(totalW),"DataTableSubtotal2",i++);
                    
                    minutes = 0;
                    totalW = 0;
                    
                    minutes+= System.Convert.ToInt32(dsTimeSheetsSummary1.Tables[0].Rows[i]["Spent"]);
                }
                else
                {
                    if (i>0 && dsTimeSheetsSummary1.Tables[0].Rows[i-1]["UserName"].ToString()!="" && dsTimeSheetsSummary1.Tables[0].Rows[i-1]["UserName"].ToString()!=dsTimeSheetsSummary1.Tables[0].Rows[i]["UserName"].ToString())
                    {
                        InsertSubtotalRow("",Utility.FormatTime(minutes),"DataTableSubtotal1",i++);
                        totalW += minutes;
                        minutes=0;
                    }
                    minutes+= System.Convert.ToInt32(dsTimeSheetsSummary1.Tables[0].Rows[i]["Spent"]);
                }
            }
            totalW += minutes;
            totalM+=totalW;
            total+=totalW;
            // Closes the last user, week and month at the end of the table, then adds the grand
            // total summed from every week subtotal.
            int pos=dsTimeSheetsSummary1.Tables[0].Rows.Count;
            InsertSubtotalRow("",Utility.FormatTime(minutes),"DataTableSubtotal1",pos++);
            string mText3 = "Week " + GetCellText(pos-2,"Week");
            InsertSubtotalRow(mText3,Utility.FormatTime(totalW),"DataTableSubtotal2",pos++);
            string mText4 = GetCellText(pos-3,"Year") + " " + GetCellText(pos-3,"Month");
            InsertSubtotalRow(mText4,Utility.FormatTime(totalM),"DataTableSubtotal3",pos++);
            InsertSubtotalRow("Total",Utility.FormatTime(total),"DataTableTotal",pos);
        }

        /// <summary>
        /// Sets only UserName (used as the label), Class and SpentInHours, then inserts the row at
        /// RowPosition, shifting that row and all later rows down by one.
        /// </summary>
        private void InsertSubtotalRow(string SubtotalName, string SubTotalValue, string SubtotalClass, int RowPosition)
        {
            DataRow subtotalrow;
            subtotalrow = dsTimeSheetsSummary1.Tables[0].NewRow();
            subtotalrow["UserName"] = SubtotalName;
            subtotalrow["Class"] = SubtotalClass;
            subtotalrow["SpentInHours"] = SubTotalValue;

            dsTimeSheetsSummary1.Tables[0].Rows.InsertAt(subtotalrow, RowPosition);
        }

        private string GetCellText(int Row, string Column)
        {
            return dsTimeSheetsSummary1.Tables[0].Rows[Row][Column].ToString();
        }

        /// <summary>
        /// Splits a minute count into hours and minutes, each padded to two digits: 125 gives 02:05
        /// and 600 gives 10:00. Hours of three or more digits are left as they are.
        /// </summary>
        private string GetTimeInHours(int minutes)
        {
            string hours = (minutes/60).ToString();
            string min   = (minutes-int.Parse(hours)*60).ToString();
            if (hours.Length == 1)
                hours = "0" + hours;
            if (min.Length == 1)
                min = "0" + min;
            return hours + ":" + min;
        }

    }
}
