/*
 * Lets the user attach a set of files to one of their subscriptions for the current project. On
 * the first request, Page_Load creates the working table in view state, loads the candidate files
 * into dgSelectedFiles and fills the subscription drop-down; a failure there disables OK. Choosing
 * a subscription loads its schedule fields and its current files into SubscriptionFiles.
 * btnSelect, btnRemove and the grid's delete command then edit that table across postbacks and
 * rebind dgIncludedFiles. OK replaces the subscription's stored files with the rows of
 * dgIncludedFiles in one transaction.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.ComponentModel;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace BraroRia.ProjectTracking.SourceControl.UI.Subscription
{
	/// <summary>
	/// Summary description for SubscribeFiles.
	/// </summary>
	public class SubscribeFiles : SourceControl.Templates.scPage
	{				        

        protected System.Web.UI.HtmlControls.HtmlForm frmUsers;
        /// <summary>
        /// One connection serves both the designer adapter and the handlers' own commands. Each
        /// handler that opens it also closes it in a finally block.
        /// </summary>
        protected System.Data.SqlClient.SqlConnection dbc;
        protected System.Data.SqlClient.SqlDataAdapter daFileList;
        protected BraroRia.ProjectTracking.SourceControl.ds.dsFileList dsFileList;
        protected System.Web.UI.WebControls.Label lblError;
        protected System.Web.UI.WebControls.DataGrid dgSelectedFiles;
        protected System.Web.UI.WebControls.Label Label2;
        protected System.Web.UI.WebControls.Label Label4;
        protected System.Web.UI.WebControls.DropDownList ddlType;
        protected System.Web.UI.WebControls.Label Label5;
        protected System.Web.UI.WebControls.DropDownList ddlWeekday;
        protected System.Web.UI.WebControls.Label Label6;
        protected System.Web.UI.WebControls.DropDownList ddlHour;
        protected System.Web.UI.WebControls.Label Label7;
        protected System.Web.UI.WebControls.TextBox txbChangesMax;
        protected System.Web.UI.WebControls.Label Label8;
        protected System.Web.UI.WebControls.TextBox txbChangesCount;
        protected System.Web.UI.WebControls.Label Label9;
        protected System.Web.UI.WebControls.TextBox txbUrl;
        protected System.Web.UI.WebControls.Button btnOk;
        protected System.Web.UI.WebControls.Button btnCancel;
        protected System.Web.UI.WebControls.Button btnRemove;
        protected System.Web.UI.WebControls.Button btnSelect;
        protected System.Web.UI.WebControls.DropDownList ddlSubscriptions;
        protected BraroRia.ProjectTracking.SourceControl.ds.dsFileList dsIncludedFiles;
        protected System.Web.UI.WebControls.DataGrid dgIncludedFiles;
        protected System.Data.SqlClient.SqlCommand sqlSelectCommand1;

        private void Page_Load(object sender, System.EventArgs e)
        {
                // The label is hidden only here. Label visibility is kept in view state, so an
                // error shown on a postback stays visible on later postbacks.
                if (!IsPostBack)
                {
                    lblError.Visible = false;
                    try
                    {
                        // The table must exist before any handler reads SubscriptionFiles.
                        // FillSelectedFiles throws when no file list is available; that skips
                        // FillCombos and ends in the catch below.
                        SubscriptionFiles = CreateTable();
                        FillSelectedFiles();
                        FillCombos();
                    }
                    catch (Exception ex)
                    {
                        lblError.Text = ex.Message;
                        lblError.Visible = true;
                        btnOk.Enabled = false;                                                    
                    }
                }
        }

        /// <summary>
        /// The table is stored in view state, so it goes out with the page and comes back on each
        /// postback. Handlers change the stored table in place and rebind, and those changes are
        /// saved with the page.
        /// </summary>
        public DataTable SubscriptionFiles
        {
            set
            {
                ViewState["SubscriptionFiles"] = value;
            }
            get
            {
                return (DataTable)ViewState["SubscriptionFiles"];
            }
        }
        
        /// <summary>
        /// Starts with only IdFile and Relative Path. ddlSubscriptions_SelectedIndexChanged later
        /// fills it from a procedure result, and Fill adds any result columns the table lacks.
        /// </summary>
        private DataTable CreateTable()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add(new DataColumn("IdFile", typeof(int)));
            dt.Columns.Add(new DataColumn("Relative Path", typeof(string)));
            return dt;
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
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{   
            System.Configuration.AppSettingsReader configurationAppSettings = new System.Configuration.AppSettingsReader();
            this.dsFileList = new BraroRia.ProjectTracking.SourceControl.ds.dsFileList();
            this.dbc = new System.Data.SqlClient.SqlConnection();
            this.daFileList = new System.Data.SqlClient.SqlDataAdapter();
            this.sqlSelectCommand1 = new System.Data.SqlClient.SqlCommand();
            this.dsIncludedFiles = new BraroRia.ProjectTracking.SourceControl.ds.dsFileList();
            ((System.ComponentModel.ISupportInitialize)(this.dsFileList)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dsIncludedFiles)).BeginInit();
            this.ddlSubscriptions.SelectedIndexChanged += new System.EventHandler(this.ddlSubscriptions_SelectedIndexChanged);
            this.btnSelect.Click += new System.EventHandler(this.btnSelect_Click);
            this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
            this.dgIncludedFiles.DeleteCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.dgIncludedFiles_DeleteCommand);
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // dsFileList
            // 
            this.dsFileList.DataSetName = "dsFileList";
            this.dsFileList.Locale = new System.Globalization.CultureInfo("en-US");
            // 
            // dbc
            // 
            this.dbc.ConnectionString = ((string)(configurationAppSettings.GetValue("ConnectionString", typeof(string))));
            // 
            // daFileList
            // 
            this.daFileList.SelectCommand = this.sqlSelectCommand1;
            this.daFileList.TableMappings.AddRange(new System.Data.Common.DataTableMapping[] {
                                                                                                 new System.Data.Common.DataTableMapping("Table", "sp_scGetFileList", new System.Data.Common.DataColumnMapping[] {
                                                                                                                                                                                                      new System.Data.Common.DataColumnMapping("IdFile", "IdFile"),
                                                                                                                                                                                                      new System.Data.Common.DataColumnMapping("Relative Path", "Relative Path"),
                                                                                                                                                                                                      new System.Data.Common.DataColumnMapping("Full Path", "Full Path"),
                                                                                                                                                                                                      new System.Data.Common.DataColumnMapping("MD5", "MD5")})});
            // 
            // sqlSelectCommand1
            // 
            this.sqlSelectCommand1.CommandText = "[sp_scGetFileList]";
            this.sqlSelectCommand1.CommandType = System.Data.CommandType.StoredProcedure;
            this.sqlSelectCommand1.Connection = this.dbc;
            this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
            this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@UserId", System.Data.SqlDbType.Int, 4));
            this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@FileList", System.Data.SqlDbType.NVarChar, 4000));
            this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Condition", System.Data.SqlDbType.NVarChar, 4000));
            // 
            // dsIncludedFiles
            // 
            this.dsIncludedFiles.DataSetName = "dsIncludedFiles";
            this.dsIncludedFiles.Locale = new System.Globalization.CultureInfo("en-US");
            this.Load += new System.EventHandler(this.Page_Load);
            ((System.ComponentModel.ISupportInitialize)(this.dsFileList)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dsIncludedFiles)).EndInit();

        }
		#endregion

        private void FillCombos()
        {
            try
            {
                dbc.Open();
                SqlCommand com = new SqlCommand();
                com.Connection = dbc;
                com.CommandType = CommandType.StoredProcedure;
                com.CommandText = "sp_scSubscriptionByProjectSelect";

                com.Parameters.Add("@UserId", SourceControl.CurrentUser.UserId);
                // Both ids come from SourceControl, so the list holds only this user's
                // subscriptions for the current project.
                com.Parameters.Add("@ProjectId", SourceControl.CurrentProject);

                SqlDataAdapter ada = new SqlDataAdapter(com);
                DataTable subscriptions = new DataTable();
                ada.Fill(subscriptions);

                ddlSubscriptions.DataSource = subscriptions;
                ddlSubscriptions.DataValueField = "IdSubscription";
                ddlSubscriptions.DataTextField = "Description";
                ddlSubscriptions.DataBind();

                // The placeholder is inserted after DataBind because binding rebuilds Items. Its
                // value -1 marks "no choice", and ddlSubscriptions_SelectedIndexChanged ignores
                // index 0.
                ListItem selectSubscription = new ListItem(" - Select Subscription - ", "-1"); ;
                ddlSubscriptions.Items.Insert(0, selectSubscription);
            }
            catch (Exception e)
            {
                lblError.Text = "Unexpected error occurred. Details: " + e.Message;
                lblError.Visible = true;
                btnOk.Enabled = false;
            }
            finally
            {
                dbc.Close();
            }            
        }

        private void FillSelectedFiles()
        {
            // A FileList value in the request goes to the procedure as it stands, limited by the
            // 4000-character parameter. Without one, the list is read block by block below.
            if (Request["FileList"] != null)
            {
                try
                {
                    daFileList.SelectCommand.Parameters["@UserId"].Value = SourceControl.CurrentUser.UserId;
                    daFileList.SelectCommand.Parameters["@FileList"].Value = Request["FileList"];
                    // The filter text is built from the user id. For user 7 it reads
                    // "(CurrentOwner != 7) OR (CurrentOwner IS NULL)", which leaves out files the
                    // current user owns.
                    daFileList.SelectCommand.Parameters["@Condition"].Value = "(CurrentOwner != " + SourceControl.CurrentUser.UserId + ") OR (CurrentOwner IS NULL)";

                    // Fill opens and closes dbc on its own when dbc is closed.
                    daFileList.Fill(dsFileList);
                    dgSelectedFiles.DataBind();
                }
                catch (Exception ex)
                {
                    lblError.Text = ex.Message;
                    lblError.Visible = true;
                }
                finally
                {
                    dbc.Close();
                }
            }
            else
            {                
                // A false return means no stored selection exists. The exception below then
                // reaches Page_Load's catch, which shows it and disables OK.
                if (SourceControl.SelectedFilesReadInit())
                {
                    String fileList = "";
                    // Cleared first, so the merged result holds only the blocks read in this pass.
                    dsFileList.Clear();
                    // Each true return leaves the next block in fileList. Every block gets its own
                    // query and dataset, merged into dsFileList, so a long selection is not bound
                    // to a single parameter value.
                    while(SourceControl.SelectedFilesReadBlock(ref fileList))
                    {
                        SqlCommand cmd = dbc.CreateCommand();
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.CommandText = "sp_scGetFileList";

                        cmd.Parameters.Add("@UserId", SourceControl.CurrentUser.UserId);
                        cmd.Parameters.Add("@FileList", fileList);
                        cmd.Parameters.Add("@Condition", "(CurrentOwner != " + SourceControl.CurrentUser.UserId + ") OR (CurrentOwner IS NULL)");

                        SqlDataAdapter ada = new SqlDataAdapter(cmd);
                        ds.dsFileList ds = new BraroRia.ProjectTracking.SourceControl.ds.dsFileList();
                        ada.Fill(ds, "sp_scGetFileList");

                        dsFileList.Merge(ds);
                    }
                    dgSelectedFiles.DataBind();
                }
                else
                {
                    throw new Exception("Page received no parameter.");
                }
            }
        }

        private void ddlSubscriptions_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Index 0 is the placeholder. Choosing it leaves the fields and the included-file grid
            // as they are.
            if (ddlSubscriptions.SelectedIndex != 0)
            {
                try
                {
                    dbc.Open();

                    SqlCommand cmd = new SqlCommand();
                    cmd.Connection = dbc;
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "sp_scSubscriptionSelect";
                    cmd.Parameters.Add("@IdSubscription", ddlSubscriptions.SelectedValue);
                    SqlDataReader dr = cmd.ExecuteReader();
                    // Only the first row returned is used.
                    if (dr.HasRows)
                    {
                        dr.Read();
                        ddlType.SelectedValue = dr["Type"].ToString();
                        // A database null becomes an empty string, so a subscription with no
                        // weekday or hour keeps the drop-down's current choice.
                        if (dr["Weekday"].ToString() != "")
                        {
                            ddlWeekday.SelectedValue = dr["Weekday"].ToString();
                        }
                        if(dr["Hour"].ToString() != "") 
                        {
                            ddlHour.SelectedValue = dr["Hour"].ToString();
                        }
                        txbChangesMax.Text = dr["ChangesMax"].ToString();
                        txbChangesCount.Text = dr["ChangesCount"].ToString();
                        txbUrl.Text = dr["Url"].ToString();
                                                
                        // The buttons that edit the file list are enabled only after a
                        // subscription row has been read.
                        btnSelect.Enabled = btnRemove.Enabled = true;
                    }
                    // The reader must be closed before the same connection runs the next
                    // command, also when there are no rows.
                    dr.Close();
                                        
                    cmd.CommandText = "sp_scSubscriptionFilesSelect";
                    // The command is reused, so its previous parameter must be cleared before the
                    // file query runs.
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add("@SubscriptionId", ddlSubscriptions.SelectedValue);
                    SqlDataAdapter ada = new SqlDataAdapter(cmd);
                    // Cleared so the chosen subscription's files replace, rather than add to, the
                    // rows already in the table.
                    SubscriptionFiles.Clear();                    
                    ada.Fill(SubscriptionFiles);

                    dgIncludedFiles.DataSource = SubscriptionFiles;
                    dgIncludedFiles.DataBind();

                }
                catch (Exception ex)
                {
                    lblError.Text = "Unexpected error occurred. Details: " + ex.Message;
                    lblError.Visible = true;
                }
                finally
                {
                    dbc.Close();
                }
            }
        }

        private bool CheckFileExistence(String FileId)
        {
            foreach(DataRow row in SubscriptionFiles.Rows)
            {
                if(row[2].ToString() == FileId) 
                {
                    return true;
                }
            }
            return false;
        }

        private void btnSelect_Click(object sender, System.EventArgs e)
        {            
            // Cell 0 of each selected-file row holds the file id and cell 1 the path. A row is
            // added only when CheckFileExistence does not find it.
            foreach(DataGridItem item in dgSelectedFiles.Items)            
            {
                if (!CheckFileExistence(item.Cells[0].Text))
                {
                    DataRow row = SubscriptionFiles.NewRow();
                    row["FileId"] = int.Parse(item.Cells[0].Text);
                    row["Relative Path"] = item.Cells[1].Text;
                    SubscriptionFiles.Rows.Add(row);
                }
            }
            dgIncludedFiles.DataSource = SubscriptionFiles;
            dgIncludedFiles.DataBind();
        }

        private void btnRemove_Click(object sender, System.EventArgs e)
        {
            // Clear all rows
            SubscriptionFiles.Clear();

            dgIncludedFiles.DataSource = SubscriptionFiles;
            dgIncludedFiles.DataBind();
        }

        private void dgIncludedFiles_DeleteCommand(object source, DataGridCommandEventArgs e)
        {
            // The row to remove is found by the grid item's index, so the grid must show
            // SubscriptionFiles in its own order, with no paging.
            SubscriptionFiles.Rows.Remove(SubscriptionFiles.Rows[e.Item.ItemIndex]);

            dgIncludedFiles.DataSource = SubscriptionFiles;
            dgIncludedFiles.DataBind();
        }

        private void btnOk_Click(object sender, System.EventArgs e)
        {
            dbc.Open();
            // The delete and every insert run in one transaction, so a failure leaves the
            // subscription's stored files as they were.
            SqlTransaction trans = dbc.BeginTransaction();
            try
            {
                SqlCommand cmd = new SqlCommand();
                cmd.Connection = dbc;
                cmd.Transaction = trans;
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "sp_scSubscriptionFileDeleteAll";
                cmd.Parameters.Add("@SubscriptionId", ddlSubscriptions.SelectedValue);
                cmd.ExecuteNonQuery();

                // The ids come from the rendered rows of dgIncludedFiles, cell 0, rather than from
                // SubscriptionFiles. These match because every edit to the table rebinds this
                // grid.
                foreach (DataGridItem item in dgIncludedFiles.Items)
                {
                    cmd = new SqlCommand();
                    cmd.Connection = dbc;
                    cmd.Transaction = trans;
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "sp_scSubscriptionFileInsert";
                    cmd.Parameters.Add("@SubscriptionId", ddlSubscriptions.SelectedValue);
                    cmd.Parameters.Add("@FileId", item.Cells[0].Text);                    
                    cmd.ExecuteNonQuery();
                }
                // Commit comes before NavigateBack, so the changes are saved before the page is
                // left.
                trans.Commit();
                NavigateBack();
            }
            catch (Exception ex)
            {
                // A ThreadAbortException is rethrown at once, with no rollback and no message. Any
                // other failure rolls back every delete and insert and shows the error.
                if (ex is System.Threading.ThreadAbortException) throw;
                trans.Rollback();
                lblError.Text = "Unexpected error occurred. Details: " + ex.Message;
                lblError.Visible = true;
            }
            finally
            {
                dbc.Close();
            }
        }

        private void btnCancel_Click(object sender, System.EventArgs e)
        {                        
            NavigateBack();
        }
    }
}
