/*
 * Lets a user who holds the UserManagement global role add an account. Page_Load sends anyone
 * without that role away on both first load and postback, and on first load disables the expiry
 * date selector, which chkExpires_CheckedChanged later turns on and off. btnOk_Click first reads
 * the stored license properties, checks their RSA signature and compares the user count with the
 * licensed number, then inserts the user through sp_ctUserInsert and calls NavigateBack on
 * success. Errors are shown in lblError, which every load hides again.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Configuration;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Security.Cryptography;
using System.Text;
using System.Data.SqlClient;

using BraroRia.ProjectTracking;

namespace BraroRia.Authentication.User
{
	/// <summary>
	/// Create summary.
	/// </summary>
	public class Create : BraroRia.Authentication.Common.PageBase
	{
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
			this.chkExpires.CheckedChanged += new System.EventHandler(this.chkExpires_CheckedChanged);
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

		#region WebControls declarations
		protected System.Web.UI.WebControls.Label lblError;
		protected System.Web.UI.WebControls.Button btnOk;
		protected System.Web.UI.WebControls.Button btnCancel;
		protected System.Web.UI.WebControls.Label lblUsername;
		protected System.Web.UI.WebControls.TextBox txbUsername;
		protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator3;
		protected System.Web.UI.WebControls.Label Label3;
		protected System.Web.UI.WebControls.Label Label4;
		protected System.Web.UI.WebControls.Label Label5;
		protected System.Web.UI.WebControls.Label Label6;
		protected System.Web.UI.WebControls.Label lblTitle;
		protected System.Web.UI.WebControls.TextBox txbTitle;
		protected System.Web.UI.WebControls.TextBox txbPassword1;
		protected System.Web.UI.WebControls.TextBox txbPassword2;
		protected System.Web.UI.WebControls.TextBox txbFirstname;
		protected System.Web.UI.WebControls.CompareValidator CompareValidator1;
		protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator1;
		protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator2;
		protected System.Web.UI.WebControls.TextBox txbLastname;
		protected System.Web.UI.WebControls.Label Label2;
		protected System.Web.UI.WebControls.Label Label7;
		protected System.Web.UI.WebControls.Label Label8;
		protected System.Web.UI.WebControls.Label Label9;
		protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator4;
		protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator5;
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.HtmlControls.HtmlForm frmUsers;
		protected System.Web.UI.WebControls.CheckBox chkExpires;
		protected System.Web.UI.WebControls.TextBox txbIPAddress;
		protected System.Web.UI.WebControls.TextBox txbEmail;
		protected System.Web.UI.WebControls.CheckBox chkSendCredentials;
		protected System.Web.UI.WebControls.DropDownList ddlTimeZone;
		protected BraroRia.Authentication.Templates.DateTimeSelector DateTimeSelector1;
		protected BraroRia.Authentication.Templates.Header Header1;
		#endregion

		#region Page Handlers
		/// <summary>
		/// Page Load
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			lblError.Visible = false;		// Clear error message

			// The role is checked on postbacks too, so button handlers such as btnOk_Click run
			// only for users that hold the role.
			if (IsPostBack && !CurrentUser.HasRole(GlobalRole.UserManagement))
				Response.Redirect("../Common/NotAllowed.aspx");
			if (IsPostBack == false)
			{		
				if (CurrentUser.HasRole(GlobalRole.UserManagement))
				{
					// The selector starts disabled here; chkExpires_CheckedChanged enables it only
					// while the box is checked.
					DateTimeSelector1.Enabled = false;

					Header1.SetCaption ("User Create");
				}
				else
					Response.Redirect("../Common/NotAllowed.aspx");
			}
		}
		#endregion
	
		#region EventHandlers
		/// <summary>
		/// btnOk Event Handler
		/// </summary>
		private void btnOk_Click(object sender, System.EventArgs e)
		{
			// Check license
			bool error = false;
			// These defaults stand if the property query returns no row: LicenseType stays 0 and
			// the trial path below is taken.
			int LicenseType = 0;
			int NumberOfLicenses = 0;
			string FirstName = "";
			string LastName = "";
			string CompanyName = "";
			string LicenseKey = "";
				
			// open connection to database and check license
			SqlConnection conn = Utility.GetSqlConnection();
			try
			{
				conn.Open();

				SqlCommand cmd = conn.CreateCommand();
				cmd.CommandType = CommandType.Text;
				cmd.CommandText = "select cast (dbo.fn_scGetAppProperty( 'License', 'LicenseType' ) as int) as LicenseType," +
					"cast (dbo.fn_scGetAppProperty( 'License', 'NumberOfLicenses' ) as int) as NumberOfLicenses," +
					"cast (dbo.fn_scGetAppProperty( 'License', 'FirstName' ) as nvarchar(16)) as FirstName," +
					"cast (dbo.fn_scGetAppProperty( 'License', 'LastName' ) as nvarchar(16)) as LastName," +
					"cast (dbo.fn_scGetAppProperty( 'License', 'CompanyName' ) as nvarchar(32)) as CompanyName," +
					"cast (dbo.fn_scGetAppProperty( 'License', 'LicenseKey' ) as varchar(172)) as LicenseKey";

				SqlDataReader dataReader = cmd.ExecuteReader();
				try
				{
					// The names are upper-cased before they are packed into the signed block
					// below, whatever case the database stores them in.
					if (dataReader.Read())
					{
						LicenseType = (int)dataReader["LicenseType"];
						NumberOfLicenses = (int)dataReader["NumberOfLicenses"];
						FirstName = ((string)dataReader["FirstName"]).ToUpper();
						LastName = ((string)dataReader["LastName"]).ToUpper();
						CompanyName = ((string)dataReader["CompanyName"]).ToUpper();
						LicenseKey = (string)dataReader["LicenseKey"];
					}
				}
				finally
				{
					dataReader.Close();
				}

				// Type 0 sets error to true with no signature check, so the license-page redirect
				// below is skipped for it.
				if (LicenseType == 0)		// Trial mode
					error = true;
				else
				{
					// The 69-character block is laid out as: position 0 the type flag ('1' for
					// type 1, otherwise '0'), 1 to 4 the license count, 5 to 20 the first name, 21
					// to 36 the last name, 37 to 68 the company name; each field is cut to its
					// width or padded with spaces.
					char[] licenseSignature = new char[69];
					// The low byte comes first, each as a two-wide hex field padded on the left
					// with a space; for example 300 is 0x012C, giving "2C" then " 1", so sn is "2C
					// 1".
					string sn = string.Format("{0,2:X}{1,2:X}", 
						NumberOfLicenses & 0xff, 
						(NumberOfLicenses >> 8) & 0xff);

					int i;
					licenseSignature[0] = LicenseType == 1 ? '1' : '0';

					for (i = 0; i < 4; i++)
						licenseSignature[1 + i] = i < sn.Length ? sn[i] : ' ';
					for (i = 0; i < 16; i++)
						licenseSignature[5 + i] = i < FirstName.Length ? FirstName[i] : ' ';
					for (i = 0; i < 16; i++)
						licenseSignature[21 + i] = i < LastName.Length ? LastName[i] : ' ';
					for (i = 0; i < 32; i++)
						licenseSignature[37 + i] = i < CompanyName.Length ? CompanyName[i] : ' ';

					// VerifyData hashes the ASCII bytes of the block with MD5 and checks the
					// result against the base64-decoded LicenseKey using this public key; text
					// that is not valid base64 makes FromBase64String throw, which reaches the
					// catch below.
					RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
 
					// Import key
					rsa.FromXmlString("<RSAKeyValue><Modulus>s043XRZP9O8QL0p89sq0hrWl+FDuaRoTR79ZqhIycnVnvTQacNPCktejX4EQ0WOuRolyOpbHcAY6jgzTbOiOFAnfR5lCzZAuLM7IUQsPc/DdofvBvBk49gmu0mFEkwO3z2O6UDYvtr+MnFUKompqP9W40jC94r0EAvl/9i4Fjf8=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>");
          
					// Verify signature
					error = rsa.VerifyData(
						System.Text.Encoding.ASCII.GetBytes(licenseSignature),
						(new MD5CryptoServiceProvider()),
						System.Convert.FromBase64String(LicenseKey));
        
				}

				// At this point error holds the outcome of VerifyData (true when the signature
				// matches), so the license page is shown when verification returns false.
				if (!error)		// License corrupted
					Response.Redirect("~/Authentication/Common/License.aspx");

				// Check maximum users reached
				cmd = conn.CreateCommand();
				cmd.CommandType = CommandType.Text;
				// One batch first deletes ctActiveUsers rows older than the cutoff and then counts
				// ctActiveUsers for types 0 and 1 or vw_ctUser for other types; ExecuteScalar
				// returns that count because the delete yields no result set.
				cmd.CommandText = string.Format("delete from ctActiveUsers where TimeStamp < @TimeStamp; select count(*) from {0}",
					LicenseType == 0 || LicenseType == 1 ? "ctActiveUsers" : "vw_ctUser");
				// The ExpiryTime setting is in minutes and is negated by prefixing "-"; for
				// example "20" becomes Double.Parse("-20"), a cutoff 20 minutes before now. A
				// missing or non-numeric setting throws and ends in the catch below.
				cmd.Parameters.Add("@TimeStamp",
					DateTime.Now.AddMinutes(Double.Parse("-" + System.Configuration.ConfigurationSettings.AppSettings["ExpiryTime"])));

				int numUsers = (int) cmd.ExecuteScalar();

				if (numUsers > NumberOfLicenses)	// License corrupted
					Response.Redirect("~/Authentication/Common/License.aspx");

				// && binds tighter than ||: a trial stops once the count is 1, and type 2 stops
				// when the count equals the licensed number, e.g. 10 users with 10 licenses stops
				// while 9 goes on. Returning here skips the insert.
				if (LicenseType == 0 && numUsers == 1 || LicenseType == 2 && numUsers == NumberOfLicenses)
				{
					lblError.Text = "Maximum number of users reached. You can't add more users.";
					lblError.Visible = true;
					return;
				}
			}
			catch (Exception ex)
			{
				// This catch shows the message but does not return, so execution carries on to the
				// insert below.
				lblError.Text = ex.Message;
				lblError.Visible = true;
			}
			finally
			{
				conn.Close();
			}
		

			// add user to database
			SqlConnection sqlConn = new SqlConnection(ConfigurationSettings.AppSettings["ConnectionString"]);
			try
			{
				sqlConn.Open();
				SqlCommand sqlComm = new SqlCommand();
				sqlComm.Connection = sqlConn;
				sqlComm.CommandType = CommandType.StoredProcedure;
				sqlComm.CommandText = "sp_ctUserInsert";
				sqlComm.Parameters.Add("@Username",txbUsername.Text);
				// The password is trimmed and then stored only as the MD5 hex hash from
				// FormsAuthentication, so surrounding spaces typed by the user are not part of it.
				sqlComm.Parameters.Add("@Password",FormsAuthentication.HashPasswordForStoringInConfigFile(txbPassword1.Text.Trim(), "MD5"));
				sqlComm.Parameters.Add("@FirstName",txbFirstname.Text);
				sqlComm.Parameters.Add("@LastName",txbLastname.Text);
				sqlComm.Parameters.Add("@Title",txbTitle.Text);
				sqlComm.Parameters.Add("@TimeZone",ddlTimeZone.SelectedValue);
				sqlComm.Parameters.Add("@IPAddress",txbIPAddress.Text);
				sqlComm.Parameters.Add("@Email",txbEmail.Text);
				sqlComm.Parameters.Add("@SendCredentials",chkSendCredentials.Checked);
				// After execution this parameter holds the procedure's return value; 0 is taken to
				// mean the username already exists.
				sqlComm.Parameters.Add(new SqlParameter("@RETURN_VALUE", SqlDbType.Int, 4,ParameterDirection.ReturnValue,false,0,0,"",DataRowVersion.Current,null) );
				// @Expires is sent only when the box is checked. Reading Date throws for a day
				// that does not exist in the chosen month, such as 31 February, and the message
				// appears here prefixed by the text in the catch.
				if (chkExpires.Checked == true)
				{
					sqlComm.Parameters.Add("@Expires",DateTimeSelector1.Date);
				}

				sqlComm.ExecuteNonQuery();
				if ( (int) sqlComm.Parameters["@RETURN_VALUE"].Value == 0) 
				{
					throw new Exception("This username is already taken. Try different one.");
				}
				// Reached only when the insert returned a nonzero value.
				NavigateBack();
			}
			catch (Exception ex)
			{
				lblError.Text = "Unexpected error occurred. Details: " + ex.Message;
				lblError.Visible = true;
				return;
			}
			finally
			{
				sqlConn.Close();
			}
		}

		/// <summary>
		/// btnCancel Event Handler
		/// </summary>
		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			NavigateBack();	
		}

		/// <summary>
		/// chkExpires CheckedChanged Event Handler
		/// </summary>
		private void chkExpires_CheckedChanged(object sender, System.EventArgs e)
		{
			// Runs on the postback raised by the checkbox and keeps the selector's Enabled state
			// matching it.
			if (chkExpires.Checked == true) DateTimeSelector1.Enabled = true;
			else DateTimeSelector1.Enabled = false;
		}
		#endregion
	}
}
