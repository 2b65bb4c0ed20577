/*
 * Lets a user holding the Project role edit one project's name, description and active flag. On
 * the first request, Page_Load reads the project named by the ProjectId request value through
 * sp_ctProjectSelect into the edit controls. btnOk_Click sends the edited values with the same id
 * to sp_ctProjectUpdate, and leaves the page only when that procedure does not return 0. Both
 * handlers share sqlConnection1, which InitializeComponent builds from the ConnectionString app
 * setting and each handler opens and closes itself.
 */
using System;
using System.Configuration;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;

using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using BraroRia.ProjectTracking;
 
namespace BraroRia.Authentication.Project
{
    /// <summary>
    /// Summary description for Update.
    /// </summary>
    public class Update : BraroRia.Authentication.Common.PageBase
    {
        protected System.Web.UI.WebControls.Label lblError;
        protected System.Web.UI.WebControls.Label lblName;
        protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator1;
        protected System.Web.UI.WebControls.TextBox tbName;
        protected System.Web.UI.WebControls.Label lblDescription;
        protected System.Web.UI.WebControls.TextBox tbDescription;
        protected System.Web.UI.WebControls.CheckBox chkActive;
        protected System.Web.UI.WebControls.Button btnOk;
        protected System.Web.UI.WebControls.Button btnCancel;
        /// <summary>
        /// Built in InitializeComponent and closed between requests, so each handler opens it and
        /// then closes it in its finally block.
        /// </summary>
        protected System.Data.SqlClient.SqlConnection sqlConnection1;
        protected System.Web.UI.HtmlControls.HtmlForm frmUsers;
    
        protected Templates.Header Header1;

        private void Page_Load(object sender, System.EventArgs e)
        {

            // Put user code to initialize the page here

            if (!CurrentUser.HasRole(GlobalRole.Project))
            {
                // The role check runs on every request, postbacks included, and Load is raised
                // before the button events, so btnOk_Click is guarded by it as well.
                Response.Redirect("../Common/NotAllowed.aspx");
                return;
            }

            // Loading only on the first request keeps the user's edits: on a postback the text
            // boxes hold the posted values, and reading the row again would overwrite them.
            if (!IsPostBack)
            {
                {
           
                    try
                    {
                        sqlConnection1.Open();
                
                        SqlCommand cmdSelect = new SqlCommand();
                        cmdSelect.Connection = sqlConnection1;
                        cmdSelect.CommandType = CommandType.StoredProcedure;
                        cmdSelect.CommandText = "sp_ctProjectSelect";
                        // A missing ProjectId converts to 0, since Convert.ToInt32 of a null
                        // string gives 0, while a non-numeric one such as "abc" throws
                        // FormatException and ends in the error label below.
                        cmdSelect.Parameters.Add("@IdProject",Convert.ToInt32(Request.Params["ProjectId"]));
                
                        SqlDataReader drProject = cmdSelect.ExecuteReader();
                
                        // When no project has that id, the controls stay empty and no error is
                        // shown.
                        if (drProject.HasRows) 
                        {
                            drProject.Read();

                            // The loaded name is also kept in view state, so it survives postbacks
                            // apart from whatever the user types into tbName.
                            ViewState["ProjectName"] = tbName.Text = drProject["Name"].ToString();
                            tbDescription.Text =  drProject["Description"].ToString();
                            chkActive.Checked = Convert.ToBoolean(drProject["Active"]);

                            drProject.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        lblError.Text = "Unexpected error occurred. Details: " + ex.Message;
                        lblError.Visible = true;
                    }
                    finally
                    {
                        sqlConnection1.Close();
                    }
                   
                    Header1.SetCaption("Project Update");   
                }
            }	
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
            AppSettingsReader settings = new AppSettingsReader();
            sqlConnection1 = new System.Data.SqlClient.SqlConnection();
            sqlConnection1.ConnectionString = (string)settings.GetValue("ConnectionString",typeof(System.String));

            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            this.Load += new System.EventHandler(this.Page_Load);
        }
        #endregion

        #region Callback functions

        private void btnOk_Click(object sender, EventArgs e)
        {
            try
            {
                sqlConnection1.Open();
                SqlCommand cmdUpdate = new SqlCommand();
                cmdUpdate.Connection = sqlConnection1;
                cmdUpdate.CommandType = CommandType.StoredProcedure;
                cmdUpdate.CommandText = "sp_ctProjectUpdate";

                cmdUpdate.Parameters.Add("@IdProject",Convert.ToInt32(Request.Params["ProjectId"]));
                cmdUpdate.Parameters.Add("@Name",tbName.Text);
                cmdUpdate.Parameters.Add("@Description",tbDescription.Text);
                cmdUpdate.Parameters.Add("@Active",chkActive.Checked);
                // The return value parameter is filled only once ExecuteNonQuery completes, so the
                // check below must follow that call.
                cmdUpdate.Parameters.Add(
                    new SqlParameter("@RETURN_VALUE", SqlDbType.Int, 4,
                    ParameterDirection.ReturnValue, false, 0, 0,
                    string.Empty, DataRowVersion.Current, null));

                cmdUpdate.ExecuteNonQuery();
                // A return of 0 is treated as a duplicate name: the thrown message goes through
                // the catch below, showing "Unexpected error occurred. Details: Project name must
                // be unique. Try different one." and the page stays open; any other value reaches
                // NavigateBack.
                if ((int)cmdUpdate.Parameters["@RETURN_VALUE"].Value == 0)
                    throw new Exception("Project name must be unique. Try different one.");

                NavigateBack();
            }
            catch (Exception ex)
            {
                lblError.Text = "Unexpected error occurred. Details: " + ex.Message;
                lblError.Visible = true;
            }
            finally 
            {
                sqlConnection1.Close();
            }
        }

        /// <summary>
        /// Leaves without writing anything, so edits on the page are discarded.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            NavigateBack();
        }
        #endregion

    }
}
