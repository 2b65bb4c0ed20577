/*
 * Base for user controls, giving them the signed-in user from session and redirects to the login,
 * not-allowed, not-implemented and internal-error pages. It also offers raw SQL transaction
 * helpers. RefineBind rebinds a paged DataGrid, stepping back pages when the current one no longer
 * exists.
 */
namespace BraroRia.ProjectTracking.TaskControl
{
	using System;
	using System.IO;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls ;
	using System.Data.SqlClient ;
	using BraroRia.Authentication ;

	/// <summary>
	///		Summary description for UserControlBase.
	/// </summary>
	public class UserControlBase : System.Web.UI.UserControl
	{
		private BraroRia.Authentication.UserManagement currentUser = null ;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Put user code to initialize the page here
		}

		public void RedirectToNotAllowed()
		{
			Response.Redirect( "~/TaskControl/Common/NotAllowed.aspx", true);
		}

		public void RefineBind( DataGrid dg )
		{
			try 
			{
				dg.DataBind() ;
			}
			catch ( System.Web.HttpException exc )
			{
				// Matches the exact message text. When the page index is past the end, it drops
				// one page and retries, so index 3 with two pages binds at index 1 after two
				// steps. Any other error, or index 0, is rethrown.
				if ( exc.Message == "Invalid CurrentPageIndex value. It must be >= 0 and < the PageCount." &&
					dg.CurrentPageIndex > 0 )
				{
					dg.CurrentPageIndex--;
					RefineBind( dg );
				}
				else
					throw ;
			}
		}


		public UserManagement CurrentUser
		{
			get
			{
				//
				// Checking for currentUser session variable 
				//
				if (Session["CurrentUser"]==null)
				{
					// Redirect ends the response here, so the return below is not reached without
					// a session user.
					Response.Redirect("~/Authentication/Login.aspx?ReturnUrl=" + HttpUtility.UrlEncode(Request.RawUrl) );
				}
				else
				{
					currentUser = (UserManagement) Session["CurrentUser"];
				}
				return currentUser ;
			}
		}

		public void NotImplemented()
		{
			Response.Redirect( "~/TaskControl/Utility/NotImplemented.aspx" );
		}

		public void InternalError()
		{
			InternalError( "No description available." );
		}

		public void InternalError( string Description )
		{
			Response.Redirect( "~/TaskControl/Utility/InternalError.aspx?Description=" + HttpUtility.UrlEncode( Description ) );
		}
	
		public string ConnectionString
		{
			get
			{
				return Utility.ConnectionString ;
			}
		}

		public void TransactionBegin( SqlConnection cn )
		{
			// These helpers send plain T-SQL on the given open connection, and later commands must
			// use the same connection to run inside the transaction.
			SqlCommand cmd = new SqlCommand( "BEGIN TRANSACTION", cn );
			cmd.ExecuteNonQuery();
		}

		public void TransactionCommit( SqlConnection cn )
		{
			SqlCommand cmd = new SqlCommand( "COMMIT TRANSACTION", cn );
			cmd.ExecuteNonQuery();
		}

		public void TransactionRollback( SqlConnection cn )
		{
			SqlCommand cmd = new SqlCommand( "ROLLBACK TRANSACTION", cn );
			cmd.ExecuteNonQuery();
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
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
