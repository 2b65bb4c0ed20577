/*
 * Receives files from the source-control client and stores them in SQL Server through stored
 * procedures. Page_Load reads query fields, picks one action from which fields are present, and
 * calls one helper: storing or clearing build files, adding a new file, undoing a checkout, or
 * checking in a new version. The upload helpers take the raw request body as the file contents and
 * reject it unless its length equals the compressed size sent with it. All helpers share one
 * connection and the commands that InitializeComponent builds. A helper reports false when its
 * procedure throws or, outside build clearing, returns -1, and Page_Load turns that into status
 * 500 with an empty body.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using System.Configuration;

namespace BraroRia.ProjectTracking.SourceControl.Client
{
	/// <summary>
	/// Summary description for Upload.
	/// </summary>
	public class Upload : System.Web.UI.Page
	{
		protected System.Data.SqlClient.SqlCommand cmdCheckIn;
		protected System.Data.SqlClient.SqlCommand cmdUndoCheckOut;
		protected System.Data.SqlClient.SqlCommand cmdAddFile;
		protected System.Data.SqlClient.SqlCommand cmdAddBuildFile;
		/// <summary>
		/// Every command is bound to this one connection; each helper opens it and closes it in a
		/// finally block, so it is never left open after a request.
		/// </summary>
		protected System.Data.SqlClient.SqlConnection dbc;
		protected System.Data.SqlClient.SqlCommand cmdBuildDeleteBuildFiles;
	
		private void Page_Load(object sender, System.EventArgs e)
		{
			BraroRia.ProjectTracking.Utility.DontTrack();
			// Each upload changes stored data, so the response must not be served from a cache.
			Response.Cache.SetCacheability(HttpCacheability.NoCache);
			// The client component calls with the browser's session: files are stored for its user
			// only (no session redirects to the login page, as Download does).
			int iSessionUserId=BraroRia.ProjectTrackingState.User.UserId;
			int iFileId = (Request["FileId"]==null)?-1:int.Parse(Request["FileId"]);
			int iFileSize = (Request["FileSize"]==null)?0:int.Parse(Request["FileSize"]);
			int iFileSizeCompressed = (Request["FileSizeCompressed"]==null)?0:int.Parse(Request["FileSizeCompressed"]);
			string sMD5 = (Request["MD5"]==null)?"":Request["MD5"];

			bool bNotChanged = (Request["NotChanged"]==null)?false:(int.Parse(Request["NotChanged"])==1);

			// new file
			string sNewFileName = (Request["FullPath"]==null)?"":(Request["FullPath"]);
			// This id comes from the request; below it is only accepted when it matches the
			// session user.
			int iUserId = (Request["UserId"]==null)?-1:int.Parse(Request["UserId"]);

			// build files
			int iBuildId = (Request["BuildId"]==null)?-1:int.Parse(Request["BuildId"]);
			string sBuildFolder = (Request["BuildFolder"]==null)?"":(Request["BuildFolder"]);

			int iTaskId = (Request["TaskId"]==null)?-1:int.Parse(Request["TaskId"]);

            bool bInit=(Request["Init"]!=null && (int.Parse(Request["Init"])==1));

            

			// A failed upload answers 500, as a bad number in the query does, so the client does not
			// take it for stored.
			bool bStored=false;
			try
			{
				// The branches are tried in order, so the user check runs first; a build upload
				// needs user, build and folder, a new file needs user and path, and a request with
				// neither falls through to undo or check-in by FileId, which is -1 when absent.
				if(iUserId!=-1 && iUserId!=iSessionUserId)
				{
					// another user's id: nothing is stored
				}
				else if(iUserId!=-1 && iBuildId!=-1 && sBuildFolder!="")
				{
					// we are uploading a build file
				    bStored=AddBuildFile(iUserId,iBuildId,sBuildFolder,sNewFileName,iFileSize,iFileSizeCompressed,sMD5,bInit);
				}
				else if(iUserId!=-1 && sNewFileName!="")
				{
					// we are adding a new file
					bStored=AddFile(iUserId,sNewFileName,iFileSize,iFileSizeCompressed,sMD5,iTaskId);
				}
				else if(bNotChanged)
				{
					// file wasn't changed, undo the checkout
					bStored=UndoCheckOut(iFileId,iSessionUserId);
				}
				else
				{
					// normal checkin
					bStored=GetUploaded(iFileId,iFileSize,iFileSizeCompressed,Request["Comment"],sMD5,iTaskId,iSessionUserId);
				}
				if(!bStored)
					Response.StatusCode=500;
			}
			finally
			{
				// Response.End stops the page here, so nothing else is rendered, whether or not a
				// helper threw.
				Response.End();			
			}
		}

		protected bool AddBuildFile(int iUserId,int iBuildId,string strBuildFolder,string strFullPath,int iFileSize,int iFileSizeCompressed, string strMD5Checksum,bool bInit)
		{
            // Init clears every stored file of the build and returns without reading the body;
            // only an exception counts as failure, and the procedure's return value is not
            // checked.
            if(bInit)
            {
                try
                {
                    dbc.Open();
                    cmdBuildDeleteBuildFiles.Parameters["@BuildId"].Value=iBuildId;
                    cmdBuildDeleteBuildFiles.ExecuteNonQuery();
                }
                catch
                {
                    return false;
                }
                finally
                {
                    dbc.Close();
                }
                return true;
            }

			// read the contents
			byte [] full;
			try
			{
				// The whole body is read into memory at once and taken as the compressed file
				// contents.
				full = Request.BinaryRead(Request.ContentLength);
			}
			catch
			{
				return false;
			}

			// verify the size
			if(full.Length!=iFileSizeCompressed)
			{
				return false;
			}

			// upload contents
			int iResult=-1;
			try
			{
				dbc.Open();
			
				// Set up the parameters
				cmdAddBuildFile.Parameters["@UserId"].Value=iUserId;
				cmdAddBuildFile.Parameters["@BuildId"].Value=iBuildId;
				cmdAddBuildFile.Parameters["@BuildFolder"].Value=strBuildFolder;
				cmdAddBuildFile.Parameters["@FilePath"].Value=strFullPath;
				cmdAddBuildFile.Parameters["@CompressedSize"].Value=iFileSizeCompressed;
				cmdAddBuildFile.Parameters["@OriginalSize"].Value=iFileSize;
				cmdAddBuildFile.Parameters["@MD5Sum"].Value=strMD5Checksum;
				cmdAddBuildFile.Parameters["@FileContents"].Value=full;

				cmdAddBuildFile.ExecuteNonQuery(); 

				// The procedure's return value: -1 means failure and any other value counts as
				// stored.
				iResult=(int)cmdAddBuildFile.Parameters["@RETURN_VALUE"].Value;
			}
			catch(System.Exception eOops)
			{
				string s=eOops.Message;
				iResult=-1;
			}
			finally
			{
				dbc.Close();
			}
			
			if(iResult==-1) { return false; }

			return true;
		}

		protected bool AddFile(int iUserId, string strFullPath,int iFileSize, int iFileSizeCompressed, string strMD5Checksum, int iTaskId)
		{
			// read the contents
			byte [] full;
			try
			{
				full = Request.BinaryRead(Request.ContentLength);
			}
			catch
			{
				return false;
			}

			// verify the size
			if(full.Length!=iFileSizeCompressed)
			{
				return false;
			}

			// upload contents
			int iResult=-1;
			try
			{
				dbc.Open();
			
				// Set up the parameters
				cmdAddFile.Parameters["@UserId"].Value=iUserId;
				cmdAddFile.Parameters["@FilePath"].Value=strFullPath;
				cmdAddFile.Parameters["@OriginalSize"].Value=iFileSize;
				cmdAddFile.Parameters["@CompressedSize"].Value=iFileSizeCompressed;
				cmdAddFile.Parameters["@MD5Sum"].Value=strMD5Checksum;
				cmdAddFile.Parameters["@FileContents"].Value=full;
				// A task id of 0 or less, including -1 when TaskId is absent, is stored as NULL,
				// so the file is linked to no task.
				cmdAddFile.Parameters["@TaskId"].Value=(iTaskId>0)?iTaskId:(object)System.DBNull.Value;
				// The project comes from ProjectTrackingState, not from the request.
				cmdAddFile.Parameters["@IdProject"].Value=BraroRia.ProjectTrackingState.ProjectId;

				cmdAddFile.ExecuteNonQuery(); 

				iResult=(int)cmdAddFile.Parameters["@RETURN_VALUE"].Value;
			}
			catch(System.Exception eOops)
			{
				string s=eOops.Message;
			}
			finally
			{
				dbc.Close();
			}
			
			// iResult starts at -1, so an exception before the return value is read also yields
			// false.
			if(iResult==-1) { return false; }

			return true;
		}

		protected bool UndoCheckOut(int iFileId,int iUserId)
		{
			try
			{
				dbc.Open();
			
				// Set up the parameters
				cmdUndoCheckOut.Parameters["@UserId"].Value=iUserId; // only the owner may undo the checkout
				cmdUndoCheckOut.Parameters["@FileId"].Value=iFileId;

				cmdUndoCheckOut.ExecuteNonQuery(); 

				// verify the result
				int iResult=(int)cmdUndoCheckOut.Parameters["@RETURN_VALUE"].Value;
				// A return inside try still runs the finally block, so the connection is closed on
				// every path.
				if(iResult==-1) 
				{ 
					return false; 
				}
			}
			catch(System.Exception eOops)
			{
				string s=eOops.Message;
				return false;
			}
			finally
			{
				dbc.Close();
			}
			
			return true;
		}

		protected bool GetUploaded(int iFileId, int iFileSize, int iFileSizeCompressed, string strComment, string strMD5Checksum, int iTaskId, int iUserId)
		{
			// read the contents
			byte [] full;
			try
			{
				full = Request.BinaryRead(Request.ContentLength);
			}
			catch
			{
				return false;
			}

			// verify the size
			if(full.Length!=iFileSizeCompressed)
			{
				return false;
			}

			// upload contents
			try
			{
				dbc.Open();
			
				// Set up the parameters
				cmdCheckIn.Parameters["@IdFile"].Value=iFileId;
				cmdCheckIn.Parameters["@Comment"].Value="";
				cmdCheckIn.Parameters["@OriginalSize"].Value=iFileSize;
				cmdCheckIn.Parameters["@CompressedSize"].Value=iFileSizeCompressed;
				cmdCheckIn.Parameters["@MD5Sum"].Value=strMD5Checksum;
				// This value replaces the empty comment set above; a missing Comment field passes
				// null.
				cmdCheckIn.Parameters["@Comment"].Value=strComment;
				cmdCheckIn.Parameters["@FileContents"].Value=full;
				cmdCheckIn.Parameters["@TaskId"].Value=(iTaskId>0)?iTaskId:(object)System.DBNull.Value;
				cmdCheckIn.Parameters["@UserId"].Value=iUserId;

				cmdCheckIn.ExecuteNonQuery(); 

				// verify the result
				int iResult=(int)cmdCheckIn.Parameters["@RETURN_VALUE"].Value;
				if(iResult==-1) 
				{ 
					return false; 
				}
			}
			catch(System.Exception eOops)
			{
				string s=eOops.Message;
				return false;
			}
			finally
			{
				dbc.Close();
			}
			
			return true;
		}

		/// <summary>
		/// InitializeComponent must run here, before Load fires, so that the commands and
		/// connection exist and Page_Load is attached.
		/// </summary>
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
			System.Configuration.AppSettingsReader configurationAppSettings = new System.Configuration.AppSettingsReader();
			this.cmdCheckIn = new System.Data.SqlClient.SqlCommand();
			this.dbc = new System.Data.SqlClient.SqlConnection();
			this.cmdUndoCheckOut = new System.Data.SqlClient.SqlCommand();
			this.cmdAddFile = new System.Data.SqlClient.SqlCommand();
			this.cmdAddBuildFile = new System.Data.SqlClient.SqlCommand();
			this.cmdBuildDeleteBuildFiles=new System.Data.SqlClient.SqlCommand();
			this.cmdCheckIn.CommandText = "[sp_scFileCheckIn]";
			this.cmdCheckIn.CommandType = System.Data.CommandType.StoredProcedure;
			this.cmdCheckIn.Connection = this.dbc;
			this.cmdCheckIn.Parameters.Add(new System.Data.SqlClient.SqlParameter("@IdFile", System.Data.SqlDbType.Int, 4));
			this.cmdCheckIn.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Comment", System.Data.SqlDbType.NVarChar, 300));
			this.cmdCheckIn.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			this.cmdCheckIn.Parameters.Add(new System.Data.SqlClient.SqlParameter("@OriginalSize", System.Data.SqlDbType.Int, 4));
			this.cmdCheckIn.Parameters.Add(new System.Data.SqlClient.SqlParameter("@CompressedSize", System.Data.SqlDbType.Int, 4));
			this.cmdCheckIn.Parameters.Add(new System.Data.SqlClient.SqlParameter("@MD5Sum", System.Data.SqlDbType.Char, 32));
			this.cmdCheckIn.Parameters.Add(new System.Data.SqlClient.SqlParameter("@FileContents", System.Data.SqlDbType.Image, 0x7fffffff));
			this.cmdCheckIn.Parameters.Add(new System.Data.SqlClient.SqlParameter("@TaskId", System.Data.SqlDbType.Int, 4));
			this.cmdCheckIn.Parameters.Add(new System.Data.SqlClient.SqlParameter("@UserId", System.Data.SqlDbType.Int, 4));
			this.dbc.ConnectionString = ((string)(configurationAppSettings.GetValue("ConnectionString", typeof(string))));
			this.cmdUndoCheckOut.CommandText = "[sp_scFileUndoCheckOut]";
			this.cmdUndoCheckOut.CommandType = System.Data.CommandType.StoredProcedure;
			this.cmdUndoCheckOut.Connection = this.dbc;
			this.cmdUndoCheckOut.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			this.cmdUndoCheckOut.Parameters.Add(new System.Data.SqlClient.SqlParameter("@UserId", System.Data.SqlDbType.Int, 4));
			this.cmdUndoCheckOut.Parameters.Add(new System.Data.SqlClient.SqlParameter("@FileId", System.Data.SqlDbType.Int, 4));
			this.cmdAddFile.CommandText = "[sp_scAddFile]";
			this.cmdAddFile.CommandType = System.Data.CommandType.StoredProcedure;
			this.cmdAddFile.Connection = this.dbc;
			this.cmdAddFile.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			this.cmdAddFile.Parameters.Add(new System.Data.SqlClient.SqlParameter("@UserId", System.Data.SqlDbType.Int, 4));
			this.cmdAddFile.Parameters.Add(new System.Data.SqlClient.SqlParameter("@FilePath", System.Data.SqlDbType.NVarChar, 660));
			this.cmdAddFile.Parameters.Add(new System.Data.SqlClient.SqlParameter("@OriginalSize", System.Data.SqlDbType.Int, 4));
			this.cmdAddFile.Parameters.Add(new System.Data.SqlClient.SqlParameter("@CompressedSize", System.Data.SqlDbType.Int, 4));
			this.cmdAddFile.Parameters.Add(new System.Data.SqlClient.SqlParameter("@MD5Sum", System.Data.SqlDbType.Char, 32));
			this.cmdAddFile.Parameters.Add(new System.Data.SqlClient.SqlParameter("@FileContents", System.Data.SqlDbType.Image, 0x7fffffff));
			this.cmdAddFile.Parameters.Add(new System.Data.SqlClient.SqlParameter("@TaskId", System.Data.SqlDbType.Int, 4));
			this.cmdAddFile.Parameters.Add(new System.Data.SqlClient.SqlParameter("@IdProject", System.Data.SqlDbType.Int, 4));

			// build stuff
			this.cmdAddBuildFile.CommandText = "[sp_scAddBuildFile]";
			this.cmdAddBuildFile.CommandType = System.Data.CommandType.StoredProcedure;
			this.cmdAddBuildFile.Connection = this.dbc;
			this.cmdAddBuildFile.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			this.cmdAddBuildFile.Parameters.Add(new System.Data.SqlClient.SqlParameter("@UserId", System.Data.SqlDbType.Int, 4));
			this.cmdAddBuildFile.Parameters.Add(new System.Data.SqlClient.SqlParameter("@BuildId", System.Data.SqlDbType.Int, 4));
			this.cmdAddBuildFile.Parameters.Add(new System.Data.SqlClient.SqlParameter("@BuildFolder", System.Data.SqlDbType.NVarChar, 200));
			this.cmdAddBuildFile.Parameters.Add(new System.Data.SqlClient.SqlParameter("@FilePath", System.Data.SqlDbType.NVarChar, 660));
			this.cmdAddBuildFile.Parameters.Add(new System.Data.SqlClient.SqlParameter("@OriginalSize", System.Data.SqlDbType.Int, 4));
			this.cmdAddBuildFile.Parameters.Add(new System.Data.SqlClient.SqlParameter("@CompressedSize", System.Data.SqlDbType.Int, 4));
			this.cmdAddBuildFile.Parameters.Add(new System.Data.SqlClient.SqlParameter("@MD5Sum", System.Data.SqlDbType.Char, 32));
			this.cmdAddBuildFile.Parameters.Add(new System.Data.SqlClient.SqlParameter("@FileContents", System.Data.SqlDbType.Image, 0x7fffffff));

            this.cmdBuildDeleteBuildFiles.CommandText = "[sp_scBuildDeleteBuildFiles]";
			this.cmdBuildDeleteBuildFiles.CommandType = System.Data.CommandType.StoredProcedure;
			this.cmdBuildDeleteBuildFiles.Connection = this.dbc;
			this.cmdBuildDeleteBuildFiles.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			this.cmdBuildDeleteBuildFiles.Parameters.Add(new System.Data.SqlClient.SqlParameter("@BuildId", System.Data.SqlDbType.Int, 4));
			
			this.Load += new System.EventHandler(this.Page_Load);			
		}		
	}
}
