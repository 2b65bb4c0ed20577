/*
 * Streams one stored file revision to an authenticated caller as a binary body. Page_Load
 * authenticates from the URL and takes a revision id from the query string; given only a file id,
 * it asks a stored procedure for the latest revision. OutputFile then reads that revision's row
 * and writes two size headers followed by the stored contents. Both helpers share the connection
 * dbc, each opening and closing it around its own query.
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
	/// Summary description for Download.
	/// </summary>
	public class Download : System.Web.UI.Page
	{
		protected System.Data.SqlClient.SqlConnection dbc;
		protected System.Data.SqlClient.SqlCommand cmdRevision;
		protected System.Data.SqlClient.SqlCommand cmdGetLatestRevision;
	
		private void Page_Load(object sender, System.EventArgs e)
		{
			Utility.DontTrack();

			BraroRia.Authentication.UserManagement.AuthenticateFromURL(this);
			// A user id of -1 after authentication ends the handler with nothing written.
			if (BraroRia.ProjectTrackingState.User.UserId == -1)
			{
				return;
			}

			Response.Cache.SetCacheability(HttpCacheability.NoCache) ;

			int FileId = -1;
			// Convert.ToInt32 throws on a non-numeric value, and nothing in this handler catches
			// it.
			if (Request["FileId"] != null) 
				FileId = System.Convert.ToInt32(Request["FileId"]);

			int RevisionId = -1;
			if(Request["RevisionId"] != null)
				RevisionId = System.Convert.ToInt32(Request["RevisionId"]);
			else
				RevisionId = GetLatestRevision(FileId);

			// -1 here means no file id was given, the latest-revision lookup failed, or the query
			// string itself held -1.
			if(RevisionId != -1)
				OutputFile(RevisionId);
			else
				Response.End();
		}


		/// <summary>
		/// Returns the procedure's return value, or -1 for a missing file id or any failure,
		/// including a null return value that fails the int cast.
		/// </summary>
		private int GetLatestRevision (int iFileId)
		{
			if(iFileId == -1)
				return (-1);
			int iRes = -1;
			try 
			{
				dbc.Open () ;
				cmdGetLatestRevision.Parameters ["@FileId"].Value = iFileId ;
				cmdGetLatestRevision.ExecuteNonQuery () ;
				iRes = (int)cmdGetLatestRevision.Parameters ["@RETURN_VALUE"].Value ;
			}
			catch { iRes = -1; }
			finally 
			{
				dbc.Close () ;
			}
			return iRes;
		}
	
	
		private bool OutputFile (int iRevisionId) 
		{
			bool written = false;
			try 
			{
				dbc.Open () ;
				cmdRevision.Parameters ["@IdRevision"].Value = iRevisionId ;
				System.Data.SqlClient.SqlDataReader dr = cmdRevision.ExecuteReader () ;
				// With no row for the revision, it returns false before anything is written, and
				// the finally block still closes the connection.
				if(dr.HasRows == false || dr.Read () == false)
					return false;

				uint uiOriginalSize = (uint)((int)dr ["OriginalSize"]);
				// Each size is written as four bytes, lowest byte first: an OriginalSize of 1000
				// (0x3E8) becomes E8 03 00 00.
				byte[] bufOriginalSize = 
				{
					(byte)(uiOriginalSize & 0xFF),
					(byte)((uiOriginalSize >> 8) & 0xFF),
					(byte)((uiOriginalSize >> 16) & 0xFF),
					(byte)((uiOriginalSize >> 24) & 0xFF) 
				};

				uint  uiCompressedSize = (uint)((int)dr ["CompressedSize"]);
				byte[] bufCompressedSize = 
				{
					(byte)(uiCompressedSize & 0xFF),
					(byte)((uiCompressedSize >> 8) & 0xFF),
					(byte)((uiCompressedSize >> 16) & 0xFF),
					(byte)((uiCompressedSize >> 24) & 0xFF) 
				};

				Response.BufferOutput = true;
				Response.ContentType = "application/octet-stream";
			
				Response.BinaryWrite (bufOriginalSize);
				Response.BinaryWrite (bufCompressedSize);
				Response.BinaryWrite ((byte[])dr["FileContents"]);
				// Response.End ends the request by raising ThreadAbortException, so control jumps
				// to the finally block, which closes the connection.
				Response.End () ;
			
				written = true;
			}
			finally 
			{
				dbc.Close ();
			}
			return written;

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
			cmdGetLatestRevision = new System.Data.SqlClient.SqlCommand();
			cmdRevision = new System.Data.SqlClient.SqlCommand();
			dbc.ConnectionString = ((string)(reader.GetValue("ConnectionString", typeof(string))));
			cmdGetLatestRevision.CommandText = "[sp_scGetLatestRevisionOfFile]";
			cmdGetLatestRevision.CommandType = System.Data.CommandType.StoredProcedure;
			cmdGetLatestRevision.Connection = dbc;
			cmdGetLatestRevision.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			cmdGetLatestRevision.Parameters.Add(new System.Data.SqlClient.SqlParameter("@FileId", System.Data.SqlDbType.Int, 4));
			cmdRevision.CommandText = "[sp_scRevisionGet]";
			cmdRevision.CommandType = System.Data.CommandType.StoredProcedure;
			cmdRevision.Connection = dbc;
			cmdRevision.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			cmdRevision.Parameters.Add(new System.Data.SqlClient.SqlParameter("@IdRevision", System.Data.SqlDbType.Int, 4));
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
