/*
 * Base page for the task control pages. On load it registers a startup block that sets the
 * document title, stylesheet and icons. Before rendering it refreshes the signed-in user's row in
 * ctActiveUsers. On render it walks the control tree to fill in default grid CSS classes and
 * header captions, and optionally writes through a compressing writer. The signed-in user comes
 * from session state under "CurrentUser", and reading CurrentUser without one sends the browser to
 * the login page.
 */
namespace BraroRia.ProjectTracking.TaskControl
{
	using System;
	using System.Data;
	using System.Data.SqlClient;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Collections;

	/// <summary>
	///		Summary description for PageBase.
	/// </summary>
	public class PageBase : System.Web.UI.Page 
	{
		/// <summary>
		/// Cache of the session user, assigned only by the CurrentUser getter.
		/// </summary>
		BraroRia.Authentication.UserManagement currentUser = null;
		
		/// <summary>
		/// Should the access to this page be recorded as to history or not.
		/// </summary>
		protected virtual bool TrackHistory()
		{
			return true;
		}

		/// <summary>
		/// Should the output be compressed or not.
		/// </summary>
		protected virtual bool CompressPage()
		{
			return false;
		}

		public BraroRia.Authentication.UserManagement CurrentUser 
		{
			get
			{
				if (Session[ "CurrentUser" ] == null)
				{
					// Redirect(string) ends the response, and ReturnUrl carries the requested raw
					// URL to the login page.
					Response.Redirect("~/Authentication/Login.aspx?ReturnUrl=" + HttpUtility.UrlEncode(Request.RawUrl));
				}
				else 
				{
					currentUser = (BraroRia.Authentication.UserManagement)Session[ "CurrentUser" ];
				}
					return currentUser;
			}
		}

		protected void VerifyUserRequest(string right, int projectId)
		{	
			// A null right or the default projectId of -1 skips the check entirely.
			if (right == null || projectId == -1)
			{
				return;
			}

			// Reading CurrentUser may itself redirect to login before the right is tested.
			if(!CurrentUser.HasRight(right, projectId))
			{
				Response.Redirect("~/TaskControl/Common/NotAllowed.aspx", true); 
			}
		}
		protected int projectId = -1;

		protected virtual string GetUserRightForAccess()
		{
			return null;
		}

		private string NavigatingToSource 
		{
			get
			{
				// An unset session entry reads as an empty string rather than null.
				if (Session[ "PageBase.NavigatingToSource" ] == null)
				{
					return "";
				}
				else return (string)Session[ "PageBase.NavigatingToSource" ];
			}
			set
			{
				Session[ "PageBase.NavigatingToSource" ] = value;
			}
		}

		protected ArrayList _URLHistory 
		{
			get
			{
				if ( Session[ "PageBase.URLHistory" ] == null )
				{
					// The list is stored in the session on first read, so every later read in that
					// session shares the same instance.
					Session[ "PageBase.URLHistory" ] = new ArrayList();
				}

				return (ArrayList) Session[ "PageBase.URLHistory" ];
			}
		}

		/// <summary>
		///		Summary description for CustomEventArgs.
		/// </summary>

		public class CustomEventArgs : EventArgs
		{
			private int customArg = 0;

			public CustomEventArgs(int customArg)
			{
				this.customArg = customArg;
			}

			public int CustomArg
			{
				get
				{
					return this.customArg;
				}
			}
		}		

		private void Page_Load(object sender, System.EventArgs e)
		{
			BraroRia.ProjectTrackingState.SendCookies();

			// The registration key ensures the block is added only once per page.
			if (!this.Page.IsClientScriptBlockRegistered("ProjectTracking"))
			{
				// The title is "TaskControl", plus " - " and the page name when GetPageName is
				// non-empty, with backslashes doubled for the script string; for example,
				// Tasks\Edit becomes "TaskControl - Tasks\\Edit".
				string startup = string.Format("<script>document.title='{0}';</script><link href='{1}' type='text/css' rel='stylesheet'>" +
					"<link rel='shortcut icon' href='{2}'>" +
					"<link rel='icon' type='image/ico' href='{2}'></HEAD>",
					"TaskControl" + (GetPageName().Length > 0 ? " - " + GetPageName().Replace( @"\", @"\\" ) : ""),
					Request.ApplicationPath + "/gfx/ProjectTracking.css",
					Request.ApplicationPath + "/favicon.ico");
				this.Page.RegisterStartupScript( "ProjectTracking", startup );
			}
		}

		protected virtual string GetPageName()
		{
			return string.Empty;
		}
		
		protected override void OnPreRender(EventArgs e)
		{
			// The step runs only when a session user exists, and deleting before inserting leaves
			// one row per user holding the latest time.
			if (System.Web.HttpContext.Current.Session[ "CurrentUser" ] != null)
			{			
				SqlConnection c = Utility.GetSqlConnection();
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
					// On failure the message is kept in session for the error page; the finally
					// block still closes the connection.
					Session[ "ErrorMsg" ] = ex.Message;
					Response.Redirect("~/Authentication/Common/Error.aspx");
				}
				finally
				{
					c.Close();
				}
			}
			base.OnPreRender(e);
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

		/// <summary>
		/// Writes no indentation: Mono's writer would put it into the text of a multi-line text box
		/// inside a server-side table (Tasks/Edit.aspx), and each save would add it to the text.
		/// </summary>
		protected override HtmlTextWriter CreateHtmlTextWriter(System.IO.TextWriter tw)
		{
			// The empty indent string makes the writer emit no indentation at all.
			return new HtmlTextWriter(tw, "");
		}

		/// <summary>
		/// Render this control to the output parameter specified.
		/// </summary>
		/// <param name="writer"> The HTML writer to write out to </param>
		protected override void Render(HtmlTextWriter writer)
		{
			// Defaults are applied to the whole tree before any output is written.
			AutoFormat(this);

			if (CompressPage())
			{
				CompressedHtmlTextWriter CompressedWriter = new CompressedHtmlTextWriter(writer);
				base.Render(CompressedWriter);
			}
			else
			{
				base.Render(writer);
			}		 
		}

		public void NavigateBack()
		{
			Utility.NavigateBack();
		}

		
		private void AutoFormat(Control ctrl)
		{
			if (ctrl is DataGrid)
			{
				DataGrid dg = (DataGrid) ctrl;
				// Only empty classes are replaced, so a class set explicitly on a grid is kept.
				if (dg.CssClass == "")
					dg.CssClass = "DataTable";

				if (dg.HeaderStyle.CssClass == "")
					dg.HeaderStyle.CssClass = "DataTableHeader";

				if (dg.FooterStyle.CssClass == "")
					dg.FooterStyle.CssClass = "DataTableFooter";

				if (dg.SelectedItemStyle.CssClass == "")
					dg.SelectedItemStyle.CssClass = "DataTableSel";
			}
			else if ( ctrl is Templates.HeaderBase )
			{
				Templates.HeaderBase header = (Templates.HeaderBase) ctrl;
				// The caption falls back to "Task Control" when the page has no name.
				header.SetCaption ( GetPageName().Length == 0 ? "Task Control" : GetPageName() );
			}

			// The method recurses into every child, so nested grids and headers are reached too.
			foreach (Control c in ctrl.Controls) 
			{
				AutoFormat(c);
			}
		}


		public string ConnectionString
		{
			get
			{
				return Utility.ConnectionString;
			}
		}

		public void TransactionBegin(SqlConnection cn)
		{
			// These helpers issue raw T-SQL on the given connection, which the caller must open
			// and then reuse for the commit or rollback.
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

		protected bool DirectVisibilityUponRole(Control c, string right)
		{
			// The control ends up hidden unless the user holds the right, and the method returns
			// its final visibility.
			c.Visible = false;
			if ( CurrentUser.HasRight(right) )
				c.Visible = true;

			return c.Visible;
		}

		public void RefineBind(DataGrid dg)
		{
			try
			{
				dg.DataBind();
			}
			catch(System.Web.HttpException ex) 
			{
				// For example, a grid left on page index 3 after the data shrinks to 3 pages fails
				// to bind; the index drops to 2 and binding retries. This repeats until a bind
				// succeeds; any other error, or this one at index 0, is rethrown.
				if (ex.Message == "Invalid CurrentPageIndex value. It must be >= 0 and < the PageCount." && dg.CurrentPageIndex > 0)
				{
					dg.CurrentPageIndex--;
					RefineBind(dg);
				}
				else
				{
					throw;
				}
			}
		}

		#endregion
	}
}
