/*
 * Creates a source-control subscription for the current user after checking the stored license. On
 * first load the page sets up the user overview control and binds data, which fills the host label
 * with the server's default alias. Changing the subscription type enables or disables the hour and
 * weekday lists. OK first checks the license and active-user count, then, if the validators pass,
 * inserts the subscription through a stored procedure and navigates back. Cancel only navigates
 * back.
 */
namespace BraroRia.ProjectTracking.SourceControl.UI.Subscription
{
	using System;
	using System.Data;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	/// <summary>
	/// Summary description for Create.
	/// </summary>
	public class Create : BraroRia.ProjectTracking.SourceControl.Templates.scPage
	{
		protected System.Web.UI.WebControls.Label Label3;
		protected System.Web.UI.WebControls.Label Label4;
		protected System.Web.UI.WebControls.Label Label5;
		protected System.Web.UI.WebControls.Label Label6;
		protected System.Web.UI.WebControls.Button btnOk;
		protected System.Web.UI.WebControls.Button btnCancel;
		protected System.Web.UI.WebControls.DropDownList ddlWeekday;
		protected System.Web.UI.WebControls.DropDownList ddlHour;
		protected System.Web.UI.WebControls.DropDownList ddlType;
		protected System.Web.UI.WebControls.TextBox txbChangesMax;
		protected System.Web.UI.WebControls.TextBox txbUrl;
		protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator1;
		protected System.Web.UI.WebControls.Label lblError;
		protected System.Web.UI.WebControls.TextBox txbDescription;
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator3;
		protected System.Web.UI.WebControls.Label lblHost;
		protected System.Web.UI.HtmlControls.HtmlForm frmUsers;
		protected System.Web.UI.WebControls.Label Label2;
		protected System.Web.UI.WebControls.RegularExpressionValidator RegularExpressionValidator1;
		protected BraroRia.Authentication.User.UserOverview UserOverview1;

		#region Web Form Designer generated code		
		private void Page_Load(object sender, System.EventArgs e)
		{
			// Runs only on the first request; on postbacks the controls keep their values from
			// view state, so resetting them here would discard user input.
			if (!IsPostBack)
			{
   			    // when posted back the controls values have to be saved
				UserOverview1.UserId = BraroRia.ProjectTrackingState.User.UserId;
				UserOverview1.ShowExpires = false;

				DataBind();
			}
		}

		/// <summary>
		/// OnDataBinding
		/// </summary>
		protected override void OnDataBinding(EventArgs e)
		{
			System.Data.SqlClient.SqlConnection conn = Utility.GetSqlConnection();
			try
			{
				conn.Open();

				System.Data.SqlClient.SqlCommand cmd = conn.CreateCommand();
				cmd.CommandType = System.Data.CommandType.Text;
				cmd.CommandText = "select dbo.fn_scGetAppProperty('Server', 'Application_Alias')";
				
				// The cast to string assumes the property row exists; a database NULL would throw
				// here, and nothing in this method catches it.
				lblHost.Text = "ProjectTracking host name, optional (default: "+ (string)(cmd.ExecuteScalar())+ "):" ;
			}
			finally
			{
				conn.Close();
			}
		}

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
			this.ddlType.SelectedIndexChanged += new System.EventHandler(this.ddlType_SelectedIndexChanged);
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			this.Load += new System.EventHandler(this.Page_Load);

		}

		#endregion

		private void ddlType_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			switch (ddlType.SelectedValue)
			{
				case "I":
					ddlHour.Enabled = false;
					ddlWeekday.Enabled = false;
					break;

				case "D":
					ddlHour.Enabled = true;
					ddlWeekday.Enabled = false;
					break;

				case "W":
					ddlHour.Enabled = true;
					ddlWeekday.Enabled = true;
					break;
			}
		}

		private void btnOk_Click(object sender, System.EventArgs e)
		{
			// get the license key
			bool	Valid = false;
			// These defaults remain if the license query returns no row, so LicenseType 0 and
			// Number 0 then drive the checks below.
			int		LicenseType = 0;
			int		Number = 0;
			int		NumberOfActive = 0;
			string	sFirstName = "";
			string	sLastName = "";
			string	sCompanyName = "";
			string	sKey = "";

			System.Data.SqlClient.SqlConnection conn = Utility.GetSqlConnection();
			System.Data.SqlClient.SqlCommand cmd;
			System.Data.SqlClient.SqlDataReader rdr;
			try
			{
				conn.Open();

				cmd = conn.CreateCommand();
				cmd.CommandType = System.Data.CommandType.Text;
				cmd.CommandText = "select cast (dbo.fn_scGetAppProperty( 'License', 'LicenseType' ) as int) as LicenseType," +
					"cast (dbo.fn_scGetAppProperty( 'License', 'NumberOfLicenses' ) as int) as NumberOfLicenses," +
					"cast (dbo.fn_scGetAppProperty( 'License', 'FirstName' ) as nvarchar(16)) as FirstName," +
					"cast (dbo.fn_scGetAppProperty( 'License', 'LastName' ) as nvarchar(16)) as LastName," +
					"cast (dbo.fn_scGetAppProperty( 'License', 'CompanyName' ) as nvarchar(32)) as CompanyName," +
					"cast (dbo.fn_scGetAppProperty( 'License', 'LicenseKey' ) as varchar(172)) as LicenseKey";
				rdr = cmd.ExecuteReader();
				try
				{
					if (rdr.Read())
					{
						LicenseType = (int)rdr["LicenseType"];
						Number = (int)rdr["NumberOfLicenses"];
						// Names are upper-cased before they go into the signed text, so the
						// signature check ignores case in the stored names.
						sFirstName = ((string)rdr["FirstName"]).ToUpper();
						sLastName = ((string)rdr["LastName"]).ToUpper();
						sCompanyName = ((string)rdr["CompanyName"]).ToUpper();
						sKey = (string)rdr["LicenseKey"];
					}
				}
				finally
				{
					rdr.Close();
				}

				// An enterprise license is accepted without any signature check; every other type
				// must verify against the stored key.
				if( LicenseType == (int)P4CClient.Core.LicenseType.eP4CEnterprise )
				{
					Valid = true;
				}
				else
				{
					// The signed text is 69 characters: 1 type flag, 4 count characters, 16 for
					// the first name, 16 for the last name and 32 for the company, each
					// right-padded with spaces or cut off.
					char[] plaintext = new char[69];

					// The count is written low byte first, each byte right-aligned in two hex
					// digits with a space pad, not zero. Example: Number 300 is 0x012C, giving
					// "2C" then " 1", so sNum is "2C 1".
					string sNum = string.Format( "{0,2:X}{1,2:X}", Number & 0xFF, ( Number >> 8 ) & 0xFF );

					int n = 0;
					// Only the standard type sets '1'; every other non-enterprise type sets '0'.
					plaintext[n++] = ( LicenseType == (int)P4CClient.Core.LicenseType.eP4CStandard ) ? '1' : '0';
					for( int i = 0; i < 4; ++i )
						plaintext[1+i] = ( i < sNum.Length ) ? sNum[i] : ' ';
					for( int i = 0; i < 16; ++i )
						plaintext[5+i] = (i < sFirstName.Length) ? sFirstName[i] : ' ';
					for( int i = 0; i < 16; ++i )
						plaintext[21+i] = (i < sLastName.Length) ? sLastName[i] : ' ';
					for( int i = 0; i < 32; ++i )
						plaintext[37+i] = (i < sCompanyName.Length) ? sCompanyName[i] : ' ';


					System.Security.Cryptography.RSACryptoServiceProvider RSA = new System.Security.Cryptography.RSACryptoServiceProvider();
					RSA.FromXmlString( @"<RSAKeyValue><Modulus>s043XRZP9O8QL0p89sq0hrWl+FDuaRoTR79ZqhIycnVnvTQacNPCktejX4EQ0WOuRolyOpbHcAY6jgzTbOiOFAnfR5lCzZAuLM7IUQsPc/DdofvBvBk49gmu0mFEkwO3z2O6UDYvtr+MnFUKompqP9W40jC94r0EAvl/9i4Fjf8=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>" );
					// Verifies the base64 LicenseKey as an RSA signature over the ASCII bytes of
					// the 69-character text, hashed with MD5. A key that is not valid base64
					// throws, and the catch below shows the message.
					Valid = RSA.VerifyData( System.Text.Encoding.ASCII.GetBytes( plaintext ), new System.Security.Cryptography.MD5CryptoServiceProvider(), System.Convert.FromBase64String( sKey ) );
				}

				if( !Valid )
				{
					Response.Redirect("~/Authentication/Common/License.aspx");
				}
				
				cmd = conn.CreateCommand();
				cmd.CommandType = System.Data.CommandType.Text;
				// Deletes active-user rows older than ExpiryTime minutes, then counts users.
				// Enterprise and standard licenses count the remaining active users; any other
				// type counts every row of vw_ctUser. Example: ExpiryTime "20" becomes "-20", so
				// rows stamped more than 20 minutes ago are removed.
				cmd.CommandText = string.Format( "delete from ctActiveUsers where TimeStamp < '{0}'; select count(*) from {1}",
					System.DateTime.Now.AddMinutes( double.Parse( "-" + System.Configuration.ConfigurationSettings.AppSettings["ExpiryTime"] ) ),
					P4CClient.Core.LicenseType.eP4CEnterprise == (P4CClient.Core.LicenseType)LicenseType || 
					P4CClient.Core.LicenseType.eP4CStandard == (P4CClient.Core.LicenseType)LicenseType ? "ctActiveUsers" : "vw_ctUser" );
				
				NumberOfActive = (int)cmd.ExecuteScalar();	

				// check the number
				if( NumberOfActive > Number )
				{
					Response.Redirect("~/Authentication/Common/License.aspx");
				}
			}
			catch ( System.Exception ex )
			{
				// Any failure in the license steps only sets the error text; execution still goes
				// on to the validator check and the insert.
				lblError.Text = ex.Message;
			}
			finally
			{
				conn.Close();
			}


			// The validators' check, also when the browser ran no script.
			if (!IsValid)
			{
				return;
			}

			System.Data.SqlClient.SqlConnection conn2 = Utility.GetSqlConnection();
			System.Data.SqlClient.SqlCommand cmd2;
			try
			{
				conn2.Open();
				cmd2 = new System.Data.SqlClient.SqlCommand();
				cmd2.Connection = conn2;
				cmd2.CommandType = System.Data.CommandType.StoredProcedure;
				cmd2.CommandText = "sp_scSubscriptionInsert";
				cmd2.Parameters.Add("@UserId", SourceControl.CurrentUser.UserId);
				cmd2.Parameters.Add("@Description", txbDescription.Text);
				cmd2.Parameters.Add("@Type", ddlType.SelectedValue);
				if (ddlWeekday.Enabled)
				{
					cmd2.Parameters.Add("@Weekday", ddlWeekday.SelectedValue);
				}
				if (ddlHour.Enabled)
				{
					cmd2.Parameters.Add("@Hour", ddlHour.SelectedValue);
				}
				cmd2.Parameters.Add("@ChangesMax", txbChangesMax.Text);

				int ChangesCount = 0;
				// A new subscription starts with zero counted changes.
				cmd2.Parameters.Add("@ChangesCount", ChangesCount);
				cmd2.Parameters.Add("@Url", txbUrl.Text);

				cmd2.ExecuteNonQuery();

				// complete the operation
				NavigateBack();
			}
			catch (Exception ex)
			{
				lblError.Text = "Unexpected error occurred. Details: " + ex.Message.ToString();
				lblError.Visible = true;
			}
			finally
			{
				conn2.Close();
			}
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			NavigateBack();
		}
	}
}
