/*
 * Answers a client component with a text list of files for one source-control action under a
 * folder. Page_Load checks that the UserId in the query string matches the session's user. When
 * the ids are not given, it resolves project and folder names to ids through stored procedures,
 * then passes the action code to WriteFileList. WriteFileList picks one of five recursive-list
 * procedures and writes one line per row. Each helper opens and closes the shared connection dbc
 * itself, so they run one after another, never nested. Failures are swallowed, leaving an empty or
 * partial body, and the response is ended in every case.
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
	/// Summary description for GetFileList.
	/// </summary>
	public class GetFileList : System.Web.UI.Page
	{
		protected System.Data.SqlClient.SqlConnection dbc;
		protected System.Data.SqlClient.SqlCommand cmdFolderIdGet;
		protected System.Data.SqlClient.SqlCommand cmdGetRecursiveCheckInList;
		protected System.Data.SqlClient.SqlCommand cmdGetRecursiveCheckOutList;
		protected System.Data.SqlClient.SqlCommand cmdGetRecursiveGetLatestVersionList;
		protected System.Data.SqlClient.SqlCommand cmdGetRecursiveRemoveList;
		protected System.Data.SqlClient.SqlCommand cmdProjectIdGet;
		protected System.Data.SqlClient.SqlCommand cmdGetRecursiveUndoCheckOutList;
	
		private void Page_Load(object sender, System.EventArgs e)
		{
			Utility.DontTrack();
			// The client component calls with the browser's session: lists go to its user only
			// (no session redirects to the login page, as Download does).
			int SessionUserId = BraroRia.ProjectTrackingState.User.UserId;

			try
			{
				// A missing or non-numeric UserId makes int.Parse throw, and the empty catch below
				// leaves the body empty.
				int UserId = int.Parse (Request["UserId"]);
				// Returning here still runs the finally block, so a mismatched user gets an empty,
				// ended response.
				if (UserId != SessionUserId)
					return;
				string Project = (Request["Project"] == null) ? "" : Request["Project"];
				// An explicit ProjectId wins over the name; a failed name lookup yields -1, which
				// is passed on to GetFolderId unchanged.
				int ProjectId = (Request["ProjectId"] == null) ? GetProjectId (Project) : int.Parse (Request["ProjectId"]);
				string Folder = (Request["Folder"] == null) ? "" : Request["Folder"];
				int FolderId = (Request["FolderId"] == null) ? GetFolderId (ProjectId, Folder) : int.Parse (Request["FolderId"]);
				string Action = (Request["Action"] == null) ? "" : Request["Action"];

				WriteFileList (UserId, FolderId, Action);
			}
			catch {  }
			finally
			{
				Response.End ();
			}
		}

		/// <summary>
		/// Returns the return value of the project-id procedure for the given name, or -1 on any
		/// error.
		/// </summary>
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
		/// Looks the folder up by project id and relative path; any error gives -1.
		/// </summary>
		protected int GetFolderId (int ProjectId, string FolderName)
		{
			int iResult = -1;
			try 
			{
				dbc.Open () ;

				cmdFolderIdGet.Parameters ["@ProjectId"].Value = ProjectId;
				cmdFolderIdGet.Parameters ["@RelativePath"].Value = FolderName;
				cmdFolderIdGet.ExecuteNonQuery() ;
				iResult = (int)cmdFolderIdGet.Parameters ["@RETURN_VALUE"].Value ;
			}
			catch { return -1; }
			finally
			{
				dbc.Close () ;
			}
			return iResult;
		}

		protected void WriteFileList (int UserId, int FolderId, string Action)
		{
			try
			{
				dbc.Open () ;

				System.Data.SqlClient.SqlCommand cmdCurrentAction = null;

				// An empty or unknown action throws, and the catch below swallows it, so the
				// client receives no lines.
				switch (Action)
				{
					case ("CI"):  //  checkin
						cmdCurrentAction = cmdGetRecursiveCheckInList;
						break;
					case ("CO"):  //  checkout
						cmdCurrentAction = cmdGetRecursiveCheckOutList;
						break;
					case ("GET"):  //  getlatestversion
						cmdCurrentAction = cmdGetRecursiveGetLatestVersionList;
						break;
					case ("DEL"):  //  remove
						cmdCurrentAction = cmdGetRecursiveRemoveList;
						break;
					case ("UCO"):  //  undocheckout
						cmdCurrentAction = cmdGetRecursiveUndoCheckOutList;
						break;
					default:
						throw new System.Exception ("Invalid action.");
				}

				cmdCurrentAction.Parameters ["@UserId"].Value = UserId;
				cmdCurrentAction.Parameters ["@FolderId"].Value = FolderId;
				System.Data.SqlClient.SqlDataReader dr = cmdCurrentAction.ExecuteReader () ;
				while (dr.Read ())
				{
					// Each row becomes one line of four fields joined by '?', in the order IdFile,
					// Relative Path, Full Path, MD5, ending with '\n'.
					Response.Write (dr["IdFile"].ToString() + "?");
					Response.Write (dr["Relative Path"].ToString() + "?");
					Response.Write (dr["Full Path"].ToString() + "?");
					Response.Write (dr["MD5"].ToString() + "\n");
				}
				dr.Close ();
			}
			catch
			{
				// Do nothing.
			}
			finally
			{
				dbc.Close () ;
			}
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
			cmdFolderIdGet = new System.Data.SqlClient.SqlCommand();
			cmdGetRecursiveCheckInList = new System.Data.SqlClient.SqlCommand();
			cmdGetRecursiveCheckOutList = new System.Data.SqlClient.SqlCommand();
			cmdGetRecursiveGetLatestVersionList = new System.Data.SqlClient.SqlCommand();
			cmdGetRecursiveRemoveList = new System.Data.SqlClient.SqlCommand();
			cmdGetRecursiveUndoCheckOutList = new System.Data.SqlClient.SqlCommand();
			dbc.ConnectionString = ((string)(reader.GetValue("ConnectionString", typeof(string))));
			cmdProjectIdGet.CommandText = "[sp_scProjectIdGet]";
			cmdProjectIdGet.CommandType = System.Data.CommandType.StoredProcedure;
			cmdProjectIdGet.Connection = dbc;
			cmdProjectIdGet.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			cmdProjectIdGet.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ProjectName", System.Data.SqlDbType.NVarChar, 50));
			cmdFolderIdGet.CommandText = "[sp_scFolderIdGet]";
			cmdFolderIdGet.CommandType = System.Data.CommandType.StoredProcedure;
			cmdFolderIdGet.Connection = dbc;
			cmdFolderIdGet.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			cmdFolderIdGet.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ProjectId", System.Data.SqlDbType.Int, 4));
			cmdFolderIdGet.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RelativePath", System.Data.SqlDbType.NVarChar, 300));
			cmdGetRecursiveCheckInList.CommandText = "[sp_scGetRecursiveCheckInList]";
			cmdGetRecursiveCheckInList.CommandType = System.Data.CommandType.StoredProcedure;
			cmdGetRecursiveCheckInList.Connection = dbc;
			cmdGetRecursiveCheckInList.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			cmdGetRecursiveCheckInList.Parameters.Add(new System.Data.SqlClient.SqlParameter("@UserId", System.Data.SqlDbType.Int, 4));
			cmdGetRecursiveCheckInList.Parameters.Add(new System.Data.SqlClient.SqlParameter("@FolderId", System.Data.SqlDbType.Int, 4));
			cmdGetRecursiveCheckOutList.CommandText = "[sp_scGetRecursiveCheckOutList]";
			cmdGetRecursiveCheckOutList.CommandType = System.Data.CommandType.StoredProcedure;
			cmdGetRecursiveCheckOutList.Connection = dbc;
			cmdGetRecursiveCheckOutList.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			cmdGetRecursiveCheckOutList.Parameters.Add(new System.Data.SqlClient.SqlParameter("@UserId", System.Data.SqlDbType.Int, 4));
			cmdGetRecursiveCheckOutList.Parameters.Add(new System.Data.SqlClient.SqlParameter("@FolderId", System.Data.SqlDbType.Int, 4));
			cmdGetRecursiveGetLatestVersionList.CommandText = "[sp_scGetRecursiveGetLatestVersionList]";
			cmdGetRecursiveGetLatestVersionList.CommandType = System.Data.CommandType.StoredProcedure;
			cmdGetRecursiveGetLatestVersionList.Connection = dbc;
			cmdGetRecursiveGetLatestVersionList.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			cmdGetRecursiveGetLatestVersionList.Parameters.Add(new System.Data.SqlClient.SqlParameter("@UserId", System.Data.SqlDbType.Int, 4));
			cmdGetRecursiveGetLatestVersionList.Parameters.Add(new System.Data.SqlClient.SqlParameter("@FolderId", System.Data.SqlDbType.Int, 4));
			cmdGetRecursiveRemoveList.CommandText = "[sp_scGetRecursiveRemoveList]";
			cmdGetRecursiveRemoveList.CommandType = System.Data.CommandType.StoredProcedure;
			cmdGetRecursiveRemoveList.Connection = dbc;
			cmdGetRecursiveRemoveList.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			cmdGetRecursiveRemoveList.Parameters.Add(new System.Data.SqlClient.SqlParameter("@UserId", System.Data.SqlDbType.Int, 4));
			cmdGetRecursiveRemoveList.Parameters.Add(new System.Data.SqlClient.SqlParameter("@FolderId", System.Data.SqlDbType.Int, 4));
			cmdGetRecursiveUndoCheckOutList.CommandText = "[sp_scGetRecursiveUndoCheckOutList]";
			cmdGetRecursiveUndoCheckOutList.CommandType = System.Data.CommandType.StoredProcedure;
			cmdGetRecursiveUndoCheckOutList.Connection = dbc;
			cmdGetRecursiveUndoCheckOutList.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			cmdGetRecursiveUndoCheckOutList.Parameters.Add(new System.Data.SqlClient.SqlParameter("@UserId", System.Data.SqlDbType.Int, 4));
			cmdGetRecursiveUndoCheckOutList.Parameters.Add(new System.Data.SqlClient.SqlParameter("@FolderId", System.Data.SqlDbType.Int, 4));
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
