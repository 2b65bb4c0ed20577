/*
 * Runs the BehindSchedule variant of ReportTasks for projects picked in ProjectList, using a
 * single finish date that defaults to today. Generate checks the stored license first, verifying a
 * signed key and then the user count against the licensed number, and redirects to the license
 * page on failure. It then sets the report range from the radio choice and generates the report.
 * ShowProjects switches between the project picker row and its select button.
 */
namespace BraroRia.ProjectTracking.TaskControl.Reports
{
	using System;
	using System.Data;
	using System.Web.UI.WebControls;
	using System.Data.SqlClient;
	using System.Security.Cryptography;
	using System.Text ;
	using BraroRia.Authentication;
	
	/// <summary>
	///		Summary description for BehindSchedule.
	/// </summary>
	public class BehindSchedule : PageBase
	{
		protected System.Web.UI.WebControls.Label lblError;
		protected System.Web.UI.WebControls.Button btnGenerate;
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.WebControls.Button btnCancel;
		protected System.Web.UI.WebControls.DropDownList ddlProject;
		protected System.Web.UI.WebControls.Label Label2;
		protected System.Web.UI.WebControls.RadioButtonList RadioButtonList1;
		protected System.Web.UI.WebControls.Button btnSelectProjects;
		protected System.Web.UI.HtmlControls.HtmlTableRow trProject;
		protected BraroRia.ProjectTracking.TaskControl.Reports.ReportTasks ReportTasks1;
		protected BraroRia.ProjectTracking.TaskControl.Reports.ProjectList ProjectList1;
		protected BraroRia.ProjectTracking.TaskControl.Templates.DateTimeSelector FinishTo;
		

		protected override string GetUserRightForAccess()
		{
			return "BehindScheduleReport";
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Defaults are set only on the first load, so postbacks keep the user's date. The
			// right name reaches ProjectList before the control's own Load queries projects.
			if ( !IsPostBack )
			{
				FinishTo.Date = DateTime.Today;
				ProjectList1.RightName = GetUserRightForAccess();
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
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.btnSelectProjects.Click += new System.EventHandler(this.btnSelectProjects_Click);
			this.btnGenerate.Click += new System.EventHandler(this.btnGenerate_Click);
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion


		protected override string GetPageName()
		{
			return "Tasks Behind Schedule Report";
		}

		private void btnGenerate_Click(object sender, System.EventArgs e)
		{
			// These defaults stand if the license query returns no row: type 0 passes the key
			// check, and a license count of 0 fails any nonzero user count.
			bool Valid = false ;
			int  LicenseType = 0 ;
			int  NumberOfLicenses = 0 ;
			int  NumberOfRegisteredUsers = 0 ;
			string FirstName = "" ;
			string LastName = "" ; 
			string CompanyName = "" ;
			string LicenseKey = "" ;
			//
			// Checking License.
			//
			SqlConnection cn = Utility.GetSqlConnection();
			try
			{
				cn.Open();
				//
				// Getting license attributes from the database.
				//
				SqlCommand cmd1 = cn.CreateCommand();
				cmd1.CommandType = CommandType.Text;
				// One row holds all six license properties; the name casts match the 16, 16 and 32
				// character slots below.
				cmd1.CommandText = @"select cast (dbo.fn_scGetAppProperty( 'License', 'LicenseType' ) as int) as LicenseType,"
					+ @"cast (dbo.fn_scGetAppProperty( 'License', 'NumberOfLicenses' ) as int) as NumberOfLicenses,"
					+ @"cast (dbo.fn_scGetAppProperty( 'License', 'FirstName' ) as nvarchar(16)) as FirstName,"
					+ @"cast (dbo.fn_scGetAppProperty( 'License', 'LastName' ) as nvarchar(16)) as LastName,"
					+ @"cast (dbo.fn_scGetAppProperty( 'License', 'CompanyName' ) as nvarchar(32)) as CompanyName,"
					+ @"cast (dbo.fn_scGetAppProperty( 'License', 'LicenseKey' ) as varchar(172)) as LicenseKey";
				SqlDataReader dr = cmd1.ExecuteReader();
				try
				{
					if (dr.Read())
					{
						LicenseType = (int) dr["LicenseType"] ;
						NumberOfLicenses = (int) dr["NumberOfLicenses"] ;
						FirstName = ((string) dr["FirstName"]).ToUpper() ;
						LastName = ((string) dr["LastName"]).ToUpper() ; 
						CompanyName = ((string) dr["CompanyName"]).ToUpper() ;
						LicenseKey = (string) dr["LicenseKey"] ;
					}
				}
				finally
				{
					dr.Close() ;
				}
				//
				// License type 0 needs no key check.
				//
				if (LicenseType == 0)
				{
					Valid = true;   
				}
				else
				{
					//
					// Preparing license information.
					//
					char[] plain_key = new char[ 1 + 4 + 16 + 16 + 32 ] ;
					// The 69 signed characters are a type flag, four count characters, then 16
					// first-name, 16 last-name and 32 company characters, padded with spaces or
					// cut. The count is written low byte then high byte, each as hex right-aligned
					// in two places, so 300 (0x12C) gives "2C 1".
					string stemp = string.Format( "{0,2:X}{1,2:X}", 
						NumberOfLicenses & 0xFF,
						( NumberOfLicenses >> 8 ) & 0xFF );
					int i ;
					//
					// Filling in the license type attribute.
					//
					i = 0;
					// Type 1 gives '1'; every other nonzero type gives '0'.
					plain_key[i++] = (LicenseType==1) ? '1' : '0' ;
					//
					// Filling in the number of licence attribute.
					//
					i = 0;
					while (i<4)
					{
						plain_key[1+i] = i<stemp.Length? stemp[i] : ' ';
						i++; 
					}
					//
					// Filling in the first name attribute.
					//
					i = 0;
					while (i<16)
					{
						plain_key[1+4+i] = i<FirstName.Length? FirstName[i] : ' ';
						i++; 
					}
					//
					// Filling in the last name attribute.
					//
					i = 0;
					while (i<16)
					{
						plain_key[1+4+16+i] = i<LastName.Length? LastName[i] : ' ';
						i++; 
					}
					//
					// Filling in the company name attribute.
					//
					i = 0;
					while (i<32)
					{
						plain_key[1+4+16+16+i] = i<CompanyName.Length? CompanyName[i] : ' ';
						i++; 
					}
					//
					// Verifying the license key signature.
					//
					RSACryptoServiceProvider RSA = new RSACryptoServiceProvider() ;
					RSA.FromXmlString("<RSAKeyValue>" +
						"<Modulus>s043XRZP9O8QL0p89sq0hrWl+FDuaRoTR79ZqhIycnVnvTQacNPCktejX4EQ0WOuRolyOpbHcAY6jgzTbOiOFAnfR5lCzZAuLM7IUQsPc/DdofvBvBk49gmu0mFEkwO3z2O6UDYvtr+MnFUKompqP9W40jC94r0EAvl/9i4Fjf8=</Modulus>" +
						"<Exponent>AQAB</Exponent>" +
						"</RSAKeyValue>");
					// The MD5 hash of the ASCII bytes is checked against the base64-decoded
					// signature using the public key loaded above; bad base64 throws into the
					// catch.
					Valid = RSA.VerifyData( System.Text.Encoding.ASCII.GetBytes( plain_key ) ,
						new MD5CryptoServiceProvider(),
						Convert.FromBase64String( LicenseKey ) );
				}
				//
				// If license is not valid redirecting to the license page.
				//
				if (!Valid)
				{
					Response.Redirect( "~/Authentication/Common/License.aspx" );
				}
				//
				// Checking the total license.
				//
				cmd1 = cn.CreateCommand();
				cmd1.CommandType = CommandType.Text;
				// Stale ctActiveUsers rows are deleted before counting. Types 0 and 1 count active
				// users, and other types count vw_ctUser rows.
				cmd1.CommandText = 
					"delete from ctActiveUsers where TimeStamp < @TimeStamp; "+
					"select count(*) from " +
					( (LicenseType==0 || LicenseType==1)? "ctActiveUsers" : "vw_ctUser" );
				// ExpiryTime is in minutes: "30" is parsed as -30, so the cutoff is 30 minutes
				// before now. A missing setting leaves just "-", which makes the parse throw.
				cmd1.Parameters.Add( "@TimeStamp", DateTime.Now.AddMinutes( double.Parse("-" + System.Configuration.ConfigurationSettings.AppSettings["ExpiryTime"])) );
				NumberOfRegisteredUsers = (int) cmd1.ExecuteScalar() ;
				//
				// Checking total license.
				//
				if ( NumberOfRegisteredUsers > NumberOfLicenses)
				{
					// Only a count above the licensed number lands here; equal counts pass.
					Response.Redirect( "~/Authentication/Common/License.aspx" );
				}
			}
			catch (Exception exc)
			{
				// Exceptions from the license steps leave their message in lblError, and the
				// method goes on to the project check.
				lblError.Text = exc.Message;
			}
			finally
			{
				cn.Close();
			}

			
			if (ProjectList1.SelectedProjects.Length > 0)
			{
				ShowProjects(false);
				ReportTasks1.Type = ReportType.BehindSchedule;
				ReportTasks1.ProjectList = ProjectList1.SelectedProjects; 
				
				//
				// Checks if user selected the Behind Schedule Tasks radio button; 
				// if so, this date is not included in the query.
				//
				if (RadioButtonList1.SelectedValue == "0")
				{
					// Value "0" sets a start of 1800-01-01, earlier than any real date, so only
					// the end date limits the range. Otherwise the range is the single FinishTo
					// day.
					ReportTasks1.DateFrom = (new DateTime (1800,1,1));
				}
				else
				{
					ReportTasks1.DateFrom = FinishTo.Date;
				}

				// 23:59:59 is added so the whole end day is included.
				ReportTasks1.DateTo = FinishTo.Date.Add(new TimeSpan(0,23,59,59,0));
				ReportTasks1.Generate();
			}
			else
			{
				lblError.Text = "At least one project must be selected.";
				lblError.Visible = true ;
			}
		}
		

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			NavigateBack();
		}

		private void btnSelectProjects_Click(object sender, System.EventArgs e)
		{
			ShowProjects(true);
		}

		private void ShowProjects(bool visibility)
		{
			trProject.Visible = visibility;
			btnSelectProjects.Visible = !visibility;
		}	
	}
}
