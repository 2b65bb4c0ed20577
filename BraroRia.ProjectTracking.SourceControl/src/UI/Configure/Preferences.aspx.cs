/*
 * Edits the preferences kept on the SourceControl object: whether deleted files are shown, and the
 * diff tool and its parameters. The first request copies the stored values into the controls
 * through the DataBind override. OK first runs a license check against the database and redirects
 * to the license page if the check fails or too many users are active. Only after both checks pass
 * does it write the controls back and navigate back.
 */
namespace BraroRia.ProjectTracking.SourceControl.UI.Configure
{
	using System;
	using System.Data;
	using System.Data.SqlClient;
	using System.Security.Cryptography;
	using System.Text;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	public class Preferences : BraroRia.ProjectTracking.SourceControl.Templates.scPage
	{
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.WebControls.Label Label2;
		protected System.Web.UI.WebControls.Button btnOk;
		protected System.Web.UI.WebControls.Button btnCancel;
		protected System.Web.UI.WebControls.CheckBox chkShowDeletedFiles;
		protected System.Web.UI.WebControls.Label Label3;
		protected System.Web.UI.WebControls.TextBox tbDiffTool;
		protected System.Web.UI.HtmlControls.HtmlForm frmPreferences;
		protected System.Web.UI.WebControls.Label Label5;
		protected System.Web.UI.WebControls.TextBox tbDiffToolParams;
		protected System.Web.UI.WebControls.Label Label4;

		protected override string GetPageName()
		{
			return "Configure Preferences";
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			if (!IsPostBack)
			{
				DataBind();
			}
		}

		protected override void OnInit(EventArgs e)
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
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}

		private void btnOk_Click(object sender, System.EventArgs e)
		{
			bool licensed = false;
			int licenseType = 0;
			int numberOfLicenses = 0;
			int activeUsers = 0;
			string firstName = "";
			string lastName = "";
			string companyName = "";
			string licenseKey = "";

			SqlConnection conn = Utility.GetSqlConnection();
			try
			{
				conn.Open();
				SqlCommand cmd = conn.CreateCommand();
				cmd.CommandType = CommandType.Text;
				// Each license property comes from fn_scGetAppProperty and is cast, so type and
				// count arrive as ints and the names and key as strings of at most 16, 16, 32 and
				// 172 characters.
				cmd.CommandText = "select cast (dbo.fn_scGetAppProperty( 'License', 'LicenseType' ) as int) as LicenseType,cast (dbo.fn_scGetAppProperty( 'License', 'NumberOfLicenses' ) as int) as NumberOfLicenses,cast (dbo.fn_scGetAppProperty( 'License', 'FirstName' ) as nvarchar(16)) as FirstName,cast (dbo.fn_scGetAppProperty( 'License', 'LastName' ) as nvarchar(16)) as LastName,cast (dbo.fn_scGetAppProperty( 'License', 'CompanyName' ) as nvarchar(32)) as CompanyName,cast (dbo.fn_scGetAppProperty( 'License', 'LicenseKey' ) as varchar(172)) as LicenseKey";
				SqlDataReader reader = cmd.ExecuteReader();
				try
				{
					if (reader.Read())
					{
						licenseType = (int)reader["LicenseType"];
						numberOfLicenses = (int)reader["NumberOfLicenses"];
						firstName = ((string)reader["FirstName"]).ToUpper();
						lastName = ((string)reader["LastName"]).ToUpper();
						companyName = ((string)reader["CompanyName"]).ToUpper();
						licenseKey = (string)reader["LicenseKey"];
					}
				}
				finally
				{
					reader.Close();
				}

				// Type 0 needs no signature.
				if (licenseType == 0)
				{
					licensed = true;
				}
				else
				{
					// build the signed license data block
					char[] data = new char[69];
					// The count is written as two hex bytes, low byte first, each right-aligned in
					// two characters; 300 (0x12C) gives "2C" then " 1", so "2C 1".
					string licenses = string.Format("{0,2:X}{1,2:X}", numberOfLicenses & 0xFF, (numberOfLicenses >> 8) & 0xFF);
					// Layout of the 69 characters: index 0 is the type flag ('1' for type 1, else
					// '0'), 1-4 the count, 5-20 the first name, 21-36 the last name and 37-68 the
					// company; longer values are cut and shorter ones padded with spaces.
					data[0] = licenseType == 1 ? '1' : '0';
					for (int i = 0; i < 4; i++)
						data[1 + i] = i < licenses.Length ? licenses[i] : ' ';
					for (int i = 0; i < 16; i++)
						data[5 + i] = i < firstName.Length ? firstName[i] : ' ';
					for (int i = 0; i < 16; i++)
						data[21 + i] = i < lastName.Length ? lastName[i] : ' ';
					for (int i = 0; i < 32; i++)
						data[37 + i] = i < companyName.Length ? companyName[i] : ' ';

					RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
					rsa.FromXmlString("<RSAKeyValue><Modulus>s043XRZP9O8QL0p89sq0hrWl+FDuaRoTR79ZqhIycnVnvTQacNPCktejX4EQ0WOuRolyOpbHcAY6jgzTbOiOFAnfR5lCzZAuLM7IUQsPc/DdofvBvBk49gmu0mFEkwO3z2O6UDYvtr+MnFUKompqP9W40jC94r0EAvl/9i4Fjf8=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>");
					// The block's ASCII bytes are checked against the Base64-decoded key as an RSA
					// signature over an MD5 hash, using the public key loaded above.
					licensed = rsa.VerifyData(Encoding.ASCII.GetBytes(data), new MD5CryptoServiceProvider(), Convert.FromBase64String(licenseKey));
				}

				if (!licensed)
					Response.Redirect("~/Authentication/Common/License.aspx");

				cmd = conn.CreateCommand();
				cmd.CommandType = CommandType.Text;
				// Expired rows of ctActiveUsers are deleted first; types 0 and 1 then count the
				// rows left there, while other types count vw_ctUser.
				cmd.CommandText = string.Format("delete from ctActiveUsers where TimeStamp < @TimeStamp; select count(*) from {0}", (licenseType == 0 || licenseType == 1) ? "ctActiveUsers" : "vw_ctUser");
				// ExpiryTime is taken as minutes and negated by a leading minus sign, so "20" puts
				// the cutoff twenty minutes before now.
				cmd.Parameters.Add("@TimeStamp", SqlDbType.DateTime).Value = DateTime.Now.AddMinutes(double.Parse("-" + System.Configuration.ConfigurationSettings.AppSettings["ExpiryTime"]));
				activeUsers = (int)cmd.ExecuteScalar();
				if (activeUsers > numberOfLicenses)
					Response.Redirect("~/Authentication/Common/License.aspx");
			}
			finally
			{
				conn.Close();
			}

			// MainPageStyle is reset to 0 on every save.
			this.SourceControl.MainPageStyle = 0;
			this.SourceControl.ShowDeletedFiles = chkShowDeletedFiles.Checked;
			this.SourceControl.DiffTool = tbDiffTool.Text;
			this.SourceControl.DiffToolParams = tbDiffToolParams.Text;

			NavigateBack();
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			NavigateBack();
		}

		public override void DataBind()
		{
			chkShowDeletedFiles.Checked = this.SourceControl.ShowDeletedFiles;
			tbDiffTool.Text = this.SourceControl.DiffTool;
			tbDiffToolParams.Text = this.SourceControl.DiffToolParams;

			base.DataBind();
		}
	}
}
