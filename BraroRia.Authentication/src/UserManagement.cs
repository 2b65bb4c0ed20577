/*
 * Represents a logged-in user loaded through stored procedures and answers role and right checks
 * for that user. A constructor or Relogin calls LoadUserData, which reads the user row, fills the
 * profile fields, then loads per-project roles and, when asked, global roles. Valid becomes true
 * only after all of that succeeds. Right checks combine those role lists with the RoleRightHT map
 * cached by SetCacheRoleRight. Instances are kept in the session under CurrentUser, where
 * ProjectTrackingState.User and Relogin read them.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Security;
using System.Security.Cryptography;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using BraroRia.Authentication;

namespace BraroRia.Authentication
{
	public class UserManagement
	{
		/// <summary>
		/// Stays false until LoadUserData finds a matching row; UserId then also stays -1.
		/// </summary>
		private bool _Valid = false;
		private int _UserId = -1;
		private string _UserName = "";
		private string _Password = "";
		private string _FirstName = "";
		private string _LastName = "";
		private string _Title = "";
		private decimal _TimeZone = 0;
		private string _IPAddress = "";
		private int _CurrentProject = -1;
		/// <summary>
		/// Global role ids, filled only when global rights are requested at load time.
		/// </summary>
		private ArrayList _Roles = new ArrayList();
		/// <summary>
		/// Project id → ArrayList of role ids, built by LoadUserProjectRoles; the key -1 can appear
		/// for rows with no project.
		/// </summary>
		private Hashtable _ProjectRoles = new Hashtable();

		public bool Valid		{ get {	return _Valid;		}	}
		public int UserId		{ get { return _UserId;		}	}
		public string UserName	{ get { return _UserName;	}	}
		public string Password	{ set { _Password = value;	}		get { return _Password; } }
		public string FirstName	{ get { return _FirstName;	}	}
		public string LastName	{ get { return _LastName;	}	}
		public string Title		{ get { return _Title;		}	}
		public decimal TimeZone	{ get { return _TimeZone;	}	}
		public string IPAddress	{ get { return _IPAddress;	}   }
		public int	CurrentProject{ get { return _CurrentProject; } }

		public UserManagement(){}

		public static bool AuthenticateFromURL( System.Web.UI.Page page )
		{
			// Only type=auto attempts a login; any other value returns false without touching the
			// session.
			string type = page.Request["type"] == null ? "" : page.Request["type"];

			if( type == "auto" )
			{
				string usr = page.Request["usr"];
				string pwd = page.Request["pwd"];

				// The pwd value is only trimmed, not hashed, and global roles are not loaded; a
				// missing pwd makes Trim throw NullReferenceException.
				UserManagement user = new UserManagement( usr, pwd, false, false );
				if( user.UserId > 0 )
				{
					string allowedIP = user.IPAddress == "" ? "0.0.0.0" : user.IPAddress;
					if( allowedIP == "0.0.0.0" || allowedIP == page.Request.UserHostAddress )
					{
						page.Session.Add("CurrentUser", user );
						return true;
					}
				}
			}
			return false;
		}

		public UserManagement( string UserName, string Password )
		{
			// Hashes the trimmed password with FormsAuthentication's MD5 helper before the lookup,
			// and loads global roles.
			LoadUserData( UserName, FormsAuthentication.HashPasswordForStoringInConfigFile( Password.Trim(), "MD5" ), true );
		}

		public UserManagement( string UserName, string Password, bool WithGlobalRights, bool EncryptData )
		{
			if( EncryptData )
				LoadUserData( UserName, FormsAuthentication.HashPasswordForStoringInConfigFile( Password.Trim(), "MD5" ), WithGlobalRights );
			else
				LoadUserData( UserName, Password.Trim(), WithGlobalRights );
		}

		public static bool Relogin()
		{
			// Reuses the Password value read from the user's database row, passed unchanged, so no
			// hashing step is applied.
			return Relogin( ((UserManagement)HttpContext.Current.Session["CurrentUser"]).Password );
		}

		public static bool Relogin( string Password )
		{
			UserManagement usr = (UserManagement) HttpContext.Current.Session["CurrentUser"];
			UserManagement newUsr = new UserManagement();

			// The new instance replaces the session user only when valid; on failure the existing
			// session user is kept.
			newUsr.LoadUserData( usr.UserName, Password, true );

			if( newUsr.Valid )
			{
				HttpContext.Current.Session["CurrentUser"] = newUsr;
				return true;
			}
			return false;
		}

		private void LoadUserData( string UserName, string Password, bool WithGlobalRights )
		{
			// Reset first so that a lookup with no matching row leaves Valid false.
			_Valid = false;

			SqlConnection cn = new SqlConnection( ConfigurationSettings.AppSettings["ConnectionString"] );
			SqlCommand cmd = new SqlCommand( "sp_atLoginGetUser", cn );
			cmd.CommandType =CommandType.StoredProcedure;
			SqlParameter parameter = cmd.Parameters.Add("@UserName", SqlDbType.NVarChar, 50 );
			parameter.Value = UserName.Trim();
			parameter = cmd.Parameters.Add("@Password", SqlDbType.NVarChar, 50 );
			parameter.Value = Password;

			SqlDataReader dr = null;

			try
			{
				cn.Open();
				dr = cmd.ExecuteReader();
				if( dr.Read() )
				{
					_UserName = UserName;
					// LoadUser must run before both role loaders because they pass _UserId as
					// their parameter; a NULL TimeZone makes GetDecimal throw.
					int UserId = int.Parse( dr["IdUser"].ToString() );
					LoadUser( UserId,
						UserName, 
						dr.IsDBNull( dr.GetOrdinal("FirstName") ) ? "" : (string)dr["FirstName"],
						dr.IsDBNull( dr.GetOrdinal("LastName") ) ? "" : (string)dr["LastName"],
						dr.IsDBNull( dr.GetOrdinal("Password") ) ? "" : (string)dr["Password"],
						dr.IsDBNull( dr.GetOrdinal("Title") ) ? "" : (string)dr["Title"],
						dr.GetDecimal( dr.GetOrdinal("TimeZone") ),
						dr.IsDBNull( dr.GetOrdinal("IPAddress") ) ? "" : (string)dr["IPAddress"] );

					LoadUserProjectRoles();                    
					if( WithGlobalRights )
						LoadUserRoles();

					// Set last, so an exception in either role query leaves Valid false.
					_Valid = true;
				}
			}
			catch( Exception ex )
			{
				throw ex;
			}
			finally
			{
				cn.Close();
			}
		}


		private void LoadUserRoles()
		{
			SqlConnection cn = new SqlConnection( ConfigurationSettings.AppSettings["ConnectionString"] );
			SqlCommand cmd = new SqlCommand( "sp_atGetUserRoles", cn );
			cmd.CommandType =CommandType.StoredProcedure;
			SqlParameter parameter = cmd.Parameters.Add("@UserId", SqlDbType.Int );
			parameter.Value = this._UserId;

			SqlDataReader dr = null;

			try
			{
				cn.Open();
				dr = cmd.ExecuteReader();
				while( dr.Read() )
				{
					_Roles.Add( (int) dr["RoleId"] );
				}
			}
			catch( Exception ex )
			{
				throw ex;
			}
			finally
			{
				cn.Close();
			}
		}
		
		/// <summary>
		/// Groups rows by ProjectId into _ProjectRoles, with a NULL ProjectId read as -1. Rows must
		/// come ordered by project, since a project id that reappears after another makes
		/// Hashtable.Add throw.
		/// </summary>
		private void LoadUserProjectRoles()
		{
			SqlConnection cn = new SqlConnection( ConfigurationSettings.AppSettings["ConnectionString"] );
			SqlCommand cmd = new SqlCommand( "sp_atGetUserProjectRoles", cn );
			cmd.CommandType =CommandType.StoredProcedure;
			SqlParameter parameter = cmd.Parameters.Add("@UserId", SqlDbType.Int );
			parameter.Value = this._UserId;

			SqlDataReader dr = null;

			try
			{
				cn.Open();
				dr = cmd.ExecuteReader();
				
				ArrayList v = new ArrayList();		// Array donde se coleccionan los roles
				int iPreviousID	= -1;
				int iRoleID;						// Id del rol
				int iID;							// Id del proyecto
				
				while( dr.Read() )
				{				
					if ( object.ReferenceEquals( dr["ProjectId"], DBNull.Value ) )
						iID = -1;
					else
						iID = (int)dr["ProjectId"];

					iRoleID = (int)dr["RoleId"];
					
					if( iID != iPreviousID )
					{
						if ( iPreviousID >= 0 ) 
						{
							_ProjectRoles.Add( iPreviousID, v );		// Agregamos el arreglo de roles al arreglo de proyecto
							v = new ArrayList();		// Reseteamos el array
						}
						iPreviousID = iID;
					}

					v.Add( iRoleID );
				}
				
				// Adds the final group; with no rows this stores key -1 with an empty list.
				_ProjectRoles.Add( iPreviousID, v );		// Agregamos el ultimo arreglo al arreglo de proyecto
			}
			catch( Exception ex )
			{
				throw ex;
			}
			finally
			{
				cn.Close();
			}
		}


		private void LoadUser( int UserId, string UserName, string FirstName, string LastName, string Password, string Title,
			decimal TimeZone, string IPAddress )
		{
			_UserId = UserId;
			_UserName = UserName;
			_FirstName = FirstName;
			_LastName = LastName;
			_Password = Password;
			_Title = Title;
			_TimeZone =  TimeZone;
			_IPAddress = IPAddress;
		}


		#region Funciones que validan el rol del usuario

		/// <summary>
		/// Example: if the cache maps Edit to [2,5] and _ProjectRoles[7] is [1,5], then
		/// HasRight("Edit", 7) is true. A missing cache entry returns false, while an empty one is
		/// rebuilt by SetCache and read again.
		/// </summary>
		public bool HasRight( string RightName, int ProjectId )
		{
			Hashtable RoleRightHT = (Hashtable) HttpContext.Current.Cache.Get( "RoleRightHT" );

			if (RoleRightHT == null)
				return false;

			if( RoleRightHT.Count == 0 )
			{
				try
				{
					SetCacheRoleRight.SetCache();
				}
				catch( Exception ex )
				{
					throw ex;
				}

				RoleRightHT = (Hashtable) HttpContext.Current.Cache.Get( "RoleRightHT" );
			}

			// Names are matched after trimming; an unknown right, or a project with no role entry,
			// returns false.
			if( RoleRightHT.ContainsKey( RightName.Trim() ) )
			{
				ArrayList RoleId_Arr;
				bool found = false;

				RoleId_Arr = (ArrayList)	RoleRightHT[ RightName.Trim() ];
				ArrayList p;
				p = new ArrayList();

				if ( this._ProjectRoles.ContainsKey( ProjectId ) )
				{
					p = (ArrayList) this._ProjectRoles[ ProjectId ];
					for( int i=0; i< p.Count && !found; i++ )
					{
						found = RoleId_Arr.Contains( p[i] );
					}
				}

				return found;
			}

			return false;
		}

		/// <summary>
		/// Checks project roles only; returns false when the project has no entry.
		/// </summary>
		public bool HasRole( int RoleId, int ProjectId )
		{
			ArrayList p;
			p = new ArrayList();
			bool found = false;

			if ( this._ProjectRoles.ContainsKey( ProjectId ) )
			{
				p = (ArrayList) this._ProjectRoles[ ProjectId ];
				found = p.Contains( RoleId );
			}
			return found;
		}

		public bool HasRole( BraroRia.ProjectTracking.GlobalRole globalRole )
		{
			// The enum is compared by its int value against the global role ids.
			return _Roles.Contains( (int)globalRole );			
		}

		public bool HasRole( BraroRia.ProjectTracking.Role role, int ProjectId )
		{
			return HasRole( (int)role, ProjectId );
		}

		/// <summary>
		///  Verifies if the user has a global role
		/// </summary>
		/// <param name="RoleId">Global role Id</param>
		/// <returns>True or False</returns>
		public bool HasRole( int RoleId )
		{
			return _Roles.Contains( RoleId );
		}

		/// <summary>
		/// Returns every project key whose role list holds RoleId; this can include -1.
		/// </summary>
		public ArrayList ProjectsWithRole( int RoleId )
		{
			ArrayList al = new ArrayList();

			if( _ProjectRoles.Count != 0 )
			{
				IDictionaryEnumerator e = _ProjectRoles.GetEnumerator();
				while( e.MoveNext() )
				{
					ArrayList roles = (ArrayList)e.Value;
					if( roles.Contains( RoleId ) )
						al.Add( e.Key );
				}
			}
			return al;
		}

		/// <summary>
		/// Verifica si el derecho esta dentro del arreglo de Roles para Globales
		/// </summary>
		/// <param name="RightName">Nombre del Derecho</param>
		/// <returns>True o false</returns>
		public bool HasRight( string RightName )
		{
			// Same cache handling as the project overload, but compares against the global _Roles.
			// Those stay empty unless global rights were loaded, and an empty list gives false.
			Hashtable RoleRightHT = (Hashtable) HttpContext.Current.Cache.Get( "RoleRightHT" );

			if (RoleRightHT == null)
				return false;

			if( RoleRightHT.Count == 0 )
			{
				try
				{
					SetCacheRoleRight.SetCache();
				}
				catch( Exception ex )
				{
					throw ex;
				}

				RoleRightHT = (Hashtable) HttpContext.Current.Cache.Get( "RoleRightHT" );
			}

			if( RoleRightHT.ContainsKey( RightName.Trim() ) )
			{
				ArrayList RoleId_Arr;
				bool found = false;

				RoleId_Arr = (ArrayList)	RoleRightHT[ RightName.Trim() ];

				for( int i=0; i< _Roles.Count && !found; i++ )
				{
					found = RoleId_Arr.Contains( _Roles[i] );
				}

				return found;
			}

			return false;
		}

		public bool IsUserManagementAdministrator()
		{
			SqlConnection cn = new SqlConnection( ConfigurationSettings.AppSettings["ConnectionString"] );

			SqlCommand cmd = new SqlCommand( "sp_atUserIsUserManagementAdministrator", cn );
			cmd.CommandType =CommandType.StoredProcedure;
			SqlParameter parameter = cmd.Parameters.Add("@IdUser", SqlDbType.Int );
			parameter.Value = this._UserId;

			try
			{
				cn.Open();
				// The procedure's scalar result is cast to int; any positive count means
				// administrator.
				int roleCount = (int) cmd.ExecuteScalar();
				return roleCount > 0;

			}
			catch( Exception ex )
			{
				throw ex;
			}
			finally
			{
				cn.Close();
			}
		}

		public bool HasExpired()
		{
			SqlConnection cn = new SqlConnection( ConfigurationSettings.AppSettings[ "ConnectionString" ] );

			try
			{
				SqlCommand cmd = new SqlCommand( "sp_ctUserHasExpired", cn );
				cmd.CommandType	= CommandType.StoredProcedure;
				SqlParameter parameter = cmd.Parameters.Add( "@UserId", SqlDbType.Int );
				parameter.Value = _UserId;
				parameter = new SqlParameter( "@RETURN_VALUE", SqlDbType.Int );
				parameter.Direction = ParameterDirection.ReturnValue;
				cmd.Parameters.Add( parameter );

				cn.Open();
				cmd.ExecuteNonQuery();

				// A return value of 0 means not expired; any other value falls through to true.
				if ( (int) cmd.Parameters["@RETURN_VALUE"].Value == 0 )
					return false;

			}
			finally
			{
				cn.Close();
			}

			return true;
		}

		/// <summary>
		/// Counts any key in _ProjectRoles, including -1.
		/// </summary>
		private bool HasRoleOnAnyProject( int RoleId )
		{
			if( this.ProjectsWithRole( RoleId ).Count > 0 )
				return true;

			return false;
		}

		#endregion
	}
}
