namespace BraroRia.Authentication.Common
{
	using System;
	using System.Data.SqlClient;
	using System.Web;

	/// <summary>
	///		Base of the Authentication pages. It does not force a log-in itself, because the
	///		Login, Error and NotAllowed pages derive from it; CurrentUser sends an anonymous
	///		user to the login page when a page asks for it.
	/// </summary>
	public class PageBase : System.Web.UI.Page
	{
		public BraroRia.Authentication.UserManagement CurrentUser
		{
			get
			{
				if (Session[ "CurrentUser" ] == null)
				{
					Response.Redirect("~/Authentication/Login.aspx?ReturnUrl=" + HttpUtility.UrlEncode(Request.RawUrl));
				}
				return (BraroRia.Authentication.UserManagement)Session[ "CurrentUser" ];
			}
		}

		/// <summary>
		/// Refreshes the user's row in ctActiveUsers, which the licence check counts; not on the
		/// error page, which it sends the user to when that fails.
		/// </summary>
		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			if (Session[ "CurrentUser" ] != null && !(this is Error))
			{
				SqlConnection c = BraroRia.ProjectTracking.Utility.GetSqlConnection();
				try
				{
					SqlCommand cmd = new SqlCommand();
					cmd.Connection = c;
					cmd.Parameters.Add( "@UserId", BraroRia.ProjectTrackingState.User.UserId );
					cmd.CommandText = "delete from ctActiveUsers where UserId = @UserId insert into ctActiveUsers(UserId, TimeStamp) values( @UserId, getdate() )";
					c.Open();
					cmd.ExecuteNonQuery();
				}
				catch(Exception ex)
				{
					Session[ "ErrorMsg" ] = ex.Message;
					Response.Redirect("~/Authentication/Common/Error.aspx");
				}
				finally
				{
					c.Close();
				}
			}
		}

		public void NavigateBack()
		{
			BraroRia.ProjectTracking.Utility.NavigateBack();
		}

		/// <summary>
		/// The connection must already be open, and every command in the transaction must use this
		/// same connection.
		/// </summary>
		public void TransactionBegin(SqlConnection cn)
		{
			SqlCommand cmd = new SqlCommand("BEGIN TRANSACTION", cn);
			cmd.ExecuteNonQuery();
		}
		public void TransactionCommit(SqlConnection cn)
		{
			SqlCommand cmd = new SqlCommand("COMMIT TRANSACTION", cn);
			cmd.ExecuteNonQuery();
		}
		public void TransactionRollback(SqlConnection cn)
		{
			SqlCommand cmd = new SqlCommand("ROLLBACK TRANSACTION", cn);
			cmd.ExecuteNonQuery();
		}
	}
}
