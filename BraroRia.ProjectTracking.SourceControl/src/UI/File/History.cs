/*
 * Serves a page that shows one file's details and revision history and can roll the file back to a
 * chosen revision. Page_Load first checks the stored license and the count of active users, and
 * redirects to the license page when either check fails. It then reads FileId from the request. On
 * a first request with a file it calls DataBind, which fills dsFileDetails and dsFileHistory
 * through the shared dbc connection. Rollback runs afterwards when the request carries a Rollback
 * value, and it accepts only a revision present in dsFileHistory, so it depends on that earlier
 * fill.
 */
namespace BraroRia.ProjectTracking.SourceControl.UI.File
{
	using System;
	using System.Data;
	using System.Configuration;
	using System.Security.Cryptography;
	using System.Text ;
	using System.IO;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Data.Common;
	using System.Data.SqlClient;
	using BraroRia.ProjectTracking.SourceControl.ds;
	using BraroRia.ProjectTracking.SourceControl.Abstract;
	using BraroRia.ProjectTracking.SourceControl.Templates;
  using System.EnterpriseServices;


	public class History : scPage
	{
		protected Label lblError;
		protected Label Label1;
		protected Label Label2;
		protected Label Label3;
		protected Label Label4;
		protected Label Label5;
		protected Label Label6;
		protected Label Label7;
		protected Label Label10;
		protected Label Label11;
		protected Label Label12;
		protected Label Label13;
		protected Label Label14;
		protected Label Label15;
		protected Label Label16;
		protected ds.dsFileDetails dsFileDetails;
		protected SqlDataAdapter daFileDetails;
		protected SqlCommand sqlSelectCommand1;
		protected SqlConnection dbc;
		protected ds.dsFileHistory dsFileHistory;
		protected SqlDataAdapter daFileHistory;
		protected SqlCommand sqlSelectCommand2;
		protected Button btnBack;
		protected HtmlForm frmFileEdit;
		protected HtmlForm frmFileHistory;
		protected SqlCommand cmdRollback;
		protected System.Web.UI.WebControls.Literal lDiffTool;
		protected System.Web.UI.WebControls.Literal lDiffToolParams;
		protected System.Web.UI.WebControls.DataGrid DataGrid1;

		/// <summary>
		/// Holds the requested file id, or -1 when the request has no FileId; DataBind and
		/// Rollback's redirect both read it.
		/// </summary>
		protected int iFileId;


    protected override bool CompressPage() {
      return true;
    }
    protected override string GetPageName() {
      return "File History";
    }

		private void Page_Load(object sender, System.EventArgs e)
		{
			bool _license = false;
			int
				_licenseType = 0,
				_numberOfLicenses = 0,
				_numberOfUsers = 0;

			string
				_firstName = "",
				_lastName = "",
				_companyname = "",
				_licenseKey = "";
			SqlConnection _dbc = Utility.GetSqlConnection();
			try
			{
				_dbc.Open();
				SqlCommand _cmd = _dbc.CreateCommand();
				_cmd.CommandType = System.Data.CommandType.Text;
				// Reads every license property in one row; the string casts match the fixed field
				// widths packed below.
				_cmd.CommandText =
					"select " +
					"cast (dbo.fn_scGetAppProperty( 'License', 'LicenseType' ) as int) as LicenseType," +
					"cast (dbo.fn_scGetAppProperty( 'License', 'NumberOfLicenses' ) as int) as NumberOfLicenses," +
					"cast (dbo.fn_scGetAppProperty( 'License', 'FirstName' ) as nvarchar(16)) as FirstName," +
					"cast (dbo.fn_scGetAppProperty( 'License', 'LastName' ) as nvarchar(16)) as LastName," +
					"cast (dbo.fn_scGetAppProperty( 'License', 'CompanyName' ) as nvarchar(32)) as CompanyName," +
					"cast (dbo.fn_scGetAppProperty( 'License', 'LicenseKey' ) as varchar(172)) as LicenseKey";
				SqlDataReader _reader = _cmd.ExecuteReader();
				try {
					if(_reader.Read()) {
						_licenseType = (int)_reader["LicenseType"];
						_numberOfLicenses = (int)_reader["NumberOfLicenses"];
						_firstName = ((string)_reader["FirstName"]).ToUpper();
						_lastName = ((string)_reader["LastName"]).ToUpper();
						_companyname = ((string)_reader["CompanyName"]).ToUpper();
						_licenseKey = (string)_reader["LicenseKey"];
					}
				}
				finally {
					_reader.Close();
				}

				// License type 0 needs no signature; any other type must carry a valid key for the
				// packed text.
				if(_licenseType == 0)
					_license = true;
				else {
					// Packs 69 characters: one type flag, four for the license count, then first
					// name, last name and company, each padded with spaces or cut to 16, 16 and
					// 32.
					char[] w = new char[1 + 4 + 16 + 16 + 32];

					// Writes the low byte then the high byte as right-aligned hex, two places
					// each; for 300 licenses (0x12C) this gives "2C 1", and for 25 it gives "19
					// 0".
					string _lc = string.Format("{0,2:X}{1,2:X}" , _numberOfLicenses & 0xFF , (_numberOfLicenses >> 8) & 0xFF );
					int i = 0;
					// Only type 1 is flagged '1'; every other nonzero type is packed as '0'.
					w[i++] = _licenseType == 1 ? '1' : '0';

					for(i = 0 ; i < 4 ; i++) w[1 + i] = (i < _lc.Length) ? _lc[i] : ' ';
					for(i = 0 ; i < 16 ; i++) w[5 + i] = (i < _firstName.Length) ? _firstName[i] : ' ';
					for(i = 0 ; i < 16 ; i++) w[21 + i] = (i < _lastName.Length) ? _lastName[i] : ' ';
					for(i = 0 ; i < 32 ; i++) w[37 + i] = (i < _companyname.Length) ? _companyname[i] : ' ';

					RSACryptoServiceProvider key = new RSACryptoServiceProvider();
					key.FromXmlString("<RSAKeyValue><Modulus>s043XRZP9O8QL0p89sq0hrWl+FDuaRoTR79ZqhIycnVnvTQacNPCktejX4EQ0WOuRolyOpbHcAY6jgzTbOiOFAnfR5lCzZAuLM7IUQsPc/DdofvBvBk49gmu0mFEkwO3z2O6UDYvtr+MnFUKompqP9W40jC94r0EAvl/9i4Fjf8=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>");
					// Hashes the ASCII bytes of the packed text with MD5 and checks the base64 key
					// as an RSA signature over it under the embedded public key, so any change to
					// a name, the count or the type makes it fail.
					_license = key.VerifyData(System.Text.Encoding.ASCII.GetBytes(w) , new MD5CryptoServiceProvider(), Convert.FromBase64String(_licenseKey) );
				}
				if(!_license) {
					Response.Redirect("~/Authentication/Common/License.aspx");
				}

				_cmd = _dbc.CreateCommand();
				_cmd.CommandType = System.Data.CommandType.Text;
				// Expired sessions are purged first; types 0 and 1 then count the rows left in
				// ctActiveUsers, while other types count every row of vw_ctUser.
				_cmd.CommandText = string.Format( 
					"delete from ctActiveUsers where TimeStamp < @TimeStamp; select count(*) from {0}",
					_licenseType == 0 || _licenseType == 1 ? "ctActiveUsers" : "vw_ctUser"
					);
				// ExpiryTime is read as minutes and negated by prefixing a minus sign; with "20",
				// rows stamped earlier than 20 minutes ago are deleted.
				_cmd.Parameters.Add("@TimeStamp", SqlDbType.DateTime).Value =
					DateTime.Now.AddMinutes(Double.Parse("-"+System.Configuration.ConfigurationSettings.AppSettings["ExpiryTime"]));
				_numberOfUsers = (int)_cmd.ExecuteScalar();

				// The count may equal but not exceed the licensed number; with 5 licenses, a sixth
				// counted user sends the request to the license page.
				if(!(_numberOfUsers <= _numberOfLicenses)) {
					Response.Redirect("~/Authentication/Common/License.aspx");
				}
			}
			catch(Exception ex) {
				lblError.Text = ex.Message ;
			}
			finally {
				_dbc.Close();
			}

			// A missing FileId becomes -1, which the branch below treats as no file chosen.
			iFileId = (Request["FileId"] == null  ?-1:Convert.ToInt32( Request["FileId"] ) );

			if(iFileId == -1)
			{
				lblError.Text = "Please select one file first.";
				lblError.Visible = true;
				Label1.Visible = Label2.Visible = Label3.Visible = Label4.Visible = Label5.Visible = Label6.Visible = Label7.Visible = 
				Label10.Visible = Label11.Visible = Label12.Visible = Label13.Visible = Label14.Visible = Label15.Visible = Label16.Visible =
				false ;
			}
			else if(!IsPostBack)
			{
				try
				{
					// Fills and binds only on the first request, so postbacks do not query the
					// details and history again.
					DataBind();
				}
				catch(Exception ex) {
					lblError.Text = ex.Message ;
					lblError.Visible = true ;
				}
				finally
				{
					dbc.Close() ;
				}
			}

			System.Web.UI.Control c = this.FindControl("tbDiffTool") ;

			// The rollback value is acted on at every load, after the binding above, because
			// Rollback checks the revision against the history rows filled there.
			if(Request["Rollback"] != null)
			{
				Rollback(Convert.ToInt32(Request["Rollback"]));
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
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			System.Configuration.AppSettingsReader configurationAppSettings = new System.Configuration.AppSettingsReader();
			this.dsFileDetails = new BraroRia.ProjectTracking.SourceControl.ds.dsFileDetails();
			this.daFileDetails = new System.Data.SqlClient.SqlDataAdapter();
			this.sqlSelectCommand1 = new System.Data.SqlClient.SqlCommand();
			this.dbc = new System.Data.SqlClient.SqlConnection();
			this.dsFileHistory = new BraroRia.ProjectTracking.SourceControl.ds.dsFileHistory();
			this.daFileHistory = new System.Data.SqlClient.SqlDataAdapter();
			this.sqlSelectCommand2 = new System.Data.SqlClient.SqlCommand();
			this.cmdRollback = new System.Data.SqlClient.SqlCommand();
			((System.ComponentModel.ISupportInitialize)(this.dsFileDetails)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dsFileHistory)).BeginInit();
			this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
			// 
			// dsFileDetails
			// 
			this.dsFileDetails.DataSetName = "dsFileDetails";
			this.dsFileDetails.Locale = new System.Globalization.CultureInfo("en-US");
			// 
			// daFileDetails
			// 
			this.daFileDetails.SelectCommand = this.sqlSelectCommand1;
			this.daFileDetails.TableMappings.AddRange(new System.Data.Common.DataTableMapping[] {
																																													 new System.Data.Common.DataTableMapping("Table", "sp_scFileGetDetails", new System.Data.Common.DataColumnMapping[] {
																																																																																																 new System.Data.Common.DataColumnMapping("Relative Path", "Relative Path"),
																																																																																																 new System.Data.Common.DataColumnMapping("Type Description", "Type Description"),
																																																																																																 new System.Data.Common.DataColumnMapping("Created On", "Created On"),
																																																																																																 new System.Data.Common.DataColumnMapping("Created By", "Created By"),
																																																																																																 new System.Data.Common.DataColumnMapping("Last Modified", "Last Modified"),
																																																																																																 new System.Data.Common.DataColumnMapping("Current Status", "Current Status"),
																																																																																																 new System.Data.Common.DataColumnMapping("Current Owner", "Current Owner")})});
			// 
			// sqlSelectCommand1
			// 
			this.sqlSelectCommand1.CommandText = "[sp_scFileGetDetails]";
			this.sqlSelectCommand1.CommandType = System.Data.CommandType.StoredProcedure;
			this.sqlSelectCommand1.Connection = this.dbc;
			this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@FileId", System.Data.SqlDbType.Int, 4));
			this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@UserId", System.Data.SqlDbType.Int, 4));
			// 
			// dbc
			// 
			this.dbc.ConnectionString = ((string)(configurationAppSettings.GetValue("ConnectionString", typeof(string))));
			// 
			// dsFileHistory
			// 
			this.dsFileHistory.DataSetName = "dsFileHistory";
			this.dsFileHistory.Locale = new System.Globalization.CultureInfo("en-US");
			// 
			// daFileHistory
			// 
			this.daFileHistory.SelectCommand = this.sqlSelectCommand2;
			this.daFileHistory.TableMappings.AddRange(new System.Data.Common.DataTableMapping[] {
																																														 new System.Data.Common.DataTableMapping("Table", "sp_scFileHistoryGet", new System.Data.Common.DataColumnMapping[] {
																																																																																																						 new System.Data.Common.DataColumnMapping("IdFile", "IdFile"),
																																																																																																						 new System.Data.Common.DataColumnMapping("IdRevision", "IdRevision"),
																																																																																																						 new System.Data.Common.DataColumnMapping("TimeStamp", "TimeStamp"),
																																																																																																						 new System.Data.Common.DataColumnMapping("Version", "Version"),
																																																																																																						 new System.Data.Common.DataColumnMapping("Action", "Action"),
																																																																																																						 new System.Data.Common.DataColumnMapping("User", "User"),
																																																																																																						 new System.Data.Common.DataColumnMapping("Comment", "Comment"),
																																																																																																						 new System.Data.Common.DataColumnMapping("FileSize", "FileSize"),
																																																																																																						 new System.Data.Common.DataColumnMapping("Full Path", "Full Path"),
																																																																																																						 new System.Data.Common.DataColumnMapping("Diff File Name", "Diff File Name")})});
			// 
			// sqlSelectCommand2
			// 
			this.sqlSelectCommand2.CommandText = "[sp_scFileHistoryGet]";
			this.sqlSelectCommand2.CommandType = System.Data.CommandType.StoredProcedure;
			this.sqlSelectCommand2.Connection = this.dbc;
			this.sqlSelectCommand2.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			this.sqlSelectCommand2.Parameters.Add(new System.Data.SqlClient.SqlParameter("@FileId", System.Data.SqlDbType.Int, 4));
			this.sqlSelectCommand2.Parameters.Add(new System.Data.SqlClient.SqlParameter("@UserId", System.Data.SqlDbType.Int, 4));
			// 
			// cmdRollback
			// 
			this.cmdRollback.CommandText = "[sp_scFileHistoryRollback]";
			this.cmdRollback.CommandType = System.Data.CommandType.StoredProcedure;
			this.cmdRollback.Connection = this.dbc;
			this.cmdRollback.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			this.cmdRollback.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RevisionId", System.Data.SqlDbType.Int, 4));
			this.Load += new System.EventHandler(this.Page_Load);
			((System.ComponentModel.ISupportInitialize)(this.dsFileDetails)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dsFileHistory)).EndInit();
		}
		#endregion

		/// <summary>
		/// On success it redirects to this page for the same file so the history is reloaded; every
		/// failure path leaves a message in lblError instead.
		/// </summary>
		private void Rollback(int iIdRevision)
		{
			// This runs from Page_Load, before scPage's right check: only a user who holds the
			// page's right rolls back, and only a revision of the file shown.
			if(!BraroRia.ProjectTrackingState.User.HasRight(MapLocalURL(Request.Url.LocalPath).Replace("/","\\"), BraroRia.ProjectTrackingState.ProjectId)
				|| dsFileHistory.sp_scFileHistoryGet.Select("IdRevision = " + iIdRevision).Length == 0) {
				lblError.Text = "An error occurred while rolling back.";
				lblError.Visible = true;
				return;
			}
			try {
				dbc.Open();
				cmdRollback.Parameters["@RevisionId"].Value = iIdRevision;
				cmdRollback.ExecuteNonQuery();
				// The procedure's return value picks the outcome: -2 means newer revisions take
				// part in a build, -1 a general failure, and any other value lets the redirect
				// below run.
				int iRetValue = (int)cmdRollback.Parameters["@RETURN_VALUE"].Value;
				if(iRetValue == -2) {
					lblError.Text = "Newer revision are participating in build. If you still wish to do rollback, consult your documentation.";
					lblError.Visible = true;
					return;
				}
				else
					if(iRetValue == -1) {
					lblError.Text = "An error occurred while rolling back.";
					lblError.Visible = true;
					return;
				}
			}
			catch(Exception e) {
				lblError.Text = e.Message;
				lblError.Visible = true;
				return;
			}
			finally {
				dbc.Close();
			}

			Response.Redirect("History.aspx?FileId=" + iFileId.ToString());
		}

		private void btnBack_Click(object sender, System.EventArgs e)
		{
			Response.Redirect("..\\scMain.aspx");
		}

		/// <summary>
		/// Loads the file's details and history for the current user, then writes the diff tool
		/// path and parameters into hidden inputs with ids tbDiffTool and tbDiffToolParams before
		/// binding the page's controls.
		/// </summary>
		public override void DataBind()
		{
			lblError.Visible = false ;
			try {
				daFileDetails.SelectCommand.Parameters["@FileId"].Value = iFileId;
				daFileDetails.SelectCommand.Parameters["@UserId"].Value = SourceControl.CurrentUser.UserId ;
				daFileDetails.Fill(dsFileDetails);

				daFileHistory.SelectCommand.Parameters["@FileId"].Value = iFileId;
				daFileHistory.SelectCommand.Parameters["@UserId"].Value = SourceControl.CurrentUser.UserId ;
				daFileHistory.Fill(dsFileHistory);

				string sDiffTool = SourceControl.DiffTool;
				string sDiffToolParams = SourceControl.DiffToolParams; 

				// Double quotes become &quot; so a quote in the setting does not end the value
				// attribute early; a quoted path keeps its quotes as entities.
				sDiffTool = sDiffTool.Replace("\"","&quot;");
				sDiffToolParams = sDiffToolParams.Replace("\"","&quot;");

				lDiffTool.Text = "<INPUT id=\"tbDiffTool\" type=\"hidden\" value=\"" + sDiffTool + "\">" ;
				lDiffToolParams.Text = "<INPUT id=\"tbDiffToolParams\" type=\"hidden\" value=\"" + sDiffToolParams + "\">";
				base.DataBind();
			}
			catch(Exception e) {
				lblError.Text = e.Message ;
				lblError.Visible = true ;
			}
			finally
			{
				dbc.Close();
			}
		}
	}
}
