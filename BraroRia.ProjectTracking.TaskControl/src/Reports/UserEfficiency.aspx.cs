/*
 * Report page for user efficiency over a date range, either for one user or for all users. On the
 * first request the two date selectors are set to today and the user drop-down is filled; a
 * PreRender handler then adds an "<All>" entry. Generate first runs a license check: it reads the
 * license properties and verifies an RSA signature over fixed-width fields. It then counts users
 * against the licensed number and redirects to the license page on failure. After that it binds
 * the grid, whose DataBinding handler fills the typed dataset from sp_tmReportUserEfficiency.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using BraroRia.ProjectTracking.Common;
using BraroRia.ProjectTracking.TaskControl.ds;

namespace BraroRia.ProjectTracking.TaskControl.Reports
{
	/// <summary>
	/// Summary description for UserEfficiency.
	/// </summary>
	public class UserEfficiency : PageBase
	{		
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.WebControls.Label Label2;
		protected System.Web.UI.WebControls.Button btnGenerate;
		protected System.Web.UI.WebControls.Button btnCancel;
		protected BraroRia.ProjectTracking.TaskControl.ds.dsReportUserEfficiency dsReportUserEfficiency1;
		protected System.Web.UI.WebControls.DataGrid dgUserEfficiency;
		protected System.Web.UI.WebControls.Label Label3;
		protected System.Web.UI.WebControls.DropDownList ddlUsers;
		protected System.Web.UI.WebControls.Label lblError;
		protected BraroRia.ProjectTracking.TaskControl.Templates.DateTimeSelector dtsFrom;
		protected BraroRia.ProjectTracking.TaskControl.Templates.DateTimeSelector dtsTo;

		protected override string GetPageName()
		{
			return "User Efficiency Report";
		}

		protected override string GetUserRightForAccess()
		{
			return "UserEfficiencyReport";
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			if (!IsPostBack)
			{
				// Both ends default to the current date and time, but only on the first request;
				// on later requests the selectors keep their posted values.
				dtsFrom.Date = DateTime.Now;
				dtsTo.Date = DateTime.Now;
				// This raises ddlUsers_DataBinding, which sets DataSource before the items are
				// built.
				ddlUsers.DataBind();
			}
		}

		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit( e );
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.dsReportUserEfficiency1 = new BraroRia.ProjectTracking.TaskControl.ds.dsReportUserEfficiency();
			((System.ComponentModel.ISupportInitialize)(this.dsReportUserEfficiency1)).BeginInit();
			this.ddlUsers.DataBinding += new System.EventHandler(this.ddlUsers_DataBinding);
			this.ddlUsers.PreRender += new System.EventHandler(this.ddlUsers_PreRender);
			this.btnGenerate.Click += new System.EventHandler(this.btnGenerate_Click);
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			this.dgUserEfficiency.DataBinding += new System.EventHandler(this.dgUserEfficiency_DataBinding);
			// 
			// dsReportUserEfficiency1
			// 
			this.dsReportUserEfficiency1.DataSetName = "dsReportUserEfficiency";
			this.dsReportUserEfficiency1.Locale = new System.Globalization.CultureInfo("en-US");
			this.Load += new System.EventHandler(this.Page_Load);
			((System.ComponentModel.ISupportInitialize)(this.dsReportUserEfficiency1)).EndInit();

		}

		/// <summary>
		/// The handler runs inside DataBind before the items are created, so setting DataSource and
		/// the field names here is still in time.
		/// </summary>
		private void ddlUsers_DataBinding(object sender, EventArgs e)
		{
			SqlCommand sqlSelectCommand1;
			SqlDataAdapter sqlDataAdapter1;
			sqlSelectCommand1 = Utility.GetSqlConnection().CreateCommand();
			sqlSelectCommand1.CommandType = CommandType.StoredProcedure;
			sqlSelectCommand1.CommandText = "sp_tmGetUsersProjectsUser";
			sqlSelectCommand1.Parameters.Add("@UserId", BraroRia.ProjectTrackingState.User.UserId);

			sqlDataAdapter1 = new SqlDataAdapter(sqlSelectCommand1);
			DataTable dt = new DataTable();
			sqlDataAdapter1.Fill(dt);
			this.ddlUsers.DataSource = dt;
			this.ddlUsers.DataValueField = "UserId";
			this.ddlUsers.DataTextField = "UserName";
		}

		private void ddlUsers_PreRender(object sender, EventArgs e)
		{
			if(!IsPostBack)
			{				
				// This runs only on the first request because view state keeps the inserted item
				// across postbacks, and inserting it again would add a duplicate "<All>" entry.
				ddlUsers.Items.Insert(0, new ListItem("<All>", "-1"));
				ddlUsers.SelectedValue = "-1";
			}
		}

		private void dgUserEfficiency_DataBinding(object sender, EventArgs e)
		{						
			SqlDataAdapter daUser = new SqlDataAdapter("sp_tmReportUserEfficiency", Utility.GetSqlConnection());
			// This maps the adapter's default result name "Table" to the typed table named after
			// the procedure, so that Fill(dataset) loads that table.
			daUser.TableMappings.Add("Table","sp_tmReportUserEfficiency");
			daUser.SelectCommand.CommandType = CommandType.StoredProcedure;

			daUser.SelectCommand.Parameters.Add("@UserRequestedId", CurrentUser.UserId);
			
			// "<All>" (-1) or no selection sends NULL, and any other value is parsed as the user
			// id; the (object) cast lets both branches of the conditional share a type.
			daUser.SelectCommand.Parameters.Add("@UserId", ddlUsers.SelectedValue == "-1" || ddlUsers.SelectedIndex == -1 ? System.DBNull.Value : (object)int.Parse(ddlUsers.SelectedValue));

			// A disabled selector sends NULL in place of a date for that end of the range.
			daUser.SelectCommand.Parameters.Add("@FromDate", dtsFrom.Enabled ? (object) dtsFrom.Date : System.DBNull.Value);
			daUser.SelectCommand.Parameters.Add("@ToDate", dtsTo.Enabled ? (object) dtsTo.Date : System.DBNull.Value);

            // Fill opens the connection itself when it is closed and closes it again afterwards.
            daUser.Fill(dsReportUserEfficiency1);             

		}

		private void btnGenerate_Click(object sender, System.EventArgs e)
		{
			// BEGIN Licensing Check			         
 
            bool licenseCheck = false;
            // These defaults are used when the license query returns no row.
            int licenseType = 0;
            int numberOfLicenses = 0;
            int numberOfActiveUsers = 0;
            string firstName = "";
            string lastName = "";
            string companyName = "";
            string licenseKey = "";

			SqlConnection sqlConnection1 = Utility.GetSqlConnection();

            try
            {
                sqlConnection1.Open();

                SqlCommand sqlCommand1 = sqlConnection1.CreateCommand();

                sqlCommand1.CommandType = System.Data.CommandType.Text;
                // A single row of six application properties from the License group, each cast to
                // the type and width used below.
                sqlCommand1.CommandText = "select cast (dbo.fn_scGetAppProperty( 'License', 'LicenseType' ) as int) as LicenseType,cast (dbo.fn_scGetAppProperty( 'License', 'NumberOfLicenses' ) as int) as NumberOfLicenses,cast (dbo.fn_scGetAppProperty( 'License', 'FirstName' ) as nvarchar(16)) as FirstName,cast (dbo.fn_scGetAppProperty( 'License', 'LastName' ) as nvarchar(16)) as LastName,cast (dbo.fn_scGetAppProperty( 'License', 'CompanyName' ) as nvarchar(32)) as CompanyName,cast (dbo.fn_scGetAppProperty( 'License', 'LicenseKey' ) as varchar(172)) as LicenseKey";

                SqlDataReader sqlReader1 = sqlCommand1.ExecuteReader();

                try
                {
                    if (sqlReader1.Read())
                    {
                        licenseType = (int)sqlReader1["LicenseType"];
                        numberOfLicenses = (int)sqlReader1["NumberOfLicenses"];
                        // The names are upper-cased here, so the signed data is built from
                        // upper-case text.
                        firstName = ((string)sqlReader1["FirstName"]).ToUpper();
                        lastName = ((string)sqlReader1["LastName"]).ToUpper();
                        companyName = ((string)sqlReader1["CompanyName"]).ToUpper();
                        licenseKey = (string)sqlReader1["LicenseKey"];
                    }

                }
                finally
                {
                    // close the reader, so it can be used again.
                    sqlReader1.Close();
                }

                // License type 0 needs no signature; the other types are checked against the RSA
                // key below.
                if (licenseType == 0)
                {
                    licenseCheck = true;
                }
                else
                {   
                    // The 69 characters are 1 for the type flag, 4 for the license count, 16 for
                    // the first name, 16 for the last name and 32 for the company name.
                    char[] dataPlain = new char[69];

                    // Low byte first, then high byte, each in hex padded to width 2 with spaces:
                    // 10 gives " A 0", and 300 (0x12C) gives "2C 1".
                    string numberOfLicensesStr = string.Format("{0,2:X}{1,2:X}", numberOfLicenses & 0x00FF, (numberOfLicenses >> 8) & 0x00FF);

                    //Build Data-signing Key
                    int i = 0;
                    // Position 0 is '1' only for license type 1; every other type is signed with
                    // '0'.
                    dataPlain[i++] = licenseType == 1 ? '1' : '0';

                    //Initialize vraiable to properly empty spaces in string
                    for ( i = 0; i < 4; i++ )
                    {
                        // Each field is copied into its fixed slot and padded with spaces, and
                        // longer text is cut to the slot width.
                        dataPlain[1 + i] = i < numberOfLicensesStr.Length ? numberOfLicensesStr[i] : ' ';
                    }

                    for ( i = 0; i < 16; i++ )
                    {
                        dataPlain[5 + i] = i < firstName.Length ? firstName[i] : ' ';
                    }

                    for ( i = 0; i < 16; i++ )
                    {
                        dataPlain[21 + i] = i < lastName.Length ? lastName[i] : ' ';
                    }

                    for ( i = 0; i < 32; i++ )
                    {
                        dataPlain[37 + i] = i < companyName.Length ? companyName[i] : ' ';
                    }

                    // Verify key against signed Data.
                    System.Security.Cryptography.RSACryptoServiceProvider RSA = new System.Security.Cryptography.RSACryptoServiceProvider();

                    // Only a public key is loaded, so this object can verify a signature but not
                    // make one.
                    RSA.FromXmlString("<RSAKeyValue><Modulus>s043XRZP9O8QL0p89sq0hrWl+FDuaRoTR79ZqhIycnVnvTQacNPCktejX4EQ0WOuRolyOpbHcAY6jgzTbOiOFAnfR5lCzZAuLM7IUQsPc/DdofvBvBk49gmu0mFEkwO3z2O6UDYvtr+MnFUKompqP9W40jC94r0EAvl/9i4Fjf8=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>");

                    // VerifyData hashes the ASCII bytes of the 69 characters with MD5 and checks
                    // the hash against the Base64-decoded license key.
                    licenseCheck = RSA.VerifyData( System.Text.Encoding.ASCII.GetBytes( dataPlain ), new System.Security.Cryptography.MD5CryptoServiceProvider(), System.Convert.FromBase64String( licenseKey ) );
                }

                if ( licenseCheck == false )
                {
                    // Response.Redirect ends the request by throwing ThreadAbortException; the
                    // catch below sees it, but the runtime raises it again, so the grid is not
                    // bound.
                    Response.Redirect( "~/Authentication/Common/License.aspx" );
                }

                sqlCommand1 = sqlConnection1.CreateCommand();

                sqlCommand1.CommandType = System.Data.CommandType.Text;
                // Expired rows are deleted first, and then the count is taken in the same batch;
                // types 0 and 1 count ctActiveUsers, and all others count every row of vw_ctUser.
                sqlCommand1.CommandText = string.Format("delete from ctActiveUsers where TimeStamp < @ExpiryTime; select count(*) from {0}", licenseType == 0 || licenseType == 1 ? "ctActiveUsers" : "vw_ctUser" ); 
                // ExpiryTime is read as minutes and negated by the "-" prefix: "20" gives now
                // minus 20 minutes. A missing or already negative setting fails to parse.
                sqlCommand1.Parameters.Add("@ExpiryTime", DateTime.Now.AddMinutes( double.Parse( "-" + System.Configuration.ConfigurationSettings.AppSettings["ExpiryTime"]) ));

                numberOfActiveUsers = (int)sqlCommand1.ExecuteScalar();

                // With 5 licenses, 5 counted users pass and 6 redirect.
                if ( numberOfActiveUsers > numberOfLicenses )
                {
                    Response.Redirect("~/Authentication/Common/License.aspx");
                }
            }
            catch (Exception exc)
            {      
                lblError.Text = exc.Message;
            }
            finally
            {
                // The connection is closed on every path, including after a redirect.
                sqlConnection1.Close();
            }          
            // END Licensing Check
            
			dgUserEfficiency.DataBind();
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			//Go back, the way we came...
			NavigateBack();
		}
	}
}
