/*
 * Builds a map from each right name to the ArrayList of role ids that hold it, using the
 * sp_atGetRoleRight rows. The map is stored in the application cache under RoleRightHT, where the
 * UserManagement.HasRight checks read it.
 */
using System;
using System.Configuration;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Web;

namespace BraroRia.Authentication
{
	public class SetCacheRoleRight
	{
		public SetCacheRoleRight()
		{
		}


		public static void SetCache()
		{
			SqlConnection cn = new SqlConnection( ConfigurationSettings.AppSettings["ConnectionString"] );
			SqlCommand cmd = new SqlCommand( "sp_atGetRoleRight", cn );
			cmd.CommandType =CommandType.StoredProcedure;

			SqlDataReader dr = null;

			try
			{
				cn.Open();
				dr = cmd.ExecuteReader();

				string RightName;
				string prevRight = "";
				
				int RoleId;

				Hashtable RoleRightHT = new Hashtable();
				ArrayList RoleId_Arr = new ArrayList();
				
				// Rows must arrive grouped by Name, because a group is stored when the name
				// changes. For example, (Edit,1),(Edit,3),(View,2) gives Edit→[1,3] and View→[2];
				// a name that reappears later makes Hashtable.Add throw.
				while( dr.Read() )
				{
					RightName = (string) dr["Name"];
					RoleId = (int) dr["RoleId"];

					if( !RightName.Equals(prevRight) ) // Cambio de Nombre de Derecho, o primer dato
					{
						if( prevRight.Length > 0 )  // Es el primer dato?
						{
							RoleRightHT.Add( prevRight, RoleId_Arr );
							RoleId_Arr = new ArrayList();
						}
						prevRight = RightName;
					}
					RoleId_Arr.Add( RoleId );
				}
				// Stores the last group; with no rows this adds the key "" with an empty list.
				RoleRightHT.Add( prevRight, RoleId_Arr );
									
				if( HttpContext.Current.Cache["RoleRightHT"] != null )
				{
					HttpContext.Current.Cache.Remove( "RoleRightHT" );
				}

				// No expiration and NotRemovable, so the map stays cached until SetCache runs
				// again.
				HttpContext.Current.Cache.Insert( "RoleRightHT", RoleRightHT, null, System.Web.Caching.Cache.NoAbsoluteExpiration, System.Web.Caching.Cache.NoSlidingExpiration, System.Web.Caching.CacheItemPriority.NotRemovable, null );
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
	}
}
