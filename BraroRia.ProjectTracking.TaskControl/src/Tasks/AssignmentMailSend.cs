/*
 * Runs the stored procedure sp_tmSendAssignmentNotifyEmail once for each user id in UserList, with
 * the same TaskId each time. All calls share one connection, which is closed in finally whether or
 * not a call fails.
 */
namespace BraroRia.ProjectTracking.TaskControl.Tasks
{
  using System;
  using System.Collections;
  using System.Data;
  using System.Data.SqlClient;

  public class AssignmentMailSend
  {
    public int TaskId = -1;
    public ArrayList UserList = new ArrayList();

    public AssignmentMailSend()
    {

    }

    public void SendNotifications()
    {
      SqlConnection connection = new SqlConnection(Utility.ConnectionString);
      try
      {
        connection.Open();

        SqlCommand command = new SqlCommand();
        command.Connection = connection;
        command.CommandText = "sp_tmSendAssignmentNotifyEmail";
        command.CommandType = System.Data.CommandType.StoredProcedure;
        command.Parameters.Add("@UserId", SqlDbType.Int);
        command.Parameters.Add("@TaskId", TaskId);

        // UserList holds boxed ints, so any other element type makes the foreach cast throw, after
        // earlier users have already been processed.
        foreach (int id in UserList)
        {
          command.Parameters["@UserId"].Value = id;
          command.ExecuteNonQuery();
        }

      }
      catch (Exception e)
      {
        throw e;
      }
      finally
      {
        connection.Close();
      }
    }
  }
}
