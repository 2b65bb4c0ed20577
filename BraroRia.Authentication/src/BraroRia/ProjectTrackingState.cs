/*
 * Keeps per-user source-control preferences and the current project, folder and file in the
 * ASP.NET session, and mirrors most of them into a browser cookie that lasts ten years. Each
 * public setter stores its value under a session key and raises the session flag
 * PreferencesChanged. SendCookies, meant to be called on each request, writes the cookie when that
 * flag is set. Once per session, it also copies the request cookie back into the session through
 * the same setters. ProjectId falls back to a stored-procedure lookup keyed by User, which
 * redirects to the login page when no user is in session.
 */
using System;
using System.Web;
using System.Data;
using System.Data.SqlClient;
using System.Web.SessionState;

namespace BraroRia
{
	public class ProjectTrackingState
	{
		public ProjectTrackingState()
		{
		}

		/// <summary>
		/// Session-backed flag raised by the public setters; a missing key reads as false, so a new
		/// session starts with nothing to save.
		/// </summary>
		private static bool PreferencesChanged
		{
			get
			{
				if( HttpContext.Current.Session["PreferencesChanged"] == null )
					return false;

				return Convert.ToBoolean( HttpContext.Current.Session["PreferencesChanged"] );
			}
			set
			{
				HttpContext.Current.Session["PreferencesChanged"] = value;
			}
		}

		/// <summary>
		/// Session-backed flag marking that the request cookie has already been copied into this
		/// session; a missing key reads as false, so the first SendCookies call performs the load.
		/// </summary>
		private static bool PreferencesLoaded
		{
			get
			{
				if( HttpContext.Current.Session["PreferencesLoaded"] == null )
					return false;

				return Convert.ToBoolean( HttpContext.Current.Session["PreferencesLoaded"] );
			}
			set
			{
				HttpContext.Current.Session["PreferencesLoaded"] = value;
			}
		}

		public static void SendCookies()
		{
			// Save preferences
			if( PreferencesChanged )
			{
				// Saving runs before loading, so when both apply in one call the response cookie
				// carries the current session values, and the session is then overwritten from the
				// request cookie.
				DateTime now = System.DateTime.Now;
				HttpCookie cookie = new HttpCookie("SourceControlPreferences");
				cookie.Values.Add( "MainPageStyle", MainSCPageStyle.ToString() );
				cookie.Values.Add( "ShowDeletedFiles", ShowDeletedFiles.ToString() );
				// ProjectId is not written here; only folder, file, page style, the deleted-files
				// flag and the diff settings travel through the cookie.
				cookie.Values.Add( "CurrentFolder", FolderId.ToString() );
				cookie.Values.Add( "CurrentFile", FileId.ToString() );
				cookie.Values.Add( "DiffTool", DiffTool );
				cookie.Values.Add( "DiffToolParams", DiffToolParams );
				
				// Uses server local time; the cookie is meant to outlive the session so
				// preferences return on the next visit.
				cookie.Expires = now.AddYears(10);

				// Set the cookie to the User
				HttpContext.Current.Response.Cookies.Add(cookie);

				PreferencesChanged = false;
			}

			// Load preferences
			if( !PreferencesLoaded )
			{
				// A missing key yields null, which Convert turns into 0 or false, and the string
				// getters read back as their defaults; a non-numeric or non-boolean value raises
				// FormatException.
				HttpCookie cookie = HttpContext.Current.Request.Cookies["SourceControlPreferences"];
				// Check if the cookie exists
				if( cookie != null )
				{
					// Main style
					MainSCPageStyle = Convert.ToInt32( cookie.Values["MainPageStyle"] );
					// Show deleted files
					ShowDeletedFiles = Convert.ToBoolean( cookie.Values["ShowDeletedFiles"] );
					// Folder Id
					FolderId = Convert.ToInt32( cookie.Values["CurrentFolder"] );
					// File Id
					FileId = Convert.ToInt32( cookie.Values["CurrentFile"] );
					// Diff tool
					DiffTool = cookie.Values["DiffTool"];
					// Diff tool params
					DiffToolParams = cookie.Values["DiffToolParams"];
				}

				// Update state
				PreferencesLoaded = true;
				// The setters called above each raised PreferencesChanged, so it is cleared here;
				// otherwise the next call would re-send the cookie that was just read.
				PreferencesChanged = false;
			}
		}

		public static BraroRia.Authentication.UserManagement User
		{
			get
			{
				// Response.Redirect ends the request by throwing ThreadAbortException, so the cast
				// below is reached only when a user is in session.
				if (HttpContext.Current.Session["CurrentUser"] == null)
					HttpContext.Current.Response.Redirect("~/Authentication/Login.aspx?ReturnUrl=" + HttpUtility.UrlEncode( HttpContext.Current.Request.RawUrl ) );

				return (BraroRia.Authentication.UserManagement) HttpContext.Current.Session["CurrentUser"];
			}
		}

		public static int ProjectId
		{
			get
			{
				// The looked-up id is returned but not stored in the session, so every read
				// without a session value repeats the query; -1 means the procedure returned no
				// row.
				if( HttpContext.Current.Session["CurrentProjectId"] == null )
				{
					SqlConnection cn = new SqlConnection( BraroRia.ProjectTracking.Utility.ConnectionString );
					try
					{
						cn.Open();

						SqlCommand cm = cn.CreateCommand();
			
						// Get Data
						cm.CommandType	= CommandType.StoredProcedure;
						cm.CommandText	= "sp_scProjectGetUser";
						cm.Parameters.Add("@IdUser", User.UserId );
			
						SqlDataReader dr = cm.ExecuteReader();

						// If data exists, create a cookie
						if( dr.Read() )
						{
							// Only the first row is used.
							PreferencesChanged = true;
							return (int) dr["IdProject"];
						}
					}
					catch
					{
						throw;
					}
					finally
					{
						cn.Close();
					}
					return -1;
				}

				return Convert.ToInt32( HttpContext.Current.Session["CurrentProjectId"] );
			}
			set
			{
				HttpContext.Current.Session["CurrentProjectId"] = value;
				PreferencesChanged = true;
			}
		}

		public static int FolderId
		{
			get
			{
				if( HttpContext.Current.Session["CurrentFolderId"] == null )
					return -1;

				return Convert.ToInt32( HttpContext.Current.Session["CurrentFolderId"] );
			}
			set
			{
				HttpContext.Current.Session["CurrentFolderId"] = value;
				PreferencesChanged = true;
			}
		}

		public static int FileId
		{
			get
			{
				if( HttpContext.Current.Session["CurrentFileId"] == null )
					return -1;

				return Convert.ToInt32( HttpContext.Current.Session["CurrentFileId"] );
			}
			set
			{
				HttpContext.Current.Session["CurrentFileId"] = value;
				PreferencesChanged = true;
			}
		}

		/// <summary>
		/// Stored as a string in the session and converted back on read; reads as 0 when unset.
		/// </summary>
		public static int MainSCPageStyle
		{
			get
			{
				if( HttpContext.Current.Session["MainSCPageStyle"] == null )
					return 0;

				return Convert.ToInt32( HttpContext.Current.Session["MainSCPageStyle"] );
			}
			set
			{
				HttpContext.Current.Session["MainSCPageStyle"] = value.ToString();
				PreferencesChanged = true;
			}
		}

		public static bool ShowDeletedFiles
		{
			get
			{
				if( HttpContext.Current.Session["ShowDeletedFiles"] == null )
					return false;

				return Convert.ToBoolean( HttpContext.Current.Session["ShowDeletedFiles"] );
			}
			set
			{
				HttpContext.Current.Session["ShowDeletedFiles"] = value.ToString();
				PreferencesChanged = true;
			}
		}

		public static string DiffTool
		{
			get
			{
				if( HttpContext.Current.Session["DiffTool"] == null ) 
					return "";

				return HttpContext.Current.Session["DiffTool"].ToString();
			}
			set
			{
				HttpContext.Current.Session["DiffTool"] = value;
				PreferencesChanged = true;
			}
		}

		public static string DiffToolParams
		{
			get
			{
				// Default used when nothing is in session, including after a cookie that lacked
				// this key.
				if( HttpContext.Current.Session["DiffToolParams"] == null ) 
					return "\"%1\" \"%2\"";

				return HttpContext.Current.Session["DiffToolParams"].ToString();
			}
			set
			{
				HttpContext.Current.Session["DiffToolParams"] = value;
				PreferencesChanged = true;
			}
		}
	}
}
