/*
 * Runs a server deployment through SourceControlClientClass off the request thread and lets later
 * requests poll its progress. Deploy or QuickDeploy copies the arguments into fields, creates an
 * empty temp status file, sets Executing and schedules a one-shot timer callback 100 ms later. The
 * callback runs the client call, reads the final progress and deletes the file. For a full deploy
 * it also records SUCC or FAIL through sp_scDeployStatusUpdate, then sets Succeeded and clears
 * Executing. While Executing is true, pollers call ReadStatus for Percent and FileName; an empty
 * ReturnValue means success.
 */
using System;
using System.Threading;
using SourceControlClientLib;

namespace BraroRia.ProjectTracking.SourceControl.UI.Build
{
	using System.Xml;
	using System.Data.SqlClient;
	using System.Data;
	using System.IO;

	public class ServerDeployItem
	{
		#region fields
		protected SourceControlClientClass _scc = null;
		protected string _strSCUrl = "";
		protected string _strDeployUrl = "";
		protected string _SCBLDCRC;
		protected int _ProjectId = -1;
		protected int _BuildId = -1;
		protected int _UserId = -1;
		protected string _strRet = "";
		protected bool _Executing = false;
		protected bool _Succeeded = false;
		protected System.Threading.Timer _Timer = null;
		protected string _StatusFile = "";
		protected int _Percent = 0;
		protected string _FileName = "";
		#endregion
		#region properties
		public string ReturnValue
		{
			get
			{
				return _strRet;
			}
		}
		public bool Executing
		{
			get
			{
				return _Executing;
			}
		}
		public bool Succeeded
		{
			get
			{
				return _Succeeded;
			}
		}
		public int Percent
		{
			get
			{
				return _Percent;
			}
		}
		public string FileName
		{
			get
			{
				return _FileName;
			}
		}
		public int ProjectId
		{
			get
			{
				return _ProjectId;
			}
		}	
		public int BuildId
		{
			get
			{
				return _BuildId;
			}
		}
		public int UserId
		{
			get
			{
				return _UserId;
			}
		}
		#endregion

		#region construction
		public ServerDeployItem()
		{
			_scc = new SourceControlClientClass();
			_scc.ShowStatusDialog = 0;
		}
		#endregion
		#region Deployment status helpers
		/// <summary>
		/// Expects a root element with a Status child holding Percent and FileName. Any failure,
		/// such as the empty file GetTempFileName creates or a missing element, resets the values
		/// to 0 and an empty name instead of throwing.
		/// </summary>
		public void ReadStatus()
		{
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.Load(_StatusFile);
				_Percent  = Int32.Parse(doc.DocumentElement["Status"]["Percent"].InnerText);
				_FileName = doc.DocumentElement["Status"]["FileName"].InnerText;
			}
			catch
			{
				_Percent  = 0;
				_FileName = "";
			}
		}
		#endregion

		public void Deploy(int ProjectId, int BuildId, int UserId, string strSCUrl,string strDeployUrl,string SCBLDCRC)
		{
			_strSCUrl = strSCUrl;  
			_strDeployUrl = strDeployUrl;
			_SCBLDCRC = SCBLDCRC;
			_ProjectId = ProjectId;
			_BuildId   = BuildId;
			_UserId    = UserId;
			_strRet    = "";
			_StatusFile = Path.GetTempFileName();
			_Succeeded = false;
			_Executing = true;
			// Due in 100 ms with an infinite period, so the callback fires once; the timer is held
			// in a field so it stays reachable until then.
			_Timer = new Timer(new TimerCallback(OnDeploy), this, 100, Timeout.Infinite);
		}	
		private void OnDeploy(Object state)
		{
			// This runs on a thread-pool thread with no HttpContext, so it may only use the values
			// copied into fields. An exception here would end the process and leave Executing set,
			// so it becomes the run's error.
			try
			{
				_strRet    = _scc.Deploy(_strSCUrl,_strDeployUrl,_SCBLDCRC, _StatusFile);
				ReadStatus();
				File.Delete(_StatusFile);
			}
			catch (Exception ex)
			{
				_strRet = ex.Message;
			}
			// With the path cleared, any ReadStatus before Executing is cleared falls back to 0
			// and an empty name.
			_StatusFile = "";

			// Have to update the deploy status in the database
			SqlConnection dbc = Utility.GetSqlConnection();
			try
			{
				dbc.Open();
				
				SqlCommand sqlCmd = dbc.CreateCommand();
				sqlCmd.CommandType = System.Data.CommandType.StoredProcedure;
				sqlCmd.CommandText = "sp_scDeployStatusUpdate";
				sqlCmd.Parameters.Add("@BuildId",		BuildId);
				sqlCmd.Parameters.Add("@UserId",		this.UserId);
				// A non-empty message from the client is recorded as FAIL.
				sqlCmd.Parameters.Add("@DeployStatus",  (_strRet.Length == 0) ? "SUCC" : "FAIL");
				sqlCmd.Parameters.Add(new SqlParameter("@RETURN_VALUE", SqlDbType.Int, 4, ParameterDirection.ReturnValue, false, 0, 0, String.Empty, DataRowVersion.Current, null));
				sqlCmd.ExecuteNonQuery();

				// A nonzero procedure return replaces any client message with this one.
				if ((int)sqlCmd.Parameters["@RETURN_VALUE"].Value != 0)
					_strRet = "Couldn't update deploy status in database.";
			}
			catch (Exception ex)
			{
				_strRet = ex.Message;
			}
			finally
			{
				dbc.Close();
				// Success means no message was set by the client, the database call or its return
				// check.
				_Succeeded = (_strRet=="");
				_Executing = false;
			}
		}
		public void  QuickDeploy(int ProjectId, int UserId, string strSCUrl,string strDeployUrl,string SCBLDCRC)
		{
			_strSCUrl = strSCUrl;  
			_strDeployUrl = strDeployUrl;
			_SCBLDCRC = SCBLDCRC;
			_ProjectId = ProjectId;
			// A quick deploy has no build, so BuildId is -1 and OnQuickDeploy writes nothing to
			// the database.
			_BuildId   = -1;
			_UserId    = UserId;
			_strRet    = "";
			_StatusFile = Path.GetTempFileName();
			_Succeeded = false;
			_Executing = true;

			_Timer = new Timer(new TimerCallback(OnQuickDeploy),this,100,Timeout.Infinite);
		}
	
		private void OnQuickDeploy(Object state)
		{
			try
			{
				_strRet = _scc.QuickDeploy(_strSCUrl,_strDeployUrl,_SCBLDCRC,_StatusFile);
				ReadStatus();
				File.Delete(_StatusFile);
			}
			catch (Exception ex)
			{
				_strRet = ex.Message;
			}
			_StatusFile = "";
			// Succeeded is set before Executing is cleared, so a poller never sees the run
			// finished while the result is still being written.
			_Succeeded = (_strRet == "");
			_Executing = false;
		}
		/// <summary>
		/// Stores one item per user under "Deploy_" plus the user name, in the session Hashtable
		/// that ServerDeployProgress reads as Deployments. The getter returns null when none is
		/// stored, and the setter replaces any earlier item.
		/// </summary>
		public static ServerDeployItem Current
		{
			get
			{
				if (System.Web.HttpContext.Current.Session["ServerDeploymentList"]==null)
					System.Web.HttpContext.Current.Session["ServerDeploymentList"] = new System.Collections.Hashtable();
				
				System.Collections.Hashtable deploys = (System.Collections.Hashtable)System.Web.HttpContext.Current.Session["ServerDeploymentList"];
				return (ServerDeployItem)deploys["Deploy_"+BraroRia.ProjectTrackingState.User.UserName];
			}
			set
			{
				if (System.Web.HttpContext.Current.Session["ServerDeploymentList"]==null)
					System.Web.HttpContext.Current.Session["ServerDeploymentList"] = new System.Collections.Hashtable();
				
				System.Collections.Hashtable deploys = (System.Collections.Hashtable)System.Web.HttpContext.Current.Session["ServerDeploymentList"];
				deploys["Deploy_"+BraroRia.ProjectTrackingState.User.UserName] = value;
			}
		}
	}
}
