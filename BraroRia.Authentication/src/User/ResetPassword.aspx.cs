/*
 * Lets an administrator set a new password for the user whose id arrives as the UserId request
 * parameter. The first load checks the role, looks the user up through sp_scUserGet to show the
 * name (or disables OK when there is no such user) and sets the header caption; postbacks are
 * accepted only from administrators. OK hashes the trimmed new password with MD5, stores it
 * through sp_ctUserResetPassword and returns through NavigateBack, which Cancel calls directly.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Security.Cryptography;
using System.Configuration;
using System.Web.Security;

namespace BraroRia.Authentication.User
{
	public class ResetPassword : BraroRia.Authentication.Common.PageBase
	{
		protected System.Web.UI.WebControls.Label lblError;
		protected System.Web.UI.WebControls.CompareValidator CompareValidator1;
		protected System.Web.UI.WebControls.Label Label3;
		protected System.Web.UI.WebControls.TextBox txbPassword1;
		protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator2;
		protected System.Web.UI.WebControls.Label Label4;
		protected System.Web.UI.WebControls.TextBox txbPassword2;
		protected System.Web.UI.WebControls.Button btnOk;
		protected System.Web.UI.WebControls.Button btnCancel;
		protected System.Web.UI.WebControls.Label lblUser;
		protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator1;
		protected System.Web.UI.HtmlControls.HtmlForm frmUsers;
		protected BraroRia.Authentication.Templates.Header Header1;

        /// <summary>
        /// Load runs before click handlers, so the postback role check below guards both OK and
        /// Cancel.
        /// </summary>
        private void Page_Load(object sender, System.EventArgs e)
        {
            // Hidden on each request so an error from an earlier round trip does not linger.
            lblError.Visible = false;
            if (IsPostBack && !CurrentUser.HasRole(ProjectTracking.GlobalRole.Administrator))
                Response.Redirect("../Common/NotAllowed.aspx");
            if (!IsPostBack)
            {
                if (CurrentUser.HasRole(ProjectTracking.GlobalRole.Administrator))
                {
                    //we display in orderder to check if we have a valid user id
                    SqlConnection dbConnection = new SqlConnection(ConfigurationSettings.AppSettings["ConnectionString"]);
                    try
                    {
                        dbConnection.Open();

                        SqlCommand cmdGetUser = new SqlCommand();
                        cmdGetUser.Connection = dbConnection;
                        cmdGetUser.CommandType = CommandType.StoredProcedure;
                        cmdGetUser.CommandText = "sp_scUserGet";

                        // The id is read from the request here and again in btnOk_Click, so it
                        // must be present on both the first load and the OK postback.
                        cmdGetUser.Parameters.Add("@IdUser", Request.Params["UserId"]);

                        SqlDataReader reader = cmdGetUser.ExecuteReader();

                        if (reader.HasRows)
                        {
                            reader.Read();

                            // Substitutes the user name for every "?" in the label's existing
                            // text.
                            lblUser.Text = lblUser.Text.Replace("?", reader["Username"].ToString());

                            reader.Close();
                        }
                        else
                        {
                            lblError.Text = "Invalid User.";
                            lblError.Visible = true;
                            // A disabled OK button cannot post a reset for an id with no user
                            // record.
                            this.btnOk.Enabled = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        lblError.Text = "Unexpected error occurred. Details: " + ex.Message;
                        lblError.Visible = true;
                    }
                    finally
                    {
                        dbConnection.Close();
                    }
                }
                else
                    Response.Redirect("../Common/NotAllowed.aspx");

                // Reached only by administrators, since the other branch redirects.
                Header1.SetCaption("User Password Reset");
            }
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
            this.btnOk.Click += new System.EventHandler (this.btnOk_Click);
            this.btnCancel.Click += new System.EventHandler (this.btnCancel_Click);
            this.Load += new System.EventHandler(this.Page_Load);
        }
        #endregion


        private void btnOk_Click(object sender, System.EventArgs e)
        {
            SqlConnection dbConnection = new SqlConnection (ConfigurationSettings.AppSettings["ConnectionString"]);
            try
            {
                dbConnection.Open();

                SqlCommand cmdChangePassword = new SqlCommand ();
                cmdChangePassword.Connection = dbConnection;
                cmdChangePassword.CommandType = CommandType.StoredProcedure;
                cmdChangePassword.CommandText = "sp_ctUserResetPassword";

                cmdChangePassword.Parameters.Add ("@IdUser", Request.Params["UserId"]);
                // HashPasswordForStoringInConfigFile returns the MD5 digest as a hexadecimal
                // string; the password is trimmed first, so surrounding spaces are never part of
                // it.
                cmdChangePassword.Parameters.Add ("@NewPassword", FormsAuthentication.HashPasswordForStoringInConfigFile(txbPassword1.Text.Trim(), "MD5"));
                cmdChangePassword.ExecuteNonQuery ();

                // Reached only when the update did not throw.
                NavigateBack ();
            }
            catch (Exception ex)
            {
                lblError.Text = "Unexpected error occurred. Details: " + ex.Message;
                lblError.Visible = true;
            }
            finally
            {
                dbConnection.Close ();
            }
        }

        /// <summary>
        /// Leaves without any database call.
        /// </summary>
        private void btnCancel_Click(object sender, System.EventArgs e)
        {
            NavigateBack ();
        }
        
	}
}
