/*
 * Collects files to add. Client script fills a hidden field with newline-separated file names and
 * posts back through a hidden server button. The handler runs the same license check as the
 * preferences page, appends the names to a list kept in ViewState and rebinds the grid. Rows can
 * be selected and removed, and Cancel navigates back.
 */
namespace BraroRia.ProjectTracking.SourceControl.UI.File
{
	using System;
	using System.Data;
	using System.Text;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Collections;
	using System.Data.SqlClient;
	using BraroRia.ProjectTracking.SourceControl.bu;
	using BraroRia.ProjectTracking.SourceControl;

	using System.Security.Cryptography;

	public class Add : BraroRia.ProjectTracking.SourceControl.Templates.scPage
	{
		protected System.Web.UI.HtmlControls.HtmlForm frmAddFile;
		protected System.Data.SqlClient.SqlConnection dbc;
		protected System.Web.UI.WebControls.Label lblError;
		protected System.Web.UI.WebControls.Literal lUserId;
		protected System.Web.UI.HtmlControls.HtmlInputHidden lblFilesToAdd;
		protected System.Web.UI.WebControls.Button btnCancel;
		protected System.Web.UI.HtmlControls.HtmlInputButton btnAdd;
		protected System.Web.UI.WebControls.Button btnAddSrv;
		protected System.Web.UI.WebControls.DataGrid dgFiles;
		protected System.Web.UI.WebControls.Button btnRemove;

		/// <summary>
		/// The list lives in ViewState so it survives postbacks; the getter stores an empty list on
		/// first use, so it never returns null.
		/// </summary>
		protected ArrayList Files
		{
			// store and retrieve list of files from ViewState
			get { 
				if (ViewState["Files"] == null)
					ViewState["Files"] = new ArrayList();
				return (ArrayList)ViewState["Files"]; 
			}
			set { ViewState["Files"] = value; }
		}

		protected override string GetPageName()
		{
			return "Add File(s) To Project(s)";
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			// DataSource is set on every request because it is not kept between postbacks; binding
			// happens only on the first request or where the list changes.
			dgFiles.DataSource = Files;

			if (!IsPostBack)
			{
				// Writes a hidden input with id UserId holding the current user's id for client
				// script to read.
				lUserId.Text = "<INPUT type=hidden id=UserId value=" + SourceControl.CurrentUser.UserId.ToString() + ">";

				DataBind();
			}

			// generate and insert command buttons hyperlinks 
			btnAdd.Attributes["onclick"] = "if (OnAdd()) " + Page.GetPostBackClientHyperlink(btnAddSrv, "");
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
			System.Configuration.AppSettingsReader configurationAppSettings = new System.Configuration.AppSettingsReader();
			this.dbc = new System.Data.SqlClient.SqlConnection();
			this.dgFiles.ItemDataBound += new System.Web.UI.WebControls.DataGridItemEventHandler(this.dgFiles_ItemDataBound);
			this.btnAddSrv.Click += new System.EventHandler(this.btnAdd_Click);
			this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// dbc
			// 
			this.dbc.ConnectionString = ((string)(configurationAppSettings.GetValue("ConnectionString", typeof(string))));

			this.Load += new System.EventHandler(this.Page_Load);
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			NavigateBack();
		}

		private void btnAdd_Click(object sender, System.EventArgs e)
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
				// Same check as on the preferences page: type 0 passes without a signature, while
				// other types need the RSA signature over the 69-character block built below to
				// verify.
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

				if (licenseType == 0)
				{
					licensed = true;
				}
				else
				{
					// build the signed license data block
					char[] data = new char[69];
					// Low byte then high byte in hex, each padded to width two; 258 (0x102) gives
					// " 2" then " 1".
					string licenses = string.Format("{0,2:X}{1,2:X}", numberOfLicenses & 0xFF, (numberOfLicenses >> 8) & 0xFF);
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
					licensed = rsa.VerifyData(Encoding.ASCII.GetBytes(data), new MD5CryptoServiceProvider(), Convert.FromBase64String(licenseKey));
				}

				if (!licensed)
					Response.Redirect("~/Authentication/Common/License.aspx");

				cmd = conn.CreateCommand();
				cmd.CommandType = CommandType.Text;
				cmd.CommandText = string.Format("delete from ctActiveUsers where TimeStamp < @TimeStamp; select count(*) from {0}", (licenseType == 0 || licenseType == 1) ? "ctActiveUsers" : "vw_ctUser");
				// With ExpiryTime "20", active-user rows older than twenty minutes are purged
				// before counting.
				cmd.Parameters.Add("@TimeStamp", SqlDbType.DateTime).Value = DateTime.Now.AddMinutes(double.Parse("-" + System.Configuration.ConfigurationSettings.AppSettings["ExpiryTime"]));
				activeUsers = (int)cmd.ExecuteScalar();
				// More counted users than licenses sends the user to the license page.
				if (activeUsers > numberOfLicenses)
					Response.Redirect("~/Authentication/Common/License.aspx");
			}
			catch (Exception error)
			{
				// Any exception shows its message and returns before the hidden list is read, so
				// no files are added.
				lblError.Text = error.Message;
				return;
			}
			finally
			{
				conn.Close();
			}

			// Get files from hidden input
			string fileList = lblFilesToAdd.Value;
			// The hidden value is split on '\n' and only text followed by a newline becomes an
			// entry: "a.cs\nb.cs\n" adds two names, and a last name with no trailing newline is
			// not added. Names are appended to those already listed, with no check for duplicates.
			int ind1 = 0, ind2 = 0;
			if (fileList.Length > 0) {
				while ((ind2 = fileList.IndexOf('\n', ind1)) != -1) {
					Files.Add(fileList.Substring(ind1, ind2 - ind1));
					ind1 = ind2  +1 ;
				}
			}

			dgFiles.DataBind();
		}

		private void btnRemove_Click(object sender, System.EventArgs e)
		{
			// SelectedIndex is -1 when no row is selected; otherwise the same position is removed
			// from Files and the grid is rebound.
			if (dgFiles.SelectedIndex != -1)
			{
				Files.RemoveAt(dgFiles.SelectedIndex);
				dgFiles.DataBind();
			}
		}

		private void dgFiles_ItemDataBound(object sender, DataGridItemEventArgs e)
		{
			ListItemType itype = e.Item.ItemType;
			// Only data rows get the click handler; header, footer and pager rows are left alone.
			if (itype == ListItemType.Header || itype == ListItemType.Footer ||
				itype == ListItemType.Pager)
				return;

			// Clicking anywhere in the row posts back as the LinkButton in the first cell would;
			// this relies on that cell's first control being a LinkButton.
			LinkButton lnkFile = (LinkButton)e.Item.Cells[0].Controls[0];
			e.Item.Attributes["onclick"] = Page.GetPostBackClientHyperlink(lnkFile, "");
		}
	}
}
