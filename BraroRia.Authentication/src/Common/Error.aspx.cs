/*
 * Displays an error page: on load it copies the session's ErrorMsg entry into a label. It also
 * looks up the admin user's email in the database to build a contact link. OnInit attaches the
 * load handler before the base initialisation runs.
 */
using System;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
using System.Configuration;

namespace BraroRia.Authentication.Common
{
	public class Error : PageBase
	{
		protected System.Web.UI.WebControls.Label lblErrorMsg;
		protected System.Web.UI.WebControls.Label lblError;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// A missing session entry falls back to fixed text, so ToString is never called on
			// null.
			if( Session[ "ErrorMsg" ] != null )
			{
				lblErrorMsg.Text = Session[ "ErrorMsg" ].ToString();
			}
			else
			{
				lblErrorMsg.Text = "not provided";
			}
		}


		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}
		
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}

		public string GetAdminEmail()
		{
			SqlConnection aConn = new SqlConnection( ConfigurationSettings.AppSettings[ "ConnectionString" ] );
			
			try
			{
				aConn.Open();
				SqlCommand aCmd = new SqlCommand();
				aCmd.Connection = aConn;
				aCmd.CommandType = System.Data.CommandType.Text;
				aCmd.CommandText = 	"SELECT Email FROM ctUser WHERE Username = 'admin'";
	
				SqlDataReader aRdr = aCmd.ExecuteReader();
	
				// Only the first matching row is used. With no row, or on any exception, the
				// result is the bare word administrator instead of a link.
				if ( aRdr.HasRows )
				{
					aRdr.Read();
					return "<a href='mailto:" + aRdr[ "Email" ].ToString() + "'>administrator</a>";
				}
				else
				{
					return "administrator";
				}
			}
			catch
			{
				return "administrator";
			}
			finally
			{
				aConn.Close();
			}
		}

	}
}
