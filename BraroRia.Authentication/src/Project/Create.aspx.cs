/*
 * Creates a project for users with the Project global role. Page_Load turns other users away and
 * sets the header caption on the first request. btnOk_Click runs sp_scProjectInsert over
 * sqlConnection1, which InitializeComponent builds from the ConnectionString app setting. On
 * success it goes back; on failure it shows the error in lblError. Cancel goes back without
 * saving. Reading CurrentUser, from PageBase, first sends a user with no session to the login
 * page.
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
    /// Creates a project with a unique Name, a Description and the Active flag.
    /// </summary>
    public class Create : BraroRia.Authentication.Common.PageBase
    {
        protected System.Web.UI.WebControls.Label lblError;
        protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator1;
        protected System.Web.UI.WebControls.TextBox tbName;
        protected System.Web.UI.WebControls.TextBox tbDescription;
        protected System.Web.UI.WebControls.CheckBox chkActive;
        protected System.Web.UI.WebControls.Button btnOk;
        protected System.Web.UI.WebControls.Button btnCancel;
        protected System.Data.SqlClient.SqlConnection sqlConnection1;
        protected System.Web.UI.HtmlControls.HtmlForm frmUsers;
    
        protected Templates.Header Header1;

        private void Page_Load(object sender, System.EventArgs e)
        {
            // Reading CurrentUser already redirects a user without a session to the login page, so
            // only a logged-in user who lacks the Project role is sent to NotAllowed.
            if (!CurrentUser.HasRole(GlobalRole.Project))
            {
                Response.Redirect("../Common/NotAllowed.aspx");
                return;
            }

            // The caption is set once; on postbacks the load only repeats the role check before
            // the button handler runs.
            if (!IsPostBack)
            {
                Header1.SetCaption("Project Create");
            }
        }

        #region Web Form Designer generated code
        /// <summary>
        /// InitializeComponent runs before base.OnInit so the connection and the Click and Load
        /// handlers exist before the page raises those events.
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
                // Open sits inside the try, so a failure to connect also ends in lblError, and the
                // finally closes the connection whichever way the block is left.
                sqlConnection1.Open();
                SqlCommand cmdInsert = new SqlCommand();
                cmdInsert.Connection = sqlConnection1;
                cmdInsert.CommandType = CommandType.StoredProcedure;
                cmdInsert.CommandText = "sp_scProjectInsert";

                // The parameters are declared as SourceControl declares them for this
                // procedure: Active is the text "1" or "0".
                cmdInsert.Parameters.Add(
                    new SqlParameter("@RETURN_VALUE", SqlDbType.Int, 4,
                    ParameterDirection.ReturnValue, false, 0, 0,
                    string.Empty, DataRowVersion.Current, null));
                cmdInsert.Parameters.Add(new SqlParameter("@Name", SqlDbType.VarChar, 50));
                cmdInsert.Parameters.Add(new SqlParameter("@Description", SqlDbType.VarChar, 1073741823));
                cmdInsert.Parameters.Add(new SqlParameter("@CreatedBy", SqlDbType.Int, 4));
                cmdInsert.Parameters.Add(new SqlParameter("@Active", SqlDbType.VarChar, 1));
                cmdInsert.Parameters["@Name"].Value = tbName.Text;
                cmdInsert.Parameters["@Description"].Value = tbDescription.Text;
                // CreatedBy is taken from the session user, not from anything posted by the form.
                cmdInsert.Parameters["@CreatedBy"].Value = CurrentUser.UserId;
                cmdInsert.Parameters["@Active"].Value = chkActive.Checked ? "1" : "0";

                cmdInsert.ExecuteNonQuery();
                // A return of 0 means another project already has the name.
                if ((int)cmdInsert.Parameters["@RETURN_VALUE"].Value == 0)
                    throw new Exception("Project name must be unique. Try different one.");

                // Reached only when the procedure returned a non-zero value; a duplicate name
                // throws above, so the user stays on the form with the message.
                NavigateBack();
            }
            catch (Exception ex)
            {
                // Every failure gets the same prefix, the duplicate name included, e.g.
                // "Unexpected error occurred. Details: Project name must be unique. Try different
                // one."
                lblError.Text = "Unexpected error occurred. Details: " + ex.Message;
                lblError.Visible = true;
            }
            finally 
            {
                sqlConnection1.Close();
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            NavigateBack();
        }
        #endregion

    }
}
