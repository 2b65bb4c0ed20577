/*
 * Serves as the base page for the source-control screens. On load it forwards cookies, keeps the
 * current and previous URL in session, checks the user's right to the page and gives DataGrids
 * default CSS classes. Before rendering it marks the user active, and while rendering it adds
 * title, stylesheet and icon markup and sets the header caption. Subclasses steer this through
 * AutoCheckUser, GetPageName and CompressPage.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using BraroRia.ProjectTracking.SourceControl.UI.Subscription.Scheduler;
using BraroRia.ProjectTracking.SourceControl.Templates.UserControls;
using System.Data.SqlClient;
using System.Configuration;


namespace BraroRia.ProjectTracking.SourceControl.Templates {
	public class scPage : System.Web.UI.Page {
		protected System.Web.UI.HtmlControls.HtmlForm frmDefault;
		protected System.Data.SqlClient.SqlConnection  scPage_dbc;
		protected System.Data.SqlClient.SqlCommand     scPage_cmdUserPageRightCheck;
		protected System.Data.SqlClient.SqlConnection               dbc_scPage;
		protected System.Data.SqlClient.SqlCommand    cmdUserPageRightCheck_scPage;
		protected  BraroRia.ProjectTracking.SourceControl.Common.sc SourceControl;
		
		protected virtual bool AutoCheckUser(){ return true; }

		/// <summary>
		/// An empty name gives the plain title and caption "Source Control".
		/// </summary>
		protected virtual string GetPageName(){ return ""; }
		
		protected virtual bool CompressPage(){ return false; }
		
		private void Page_Load(object sender, System.EventArgs e){
			SourceControl.SendCookies( Response, Request );
			// Updates only when the URL changes: after A then B, PreviousPage is A and ThisPage is
			// B, and a postback to B leaves both.
			if( Session["ThisPage"] == null || Request.Url.PathAndQuery != Session["ThisPage"].ToString() ) {
				Session["PreviousPage"] = Session["ThisPage"];
				Session["ThisPage"] = Request.Url.PathAndQuery;
			}
			if( AutoCheckUser() ){
				string strPath = MapLocalURL(Request.Url.LocalPath);
				// The right is checked on the project-relative path with backslashes, so
				// "UI/Admin/Users.aspx" becomes "UI\Admin\Users.aspx".
				strPath = strPath.Replace("/","\\");
				if( !BraroRia.ProjectTrackingState.User.HasRight( strPath, BraroRia.ProjectTrackingState.ProjectId ) )
					Response.Redirect( "~/Authentication/Common/NotAllowed.aspx" );					
				
				Response.Cache.SetVaryByCustom( SourceControl.CurrentUser.UserName );
			}
			AutoFormat( this );			
		}
				
		/// <summary>
		/// Anchored at "~/SourceControl/scLogin.aspx": under "/pt" the prefix "/pt/SourceControl/"
		/// has 18 characters, so "/pt/SourceControl/UI/a.aspx" gives "UI/a.aspx".
		/// </summary>
		public string MapLocalURL(string strLocalURL){
			string strPath = ResolveUrl("~/SourceControl/scLogin.aspx");
			string strProjectPath = strPath.Substring( 0, strPath.IndexOf("scLogin.aspx") );
			return strLocalURL.Substring( strProjectPath.Length );
		}

		protected override void OnPreRender(EventArgs e){
			if( HttpContext.Current.Session["CurrentUser"] != null ) {
				SqlConnection dbc = Utility.GetSqlConnection();
				try {
					SqlCommand cmd = new SqlCommand();
					cmd.Connection = dbc;
					cmd.CommandType = CommandType.Text;
					cmd.Parameters.Add( "@UserId", BraroRia.ProjectTrackingState.User.UserId );
					// One batch deletes the user's row and inserts a new one with the server time,
					// replacing the earlier stamp.
					cmd.CommandText = @"delete from ctActiveUsers where UserId=@UserId insert into ctActiveUsers(UserId, TimeStamp) values( @UserId, getdate() )";
					dbc.Open();
					cmd.ExecuteNonQuery();
					}
				catch ( Exception ex ) {
					Session["ErrorMsg"]=ex.Message;
					Response.Redirect( "~/Authentication/Common/Error.aspx" );
					}
				finally{ dbc.Close();}
			}
		}

		protected override void Render(HtmlTextWriter writer) {
			// Backslashes in the page name are doubled so they survive inside the JavaScript
			// string literal.
			string strLink = string.Format(@"<script>document.title='{0}';</script><link href='{1}' type='text/css' rel='stylesheet'><link rel='shortcut icon' href='{2}'><link rel='icon' type='image/ico' href='{2}'></HEAD>",  (GetPageName().Length==0? "Source Control":"Source Control - " + GetPageName().Replace("\\","\\\\")) + ("")  , Request.ApplicationPath + "/gfx/ProjectTracking.css", Request.ApplicationPath + "/favicon.ico");
			this.Page.RegisterStartupScript("ProjectTracking", strLink);

			scHeader scHeader;
			// Only direct children are searched, and only the first scHeader gets the caption.
			foreach(Control ctrl in this.Controls)
				if( ctrl is scHeader ){
					scHeader = (scHeader)ctrl;
					scHeader.SetCaption( GetPageName().Length==0 ? "Source Control" : GetPageName() );break;}

			if( CompressPage() ){
				CompressedHtmlTextWriter newWriter = new CompressedHtmlTextWriter(writer);
				base.Render(newWriter);
			}else
				base.Render(writer);

			
		}
		
		
		public Engine Scheduler {
			get { 
				return Global.Scheduler;
			}
		}
		
		#region AutoFormat
		/// <summary>
		/// Walks the whole tree and fills only empty classes, so classes set in markup stay.
		/// </summary>
		private void AutoFormat(Control ctrl) {
			if(ctrl is System.Web.UI.WebControls.DataGrid){
				DataGrid dg = (DataGrid)ctrl;
				if( dg.CssClass == "" )
					dg.CssClass = "DataTable";
				if( dg.HeaderStyle.CssClass == "" )
					dg.HeaderStyle.CssClass = "DataTableHeader";
				if( dg.SelectedItemStyle.CssClass == "" )
					dg.SelectedItemStyle.CssClass = "DataTableSel";
			}
			foreach( Control child in ctrl.Controls )
				AutoFormat( child );
		}
		#endregion
		
		#region Navigation
		protected void NavigateBack() {
			Utility.NavigateBack();
		}
		
		#endregion
			
		#region Global Functions
		protected string DeletedKeysString {
			get{
				// A missing entry throws on ToString and reads as empty.
				try { return ViewState["DelKeys"].ToString(); }
				catch { return string.Empty; }
			}
			set{ ViewState["DelKeys"] = value; }
		}
		
		protected string[] DeletedKeys {
			// An empty string still splits into one empty element.
			get { return DeletedKeysString.Split(';'); }
		}
		
		protected void AddDeletedKey(string Key) {
			string strTemp = DeletedKeysString;
			// Keys are joined with ';', so adding "4" then "9" stores "4;9".
			if(strTemp.Length == 0) strTemp += Key;
			else strTemp = strTemp + ";" + Key;
			DeletedKeysString = strTemp;
		}

		protected void ClearDeletedKeys() {
			DeletedKeysString = string.Empty;
		}

		/// <summary>
		/// A stored procedure call with the current user as @UserId.
		/// </summary>
		protected BraroRia.ProjectTracking.Common.Data.SqlProcedure Procedure(string name) {
			BraroRia.ProjectTracking.Common.Data.SqlProcedure proc = new BraroRia.ProjectTracking.Common.Data.SqlProcedure(name);
			proc.AddParameter("@UserId", SqlDbType.Int, SourceControl.CurrentUser.UserId);
			return proc;
		}
		#endregion

		#region Web Form Designer generated code
		/// <summary>
		/// sc is created before base.OnInit so Page_Load and Procedure can use it.
		/// </summary>
		override protected void OnInit(EventArgs e){SourceControl = new BraroRia.ProjectTracking.SourceControl.Common.sc(); InitializeComponent(); base.OnInit(e); }
		private void InitializeComponent(){
			this.dbc_scPage = new System.Data.SqlClient.SqlConnection();
			this.cmdUserPageRightCheck_scPage = new System.Data.SqlClient.SqlCommand();
			// 
			// dbc_scPage
			// 
			System.Configuration.AppSettingsReader configurationAppSettings = new System.Configuration.AppSettingsReader();
			this.dbc_scPage.ConnectionString = ((string)(configurationAppSettings.GetValue("ConnectionString", typeof(string))));
			// 
			// cmdUserPageRightCheck_scPage
			// 
			this.cmdUserPageRightCheck_scPage.CommandText = "[sp_scUserPageRightCheck]";
			this.cmdUserPageRightCheck_scPage.CommandType = System.Data.CommandType.StoredProcedure;
			this.cmdUserPageRightCheck_scPage.Connection = this.dbc_scPage;
			this.cmdUserPageRightCheck_scPage.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((byte)(0)), ((byte)(0)), "", System.Data.DataRowVersion.Current, null));
			this.cmdUserPageRightCheck_scPage.Parameters.Add(new System.Data.SqlClient.SqlParameter("@UserId", System.Data.SqlDbType.Int, 4));
			this.cmdUserPageRightCheck_scPage.Parameters.Add(new System.Data.SqlClient.SqlParameter("@PageName", System.Data.SqlDbType.VarChar, 300));
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
