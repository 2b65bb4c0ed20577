/*
 * User control that shows one user's stored details read through sp_scUserGet, in table rows the
 * host page can show or hide one by one. The host sets UserId; the default -1 means nothing is
 * loaded. Data is read only on the first request; on postbacks the labels keep their text through
 * view state.
 */
namespace BraroRia.Authentication.User
{
	using System;
	using System.Data;
    using System.Data.SqlClient;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Configuration;

	public class UserOverview : System.Web.UI.UserControl
	{
        protected System.Web.UI.WebControls.Label Label2;
        protected System.Web.UI.WebControls.Label Label3;
        protected System.Web.UI.WebControls.Label Label5;
        protected System.Web.UI.WebControls.Label Label7;
        protected System.Web.UI.WebControls.Label Label9;
        protected System.Web.UI.WebControls.Label Label11;
        protected System.Web.UI.WebControls.Label Label13;
        protected System.Web.UI.WebControls.Label lblUser;
        protected System.Web.UI.WebControls.Label lblFirstName;
        protected System.Web.UI.WebControls.Label lblLastName;
        protected System.Web.UI.WebControls.Label lblTitle;
        protected System.Web.UI.WebControls.Label lblTimeZone;
        protected System.Web.UI.WebControls.Label lblIPAddress;
        protected System.Web.UI.WebControls.Label lblEmail;
        protected System.Web.UI.WebControls.Label lblCredentials;
        protected System.Web.UI.WebControls.Label Label17;
        protected System.Web.UI.WebControls.Label lblExpires;
        protected System.Web.UI.WebControls.Label Label19;
        protected System.Web.UI.WebControls.Label lblProject;
        protected System.Web.UI.WebControls.Label Label15;
        protected System.Web.UI.HtmlControls.HtmlTableRow trUser;
        protected System.Web.UI.HtmlControls.HtmlTableRow trFirstName;
        protected System.Web.UI.HtmlControls.HtmlTableRow trLastName;
        protected System.Web.UI.HtmlControls.HtmlTableRow trTitle;
        protected System.Web.UI.HtmlControls.HtmlTableRow trTimeZone;
        protected System.Web.UI.HtmlControls.HtmlTableRow trIPAddress;
        protected System.Web.UI.HtmlControls.HtmlTableRow trEmail;
        protected System.Web.UI.HtmlControls.HtmlTableRow trCredentials;
        protected System.Web.UI.HtmlControls.HtmlTableRow trExpires;
        protected System.Web.UI.HtmlControls.HtmlTableRow trCurrentProject;

        /// <summary>
        /// -1 marks that no user was chosen; LoadUser does nothing while it holds that value.
        /// </summary>
        private int _UserId = -1;

        /// <summary>
        /// Must be set before this control's Load event on the first request, for example as a
        /// markup attribute or in the host page's own Load handler, which runs earlier.
        /// </summary>
        public int UserId
        {
            get
            {
                return _UserId;
            }
            set
            {
                _UserId = value;
            }
        }

        /// <summary>
        /// Each Show property reads or writes its table row's Visible flag directly, so it keeps no
        /// state of its own and works only once the row controls exist. A hidden row is not
        /// rendered, though its label is still filled.
        /// </summary>
        public bool ShowUserLabel
        {
            get
            {
                return trUser.Visible;
            }
            set
            {
                trUser.Visible = value;
            }
        }

        public bool ShowFirstName
        {
            get
            {
                return trFirstName.Visible;
            }
            set
            {
                trFirstName.Visible = value;
            }
        }

        public bool ShowLastName
        {
            get
            {
                return trLastName.Visible;
            }
            set
            {
                trLastName.Visible = value;
            }
        }

        public bool ShowTitle
        {
            get
            {
                return trTitle.Visible;
            }
            set
            {
                trTitle.Visible = value;
            }
        }

        public bool ShowTimeZone
        {
            get
            {
                return trTimeZone.Visible;
            }
            set
            {
                trTimeZone.Visible = value;
            }
        }

        public bool ShowIPAddress
        {
            get
            {
                return trIPAddress.Visible;
            }
            set
            {
                trIPAddress.Visible = value;
            }
        }

        public bool ShowEmail
        {
            get
            {
                return trEmail.Visible;
            }
            set
            {
                trEmail.Visible = value;
            }
        }

        public bool ShowCredentials
        {
            get
            {
                return trCredentials.Visible;
            }
            set
            {
                trCredentials.Visible = value;
            }
        }

        public bool ShowExpires
        {
            get
            {
                return trExpires.Visible;
            }
            set
            {
                trExpires.Visible = value;
            }
        }

		/// <summary>
		/// Loads only on the first request; a UserId changed on a postback is not re-read.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
        {
            if (!IsPostBack)
                LoadUser();
        }

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// Init is where the Load handler gets attached; without InitializeComponent nothing is
			// ever loaded.
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);

        }
		#endregion

        //loads the current user data
        private void LoadUser()
        {
            // With no user id the labels keep their default markup text.
            if (this._UserId != -1)
            {
                SqlConnection dbConnection = new SqlConnection (ConfigurationSettings.AppSettings["ConnectionString"]);
                try
                {
                    dbConnection.Open();

                    //this gets necessary details about the user
                    SqlCommand cmdGetUser = new SqlCommand ();
                    cmdGetUser.Connection = dbConnection;
                    cmdGetUser.CommandType = CommandType.StoredProcedure;
                    cmdGetUser.CommandText = "sp_scUserGet";

                    // Sent as an int to the same lookup procedure the reset page uses.
                    cmdGetUser.Parameters.Add ("@IdUser", this._UserId);

                    SqlDataReader reader = cmdGetUser.ExecuteReader();

                    // An unknown id returns no rows and leaves every label unchanged.
                    if (reader.HasRows)
                    {
                        reader.Read ();

                        // ToString turns a database NULL into an empty string, so missing values
                        // show as blank labels.
                        lblUser.Text = reader["Username"].ToString ();
                        lblFirstName.Text = reader["FirstName"].ToString ();
                        lblLastName.Text = reader["LastName"].ToString ();
                        lblTitle.Text = reader["Title"].ToString ();
                        lblTimeZone.Text = reader["TimeZone"].ToString ();
                        lblIPAddress.Text = reader["IPAddress"].ToString ();
                        lblEmail.Text = reader["Email"].ToString ();
                        lblExpires.Text = reader["Expires"].ToString ();
                        // An empty Expires means the column was NULL, which is shown as never
                        // expiring.
                        if (lblExpires.Text == "")
                            lblExpires.Text = "Does not expire";
                        lblCredentials.Text = reader["SendCredentials"].ToString ();

                        reader.Close();
                    }
                }
                catch (Exception ex)
                {
                    // Any error reaches the host page after the finally block closes the
                    // connection.
                    throw (ex);
                }
                finally
                {
                    dbConnection.Close ();
                }
            }
        }
	}
}
