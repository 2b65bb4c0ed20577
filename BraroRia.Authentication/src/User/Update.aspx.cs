/*
 * Lets an administrator change one user's account, chosen by the UserId request value. On the
 * first request Page_Load reads the user through sp_scUserGet and fills the form. btnOk_Click
 * sends the form to sp_ctUserUpdate and goes back on success, while Cancel goes back at once. The
 * same UserId must still be in the request on the postback, because the save reads it again
 * instead of keeping it from the load. Errors from either step are shown in lblError and leave the
 * user on the page.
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
using BraroRia.Authentication.Templates;

namespace BraroRia.Authentication.User
{
	public class Update : BraroRia.Authentication.Common.PageBase
    {
        protected System.Web.UI.WebControls.Label lblError;
        protected System.Web.UI.WebControls.Label lblUsername;
        protected System.Web.UI.WebControls.TextBox txbUsername;
        protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator3;
        protected System.Web.UI.WebControls.Label Label5;
        protected System.Web.UI.WebControls.TextBox txbFirstname;
        protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator4;
        protected System.Web.UI.WebControls.Label Label6;
        protected System.Web.UI.WebControls.TextBox txbLastname;
        protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator5;
        protected System.Web.UI.WebControls.Label lblTitle;
        protected System.Web.UI.WebControls.TextBox txbTitle;
        protected System.Web.UI.WebControls.Label Label1;
        protected System.Web.UI.WebControls.Label Label2;
        protected System.Web.UI.WebControls.TextBox txbIPAddress;
        protected System.Web.UI.WebControls.Label Label7;
        protected System.Web.UI.WebControls.TextBox txbEmail;
        protected System.Web.UI.WebControls.Label Label8;
        protected System.Web.UI.WebControls.CheckBox chkSendCredentials;
        protected System.Web.UI.WebControls.Label Label9;
        protected System.Web.UI.WebControls.CheckBox chkExpires;
        protected System.Web.UI.WebControls.Button btnOk;
        protected System.Web.UI.WebControls.Button btnCancel;
        protected System.Web.UI.HtmlControls.HtmlForm frmUsers;
        /// <summary>
        /// Its items must include every TimeZone stored for users, because the load selects the
        /// stored one by value.
        /// </summary>
        protected System.Web.UI.WebControls.DropDownList ddlTimeZone;
        protected DateTimeSelector DateTimeSelector1;
        protected Header Header1;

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
            this.chkExpires.CheckedChanged += new System.EventHandler(this.chkExpires_CheckedChanged);
            this.btnOk.Click += new System.EventHandler (this.btnOk_Click);
            this.btnCancel.Click += new System.EventHandler (this.btnCancel_Click);
            this.Load += new System.EventHandler(this.Page_Load);
        }
        #endregion

        private void Page_Load(object sender, System.EventArgs e)
        {
            lblError.Visible = false;
            // Postbacks are checked here and first requests below, so only administrators reach
            // the load or the save; Response.Redirect ends the request before any handler runs.
            if (IsPostBack && !CurrentUser.HasRole(ProjectTracking.GlobalRole.Administrator))
                Response.Redirect("../Common/NotAllowed.aspx");
            if (!IsPostBack)
            {
                if (CurrentUser.HasRole(ProjectTracking.GlobalRole.Administrator))
                {
                    // The selector starts disabled and is enabled only when the stored user has an
                    // expiry date.
                    DateTimeSelector1.Enabled = false;

                    //we display in orderder to check if we have a valid user id
                    SqlConnection dbConnection = new SqlConnection (ConfigurationSettings.AppSettings["ConnectionString"]);
                    try
                    {
                        dbConnection.Open();

                        SqlCommand cmdGetUser = new SqlCommand ();
                        cmdGetUser.Connection = dbConnection;
                        cmdGetUser.CommandType = CommandType.StoredProcedure;
                        cmdGetUser.CommandText = "sp_scUserGet";

                        // The id goes over as the raw request string.
                        cmdGetUser.Parameters.Add ("@IdUser", Request.Params["UserId"]);

                        SqlDataReader reader = cmdGetUser.ExecuteReader ();

                        // When no user has that id, the form stays empty and no message is shown.
                        if (reader.HasRows)
                        {
                            reader.Read ();

                            txbUsername.Text = reader["Username"].ToString ();
                            txbFirstname.Text = reader["Password"].ToString ();
                            txbFirstname.Text = reader["FirstName"].ToString ();
                            txbLastname.Text = reader["LastName"].ToString ();
                            txbTitle.Text = reader["Title"].ToString ();
                            // Setting SelectedValue to a value missing from the list throws, which
                            // lands in the catch below and shows its message.
                            ddlTimeZone.SelectedValue = reader["TimeZone"].ToString ();
                            txbIPAddress.Text = reader["IPAddress"].ToString ();
                            txbEmail.Text = reader["Email"].ToString ();

                            // A NULL expiry reads as DBNull, whose ToString is empty: NULL leaves
                            // the box unchecked, while a stored date checks it and loads that date
                            // into the selector.
                            if (reader["Expires"].ToString () != "")
                            {
                                this.chkExpires.Checked = true;
                                this.DateTimeSelector1.Enabled = true;
                                this.DateTimeSelector1.Date =Convert.ToDateTime (reader["Expires"]);
                            }
                            else
                                this.chkExpires.Checked = false;

                            // A NULL SendCredentials cannot be converted and throws, so the
                            // message goes to lblError.
                            chkSendCredentials.Checked = Convert.ToBoolean(reader["SendCredentials"]);

                            reader.Close ();
                        }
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
                else
                    Response.Redirect("../Common/NotAllowed.aspx");
                
                // The caption is set on the first request only.
                Header1.SetCaption ("User Update");
            }
        }

        private void btnOk_Click(object sender, System.EventArgs e)
        {
            SqlConnection dbConnection = new SqlConnection (ConfigurationSettings.AppSettings["ConnectionString"]);
            try
            {
                dbConnection.Open();

                SqlCommand cmdSaveUser = new SqlCommand ();
                cmdSaveUser.Connection = dbConnection;
                cmdSaveUser.CommandType = CommandType.StoredProcedure;
                cmdSaveUser.CommandText = "sp_ctUserUpdate";

                // The id is read from the request again, so the page URL must still carry UserId
                // on this postback.
                cmdSaveUser.Parameters.Add ("@IdUser", Request.Params["UserId"]);
                cmdSaveUser.Parameters.Add ("@Username", txbUsername.Text);
                cmdSaveUser.Parameters.Add ("@FirstName", txbFirstname.Text);
                cmdSaveUser.Parameters.Add ("@LastName", txbLastname.Text);
                cmdSaveUser.Parameters.Add ("@Title", txbTitle.Text);
                cmdSaveUser.Parameters.Add ("@TimeZone", ddlTimeZone.SelectedValue);
                cmdSaveUser.Parameters.Add ("@IPAddress", txbIPAddress.Text);
                cmdSaveUser.Parameters.Add ("@Email", txbEmail.Text);
                cmdSaveUser.Parameters.Add ("@SendCredentials", chkSendCredentials.Checked);
                // Filled from the procedure's return value after the call; 0 means the username is
                // already taken.
                cmdSaveUser.Parameters.Add (new SqlParameter ("@RETURN_VALUE", SqlDbType.Int, 4, ParameterDirection.ReturnValue, false, 0, 0, "", DataRowVersion.Current, null));
                
                //we deal with the expiration date
                if (this.chkExpires.Checked)
                    cmdSaveUser.Parameters.Add("@Expires", this.DateTimeSelector1.Date);

                // When chkExpires is unchecked no @Expires parameter is sent at all, so the
                // procedure gets no date.
                cmdSaveUser.ExecuteNonQuery();

                //we test is username is available
                if (((int)cmdSaveUser.Parameters["@RETURN_VALUE"].Value) == 0)
                    throw (new Exception("This username is already taken. Try different one."));

                // Reached only after a successful save; the username error thrown above and any
                // database error go to the catch instead, where the text follows the generic
                // prefix.
                NavigateBack();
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

        private void btnCancel_Click(object sender, System.EventArgs e)
        {
            NavigateBack ();
        }

        private void chkExpires_CheckedChanged(object sender, System.EventArgs e)
        {
            // Only toggles the selector; the date is read at save time, and only if the box is
            // checked then.
            if (this.chkExpires.Checked)
                this.DateTimeSelector1.Enabled = true;
            else
                this.DateTimeSelector1.Enabled = false;
        }
	}
}
