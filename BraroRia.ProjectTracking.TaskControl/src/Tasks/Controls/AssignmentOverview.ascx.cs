/*
 * User control that shows the users assigned to one task. On the first request Page_Load calls
 * DataBind, and the OnDataBinding override then runs sp_tmTaskAssignmentSelect with TaskId through
 * the adapter built in InitializeComponent. A non-empty result is bound to DataGrid1; an empty
 * result or an error is shown in lblError instead.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Configuration;

using BraroRia.ProjectTracking.Common;

namespace BraroRia.ProjectTracking.TaskControl.Tasks.Controls
{
	/// <summary>
	///		Summary description for AssignmentOverview.
	/// </summary>
	public class AssignmentOverview : System.Web.UI.UserControl
	{
		protected System.Data.SqlClient.SqlConnection sqlConnection1;
		protected System.Data.SqlClient.SqlDataAdapter daGetTaskAssignment;
		protected System.Web.UI.WebControls.DataGrid DataGrid1;
		protected System.Data.SqlClient.SqlCommand sqlSelectCommand1;
		protected System.Web.UI.WebControls.Label lblError;

		public int TaskId
		{
			get 
			{
				// This returns -1 until a value is set; the value lives in view state, so it
				// survives postbacks.
				if(ViewState["TaskId"] == null)
					return -1;
				else
					return (int)ViewState["TaskId"];
			}
			set { ViewState["TaskId"] = value; }
		}

		public bool HasData
		{
			get
			{
				// This is true only after a bind that returned rows, since an empty result leaves
				// the grid unbound.
				return DataGrid1.Items.Count > 0;
			}
		}
		
		private void Page_Load(object sender, System.EventArgs e)
		{
			lblError.Visible = false;

			if(!IsPostBack)			
				DataBind();
		}

		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit( e );
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			AppSettingsReader configurationAppSettings = new AppSettingsReader();
			this.sqlConnection1 = new System.Data.SqlClient.SqlConnection();
			this.daGetTaskAssignment = new System.Data.SqlClient.SqlDataAdapter();
			this.sqlSelectCommand1 = new System.Data.SqlClient.SqlCommand();
			this.sqlConnection1.ConnectionString = ((string)(configurationAppSettings.GetValue("ConnectionString", typeof(string))));
			this.daGetTaskAssignment.SelectCommand = this.sqlSelectCommand1;
			this.daGetTaskAssignment.TableMappings.AddRange(new System.Data.Common.DataTableMapping[] {
																										   new System.Data.Common.DataTableMapping("Table", "sp_tmTaskAssignmentSelect", new System.Data.Common.DataColumnMapping[] {
																																																						new System.Data.Common.DataColumnMapping("UserId", "UserId"),
																																																						new System.Data.Common.DataColumnMapping("UserName", "UserName")})});
			this.sqlSelectCommand1.CommandText = "[sp_tmTaskAssignmentSelect]";
			this.sqlSelectCommand1.CommandType = System.Data.CommandType.StoredProcedure;
			this.sqlSelectCommand1.Connection = this.sqlConnection1;
			this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@IdTask", System.Data.SqlDbType.Int, 4));
			this.Load += new System.EventHandler(this.Page_Load);
		}

		protected override void OnDataBinding(EventArgs e)
		{
			try
			{
				System.Data.DataTable dt = new DataTable();

				// These columns are pre-defined so the grid finds them by name; Fill adds any
				// other returned columns.
				dt.Columns.Add(new DataColumn("Username", typeof(string)));
				dt.Columns.Add(new DataColumn("FirstName", typeof(string)));
				dt.Columns.Add(new DataColumn("LastName", typeof(string)));

				// TaskId must be set before DataBind runs, or -1 is sent.
				this.daGetTaskAssignment.SelectCommand.Parameters["@IdTask"].Value = this.TaskId;

				this.daGetTaskAssignment.Fill(dt);

				if (dt.Rows.Count > 0)
				{
					this.DataGrid1.DataSource = dt;
					this.DataGrid1.DataBind();										
				}
				else
				{
					// The trailing <br> separates this text from whatever follows the label.
					this.lblError.Text = "No Task Assignments.<br>";
					this.lblError.Visible = true;
				}
			}
			catch(Exception ex)
			{
				this.lblError.Text = "Unexpected error occurred. Details: " + ex.Message + "<br>";
				this.lblError.Visible = true;
			}
		}
	}
}
