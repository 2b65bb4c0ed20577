/*
 * Changes the signed-in user's password. The typed old password is hashed and compared with the
 * current user's stored value, and then sp_scUserUpdate is called with the user's existing profile
 * values plus the new hash. When the procedure returns 0, Relogin is called with the new hash
 * before the page navigates back, and other outcomes show a message in lblError.
 */
using System;

namespace BraroRia.ProjectTracking.SourceControl.UI.User
{
	/// <summary>
	/// Summary description for ChangePassword.
	/// </summary>
	public class ChangePassword : BraroRia.ProjectTracking.SourceControl.Templates.scPage
	{
		#region Constructor(s)
		#endregion // Constructor(s)
		#region Protected field(s)
		protected 
			System.Web.UI.WebControls.Label				lblError;
		protected 
			System.Web.UI.WebControls.Button			btnBack;

		protected 
			System.Web.UI.WebControls.Label				Label1;
		protected 
			System.Web.UI.WebControls.Label				Label2;
		protected 
			System.Web.UI.WebControls.Label				Label3;
		protected 
			System.Web.UI.WebControls.Button			btnOk;
		protected 
			System.Web.UI.WebControls.TextBox			tbOldPassword;			
		protected 
			System.Web.UI.WebControls.TextBox			tbNewPassword;
		protected 
			System.Web.UI.WebControls.TextBox			tbNewPasswordConfirm;
		protected 
			System.Web.UI.WebControls.RequiredFieldValidator		RequiredFieldValidator1;
		protected 
			System.Web.UI.WebControls.RequiredFieldValidator		RequiredFieldValidator2;
		protected 
			System.Web.UI.WebControls.CompareValidator		CompareValidator1;
		protected System.Data.SqlClient.SqlCommand cmdUserUpdate;
		protected System.Data.SqlClient.SqlConnection dbc;
		protected System.Web.UI.HtmlControls.HtmlForm		frmChangePassword;

		
		protected BraroRia.ProjectTracking.SourceControl.Templates.UserControls.scHeader ScHeader1;
		#endregion // Protected field(s)
		#region Non-Serialized field(s)

		#endregion // Non-Serialized field(s)
		#region Protected virtual method(s)
		protected override bool AutoCheckUser()
		{
			return false;
		}
		protected override string GetPageName()
		{
			return "Change Password";
		}
		#endregion // Protected virtual method(s)
		#region Event handler(s)
		private void Page_Load(object sender, System.EventArgs e)
		{
			// The header's imgLeft child is cast directly, so if that control is missing this line
			// throws.
			System.Web.UI.WebControls.Image img = (System.Web.UI.WebControls.Image)ScHeader1.FindControl( "imgLeft" );
			img.ImageUrl	 = "~/gfx/ChangePassword16.gif";
		}
		#endregion // Event handler(s)

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// InitializeComponent runs first, so the command, the connection and the handlers
			// exist before the Load and click events.
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			System.Configuration.AppSettingsReader resources = new System.Configuration.AppSettingsReader();
			this.cmdUserUpdate = new System.Data.SqlClient.SqlCommand();
			this.dbc = new System.Data.SqlClient.SqlConnection();
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
			// 
			// cmdUserUpdate
			// 
			this.cmdUserUpdate.CommandText = "[sp_scUserUpdate]";
			this.cmdUserUpdate.CommandType = System.Data.CommandType.StoredProcedure;
			this.cmdUserUpdate.Connection = this.dbc;
			this.cmdUserUpdate.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			this.cmdUserUpdate.Parameters.Add(new System.Data.SqlClient.SqlParameter("@IdUser", System.Data.SqlDbType.Int, 4));
			this.cmdUserUpdate.Parameters.Add(new System.Data.SqlClient.SqlParameter("@UserName", System.Data.SqlDbType.NVarChar, 50));
			this.cmdUserUpdate.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Password", System.Data.SqlDbType.NVarChar, 50));
			this.cmdUserUpdate.Parameters.Add(new System.Data.SqlClient.SqlParameter("@FirstName", System.Data.SqlDbType.NVarChar, 50));
			this.cmdUserUpdate.Parameters.Add(new System.Data.SqlClient.SqlParameter("@LastName", System.Data.SqlDbType.NVarChar, 50));
			this.cmdUserUpdate.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Title", System.Data.SqlDbType.NVarChar, 50));
			this.cmdUserUpdate.Parameters.Add(new System.Data.SqlClient.SqlParameter("@TimeZone", System.Data.SqlDbType.Int));
			this.cmdUserUpdate.Parameters.Add(new System.Data.SqlClient.SqlParameter("@IPAddress", System.Data.SqlDbType.NVarChar, 50));
			// 
			// dbc
			// 
			this.dbc.ConnectionString = ((string)(resources.GetValue("ConnectionString", typeof(string))));
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion
		#region Event handler(s)
		private void btnOk_Click(object sender, System.EventArgs e)
		{
			// Check old password
			string newpassword = System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile( tbNewPassword.Text, "MD5");
			// Both entries are hashed the same way as the stored password, so the check compares
			// hex digests and not plain text. The ordinal != needs the stored digest to be in the
			// same case.
			string oldpassword = System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile( tbOldPassword.Text, "MD5");
			if( oldpassword != SourceControl.CurrentUser.Password )
			{
				lblError.Text		= "Invalid password.";
				lblError.Visible	= true;
				return;
			}
			
			//Update password
			try
			{
				dbc.Open();

				// Every profile field is sent again from CurrentUser without change, because the
				// procedure takes all of them; only @Password carries the new hash.
				cmdUserUpdate.Parameters["@IdUser"].Value			= SourceControl.CurrentUser.UserId;
				cmdUserUpdate.Parameters["@UserName"].Value			= SourceControl.CurrentUser.UserName;
				cmdUserUpdate.Parameters["@Password"].Value			= newpassword;
				cmdUserUpdate.Parameters["@FirstName"].Value		= SourceControl.CurrentUser.FirstName;
				cmdUserUpdate.Parameters["@LastName"].Value			= SourceControl.CurrentUser.LastName;
				cmdUserUpdate.Parameters["@Title"].Value			= SourceControl.CurrentUser.Title;
				cmdUserUpdate.Parameters["@TimeZone"].Value			= SourceControl.CurrentUser.TimeZone;
				cmdUserUpdate.Parameters["@IPAddress"].Value		= SourceControl.CurrentUser.IPAddress;

				cmdUserUpdate.ExecuteNonQuery();

				// A return value of 0 counts as success, and the new hash then goes to Relogin;
				// the page navigates back only if that also succeeds. A nonzero code or a failed
				// Relogin leads to the generic message below.
				if( ( int )cmdUserUpdate.Parameters["@RETURN_VALUE"].Value == 0 )
					if( BraroRia.Authentication.UserManagement.Relogin( newpassword ) )
						NavigateBack();

				lblError.Text		= "Unexpected error occurred.";
				lblError.Visible	= true;
			}
			catch( Exception ex )
			{
				// Failures while opening the connection or running the procedure show their own
				// exception message.
				lblError.Text		= ex.Message;
				lblError.Visible	= true;
			}
			finally
			{
				// Close runs on every path, including a failure thrown by Open itself.
				dbc.Close();
			}
		}
		private void btnBack_Click(object sender, System.EventArgs e)
		{
			NavigateBack();
		}
		#endregion // Event handler(s)
	}
}
