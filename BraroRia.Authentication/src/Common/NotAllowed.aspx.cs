/*
 * Page whose load handler calls Utility.DontTrack. It offers the same admin-contact lookup as the
 * error page, opening and closing its own connection on each call.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Configuration;
using System.Data.SqlClient;
using BraroRia.ProjectTracking;

namespace BraroRia.Authentication.Common
{
	public class NotAllowed : PageBase
	{
		protected System.Web.UI.WebControls.Label lblError;

		private void Page_Load(object sender, System.EventArgs e)
		{
			Utility.DontTrack();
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
	
				// A found row becomes a mailto link around the admin's Email value. No row, or any
				// failure while querying, yields the plain word administrator.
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
				// Runs on every return path, including the catch, so the connection is always
				// closed.
				aConn.Close();
			}
		}

	}
}
