/*
 * Shows current assignments for users picked in UserList, in a grid filled from a stored
 * procedure. A first load binds the user list, may preselect a user named in the query string and
 * run the report at once. It then sends the user to the not-allowed page if they hold the page's
 * right on no project. Generate joins the selected user ids into a comma list, fills the typed
 * dataset and binds the grid.
 */
namespace BraroRia.ProjectTracking.TaskControl.Reports
{
	using System;
	using System.Data;
	using System.Data.SqlClient;
	using System.Web.UI.WebControls;
	using BraroRia.Authentication;

	/// <summary>
	///		Summary description for CurrentAssignments.
	/// </summary>
	public class CurrentAssignments : PageBase
	{
		protected System.Web.UI.WebControls.Button btnGenerate;
		protected System.Web.UI.WebControls.Button btnCancel;
		protected BraroRia.ProjectTracking.TaskControl.ds.dsReportCurrentAssignments dsReportCurrentAssignments1;
		protected System.Web.UI.WebControls.Label lblError;
		protected System.Web.UI.WebControls.DataGrid dgAssgnments;
		protected BraroRia.ProjectTracking.TaskControl.Reports.UserList UserList1;

		

		protected override string GetPageName()
		{
			return "Current Assignments Report";
		}

		protected override string GetUserRightForAccess()
		{
			return "CurrentAssignmentsReport";
		}


		private void Page_Load(object sender, System.EventArgs e)
		{
			if ( !IsPostBack )
			{
				UserList1.DataBind();
				
				//
				//Getting UserId - Username.
				//
				if (Request["Username"] != null)
				{
					// Username takes precedence; UserId is only looked at when no Username is
					// given.
					UserList1.SelectUser(Request["Username"]);
					this.btnGenerate_Click( sender, e );
				}
				else
				{
					if (Request["UserId"]!=null)
					{
						// A UserId that is not an integer makes int.Parse throw.
						UserList1.SelectUser(int.Parse(Request["UserId"]));
						this.btnGenerate_Click( sender, e );
					}
				}

				// This runs after any automatic report. With no project for this right,
				// Response.Redirect ends the response.
				CheckUserRights();
			}
		}

		private void CheckUserRights()
		{
			SqlConnection cn = Utility.GetSqlConnection();
			SqlCommand cmd = cn.CreateCommand();
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.CommandText = "sp_tmGetProjectsForUser";
			cmd.Parameters.Add("@UserId",CurrentUser.UserId);
			cmd.Parameters.Add("@rightName",GetUserRightForAccess());
			SqlDataAdapter da = new SqlDataAdapter( cmd );
			DataTable dt = new DataTable();
			// Fill opens and closes the connection itself, so no explicit Open is needed here.
			da.Fill(dt);
			if( dt.Rows.Count == 0 ) Response.Redirect( "~/Authentication/Common/NotAllowed.aspx" );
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
			this.dsReportCurrentAssignments1 = new BraroRia.ProjectTracking.TaskControl.ds.dsReportCurrentAssignments();
			((System.ComponentModel.ISupportInitialize)(this.dsReportCurrentAssignments1)).BeginInit();
			this.btnGenerate.Click += new System.EventHandler(this.btnGenerate_Click);
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// dsReportCurrentAssignments1
			// 
			this.dsReportCurrentAssignments1.DataSetName = "dsReportCurrentAssignments";
			this.dsReportCurrentAssignments1.Locale = new System.Globalization.CultureInfo("en-US");
			this.Load += new System.EventHandler(this.Page_Load);
			((System.ComponentModel.ISupportInitialize)(this.dsReportCurrentAssignments1)).EndInit();

		}
		#endregion

		private void btnGenerate_Click(object sender, System.EventArgs e)
		{
			//
			// Preparing user list.
			//
			string UserList = "";
			// For ids 3 and 7 the loop builds "3,7".
			foreach(int UserId in UserList1.GetSelectedUsers())
			{
				UserList += ((UserList.Length == 0)?"":",") + UserId.ToString();	
			}
			//
			// Generating report.
			//
			SqlConnection cn = Utility.GetSqlConnection();
			SqlCommand cmd = cn.CreateCommand();
			cmd.CommandText = "sp_tmReportCurrentAssignments" ;
			cmd.CommandType = CommandType.StoredProcedure ;
			// With no user selected, the text "NULL" is passed, not a database null.
			cmd.Parameters.Add( "@UserList" , ( UserList.Length==0 )? "NULL" : UserList );
			cmd.Parameters.Add( "@UserId" , CurrentUser.UserId);
			SqlDataAdapter da = new SqlDataAdapter(cmd) ;
			// Maps the result's default table name onto the dataset table named after the
			// procedure, so Fill lands in that table.
			da.TableMappings.Add( "Table" , "sp_tmReportCurrentAssignments"  ) ;
			da.Fill( dsReportCurrentAssignments1 );
			dgAssgnments.DataBind() ;
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			NavigateBack();
		}
	}
}
