/*
 * Returns, as plain text, the working-folder path stored for a user and project. Page_Load checks
 * the query's UserId against the session's user and resolves the project name to an id when no
 * ProjectId is given. It then writes whatever RetrieveFolderFromDatabase returns. Both helpers
 * open and close the shared connection dbc themselves; errors are swallowed, and the response is
 * ended in every case.
 */
namespace BraroRia.ProjectTracking.SourceControl.Client
{
	using System;
	using System.ComponentModel;
	using System.Data;
	using System.Web;
	using System.Web.SessionState;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using BraroRia.ProjectTracking.Common;
	using SourceControlClientLib;

	/// <summary>
	/// Summary description for GetWorkingFolder.
	/// </summary>
	public class GetWorkingFolder : System.Web.UI.Page
	{
		protected System.Data.SqlClient.SqlConnection dbc;
		protected System.Data.SqlClient.SqlCommand cmdProjectIdGet;
		protected System.Data.SqlClient.SqlCommand cmdUserProjectPathGet;
	
		private void Page_Load(object sender, System.EventArgs e)
		{
			Utility.DontTrack();
			// The client component calls with the browser's session: the folder goes to its user only
			// (no session redirects to the login page, as Download does).
			int SessionUserId = BraroRia.ProjectTrackingState.User.UserId;

			try
			{
				// A missing or non-numeric UserId throws into the empty catch, so nothing is
				// written.
				int UserId = int.Parse (Request["UserId"]);
				if (UserId != SessionUserId)
					return;
				string Project = (Request["Project"] == null) ? "" : Request["Project"];
				// An explicit ProjectId wins over the name; a failed name lookup passes -1 on to
				// the path query.
				int ProjectId = (Request["ProjectId"] == null) ? GetProjectId (Project) : int.Parse (Request["ProjectId"]);

				string strPath = RetrieveFolderFromDatabase (UserId, ProjectId);
				Response.Write (strPath);
			}
			catch {  }
			finally
			{
				Response.End ();
			}
		}

		protected int GetProjectId (string Project)
		{
			int iResult = -1;

			try
			{
				dbc.Open () ;
				cmdProjectIdGet.Parameters["@ProjectName"].Value = Project;
				cmdProjectIdGet.ExecuteNonQuery();
				iResult = (int)cmdProjectIdGet.Parameters ["@RETURN_VALUE"].Value ;
			}
			catch { return -1; }
			finally
			{
				dbc.Close();
			}

			return iResult;
		}

		/// <summary>
		/// Returns RootPath from the first row only; no row, any error, or a DBNull RootPath (which
		/// fails the string cast) gives an empty string.
		/// </summary>
		protected string RetrieveFolderFromDatabase (int UserId, int ProjectId)
		{
			string strResult = "";

			try 
			{
				dbc.Open () ;

				cmdUserProjectPathGet.Parameters["@UserId"].Value = UserId;
				cmdUserProjectPathGet.Parameters["@ProjectId"].Value = ProjectId;
				System.Data.SqlClient.SqlDataReader dr = cmdUserProjectPathGet.ExecuteReader ();
				if (dr.Read ())
				{
					strResult = (string)dr["RootPath"];
				}
			}
			catch { return ""; }
			finally
			{
				dbc.Close() ;
			}

			return strResult;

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
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			System.Configuration.AppSettingsReader reader = new System.Configuration.AppSettingsReader();
			dbc = new System.Data.SqlClient.SqlConnection();
			cmdProjectIdGet = new System.Data.SqlClient.SqlCommand();
			cmdUserProjectPathGet = new System.Data.SqlClient.SqlCommand();
			dbc.ConnectionString = ((string)(reader.GetValue("ConnectionString", typeof(string))));
			cmdProjectIdGet.CommandText = "[sp_scProjectIdGet]";
			cmdProjectIdGet.CommandType = System.Data.CommandType.StoredProcedure;
			cmdProjectIdGet.Connection = dbc;
			cmdProjectIdGet.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			cmdProjectIdGet.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ProjectName", System.Data.SqlDbType.NVarChar, 50));
			cmdUserProjectPathGet.CommandText = "[sp_scUserProjectPathGet]";
			cmdUserProjectPathGet.CommandType = System.Data.CommandType.StoredProcedure;
			cmdUserProjectPathGet.Connection = dbc;
			cmdUserProjectPathGet.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			cmdUserProjectPathGet.Parameters.Add(new System.Data.SqlClient.SqlParameter("@UserId", System.Data.SqlDbType.Int, 4));
			cmdUserProjectPathGet.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ProjectId", System.Data.SqlDbType.Int, 4));
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
