/*
 * Asks the user to confirm that a task should be marked obsolete. On the first request it reads
 * TaskId from the request, shows the task in TaskOverview1, looks up the task's project through
 * sp_tmTaskProjectSelect and disables Yes when the user lacks the per-project "Obsolete" right.
 * Clicking Yes checks that right again through GetTaskProjectId, runs sp_tmTaskMakeObsolete and
 * navigates back, while No only navigates back. Each handler opens sqlConnection1 itself and
 * closes it in finally. Any exception is shown in lblError and the user stays on the page.
 */
namespace BraroRia.ProjectTracking.TaskControl.Tasks
{
	using System;
	using System.ComponentModel;
	using System.Data;
	using System.Web;
	using System.Web.SessionState;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Data.SqlClient;

	/// <summary>
	///		Summary description for Obsolete.
	/// </summary>
	public class Obsolete : PageBase
	{
		protected System.Data.SqlClient.SqlConnection sqlConnection1;
		protected System.Data.SqlClient.SqlCommand cmdMakeObsolete;
		protected System.Data.SqlClient.SqlCommand commTaskProject;
		protected System.Web.UI.WebControls.Label lblError;
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.WebControls.Button btnYes;
		protected System.Web.UI.WebControls.Button btnNo;
		protected BraroRia.ProjectTracking.TaskControl.Tasks.Controls.TaskOverview TaskOverview1;
		private int taskId = 0;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// This runs on every request, including postbacks, so an error from an earlier request
			// stays hidden unless this request sets it again.
			lblError.Visible=false;

			if (!IsPostBack)
			{
				try
				{
					// int.Parse throws if TaskId is missing or not numeric, and the catch below
					// reports it.
					TaskOverview1.TaskId=taskId=int.Parse(Request.Params["TaskId"]);
					sqlConnection1.Open();
					commTaskProject=new SqlCommand();
					commTaskProject.CommandType=CommandType.StoredProcedure;
					commTaskProject.CommandText="sp_tmTaskProjectSelect";
					commTaskProject.Connection=sqlConnection1;

					commTaskProject.Parameters.Add("@TaskId",taskId);

					SqlDataReader sdr=commTaskProject.ExecuteReader();

					sdr.Read();

					int projectId=0;

					// When the procedure returns no row, projectId stays 0 and the right is
					// checked against project 0.
					if (sdr.HasRows)
					{
						projectId=(int)sdr["ProjectId"];
					}
					sdr.Close();

					// This per-project right is separate from the page-access right "ObsoleteTask"
					// returned by GetUserRightForAccess.
					if(!CurrentUser.HasRight("Obsolete", projectId))
					{
						btnYes.Enabled=false;
					}
				}
				catch (Exception ex)
				{
					lblError.Text="Unexpected error occurred.  Details: " + ex.Message;
					lblError.Visible=true;
				}
				finally
				{
					// Closing a SqlConnection that never opened does not throw, so this is also
					// fine when int.Parse failed before Open.
					sqlConnection1.Close();
				}
			}
		}

		/// <summary>
		/// Returns user right required for page access.
		/// </summary>
		/// <returns>User right for page.</returns>
		protected override string GetUserRightForAccess()
		{
			return "ObsoleteTask";
		}

		#region Web Form Designer generated code
		protected override void OnInit(EventArgs e)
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
			System.Configuration.AppSettingsReader configurationAppSettings = new System.Configuration.AppSettingsReader();
			this.sqlConnection1 = new System.Data.SqlClient.SqlConnection();
			this.cmdMakeObsolete = new System.Data.SqlClient.SqlCommand();
			this.btnYes.Click += new System.EventHandler(this.btnYes_Click);
			this.btnNo.Click += new System.EventHandler(this.btnNo_Click);
			// 
			// sqlConnection1
			// 
			this.sqlConnection1.ConnectionString = ((string)(configurationAppSettings.GetValue("ConnectionString", typeof(string))));
			// 
			// cmdMakeObsolete
			// 
			this.cmdMakeObsolete.CommandText = "[sp_tmTaskMakeObsolete]";
			this.cmdMakeObsolete.CommandType = System.Data.CommandType.StoredProcedure;
			this.cmdMakeObsolete.Connection = this.sqlConnection1;
			this.cmdMakeObsolete.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			this.cmdMakeObsolete.Parameters.Add(new System.Data.SqlClient.SqlParameter("@TaskId", System.Data.SqlDbType.Int, 4));
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

		private void btnYes_Click(object sender, System.EventArgs e)
		{
			try
			{
				// The connection must be open before GetTaskProjectId runs, because that method
				// uses it without opening it.
				sqlConnection1.Open();
				int id=int.Parse(Request.Params["TaskId"]);
				// The right is checked again here because Page_Load only checks it on the first
				// request, not on the postback that delivers this click.
				if(!CurrentUser.HasRight("Obsolete", GetTaskProjectId(id)))
				{
					btnYes.Enabled=false;
					return;
				}
				cmdMakeObsolete.Parameters["@TaskId"].Value=Request.Params["TaskId"];
				// If the procedure throws, NavigateBack is skipped and the error is shown on this
				// page.
				cmdMakeObsolete.ExecuteNonQuery();
				// After everything is done for sure, navigating back
				NavigateBack();
			}
			catch (Exception ex)
			{
				lblError.Text="Unexpected error occurred.  Details: " + ex.Message;
				lblError.Visible=true; 
			}
			finally
			{
				sqlConnection1.Close();
			}
			
		}

		private void btnNo_Click(object sender, System.EventArgs e)
		{
			NavigateBack();
		}

		/// <summary>
		/// Expects sqlConnection1 to be open already. It returns 0 when the task has no row, and it
		/// closes the reader in finally so the caller can reuse or close the connection.
		/// </summary>
		private int GetTaskProjectId(int id)
		{
			SqlCommand comm=new SqlCommand("sp_tmTaskProjectSelect", sqlConnection1);
			comm.CommandType=CommandType.StoredProcedure;
			comm.Parameters.Add("@TaskId",id);
			int projectId=0;
			SqlDataReader sdr=comm.ExecuteReader();
			try
			{
				if (sdr.Read())
				{
					projectId=(int)sdr["ProjectId"];
				}
			}
			finally
			{
				sdr.Close();
			}
			return projectId;
		}
	}
}
