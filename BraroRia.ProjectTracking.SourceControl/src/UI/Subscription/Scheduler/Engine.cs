using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Threading;

namespace BraroRia.ProjectTracking.SourceControl.UI.Subscription.Scheduler
{
	/// <summary>
	/// The subscription scheduler. Once a minute, on a thread-pool timer with no HttpContext, it
	/// reads every subscription and queues a notification mail (Utility.SendEmail) for each one
	/// that is due, then sets its ChangesCount back to 0. A subscription is due when its
	/// ChangesCount has reached ChangesMax (at least 1) and, by Type: I at once; D at its Hour
	/// every day; W at its Hour on its Weekday (0-6 from Sunday). The reset count keeps a
	/// subscription from being mailed twice for the same changes.
	/// </summary>
	public class Engine
	{
		#region fields
		private const int Interval = 60000;
		private Timer _Timer = null;
		private int _Running = 0;
		#endregion

		#region construction
		public Engine()
		{
		}
		#endregion

		#region Start / Stop
		/// <summary>
		/// Starts the timer; the first run follows at once. Does nothing while it is started.
		/// </summary>
		public void Start()
		{
			lock (this)
			{
				if (_Timer == null)
					_Timer = new Timer(new TimerCallback(OnTimer), null, 1000, Interval);
			}
		}

		/// <summary>
		/// Stops the timer; safe when it was never started. A run in progress finishes.
		/// </summary>
		public void Stop()
		{
			lock (this)
			{
				if (_Timer != null)
				{
					_Timer.Dispose();
					_Timer = null;
				}
			}
		}

		/// <summary>
		/// True between Start and Stop (the control panel shows it).
		/// </summary>
		public bool Running
		{
			get { return _Timer != null; }
		}
		#endregion

		#region Notification
		private void OnTimer(object state)
		{
			// A run longer than the interval is not overlapped by the next one.
			if (Interlocked.Exchange(ref _Running, 1) == 1)
				return;
			try
			{
				DateTime now = DateTime.Now;
				foreach (DataRow row in Select("sp_scSubscriptionSelect", null, 0).Rows)
				{
					// One subscription's failure does not keep the others from being notified.
					try
					{
						if (IsDue(row, now))
							Notify(row);
					}
					catch (Exception ex)
					{
						System.Diagnostics.Trace.WriteLine("Subscription scheduler, subscription " + row["IdSubscription"] + ": " + ex.Message);
					}
				}
			}
			catch (Exception ex)
			{
				// An exception leaving a timer callback would end the process.
				System.Diagnostics.Trace.WriteLine("Subscription scheduler: " + ex.Message);
			}
			finally
			{
				_Running = 0;
			}
		}

		private bool IsDue(DataRow row, DateTime now)
		{
			if (ToInt(row["ChangesCount"], 0) < Math.Max(ToInt(row["ChangesMax"], 1), 1))
				return false;
			string type = row["Type"].ToString().Trim().ToUpper();
			if (type == "I")
				return true;
			if ((type != "D" && type != "W") || ToInt(row["Hour"], -1) != now.Hour)
				return false;
			if (type == "D")
				return true;
			return ToInt(row["Weekday"], -1) == (int)now.DayOfWeek;
		}

		/// <summary>
		/// Mails the subscriber the subscription's files and the link to get their latest versions
		/// (GetLatest.aspx on the subscription's host, else the Application_Alias), then resets the
		/// count. A user without an e-mail address is not notified and the count stays.
		/// </summary>
		private void Notify(DataRow row)
		{
			int id = ToInt(row["IdSubscription"], 0);
			DataTable user = Select("sp_scUserGet", "@IdUser", ToInt(row["UserId"], 0));
			string email = user.Rows.Count == 0 ? "" : user.Rows[0]["Email"].ToString().Trim();
			if (email.Length == 0)
				return;

			string host = row["URL"].ToString().Trim();
			if (host.Length == 0)
				host = Utility.GetApplicationProperty("Server", "Application_Alias") + "";
			if (host.IndexOf("://") < 0)
				host = "http://" + host;

			StringBuilder body = new StringBuilder();
			body.AppendFormat("Hello {0} {1},\r\n\r\n", user.Rows[0]["FirstName"], user.Rows[0]["LastName"]);
			body.AppendFormat("{0} change(s) were made to the files of your subscription \"{1}\":\r\n\r\n", row["ChangesCount"], row["Description"]);
			foreach (DataRow file in Select("sp_scSubscriptionFilesSelect", "@SubscriptionId", id).Rows)
				body.AppendFormat("  {0}\r\n", file["Relative Path"]);
			body.AppendFormat("\r\nGet the latest versions:\r\n{0}/SourceControl/UI/Subscription/GetLatest.aspx?SubscriptionId={1}\r\n", host.TrimEnd('/'), id);
			// Only the user name can be sent: the password is kept as its MD5 hash.
			if (row["SendCredentials"] != DBNull.Value && Convert.ToBoolean(row["SendCredentials"]))
				body.AppendFormat("\r\nYour user name: {0}\r\n", user.Rows[0]["Username"]);

			Utility.SendEmail(
				Utility.GetApplicationProperty("Subscription", "Email_From"),
				email,
				"Source Control subscription: " + row["Description"],
				body.ToString(),
				Utility.GetApplicationProperty("Subscription", "Email_UserName"),
				Utility.GetApplicationProperty("Subscription", "Email_UserPassword"));

			ResetChangesCount(row);
		}

		/// <summary>
		/// Saves the subscription unchanged except for ChangesCount = 0.
		/// </summary>
		private static void ResetChangesCount(DataRow row)
		{
			SqlConnection dbc = Utility.GetSqlConnection();
			try
			{
				dbc.Open();
				SqlCommand cmd = dbc.CreateCommand();
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.CommandText = "sp_scSubscriptionUpdate";
				cmd.Parameters.Add("@IdSubscription", row["IdSubscription"]);
				cmd.Parameters.Add("@UserId", row["UserId"]);
				cmd.Parameters.Add("@Description", row["Description"]);
				cmd.Parameters.Add("@Type", row["Type"]);
				if (row["Weekday"] != DBNull.Value)
					cmd.Parameters.Add("@Weekday", row["Weekday"]);
				if (row["Hour"] != DBNull.Value)
					cmd.Parameters.Add("@Hour", row["Hour"]);
				cmd.Parameters.Add("@ChangesMax", row["ChangesMax"]);
				// (object): a literal 0 would pick the Add(string, SqlDbType) overload.
				cmd.Parameters.Add("@ChangesCount", (object)0);
				cmd.Parameters.Add("@Url", row["URL"]);
				cmd.ExecuteNonQuery();
			}
			finally
			{
				dbc.Close();
			}
		}
		#endregion

		#region helpers
		/// <summary>
		/// The rows of a procedure called with one int parameter, or none when Parameter is null.
		/// </summary>
		private static DataTable Select(string Procedure, string Parameter, int Value)
		{
			SqlCommand cmd = new SqlCommand(Procedure, Utility.GetSqlConnection());
			cmd.CommandType = CommandType.StoredProcedure;
			if (Parameter != null)
				cmd.Parameters.Add(Parameter, Value);
			DataTable table = new DataTable();
			new SqlDataAdapter(cmd).Fill(table);
			return table;
		}

		private static int ToInt(object Value, int Default)
		{
			int n;
			return Value != null && int.TryParse(Value.ToString().Trim(), out n) ? n : Default;
		}
		#endregion
	}
}
