/*
 * Sends comment notifications: for each selected item in UserList, it calls an email procedure
 * with the item's user id and TaskCommentId, then records whether that call succeeded. Both fields
 * must be set before SendNotifications starts, as the comment page does.
 */
using System;
using System.Data.SqlClient;
using System.Web.UI.WebControls;

namespace BraroRia.ProjectTracking.TaskControl.Tasks.TaskComment
{
	public class MailSender
	{
		public int TaskCommentId = -1;
		public ListItemCollection UserList = new ListItemCollection();

		public MailSender()
		{
		}

		public void SendNotifications()
		{
            // Opens its own connection because it runs on a separate thread.
            SqlConnection conn = new SqlConnection(Utility.ConnectionString);
			try
			{
				conn.Open();
				SqlCommand command = new SqlCommand();
				command.Connection = conn;
				command.CommandText = "sp_tmSendCommentNotifyEmail";
				command.CommandType = System.Data.CommandType.StoredProcedure;
				command.Parameters.Add("@UserId", System.Data.SqlDbType.Int);
				command.Parameters.Add("@TaskCommentId",TaskCommentId);

				SqlCommand recordNotifierCommand = new SqlCommand();
				recordNotifierCommand.Connection = conn;
				recordNotifierCommand.CommandText = "sp_tmNotifyUsersInsert";
				recordNotifierCommand.CommandType = System.Data.CommandType.StoredProcedure;
				recordNotifierCommand.Parameters.Add("@TaskCommentId",TaskCommentId);
				recordNotifierCommand.Parameters.Add("@UserId",System.Data.SqlDbType.Int);
				recordNotifierCommand.Parameters.Add("@Succeeded",System.Data.SqlDbType.Bit);

				// Unselected items are skipped.
				foreach (ListItem item in UserList)
				{
					if (item.Selected)
					{
						bool success = true;
						try
						{
							command.Parameters["@UserId"].Value = item.Value;
							command.ExecuteNonQuery();
							
						}
						catch
						{
							// Any exception from the email procedure marks this user as failed,
							// and the loop goes on to the next user.
							success = false;						
						}
						recordNotifierCommand.Parameters["@UserId"].Value = item.Value;
						recordNotifierCommand.Parameters["@Succeeded"].Value = success;
						// This call is not guarded per user, so a failure here ends the loop and
						// leaves the method.
						recordNotifierCommand.ExecuteNonQuery();
					}
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
			finally
			{
				// Closes the connection on both success and error.
				conn.Close();
			}
		}
	}
}
