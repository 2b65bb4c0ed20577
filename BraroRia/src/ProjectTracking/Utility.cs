/*
 * Static helpers for the project tracking code: the connection string from app settings, one
 * stored application property, email sent by passing its fields to a stored procedure,
 * page-history calls forwarded to PageNavigator, and minute counts formatted as working days,
 * hours and minutes. GetApplicationProperty and the SendEmail overloads each open and close their
 * own connection within one call, so they share no state and need no call order.
 */
namespace BraroRia.ProjectTracking
{
    using System;
    using System.Data;
    using System.Web;
    using System.Configuration;
    using System.Data.SqlClient;

    public class Utility
    {
        public Utility()
        {
        }
        #region Public Methods
        /// <summary>
        /// Returns null when app settings has no ConnectionString key.
        /// </summary>
        public static string ConnectionString
        {
            get
            {
                return ConfigurationSettings.AppSettings["ConnectionString"];
            }
        }
        /// <summary>
        /// Reads the same setting as ConnectionString and returns the connection unopened, so the
        /// caller must open it and then close or dispose it.
        /// </summary>
        public static SqlConnection GetSqlConnection()
        {
            return new SqlConnection(ConfigurationSettings.AppSettings["ConnectionString"]);
        }
        /// <summary>
        /// Runs sp_ctAppPropertySelect with the group and name and returns the first column of the
        /// first row; with no rows ExecuteScalar returns null, so the result is null rather than
        /// the empty string it starts as.
        /// </summary>
        public static string GetApplicationProperty(string PropertyGroup, string PropertyName)
        {
            string result = "";
            SqlConnection sqlConn = new SqlConnection(ConnectionString);
            SqlCommand sqlCmd = new SqlCommand();
            sqlCmd.Connection = sqlConn;
            sqlCmd.CommandType = CommandType.StoredProcedure;
            sqlCmd.CommandText = "sp_ctAppPropertySelect";
            sqlCmd.Parameters.Add("@PropertyGroup", PropertyGroup);
            sqlCmd.Parameters.Add("@PropertyName", PropertyName);

            try
            {
                // Open sits inside the try so the finally still runs if it fails; closing a
                // connection that never opened does nothing.
                sqlConn.Open();
                result = (string)sqlCmd.ExecuteScalar();
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                sqlConn.Close();
            }

            return result;
        }

        public static void SendEmail(string From, string To, string Subject, string Body)
        {
            SqlConnection sqlConn = new SqlConnection(ConfigurationSettings.AppSettings["ConnectionString"]);
            try
            {
                sqlConn.Open();
                SqlCommand sqlCmd = new SqlCommand();
                sqlCmd.Connection = sqlConn;
                sqlCmd.CommandType = CommandType.StoredProcedure;
                sqlCmd.CommandText = "sp_ctSendEmail";
                sqlCmd.Parameters.Add("@From", From);
                sqlCmd.Parameters.Add("@To", To);
                sqlCmd.Parameters.Add("@Subject", Subject);
                sqlCmd.Parameters.Add("@Body", Body);

                sqlCmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                sqlConn.Close();
            }
        }
        public static void SendEmail(string From, string To, string Subject, string Body, string UserName, string Password)
        {
            SqlConnection sqlConn = new SqlConnection(ConfigurationSettings.AppSettings["ConnectionString"]);
            try
            {
                sqlConn.Open();
                SqlCommand sqlCmd = new SqlCommand();
                sqlCmd.Connection = sqlConn;
                sqlCmd.CommandType = CommandType.StoredProcedure;
                sqlCmd.CommandText = "sp_ctSendEmail";
                sqlCmd.Parameters.Add("@From", From);
                sqlCmd.Parameters.Add("@To", To);
                sqlCmd.Parameters.Add("@Subject", Subject);
                sqlCmd.Parameters.Add("@Body", Body);
                sqlCmd.Parameters.Add("@UserName", UserName);
                sqlCmd.Parameters.Add("@Password", Password);
                sqlCmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                sqlConn.Close();
            }
        }
        public static void SendEmail(string From, string To, string Subject, string Body, string UserName, string Password, string BodyHTML)
        {
            SqlConnection sqlConn = new SqlConnection(ConfigurationSettings.AppSettings["ConnectionString"]);
            try
            {
                sqlConn.Open();
                SqlCommand sqlCmd = new SqlCommand();
                sqlCmd.Connection = sqlConn;
                sqlCmd.CommandType = CommandType.StoredProcedure;
                sqlCmd.CommandText = "sp_ctSendEmail";
                sqlCmd.Parameters.Add("@From", From);
                sqlCmd.Parameters.Add("@To", To);
                sqlCmd.Parameters.Add("@Subject", Subject);
                sqlCmd.Parameters.Add("@Body", Body);
                sqlCmd.Parameters.Add("@UserName", UserName);
                sqlCmd.Parameters.Add("@Password", Password);
                sqlCmd.Parameters.Add("@BodyHtml", BodyHTML);
                sqlCmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                sqlConn.Close();
            }
        }

        public static string GetPreviousPage()
        {
            return PageNavigator.GetPreviousPage();
        }

        public static void NavigateBack()
        {
            PageNavigator.NavigateBack();
        }
        /// <summary>
        /// Removes the current request from PageNavigator's history; HttpContext.Current is null
        /// outside a request, so call it only while one is being handled.
        /// </summary>
        public static void DontTrack()
        {
            PageNavigator.RemoveFromHistory(HttpContext.Current.Request, HttpContext.Current.Session);
        }
        /// <summary>
        /// Common function for formatting the working time using the format XX 'days' HH : MM
        /// </summary>
        /// <param name="minutes">Time that should be displayed</param>
        public static string FormatTime(int minutes)
        {
            // Split into whole hours and leftover minutes: 1000 gives 16 hours and 40 minutes.
            int hours = minutes / 60;
            minutes %= 60;

            // A day is 8 working hours here, so 16 hours becomes 2 days and 0 hours, and 1000
            // minutes formats as "2 days 00:40".
            int days = hours / 8;
            hours %= 8;

            string result = "";
            // The day part is left out below 8 hours, so 479 minutes gives "07:59".
            if (days > 0)
            {
                result += days.ToString();
                // Singular only for one day.
                if (days == 1)
                    result += " day ";
                else
                    result += " days ";
            }
            // For non-negative input, hours stays below 8 and minutes below 60, so one leading
            // zero pads each to two digits.
            if (hours < 10)
                result += "0";
            result += hours.ToString() + ":";
            if (minutes < 10)
                result += "0";
            result += minutes.ToString();

            return result;
        }
        #endregion
    }
}
