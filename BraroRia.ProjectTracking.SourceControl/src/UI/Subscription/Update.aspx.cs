/*
 * Edits one subscription for the current user. On the first request it fills the form from
 * sp_scSubscriptionSelect, using the SubscriptionId request parameter. On OK it checks a license
 * kept in application properties and compares the active-user count with the seat count,
 * redirecting to the license page if either check fails. It then writes the form back through
 * sp_scSubscriptionUpdate. The type list decides which of the weekday and hour lists are enabled,
 * and only enabled lists are sent to the update.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace BraroRia.ProjectTracking.SourceControl.UI.Subscription
{

	
	public class Update : BraroRia.ProjectTracking.SourceControl.Templates.scPage
	{		
		protected System.Web.UI.WebControls.Label		lblError;
		protected System.Web.UI.WebControls.Label		Label3;
		protected System.Web.UI.WebControls.DropDownList		ddlType;
		protected System.Web.UI.WebControls.Label		Label4;
		protected System.Web.UI.WebControls.DropDownList		ddlWeekday;
		protected System.Web.UI.WebControls.Label		Label5;
		protected System.Web.UI.WebControls.DropDownList		ddlHour;
		protected System.Web.UI.WebControls.Label		Label6;
		protected System.Web.UI.WebControls.TextBox		txbChangesMax;
		protected System.Web.UI.WebControls.RequiredFieldValidator		RequiredFieldValidator1;
		protected System.Web.UI.WebControls.Label		Label7;
		protected System.Web.UI.WebControls.TextBox		txbChangesCount;
		protected System.Web.UI.WebControls.TextBox		txbUrl;
		protected System.Web.UI.WebControls.Button		btnOk;
		protected System.Web.UI.WebControls.Button		btnCancel;
		protected System.Data.SqlClient.SqlConnection		sqlConnection1;
		protected System.Web.UI.WebControls.Label		Label1;
		protected System.Web.UI.WebControls.TextBox		txbDescription;
		protected System.Web.UI.WebControls.RequiredFieldValidator		RequiredFieldValidator3;
		protected System.Web.UI.WebControls.Label		lblHost;
		protected System.Web.UI.HtmlControls.HtmlForm		frmUsers;
		protected System.Web.UI.WebControls.Label		Label2;
		protected System.Web.UI.WebControls.RegularExpressionValidator		RegularExpressionValidator1;
		
		protected BraroRia.Authentication.User.UserOverview		UserOverview1;

		
		/// <summary>
		/// Binding runs only on the first request; on postbacks the controls keep the posted
		/// values, so the handlers see the user's edits. DataBind leads into OnDataBinding below.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{						
			if(!IsPostBack)
			{					
				UserOverview1.UserId		= BraroRia.ProjectTrackingState.User.UserId;
				UserOverview1.ShowExpires	= false;
				DataBind();				
			}
		}

		/// <summary>
		/// Uses one connection twice, opening and closing it around each step: first to read the
		/// host-name default into the label, then to load the subscription row.
		/// </summary>
		protected override void OnDataBinding(EventArgs e)
		{
			SqlConnection dbc = Utility.GetSqlConnection();
			try
			{
				dbc.Open();
				SqlCommand cmd = dbc.CreateCommand();
				cmd.CommandType = CommandType.Text;
				cmd.CommandText = "select dbo.fn_scGetAppProperty('Server', 'Application_Alias')";
				lblHost.Text = "ProjectTracking host name, optional (default: " + (string)cmd.ExecuteScalar() + "):";
			}
			finally
			{
				dbc.Close();
			}
			try
			{				
				dbc.Open();

				SqlCommand cmd = dbc.CreateCommand();
				cmd.CommandType = CommandType.StoredProcedure;
			    cmd.CommandText = "sp_scSubscriptionSelect";
			    // Convert.ToInt32 of a missing parameter gives 0, while a non-numeric value throws
			    // and ends in the catch below, which shows the message.
			    cmd.Parameters.Add ("@IdSubscription", Convert.ToInt32( Request.Params["SubscriptionId"] ) );
				cmd.Parameters.Add ("@UserId",		   SourceControl.CurrentUser.UserId );
				SqlDataReader sdr = cmd.ExecuteReader();
				// When no row matches, the form stays empty and no error is shown.
				if( sdr.HasRows )
				{
					sdr.Read();
					
					txbDescription.Text				= sdr["Description"].ToString();

					ddlType.SelectedValue			= sdr["Type"].ToString();
					// A database null turns into "" through ToString, so the list is left as it
					// is; any value enables the list and selects that value.
					if( sdr["Weekday"].ToString() != "" )
					{
						ddlWeekday.Enabled			= true;
						ddlWeekday.SelectedValue	= sdr["Weekday"].ToString();
					}					
					if( sdr["Hour"].ToString() != "" )
					{
						ddlHour.Enabled				= true;
						ddlHour.SelectedValue		= sdr["Hour"].ToString();
					}
					txbChangesMax.Text				= sdr[ "ChangesMax"	].ToString();
					txbChangesCount.Text			= sdr[ "ChangesCount"].ToString();
					txbUrl.Text						= sdr[ "Url"		].ToString();										
					
					sdr.Close();					
				}
			}
			catch( Exception ex )
			{
				lblError.Text		= "Unexpected error occurred. Details: " + ex.Message;
				lblError.Visible	= true;
			}
			finally
			{
				dbc.Close();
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
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			System.Configuration.AppSettingsReader resources = new System.Configuration.AppSettingsReader();

			this.sqlConnection1 = new System.Data.SqlClient.SqlConnection();
			this.ddlType.SelectedIndexChanged += new System.EventHandler(this.ddlType_SelectedIndexChanged);
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// sqlConnection1
			// 
			this.sqlConnection1.ConnectionString = ((string)(resources.GetValue("ConnectionString", typeof(string))));
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

		/// <summary>
		/// Runs in three steps: verify the license signature, count active users against the seats,
		/// then save if the validators pass.
		/// </summary>
		private void btnOk_Click(object sender, System.EventArgs e)
		{
			bool	boolValid	= false;
			int		intType		= 0;
			int		intSeats	= 0;
			int		intCurrentUsers;
			string	strFirstName = "", strLastName = "", strCompany = "";
			string	strLicenseKey = "";
			
			SqlConnection	dbc = BraroRia.ProjectTracking.Utility.GetSqlConnection();
			try
			{
				dbc.Open();
				
				SqlCommand	cmd	= dbc.CreateCommand();
				cmd.CommandType	= CommandType.Text;
				cmd.CommandText =	"select " +
					"cast (dbo.fn_scGetAppProperty( 'License', 'LicenseType' ) as int) as LicenseType," +
					"cast (dbo.fn_scGetAppProperty( 'License', 'NumberOfLicenses' ) as int) as NumberOfLicenses," +
					"cast (dbo.fn_scGetAppProperty( 'License', 'FirstName' ) as nvarchar(16)) as FirstName," +
					"cast (dbo.fn_scGetAppProperty( 'License', 'LastName' ) as nvarchar(16)) as LastName," +
					"cast (dbo.fn_scGetAppProperty( 'License', 'CompanyName' ) as nvarchar(32)) as CompanyName," +
					"cast (dbo.fn_scGetAppProperty( 'License', 'LicenseKey' ) as varchar(172)) as LicenseKey";
				SqlDataReader	dbr	= cmd.ExecuteReader();
				try
				{
					if( dbr.Read() )
					{
						intType		= (int)    dbr["LicenseType"	];
						intSeats	= (int)    dbr["NumberOfLicenses"];
						// Names are upper-cased before packing, so the stored case does not change
						// the signed block.
						strFirstName= ((string) dbr["FirstName"		]).ToUpper();
						strLastName	= ((string) dbr["LastName"		]).ToUpper();
						strCompany	= ((string) dbr["CompanyName"	]).ToUpper();
						strLicenseKey=(string) dbr["LicenseKey"		];
					}
				}
				finally
				{					
					dbr.Close();
				}			

				// Type 0 needs no key and passes at once.
				if(intType == 0)
				{
					boolValid	= true;
				}
				else
				{
					// Block layout is 1 type char, then 4 seat chars at index 1, first name at 5,
					// last name at 21 and company at 37; 1+4+16+16+32 = 69 chars.
					char[]	buff		= new char[69];
					// Low byte first, then high byte, each as two hex digits padded on the left
					// with a space. For example, 300 seats is 0x12C, so 0x2C gives "2C" and 0x01
					// gives " 1", making "2C 1".
					string	seats		= string.Format( "{0,2:X}{1,2:X}", intSeats & 0xff, (intSeats >> 8) & 0xff );
					int		i = 0; 
					
					// Type 1 is marked '1'; any other nonzero type is marked '0'.
					buff[i++]	= (intType == 1) ? '1' : '0';
					
					i = 0;
					for(; i < 4; i++)
						buff[1 + i]	= (i < seats.Length) ? seats[i] : ' ';
					
					i = 0;
					// Short fields are padded with spaces and long ones are cut, so each field
					// keeps its fixed width.
					for(; i < 16; i++)
						buff[5 + i]	= (i < strFirstName.Length) ? strFirstName[i] : ' ';
					
					i = 0;
					for(; i < 16; i++)
						buff[21 + i]= (i < strLastName.Length) ? strLastName[i] : ' ';
					
					i = 0;
					for(; i < 32; i++)
						buff[37 + i]= (i < strCompany.Length) ? strCompany[i] : ' ';

							
					System.Security.Cryptography.RSACryptoServiceProvider	cp	= new System.Security.Cryptography.RSACryptoServiceProvider();
					cp.FromXmlString("<RSAKeyValue><Modulus>s043XRZP9O8QL0p89sq0hrWl+FDuaRoTR79ZqhIycnVnvTQacNPCktejX4EQ0WOuRolyOpbHcAY6jgzTbOiOFAnfR5lCzZAuLM7IUQsPc/DdofvBvBk49gmu0mFEkwO3z2O6UDYvtr+MnFUKompqP9W40jC94r0EAvl/9i4Fjf8=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>");
					// VerifyData hashes the ASCII bytes of the block with MD5 and checks the
					// base64 key as a signature under the embedded public key. A key that is not
					// valid base64 throws and ends in the catch.
					boolValid	= cp.VerifyData( System.Text.Encoding.ASCII.GetBytes( buff ), new System.Security.Cryptography.MD5CryptoServiceProvider(), Convert.FromBase64String( strLicenseKey ));
				}
				
				if(!boolValid)			
					Response.Redirect("~/Authentication/Common/License.aspx");
				
				cmd				= dbc.CreateCommand();
				cmd.CommandType	=	CommandType.Text;
				// First removes active-user rows older than the expiry time. It then counts
				// ctActiveUsers for types 0 and 1, and vw_ctUser for other types.
				cmd.CommandText	=	System.String.Format( "delete from ctActiveUsers where TimeStamp < @TimeStamp; select count(*) from {0}",
					((intType == 0) || (intType == 1)) ? "ctActiveUsers" : "vw_ctUser" ) ;
				cmd.Parameters.Add( "@TimeStamp",
					System.DateTime.Now.AddMinutes( double.Parse( "-" + System.Configuration.ConfigurationSettings.AppSettings["ExpiryTime"] ) ) );
				intCurrentUsers	= (int)				cmd.ExecuteScalar();

				// Only a count above the seat count redirects. With 5 seats, 5 users pass and 6
				// redirect.
				if(intCurrentUsers > intSeats)
					Response.Redirect("~/Authentication/Common/License.aspx");
			}
			catch( Exception ex )
			{
				lblError.Text = ex.Message;
			}			
			finally
			{
				dbc.Close();
			}

			// The validators' check, also when the browser ran no script.
			if( !IsValid )
				return;
		// The save opens its own connection from the ConnectionString app setting.
		SqlConnection	dbc1		= new SqlConnection( System.Configuration.ConfigurationSettings.AppSettings["ConnectionString"] );			  
				try
				{
					dbc1.Open();

					SqlCommand cmd = new SqlCommand();
					cmd.Connection					= dbc1;
					cmd.CommandType					= CommandType.StoredProcedure;
					cmd.CommandText					= "sp_scSubscriptionUpdate";
					// Here the id is passed as the raw request string, not converted to int as it
					// is when loading.
					cmd.Parameters.Add ("@IdSubscription",	Request.Params["SubscriptionId"] );
					cmd.Parameters.Add ("@UserId",			SourceControl.CurrentUser.UserId );
					cmd.Parameters.Add ("@Description",		txbDescription.Text );
					cmd.Parameters.Add ("@Type",			ddlType.SelectedValue );
					
					// Disabled lists are left out of the call entirely, not sent as empty values.
					if( ddlWeekday.Enabled )
						cmd.Parameters.Add ("@Weekday",		ddlWeekday.SelectedValue );
					if( ddlHour.Enabled )
						cmd.Parameters.Add ("@Hour",		ddlHour.SelectedValue );
					
					cmd.Parameters.Add ("@ChangesMax",		txbChangesMax.Text );
					cmd.Parameters.Add ("@ChangesCount",	txbChangesCount.Text );
					cmd.Parameters.Add ("@Url",				txbUrl.Text );
					cmd.ExecuteNonQuery();		
				
					// Navigation happens only after a successful update; on an error the page
					// stays with the message shown.
					NavigateBack();
				}
				catch( Exception ex )
				{
					lblError.Text		= "Unexpected error occurred. Details: " + ex.Message;
					lblError.Visible	= true;
				}			
				finally
				{
					dbc1.Close();
				}			
		}


		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			NavigateBack();
		}

		/// <summary>
		/// "I" disables both lists, "D" enables only the hour and "W" enables both. Any other value
		/// leaves both lists as they were.
		/// </summary>
		private void ddlType_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			switch( ddlType.SelectedValue )
			{
				case "I":					
					ddlHour.Enabled		= false;
					ddlWeekday.Enabled	= false;
					break;
				case "D":					
					ddlHour.Enabled		= true;
					ddlWeekday.Enabled	= false;
					break;
				case "W":					
					ddlHour.Enabled		= true;
					ddlWeekday.Enabled	= true;
					break;
			}
		}

	}

}
