/*
 * Signs a user in, either from the posted user-name and password fields or, on page load, from usr
 * and pwd request parameters when type=auto is given. Every load first signs out any session user
 * and deletes that user's ctActiveUsers row. A successful login then removes the user's remaining
 * ctActiveUsers rows, checks the license kept as application properties (an RSA signature plus a
 * seat count), stores the UserManagement object in Session["CurrentUser"] and lets forms
 * authentication issue the ticket and redirect. The auto path also compares the user's stored IP
 * address with the client's before writing anything.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Configuration;
using System.Web.Security;

using ProjectTracking = BraroRia.ProjectTracking;

namespace BraroRia.Authentication
{
	public class LoginMsg : BraroRia.Authentication.Common.PageBase
	{
        protected System.Web.UI.WebControls.Label LoginMsgLbl;
        protected System.Web.UI.WebControls.TextBox UserNameTxt;
        protected System.Web.UI.WebControls.Label PasswordLbl;
        protected System.Web.UI.WebControls.Button LoginBtn;
        protected System.Web.UI.WebControls.Label UserNameLbl;
        protected System.Web.UI.WebControls.Image imgLeft;
        protected System.Web.UI.WebControls.Image Image1;
        protected System.Web.UI.HtmlControls.HtmlForm Form1;
        protected System.Web.UI.HtmlControls.HtmlInputText PasswordTxt;

        /// <summary>
        /// Runs on every request, postbacks included, and before click events, so a press of the
        /// login button also passes through this sign-out first: the session user's active row is
        /// gone and Session["CurrentUser"] is null by the time LoginBtn_Click runs.
        /// </summary>
        private void Page_Load(object sender, System.EventArgs e)
        {
            ProjectTracking.Utility.DontTrack();
			
            // Only when a user is already in session; the row is deleted by the id from
            // ProjectTrackingState.User rather than from the session object.
            if (Session["CurrentUser"] != null)
            {
                SqlConnection dbConnection = ProjectTracking.Utility.GetSqlConnection();
                // The finally block closes the connection even when the delete throws; the
                // exception itself still leaves Page_Load.
                try
                {
                    dbConnection.Open();
                    SqlCommand cmd = new SqlCommand(
                        "delete from ctActiveUsers where UserId=@UserId", 
                        dbConnection);
                    cmd.Parameters.AddWithValue("@UserId", ProjectTrackingState.User.UserId);
                    cmd.ExecuteNonQuery();
                }
                finally
                {
                    dbConnection.Close();
                }

                // Cleared only after the delete succeeded; if the delete throws, the session user
                // stays set.
                Session["CurrentUser"] = null;
            }
            Session["CurrentProjectId"] = null;

            // A missing type parameter becomes an empty string so Equals below cannot be called on
            // null; any value other than exactly "auto" (case-sensitive) just shows the login
            // form.
            string sIn = Request["type"] == null ?"":Request["type"];

            if (sIn.Equals("auto"))
            {
                // Request.Params searches the query string, form, cookies and server variables, so
                // usr and pwd may arrive through any of them; a missing one is passed on as null.
                string sUser = Request.Params["usr"];
                string sPwd = Request.Params["pwd"];

                //making the authentication
                UserManagement u = new UserManagement( sUser,sPwd, false, false);

                // A positive UserId is the only success signal read from UserManagement; zero or
                // below falls to the incorrect-login message at the end.
                if (u.UserId > 0)
                {
                    #region IP Validation

                    //we fetch the IP address of the use
                    string sAllowedIP =u.IPAddress == "" ? "0.0.0.0" : u.IPAddress;

                    //if the allowed IP is not the default address (0.0.0.0) we check the permission
                    if (!sAllowedIP.Equals("0.0.0.0"))
                    {
                        if (! sAllowedIP.Equals(Request.UserHostAddress))
                        {
                            LoginMsgLbl.Text = "Sorry! Your IP address is incorrect.";
                            // Returning here leaves the session empty, issues no ticket and
                            // touches no ctActiveUsers row.
                            return;
                        }
                    }

                    #endregion

                    // Before logging in let's log out the user on all other instances
                    SqlConnection dbConnection = ProjectTracking.Utility.GetSqlConnection();
                    // Removes every active-session row of this user before the seat count below,
                    // so the user's own earlier sessions are not counted against the limit.
                    try
                    {
                        dbConnection.Open();
                        SqlCommand cmd = new SqlCommand(
                            "delete from ctActiveUsers where UserId=@UserId", 
                            dbConnection);
                        cmd.Parameters.AddWithValue("@UserId", u.UserId);
                        cmd.ExecuteNonQuery();
                    }
                    finally
                    {
                        dbConnection.Close();
                    }

                    // Verify that a valid license file is present and license limitations are not met 

                    bool gotGoodLicense = false;       
                    int licenseType					= 0;
                    int numberOfLicenses			= 0;
                    int numberOfLicensesInUse		= 0;
                    string licenseFirstName			= "";
                    string licenseLastName			= "";
                    string licenseCompanyName		= "";
                    string licenseLicenseKey		= "";

                    dbConnection = ProjectTracking.Utility.GetSqlConnection();
                    try
                    {
                        dbConnection.Open();

                        SqlCommand cmd = dbConnection.CreateCommand();
                        cmd.CommandType = System.Data.CommandType.Text;
                        // Reads all license fields as one row from fn_scGetAppProperty; the casts
                        // to 16, 16 and 32 characters match the widths the signed text gives each
                        // name field.
                        cmd.CommandText = @"select 
                            cast (dbo.fn_scGetAppProperty( 'License', 'LicenseType' ) as int) as LicenseType,
                            cast (dbo.fn_scGetAppProperty( 'License', 'NumberOfLicenses' ) as int) as NumberOfLicenses,
                            cast (dbo.fn_scGetAppProperty( 'License', 'FirstName' ) as nvarchar(16)) as FirstName,
                            cast (dbo.fn_scGetAppProperty( 'License', 'LastName' ) as nvarchar(16)) as LastName,
                            cast (dbo.fn_scGetAppProperty( 'License', 'CompanyName' ) as nvarchar(32)) as CompanyName,
                            cast (dbo.fn_scGetAppProperty( 'License', 'LicenseKey' ) as varchar(172)) as LicenseKey";

                        SqlDataReader reader = cmd.ExecuteReader();

                        try
                        {
                            if (reader.Read())
                            {
                                // The direct casts expect non-null values; a NULL property arrives
                                // as DBNull, the cast throws, and the outer catch puts the message
                                // in the label.
                                licenseType			= (int)		reader["LicenseType"];
                                numberOfLicenses	= (int)		reader["NumberOfLicenses"];
                                // Names are upper-cased before entering the signed text, so letter
                                // case in the stored names does not affect the check.
                                licenseFirstName	= ((string)	reader["FirstName"]).ToUpper();
                                licenseLastName		= ((string)	reader["LastName"]).ToUpper();
                                licenseCompanyName	= ((string)	reader["CompanyName"]).ToUpper();
                                licenseLicenseKey   = (string)  reader["LicenseKey"];
                            }
                        }
                        finally
                        {
                            reader.Close();
                        }

                        // Type 0 needs no key and is accepted without a signature check; any other
                        // type must carry a matching signature.
                        if (licenseType == 0)
                        {
                            gotGoodLicense = true;
                        }	
                        else
                        {
                            // assemble text string from known values
                            char[] text = new char[69];
                            // Encodes the seat count as low byte then high byte, each as uppercase
                            // hex right-aligned in two characters: 25 gives "19 0", 300 (0x12C)
                            // gives "2C 1". Only the low 16 bits of the count reach the text.
                            string license = String.Format("{0,2:X}{1,2:X}", numberOfLicenses & 255, numberOfLicenses >> 8 & 255); 
                            int j = 0;
                            // The 69 characters are a type flag ('1' for type 1, '0' for any other
                            // non-zero type), 4 count characters, then first name, last name and
                            // company, each padded with spaces or cut to 16, 16 and 32 characters.
                            text[j++] = (licenseType == 1) ? '1' : '0';
                            for (int i = j ; i < j+4 ; i++)
                                text[i] = i-j < license.Length ? license[i-j] : ' ';
                            j += 4;
                            for (int i = j ; i < j+16 ; i++)
                                text[i] = i-j < licenseFirstName.Length ? licenseFirstName[i-j] : ' ';
                            j += 16;
                            for (int i = j ; i < j+16 ; i++)
                                text[i] = i-j < licenseLastName.Length ? licenseLastName[i-j] : ' ';
                            j += 16;
                            for (int i = j ; i < j+32 ; i++)
                                text[i] = i-j < licenseCompanyName.Length ? licenseCompanyName[i-j] : ' ';

                            // verify signatur
                            System.Security.Cryptography.RSACryptoServiceProvider csp = new System.Security.Cryptography.RSACryptoServiceProvider();
                            // Loads the embedded RSA public key; VerifyData hashes the ASCII bytes
                            // of the text with MD5 and compares them with the Base64-decoded
                            // LicenseKey. Encoding.ASCII turns any non-ASCII letter in a name into
                            // '?', so the key must have been made from the same bytes.
                            csp.FromXmlString("<RSAKeyValue><Modulus>s043XRZP9O8QL0p89sq0hrWl+FDuaRoTR79ZqhIycnVnvTQacNPCktejX4EQ0WOuRolyOpbHcAY6jgzTbOiOFAnfR5lCzZAuLM7IUQsPc/DdofvBvBk49gmu0mFEkwO3z2O6UDYvtr+MnFUKompqP9W40jC94r0EAvl/9i4Fjf8=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>");
                            gotGoodLicense = csp.VerifyData(System.Text.Encoding.ASCII.GetBytes (text), new System.Security.Cryptography.MD5CryptoServiceProvider (), 
                                System.Convert.FromBase64String(licenseLicenseKey));

                        }
                        // A failed signature sends the browser to the license page;
                        // Response.Redirect ends the request, so the session login after this
                        // block is not reached.
                        if (!gotGoodLicense)
                            Response.Redirect ("~/Authentication/Common/License.aspx");

                        cmd = dbConnection.CreateCommand();
                        cmd.CommandType = System.Data.CommandType.Text;
                        // One batch of two statements: purge active rows older than the expiry
                        // window, then count seats. Types 0 and 1 count active sessions; any other
                        // type counts every row of ctUser.
                        cmd.CommandText = string.Format(@"delete from ctActiveUsers where TimeStamp < @TimeStamp;
                            select count(*) from {0}",
                            (licenseType == 0 || licenseType == 1) ? "ctActiveUsers" : "ctUser");
                        // ExpiryTime is minutes from appSettings, negated by the "-" prefix: with
                        // ExpiryTime 20, rows stamped more than 20 minutes before now are deleted.
                        cmd.Parameters.AddWithValue("@TimeStamp", DateTime.Now.AddMinutes(
                            double.Parse("-" + ConfigurationSettings.AppSettings["ExpiryTime"])));
                        // The delete returns no rows, so ExecuteScalar yields the count from the
                        // select.
                        numberOfLicensesInUse = (int) cmd.ExecuteScalar();

                        // Check for licens number overflow
                        if (numberOfLicensesInUse > numberOfLicenses) 
                            Response.Redirect ("~/Authentication/Common/License.aspx");
                        else if ((licenseType == 0 && numberOfLicensesInUse == 1) ||
                            (licenseType == 1 && numberOfLicensesInUse == numberOfLicenses))
                        { 
                            // Reached when seats are exactly full: for type 1 with 5 licenses and
                            // 5 active rows, or for type 0 with one other active session. A count
                            // above the licensed number goes to the license page instead.
                            LoginMsgLbl.Text = "Maximum number of users reached. Wait for a user to log off, and then try again.";
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure in the license or seat check, such as a database error or an
                        // invalid Base64 key, is shown as its message in the label.
                        LoginMsgLbl.Text = ex.Message;
                    }
                    finally
                    {
                        dbConnection.Close ();
                    }

                    // Log in 
                    Session["CurrentUser"] = u;
                    // The user is stored before this call so the pages reached next find it;
                    // RedirectFromLoginPage issues a non-persistent forms ticket named by the user
                    // id and sends the browser to the return URL or the default page.
                    FormsAuthentication.RedirectFromLoginPage(u.UserId.ToString(), false);
                }
                else
                {
                    // Label renders its Text without encoding, which is why the break tag shows as
                    // a line break.
                    LoginMsgLbl.Text = "Sorry! Your login or password is incorrect. <br>Please log in again.";
                    return;
                }
            }
        }

		#region Web Form Designer generated code
		/// <summary>
		/// Wires the Load and Click handlers during Init, before those events fire; without it
		/// Page_Load and LoginBtn_Click never run.
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit (e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
            this.LoginBtn.Click += new System.EventHandler(this.LoginBtn_Click);
            this.ID = "LoginMsg";
            this.Load += new System.EventHandler(this.Page_Load);

        }
		#endregion

        /// <summary>
        /// Handles the manual login after Page_Load has already signed out any session user.
        /// Follows the same license and seat steps as the auto path, passing true for both
        /// UserManagement flags.
        /// </summary>
        private void LoginBtn_Click(object sender, EventArgs e)
        {
            #region Authentication

            // Both values are trimmed, so leading or trailing spaces never count as part of the
            // name or password.
            string sUser = UserNameTxt.Text.Trim();
            //the value of the password is passed from the hidden variable
            string sPwd = PasswordTxt.Value.Trim();

            //making the authentication
            UserManagement u = new UserManagement(sUser,
                sPwd, true, true);

            // Before logging in let's log out the user on all other instances
            SqlConnection dbConnection = ProjectTracking.Utility.GetSqlConnection();
            // Clears this user's active-session rows ahead of the seat count, so the user's own
            // earlier sessions do not block the new login.
            try
            {
                dbConnection.Open();
                SqlCommand cmd = new SqlCommand(
                    "delete from ctActiveUsers where UserId=@UserId", 
                    dbConnection);
                cmd.Parameters.AddWithValue("@UserId", u.UserId);
                cmd.ExecuteNonQuery();
            }
            finally
            {
                dbConnection.Close();
            }
                
            // Only a positive UserId goes on to the license check and login.
            if (u.UserId > 0)
            {
                // Verify that a valid license file is present and license limitations are not met 

                bool gotGoodLicense = false;       
                int licenseType					= 0;
                int numberOfLicenses			= 0;
                int numberOfLicensesInUse		= 0;
                string licenseFirstName			= "";
                string licenseLastName			= "";
                string licenseCompanyName		= "";
                string licenseLicenseKey		= "";

                dbConnection = ProjectTracking.Utility.GetSqlConnection();
                try
                {
                    dbConnection.Open();

                    SqlCommand cmd = dbConnection.CreateCommand();
                    cmd.CommandType = System.Data.CommandType.Text;
                    // Same single-row license read as the auto path; both copies, and the text
                    // layout below, must stay identical or the two login paths would judge the
                    // same license differently.
                    cmd.CommandText = @"select 
                            cast (dbo.fn_scGetAppProperty( 'License', 'LicenseType' ) as int) as LicenseType,
                            cast (dbo.fn_scGetAppProperty( 'License', 'NumberOfLicenses' ) as int) as NumberOfLicenses,
                            cast (dbo.fn_scGetAppProperty( 'License', 'FirstName' ) as nvarchar(16)) as FirstName,
                            cast (dbo.fn_scGetAppProperty( 'License', 'LastName' ) as nvarchar(16)) as LastName,
                            cast (dbo.fn_scGetAppProperty( 'License', 'CompanyName' ) as nvarchar(32)) as CompanyName,
                            cast (dbo.fn_scGetAppProperty( 'License', 'LicenseKey' ) as varchar(172)) as LicenseKey";

                    SqlDataReader reader = cmd.ExecuteReader();

                    try
                    {
                        if (reader.Read())
                        {
                            // A NULL property fails these casts and lands in the catch below.
                            licenseType			= (int)		reader["LicenseType"];
                            numberOfLicenses	= (int)		reader["NumberOfLicenses"];
                            licenseFirstName	= ((string)	reader["FirstName"]).ToUpper();
                            licenseLastName		= ((string)	reader["LastName"]).ToUpper();
                            licenseCompanyName	= ((string)	reader["CompanyName"]).ToUpper();
                            licenseLicenseKey   = (string)  reader["LicenseKey"];
                        }
                    }
                    finally
                    {
                        reader.Close();
                    }

                    // Type 0 skips signature checking entirely.
                    if (licenseType == 0)
                    {
                        gotGoodLicense = true;
                    }	
                    else
                    {
                        // assemble text string from known values
                        char[] text = new char[69];
                        // Ten seats format as " A 0": low byte 0x0A right-aligned, then high byte
                        // 0.
                        string license = String.Format("{0,2:X}{1,2:X}", numberOfLicenses & 255, numberOfLicenses >> 8 & 255); 
                        int j = 0;
                        // Resulting indexes: 0 the type flag, 1 to 4 the count, 5 to 20 first
                        // name, 21 to 36 last name, 37 to 68 company.
                        text[j++] = (licenseType == 1) ? '1' : '0';
                        for (int i = j ; i < j+4 ; i++)
                            text[i] = i-j < license.Length ? license[i-j] : ' ';
                        j += 4;
                        for (int i = j ; i < j+16 ; i++)
                            text[i] = i-j < licenseFirstName.Length ? licenseFirstName[i-j] : ' ';
                        j += 16;
                        for (int i = j ; i < j+16 ; i++)
                            text[i] = i-j < licenseLastName.Length ? licenseLastName[i-j] : ' ';
                        j += 16;
                        for (int i = j ; i < j+32 ; i++)
                            text[i] = i-j < licenseCompanyName.Length ? licenseCompanyName[i-j] : ' ';

                        // verify signatur
                        System.Security.Cryptography.RSACryptoServiceProvider csp = new System.Security.Cryptography.RSACryptoServiceProvider();
                        // Same embedded key; a LicenseKey that is not valid Base64 throws
                        // FormatException into the catch below.
                        csp.FromXmlString("<RSAKeyValue><Modulus>s043XRZP9O8QL0p89sq0hrWl+FDuaRoTR79ZqhIycnVnvTQacNPCktejX4EQ0WOuRolyOpbHcAY6jgzTbOiOFAnfR5lCzZAuLM7IUQsPc/DdofvBvBk49gmu0mFEkwO3z2O6UDYvtr+MnFUKompqP9W40jC94r0EAvl/9i4Fjf8=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>");
                        gotGoodLicense = csp.VerifyData(System.Text.Encoding.ASCII.GetBytes (text), new System.Security.Cryptography.MD5CryptoServiceProvider (), 
                            System.Convert.FromBase64String(licenseLicenseKey));

                    }
                    // Invalid signature: the license page replaces the login.
                    if (!gotGoodLicense)
                        Response.Redirect ("~/Authentication/Common/License.aspx");

                    cmd = dbConnection.CreateCommand();
                    cmd.CommandType = System.Data.CommandType.Text;
                    // Purges expired active rows, then counts seats from ctActiveUsers for types 0
                    // and 1 or from ctUser for other types.
                    cmd.CommandText = string.Format(@"delete from ctActiveUsers where TimeStamp < @TimeStamp;
                            select count(*) from {0}",
                            (licenseType == 0 || licenseType == 1) ? "ctActiveUsers" : "ctUser");
                    // ExpiryTime must be a plain non-negative number for the "-" prefix to produce
                    // a valid negative minute count.
                    cmd.Parameters.AddWithValue("@TimeStamp", DateTime.Now.AddMinutes(
                            double.Parse("-" + ConfigurationSettings.AppSettings["ExpiryTime"])));
                    numberOfLicensesInUse = (int) cmd.ExecuteScalar();

                    // Check for licens number overflow
                    if (numberOfLicensesInUse > numberOfLicenses) 
                        Response.Redirect ("~/Authentication/Common/License.aspx");
                    else if ((licenseType == 0 && numberOfLicensesInUse == 1) ||
                            (licenseType == 1 && numberOfLicensesInUse == numberOfLicenses))
                    { 
                        // Seat limit reached exactly; the user stays on this page with no session.
                        LoginMsgLbl.Text = "Maximum number of users reached. Wait for a user to log off, and then try again.";
                        return;
                    }
                }
                catch (Exception ex)
                {
                    // The exception message is shown to the user.
                    LoginMsgLbl.Text = ex.Message;
                }
                finally
                {
                    dbConnection.Close ();
                }

                // Log in 
                Session["CurrentUser"] = u;
                // Non-persistent ticket keyed by user id, then the redirect.
                FormsAuthentication.RedirectFromLoginPage (u.UserId.ToString(), false);
            }
            else
            {
                LoginMsgLbl.Text = "Sorry! Your login or password is incorrect. <br>Please log in again.";
                return;
            }
            #endregion//Authentication
        }
	}
}
