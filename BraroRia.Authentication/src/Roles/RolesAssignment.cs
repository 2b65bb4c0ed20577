/*
 * Lets a holder of the RolesManager global role view and change one user's project roles and
 * global roles. On the first request the user and project lists are bound first, because the two
 * role lists are then loaded from stored procedures using the selected user and project. Changing
 * either list reloads the role lists that depend on it. Update first checks the license stored in
 * the application properties and the active-session count. It then, in one transaction, deletes
 * the user's existing role rows and inserts one row for each checked box.
 */
namespace BraroRia.Authentication.Roles
{
	using System;
	using System.Configuration;
	using System.Data;
	using System.Data.SqlClient;
	using System.Security.Cryptography;
	using System.Text;
	using System.Web;
	using System.Web.SessionState;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using BraroRia.ProjectTracking;
	using BraroRia.Authentication.Common;

	public class RolesAssignment : BraroRia.Authentication.Common.PageBase
	{
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.WebControls.Label lblError;
		protected System.Web.UI.WebControls.Label Label2;
		protected System.Web.UI.WebControls.Button btnUpdate;
		protected System.Web.UI.WebControls.DropDownList ddlUser;
		protected System.Web.UI.WebControls.DropDownList ddlProject;
		protected System.Web.UI.WebControls.Label Label4;
		protected System.Web.UI.WebControls.CheckBoxList cblRoles;
		protected System.Web.UI.WebControls.CheckBoxList cblGlobalRoles;
		protected System.Web.UI.WebControls.Label Label5;
		protected System.Web.UI.WebControls.CheckBox chkGlobalSelectAll;
		protected System.Web.UI.WebControls.Button btnBack;
		/// <summary>
		/// HTML check box shown above the project role list; BindRoles checks it only when every
		/// project role is selected.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlInputCheckBox CheckAllProject;
		protected System.Web.UI.HtmlControls.HtmlInputCheckBox CheckAllGlobal;
		protected BraroRia.Authentication.Templates.Header Header1;

		#region Form Events

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Users without RolesManager are sent away, and the return keeps the rest of the page
			// setup from running for them.
			if (!CurrentUser.HasRole(GlobalRole.RolesManager))
			{
				Response.Redirect("../Common/NotAllowed.aspx");
				return;
			}

			if (!IsPostBack)
			{
				Header1.SetCaption("Roles Assignment");

				// BindDDL must run before the two role binds, since they read
				// ddlUser.SelectedValue and ddlProject.SelectedValue.
				BindDDL();
				BindRoles();
				BindGlobalRoles();
			}

			// These client handlers are attached on every request, postbacks included. They use
			// ClientID because the rendered element ids can differ from the server-side IDs.
			cblRoles.Attributes["onclick"] = "UpdateCheckAll('" + CheckAllProject.ClientID + "', '" + cblRoles.ClientID + "')";
			cblGlobalRoles.Attributes["onclick"] = "UpdateCheckAll('" + CheckAllGlobal.ClientID + "', '" + cblGlobalRoles.ClientID + "')";
			CheckAllProject.Attributes["onclick"] = "OnCheckAll('" + CheckAllProject.ClientID + "','" + cblRoles.ClientID + "')";
			CheckAllGlobal.Attributes["onclick"] = "OnCheckAll('" + CheckAllGlobal.ClientID + "','" + cblGlobalRoles.ClientID + "')";
		}

		#endregion

		#region Web Controls Events

		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// InitializeComponent runs before base.OnInit, so the Load and control event handlers
			// are attached before those events can fire.
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.ddlUser.SelectedIndexChanged += new System.EventHandler(this.ddlUser_SelectedIndexChanged);
			this.ddlProject.SelectedIndexChanged += new System.EventHandler(this.ddlProject_SelectedIndexChanged);
			this.btnUpdate.Click += new System.EventHandler(this.btnUpdate_Click);
			this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		#region Private

		/// <summary>
		/// Fills both drop-down lists over one open connection. Any exception is shown in lblError
		/// instead of being thrown, and the finally block always closes the connection.
		/// </summary>
		private void BindDDL()
		{
			SqlConnection connection = new SqlConnection(ConfigurationSettings.AppSettings["ConnectionString"]);
			try
			{
				connection.Open();
				SqlCommand cmd = new SqlCommand();
				cmd.Connection = connection;
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.CommandText = "sp_tmGetUsers";

				SqlDataAdapter adapter = new SqlDataAdapter(cmd);
				DataTable tbl = new DataTable();
				adapter.Fill(tbl);

				ddlUser.DataSource = tbl;
				ddlUser.DataValueField = "IdUser";
				ddlUser.DataTextField  = "UserName";
				ddlUser.DataBind();

				cmd = new SqlCommand();
				cmd.Connection = connection;
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.CommandText = "sp_ctProjectSelect";

				adapter = new SqlDataAdapter(cmd);
				tbl = new DataTable();

				adapter.Fill(tbl);

				// With no projects, a placeholder item with value -1 is added and the project
				// controls are disabled. btnUpdate_Click later checks ddlProject.Enabled to skip
				// all project-role writes.
				if (tbl.Rows.Count > 0)
				{
					ddlProject.DataSource = tbl;
					ddlProject.DataValueField = "IdProject";
					ddlProject.DataTextField  = "Name";
					ddlProject.DataBind();
				}
				else
				{
					ListItem item = new ListItem("No project defined", "-1");
					ddlProject.Items.Add(item);

					ddlProject.Enabled = false;
					cblRoles.Enabled = false;
				}
			}
			catch (Exception ex)
			{
				lblError.Text = "Unexpected error occurred. Details: " + ex.Message;
				lblError.Visible = true;
			}
			finally
			{
				connection.Close();
			}
		}

		/// <summary>
		/// The stored procedure returns every role for the chosen user and project, with a Selected
		/// column that says whether the user already holds it.
		/// </summary>
		private void BindRoles()
		{
			SqlConnection connection = new SqlConnection(ConfigurationSettings.AppSettings["ConnectionString"]);
			try
			{
				connection.Open();
				SqlCommand cmd = new SqlCommand();
				cmd.Connection = connection;
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.CommandText = "sp_atUserRoleSelect";
					
				cmd.Parameters.Add("@UserId", ddlUser.SelectedValue);
				cmd.Parameters.Add("@ProjectId", ddlProject.SelectedValue);

				SqlDataAdapter adapter = new SqlDataAdapter(cmd);
				DataTable tbl = new DataTable();

				adapter.Fill(tbl);

				cblRoles.DataSource = tbl;
				cblRoles.DataValueField = "IdRole";
				cblRoles.DataTextField  = "Description";
				cblRoles.DataBind();

				// Starts true and is ANDed with each item, so it ends checked only when all roles
				// are selected. It also stays checked when the list is empty.
				CheckAllProject.Checked = true;

				for (int i = 0; i < cblRoles.Items.Count; ++i)
				{
					// Row i matches item i because DataBind creates one item per table row in the
					// same order.
					cblRoles.Items[i].Selected = Convert.ToBoolean(tbl.Rows[i]["Selected"]);
					CheckAllProject.Checked  = CheckAllProject.Checked && cblRoles.Items[i].Selected;
				}
			}
			catch (Exception ex)
			{
				lblError.Text = "Unexpected error occurred. Details: " + ex.Message;
				lblError.Visible = true;
			}
			finally
			{
				connection.Close();
			}
		}

		/// <summary>
		/// Works like BindRoles but takes only the user, since global roles do not depend on a
		/// project.
		/// </summary>
		private void BindGlobalRoles()
		{
			SqlConnection connection = new SqlConnection(ConfigurationSettings.AppSettings["ConnectionString"]);
			try
			{
				connection.Open();
				SqlCommand cmd = new SqlCommand();
				cmd.Connection = connection;
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.CommandText = "sp_atUserGlobalRoleSelect";
					
				cmd.Parameters.Add("@UserId", ddlUser.SelectedValue);

				SqlDataAdapter adapter = new SqlDataAdapter(cmd);
				DataTable tbl = new DataTable();

				adapter.Fill(tbl);

				cblGlobalRoles.DataSource = tbl;
				cblGlobalRoles.DataValueField = "IdRole";
				cblGlobalRoles.DataTextField  = "Description";
				cblGlobalRoles.DataBind();

				CheckAllGlobal.Checked = true;

				// Same all-selected rule as for project roles: one unselected item clears
				// CheckAllGlobal.
				for (int i = 0; i < cblGlobalRoles.Items.Count; ++i)
				{
					cblGlobalRoles.Items[i].Selected = Convert.ToBoolean(tbl.Rows[i]["Selected"]);
					CheckAllGlobal.Checked  = CheckAllGlobal.Checked && cblGlobalRoles.Items[i].Selected;
				}
			}
			catch (Exception ex)
			{
				lblError.Text = "Unexpected error occurred. Details: " + ex.Message;
				lblError.Visible = true;
			}
			finally
			{
				connection.Close();
			}
		}

		#endregion

		#region DDL Events

		private void ddlUser_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			BindRoles();
			BindGlobalRoles();
		}

		/// <summary>
		/// Only project roles are reloaded, because the global roles shown depend on the user
		/// alone.
		/// </summary>
		private void ddlProject_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			BindRoles();
		}

		private void btnUpdate_Click(object sender, System.EventArgs e)
		{
			// Before anything is saved, the license is checked and active sessions are counted;
			// either failure redirects to the license page.
			bool licensed=false;
			int licenseType=0, numLicenses=0, numActiveSessions=0;
			string firstName="", lastName="", companyName="", key="";

			SqlConnection conn=BraroRia.ProjectTracking.Utility.GetSqlConnection();
			try {
				conn.Open();

				SqlCommand cmd = conn.CreateCommand();
				cmd.CommandType = CommandType.Text;
				cmd.CommandText="select cast (dbo.fn_scGetAppProperty( 'License', 'LicenseType' ) as int) as LicenseType," +
					"cast (dbo.fn_scGetAppProperty( 'License', 'NumberOfLicenses' ) as int) as NumberOfLicenses,"+
					"cast (dbo.fn_scGetAppProperty( 'License', 'FirstName' ) as nvarchar(16)) as FirstName,"+
					"cast (dbo.fn_scGetAppProperty( 'License', 'LastName' ) as nvarchar(16)) as LastName," +
					"cast (dbo.fn_scGetAppProperty( 'License', 'CompanyName' ) as nvarchar(32)) as CompanyName," +
					"cast (dbo.fn_scGetAppProperty( 'License', 'LicenseKey' ) as varchar(172)) as LicenseKey";
				SqlDataReader rdr=cmd.ExecuteReader();
				try {
					// If the query returns no row, every value keeps its default, so licenseType
					// stays 0.
					if (rdr.Read()) {
						licenseType=(int)rdr["LicenseType"];
						numLicenses=(int)rdr["NumberOfLicenses"];
						firstName=((string)rdr["FirstName"]).ToUpper();
						lastName=((string)rdr["LastName"]).ToUpper();
						companyName=((string)rdr["CompanyName"]).ToUpper();
						key=(string)rdr["LicenseKey"];
					}
				}
				finally {
					rdr.Close();
				}

				// License type 0 is accepted without checking any key. Any other type must carry a
				// valid signature.
				if (licenseType==0 )
					licensed=true;
				else {

					// The signed record is 69 characters: 1 for the type flag, 4 for the licence
					// count, 16 for the first name, 16 for the last name and 32 for the company.
					// Names are upper-cased, cut to their field width and padded with spaces.
					char[] buf=new char[69];

					// Each byte is written as two hex digits, padded with a space, low byte first.
					// For example, 300 is 0x12C, so the low byte gives "2C", the high byte gives "
					// 1", and the result is "2C 1".
					string hashNumLicence=String.Format( "{0,2:X}{1,2:X}", numLicenses & 0xFF, (numLicenses >> 8) & 0xFF );
					int idx=0;
					// idx is reset by the next loop, so the loops write from offset 1 onward after
					// this type flag.
					buf[idx++]= (licenseType==1 ) ? '1' : '0';			// 1+0		// License Type
					for ( idx=0;idx<4; ++idx )			// 1+4		// Number of licenses  
						buf[idx+1]=( idx<hashNumLicence.Length ) ? hashNumLicence[idx] : ' ';	
					for ( idx=0;idx<16; ++idx )			// 5+16		// First name
						buf[idx+5]=( idx<firstName.Length ) ? firstName[idx] : ' ';	
					for ( idx=0;idx<16; ++idx )			// 21+16	// Last name
						buf[idx+21]=( idx<lastName.Length ) ? lastName[idx] : ' ';	
					for ( idx=0;idx<32; ++idx )			// 37+32	// Company
						buf[idx+37]=( idx<companyName.Length ) ? companyName[idx] : ' ';	

					// Validate license key
					RSACryptoServiceProvider RSA=new RSACryptoServiceProvider();
					RSA.FromXmlString("<RSAKeyValue><Modulus>s043XRZP9O8QL0p89sq0hrWl+FDuaRoTR79ZqhIycnVnvTQacNPCktejX4EQ0WOuRolyOpbHcAY6jgzTbOiOFAnfR5lCzZAuLM7IUQsPc/DdofvBvBk49gmu0mFEkwO3z2O6UDYvtr+MnFUKompqP9W40jC94r0EAvl/9i4Fjf8=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>");
                    // Verifies the stored Base64 key as an RSA signature over the ASCII bytes of
                    // the record, using MD5 as the hash and the public key loaded above.
                    licensed = RSA.VerifyData(Encoding.ASCII.GetBytes(buf), new MD5CryptoServiceProvider(), Convert.FromBase64String(key));
				}

				if (!licensed)
					Response.Redirect( "~/Authentication/Common/License.aspx" );

				cmd = conn.CreateCommand();
				cmd.CommandType = CommandType.Text;
				// Stale rows are deleted from ctActiveUsers for every license type. Types 0 and 1
				// then count the remaining active rows, while other types count vw_ctUser instead.
				cmd.CommandText=String.Format(
					"delete from ctActiveUsers where TimeStamp < @TimeStamp; " +
					"select count(*) from {0}",
					((licenseType==0 || licenseType==1)?"ctActiveUsers":"vw_ctUser")
					);
				// ExpiryTime is read as minutes. For example, "20" becomes -20, so rows with a
				// timestamp older than twenty minutes ago are removed.
				cmd.Parameters.Add("@TimeStamp", System.DateTime.Now.AddMinutes( Double.Parse( "-"+ConfigurationSettings.AppSettings["ExpiryTime"] ) ));
				numActiveSessions=(int)cmd.ExecuteScalar();
				if ( numActiveSessions > numLicenses )
					Response.Redirect( "~/Authentication/Common/License.aspx" );
			}
			catch ( Exception ex )	{
				lblError.Text = ex.Message;
			}
			finally {
				conn.Close();
			}

			SqlConnection connection = new SqlConnection(ConfigurationSettings.AppSettings["ConnectionString"]);
			SqlCommand cmdText;
			try
			{
				connection.Open();
				// The deletes and inserts that follow share one transaction, so a failure rolls
				// the user back to their previous roles.
				TransactionBegin(connection);

				cmdText = new SqlCommand();;
				cmdText.Connection = connection;
				cmdText.CommandType = CommandType.Text;

				// Project roles are replaced only for the selected project; the user's roles in
				// other projects are left unchanged.
				if (ddlProject.Enabled)
				{
					cmdText.CommandText = "DELETE FROM atUserRole WHERE UserId = @UserId AND ProjectId = @ProjectId";
					cmdText.Parameters.Add("@UserId", ddlUser.SelectedValue);
					cmdText.Parameters.Add("@ProjectId", ddlProject.SelectedValue);
					cmdText.ExecuteNonQuery();
					// Parameters are cleared after each command so the next command sends only its
					// own parameters.
					cmdText.Parameters.Clear();
				}

				cmdText.CommandText = "DELETE FROM atUserGlobalRole WHERE UserId = @UserId";
				cmdText.Parameters.Add("@UserId", ddlUser.SelectedValue);
				cmdText.ExecuteNonQuery();
				cmdText.Parameters.Clear();

				// The deletes were plain text; the inserts that follow call stored procedures on
				// the same command object.
				cmdText.CommandType = CommandType.StoredProcedure;

				if (ddlProject.Enabled)
				{
					cmdText.CommandText = "sp_atUserRoleInsert";

					// One insert is made for each checked role; unchecked roles stay deleted.
					foreach (ListItem item in cblRoles.Items)
					{
						if (item.Selected)
						{
							cmdText.Parameters.Clear();
							cmdText.Parameters.Add("@UserId", ddlUser.SelectedValue);
							cmdText.Parameters.Add("@ProjectId", ddlProject.SelectedValue);
							cmdText.Parameters.Add("@RoleId", item.Value);

							cmdText.ExecuteNonQuery();
						}
					}
				}

				cmdText.CommandText = "sp_atUserGlobalRoleInsert";

				foreach (ListItem item in cblGlobalRoles.Items)
				{
					if (item.Selected)
					{
						cmdText.Parameters.Clear();
						cmdText.Parameters.Add("@UserId", ddlUser.SelectedValue);
						cmdText.Parameters.Add("@GlobalRoleId", item.Value);

						cmdText.ExecuteNonQuery();
					}
				}
				TransactionCommit(connection);
			}
			catch (Exception ex)
			{
				lblError.Text = "Unexpected error occurred. Details: " + ex.Message;
				lblError.Visible = true;
				// The rollback runs after the error is shown, undoing any deletes already made.
				TransactionRollback(connection);
			}
			finally
			{
				connection.Close();
			}
		}

		#endregion

		private void btnBack_Click(object sender, EventArgs e)
		{
			NavigateBack();
		}
	}
}
