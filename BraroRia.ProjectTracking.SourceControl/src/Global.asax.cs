/*
 * Decides at application start whether the shared scheduler Engine runs, reading the
 * AutostartScheduler app setting and creating the Engine on first use.
 */
using System.Configuration;

using BraroRia.ProjectTracking.SourceControl.UI.Subscription.Scheduler;

namespace BraroRia.ProjectTracking.SourceControl
{
	/// <summary>
	/// Summary description for Global.
	/// </summary>
	public class Global
	{
        public static Engine _Scheduler = null;

		public static void OnApplicationStart()
		{
            if ( AutostartScheduler == true )
                Scheduler.Start();
            else
                Scheduler.Stop();
		}

		
        #region Propiedades

        public static Engine Scheduler
        {
            get
            {
                // Created on first access, so the Stop call in the non-autostart case also builds
                // an Engine.
                if (_Scheduler == null)
                    _Scheduler = new Engine();
                return _Scheduler;
            }
        }

        public static bool AutostartScheduler
        {
            get
            {
                try
                {
                    // A missing or non-boolean value makes bool.Parse throw, and the catch turns
                    // that into false.
                    return bool.Parse(ConfigurationSettings.AppSettings["AutostartScheduler"]);
                }
                catch { return false; }
            }
        }

        #endregion
	}
}
