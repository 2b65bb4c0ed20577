/*
 * Keeps per-user source control state for a web request and loads user records from SQL Server.
 * The class sc passes most of its properties straight through to ProjectTrackingState. It also
 * keeps a list of selected files in the ASP.NET session and hands it out as comma-joined strings
 * of bounded length, so the caller must call SelectedFilesReadInit before SelectedFilesReadBlock.
 * The class scUser fills its fields from the sp_scGetUser stored procedure by matching a user name
 * and an MD5 hash of the password, then uses the loaded id to ask sp_ctUserHasExpired whether the
 * account has expired.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;

using System.Data.OleDb; 

using System.Web;
using System.Web.Caching;
using System.Web.Security;
using BraroRia.Authentication;

using BraroRia.ProjectTracking;

using SourceControlClientLib;

namespace BraroRia.ProjectTracking.SourceControl.Common
{
	public class sc
	{
        public enum UIStyle
        {
            Full=0,
            Simple
        }

		public sc()
		{
		}

        /// <summary>
        /// Each getter and setter below reads or writes ProjectTrackingState directly, so this
        /// object caches none of these values.
        /// </summary>
        public UserManagement CurrentUser
        {
            get{return ProjectTrackingState.User;}
        }
        public int CurrentProject
        {
            get{return ProjectTrackingState.ProjectId;}
            set{ProjectTrackingState.ProjectId=value;}
        }
        public int CurrentFolder
        {
            get{return ProjectTrackingState.FolderId;}
            set{ProjectTrackingState.FolderId=value;}
        }
        public int CurrentFile
        {
            get{return ProjectTrackingState.FileId;}
            set{ProjectTrackingState.FileId=value;}
        }
        public int MainPageStyle
        {
            get{return ProjectTrackingState.MainSCPageStyle;}
            set{ProjectTrackingState.MainSCPageStyle=value;}
        }
        public bool ShowDeletedFiles
        {
            get{return ProjectTrackingState.ShowDeletedFiles;}
            set{ProjectTrackingState.ShowDeletedFiles=value;}
        }
        public string DiffTool
        {
            get{return ProjectTrackingState.DiffTool;}
            set{ProjectTrackingState.DiffTool=value;}
        }
        public string DiffToolParams
        {
            get{return ProjectTrackingState.DiffToolParams;}
            set{ProjectTrackingState.DiffToolParams=value;}
        }
        public void SendCookies(HttpResponse res, HttpRequest req)
        {
            ProjectTrackingState.SendCookies();
        }

        /// <summary>
        /// The list lives in the session under "SelectedFiles" and is created empty on first read,
        /// so the getter never returns null.
        /// </summary>
        public ArrayList SelectedFiles
        {
            get
            {
                if(HttpContext.Current.Session["SelectedFiles"] == null)
                {
                    HttpContext.Current.Session["SelectedFiles"] = new ArrayList();
                    //initialize read pointer
                    _SelectedFileIndex = -1;
                }
                return (ArrayList)HttpContext.Current.Session["SelectedFiles"];
            }
            set
            {
                HttpContext.Current.Session["SelectedFiles"] = value;
                //initialize read pointer
                if (value.Count > 0)
                {
                    _SelectedFileIndex = 0;
                }
            }
        }

        /// <summary>
        /// Read cursor for the block reads: -1 means no valid position, otherwise it is the index
        /// of the next item not yet returned. It belongs to this instance, not to the session.
        /// </summary>
        int _SelectedFileIndex = -1;

        /// <summary>
        /// Sets the file collection index to the first file 
        /// and prepares it for block reads.
        /// </summary>
        /// <returns>True if index is valid to read</returns>
        public bool SelectedFilesReadInit()
        {
            // Going through SelectedFiles here also creates an empty session list if none exists
            // yet.
            if (SelectedFiles.Count == 0)
            {
                //not a valid position to read
                _SelectedFileIndex = -1;
            }
            else
            {
                //valid index to read
                _SelectedFileIndex = 0;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Read a block of files from the collection.
        /// Use SelectedFilesReadInit before calling this function.
        /// </summary>
        /// <param name="Files">Target variable.</param>
        /// <returns>True if read is successful and can continue. False if no new data.</returns>
        public bool SelectedFilesReadBlock(ref string Files)
        {
            // Uses a default limit of 3000 characters for each block.
            return SelectedFilesReadBlock(ref Files, 3000);
        }

        public bool SelectedFilesReadBlock(ref string Files, int MaxBlockLength)
        {
            Files = "";
            // A cursor equal to Count means an earlier call already returned every item.
            if (_SelectedFileIndex < 0 || _SelectedFileIndex == SelectedFiles.Count)
            {
                //not a valid position to read
                return false;
            }

            // Appends whole items until the text reaches the limit. The last append can push it
            // past the limit. Example with limit 10 and items "1234", "5678", "90": after two
            // items the text is "1234,5678," (10 characters), so the loop stops with the cursor at
            // 2.
            while (_SelectedFileIndex < SelectedFiles.Count && Files.Length < MaxBlockLength)
            {
                Files = Files + SelectedFiles[_SelectedFileIndex++].ToString() + ",";
            }
            //strip the ending ","    
            Files = Files.Substring(0, Files.Length - 1);

            //check the block is not too long
            while (Files.Length > MaxBlockLength)
            {
                // Drops whole items from the end until the text fits, and moves the cursor back by
                // one for each. Example with limit 10 and items "123456", "789012": the joined
                // text "123456,789012" has 13 characters, so it is cut to "123456" and the cursor
                // goes back to 1, ready for the next call.
                Files = Files.Substring(0, Files.LastIndexOf(","));
                _SelectedFileIndex--;
                //make the index always point to the next unprocessed item
            }

            // The cursor never passes Count, so a call that reaches this line reports true. The
            // end of the data shows up on the next call, which returns false at the cursor check.
            return _SelectedFileIndex <= SelectedFiles.Count;
        }
	}


    /// <summary>
    /// Holds one user row loaded by Load. The properties are read-only, and Valid tells whether the
    /// last Load found a match.
    /// </summary>
    public class scUser
    {
        protected int m_iIdUser;
        protected string m_strIPAddress;
        protected string m_strUserName;
        protected string m_strPassword;
        protected string m_strFirstName;
        protected string m_strLastName;
        protected string m_strTitle;
        protected decimal m_TimeZone;

        public int IdUser { get { return m_iIdUser; } }
        public string IPAddress { get { return m_strIPAddress; } }
        public string UserName { get { return m_strUserName; } }
        public string Password { get { return m_strPassword; } }
        public string FirstName { get { return m_strFirstName; } }
        public string LastName { get { return m_strLastName; } }
        public string Title { get { return m_strTitle; } }
        public decimal TimeZone { get { return m_TimeZone; } }

        protected bool m_bValid = false;
        public bool Valid { get { return m_bValid; } }

        public scUser() {}


        public bool Load(string strUserName, string strPassword)
        {
            // A failed Load clears only this flag. Fields from an earlier successful load stay as
            // they were.
            m_bValid = false;

            SqlConnection myConnection = Utility.GetSqlConnection();
            SqlCommand myCommand = new SqlCommand("sp_scGetUser", myConnection);
            myCommand.CommandType = CommandType.StoredProcedure;

            SqlParameter parameter;

            parameter = myCommand.Parameters.Add("@UserName", SqlDbType.NVarChar, 50);
            parameter.Value = strUserName.Trim();

            parameter = myCommand.Parameters.Add("@Password", SqlDbType.NVarChar, 50);
            // The procedure is matched against an MD5 hash of the trimmed password, not the typed
            // text.
            parameter.Value = FormsAuthentication.HashPasswordForStoringInConfigFile(strPassword.Trim(),"MD5");
            
            SqlDataReader myReader = null;

            try
            {
                myConnection.Open();
                myReader = myCommand.ExecuteReader();

                // Only the first returned row is used.
                if (myReader.Read())
                {
                    m_iIdUser = (int)myReader["IdUser"];
                    m_strIPAddress = myReader["IPAddress"].ToString();
                    m_strUserName = myReader["UserName"].ToString();
                    // Keeps the trimmed password as it was typed, not the hash sent to the
                    // database.
                    m_strPassword = strPassword.Trim();
                    m_strFirstName = myReader["FirstName"].ToString();
                    m_strLastName = myReader["LastName"].ToString();
                    m_strTitle = myReader["Title"].ToString();
                    m_TimeZone = decimal.Parse(myReader["TimeZone"].ToString());

                    m_bValid = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // The connection is closed whether the read succeeds or throws. Any exception is
                // passed on to the caller.
                myConnection.Close();
            }

            return m_bValid;
        }




        /// <summary>
        /// Relies on m_iIdUser, so Load should have succeeded first. Otherwise it checks id 0 or a
        /// previously loaded id.
        /// </summary>
        public bool HasExpired()
        {
            SqlConnection myConnection = Utility.GetSqlConnection();
            try
            {
                SqlCommand myCommand = new SqlCommand("sp_ctUserHasExpired", myConnection);
                myCommand.CommandType = CommandType.StoredProcedure;

                SqlParameter parameter;

                parameter = myCommand.Parameters.Add("@UserId", SqlDbType.Int);
                parameter.Value = m_iIdUser;

                parameter =  new SqlParameter("@RETURN_VALUE", SqlDbType.Int);
                parameter.Direction = ParameterDirection.ReturnValue;
                myCommand.Parameters.Add(parameter); 

                myConnection.Open();
                myCommand.ExecuteNonQuery();

                // A return value of 0 means not expired. Any other value falls through to true.
                if ((int)myCommand.Parameters["@RETURN_VALUE"].Value==0)return false;
            }
            finally
            {
                myConnection.Close();
            }
            return true;
        }
    }

}
