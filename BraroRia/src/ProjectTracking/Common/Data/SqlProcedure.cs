/*
 * Runs one named stored procedure over a connection built from the "ConnectionString" application
 * setting. It can fill a DataSet or DataTable through a SqlDataAdapter, push added rows back, or
 * execute the procedure directly for a row count or a single value. Construction creates the
 * connection and one command. Parameters are attached to that command and stay on it for every
 * later call. The procedure name is copied into CommandText at the start of each fill or execute
 * method, so it can be set or changed after construction.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

namespace BraroRia.ProjectTracking.Common.Data
{
	/// <summary>
	/// Wrapper for procedure in SQL
	/// </summary>
	public class SqlProcedure
	{
		// Parameteres
		public string StoredProcedureName
		{
			get	{	return _StoredProcedureName;	}
			set	{	_StoredProcedureName = value;	}
		}
		/// <summary>
		/// The getter returns only the list last assigned here, because AddParameter puts
		/// parameters straight onto the command. The setter replaces everything on the command with
		/// this list's items, which discards any earlier AddParameter calls.
		/// </summary>
		public ArrayList Parameters
		{
			get	{	return _Parameters;	}
			set	
			{	
				_Parameters = value;
				Command.Parameters.Clear();
				foreach ( SqlParameter param in _Parameters )
				{
					Command.Parameters.Add(param);
				}
			}
		}
		//
		// Local variables
		//
		// General settings
		protected SqlConnection SqlConn;
		protected SqlCommand Command;

		// Data to create commnad
		protected ArrayList _Parameters;
		protected string _StoredProcedureName;
		//
		// Constructors
		//
		public SqlProcedure()
		{
			SetInitials();
		}
		public SqlProcedure( string StoredProcedureName )
		{
			this.StoredProcedureName = StoredProcedureName;
			SetInitials();
		}
		/// <summary>
		/// Both constructors call this. AppSettingsReader.GetValue throws when the
		/// "ConnectionString" key is absent, so construction fails instead of a later call.
		/// </summary>
		protected void SetInitials()
		{
			Command = new SqlCommand();
			AppSettingsReader MyReader = new AppSettingsReader();
			SqlConn = new SqlConnection( (string)MyReader.GetValue( "ConnectionString", System.Type.GetType( "System.String" ) ) );

			Command.Connection = SqlConn;
		}
		public void FillDataset( DataSet TypedDataset )
		{
			try
			{
				Command.CommandType = CommandType.StoredProcedure;
				Command.CommandText = StoredProcedureName;
				// The adapter opens a closed connection itself for Fill and closes it again
				// afterwards, so no Open call is needed here.
				SqlDataAdapter DataAdapter = new SqlDataAdapter( Command );
				// A dataset that already has tables, such as a typed one, is filled into its first
				// table by name so the columns match. An empty dataset lets the adapter create a
				// table itself.
				if (TypedDataset.Tables.Count> 0)
					DataAdapter.Fill( TypedDataset, TypedDataset.Tables[ 0 ].TableName );
				else
					DataAdapter.Fill(TypedDataset);
			}
			catch ( System.InvalidOperationException e)
			{
				// Only this message, raised when no procedure name was set, is turned into an
				// exception with clearer text. Every other failure is rethrown.
				if ( e.Message == "ExecuteReader: CommandText property has not been initialized" )
				{
					throw new Exception("Stored procedure name is not set! ");
				}
				else
				{
					throw e;
				}
			}
			catch ( System.Exception e )
			{
				throw e;
			}
		}
		public void FillDataTable( DataTable Table )
		{
			try
			{
				Command.CommandType = CommandType.StoredProcedure;
				Command.CommandText = StoredProcedureName;
				SqlDataAdapter DataAdapter = new SqlDataAdapter( Command );
				DataAdapter.Fill( Table );
			}
			catch ( System.InvalidOperationException e)
			{
				if ( e.Message == "ExecuteReader: CommandText property has not been initialized" )
				{
					throw new Exception("Stored procedure name is not set! ");
				}
				else
				{
					throw e;
				}
			}
			catch ( System.Exception e )
			{
				throw e;
			}
		}
		public void UpdateDataset( DataSet TypedDataset )
		{
			try
			{
				Command.CommandType = CommandType.StoredProcedure;
				Command.CommandText = StoredProcedureName;
				SqlDataAdapter DataAdapter = new SqlDataAdapter(  );
				// Only the insert command is set, so Update runs the procedure once for each row
				// in the Added state of the first table, and Tables[0] must exist. Row values
				// reach the procedure only through parameters whose SourceColumn is set.
				DataAdapter.InsertCommand = Command;

				DataAdapter.Update( TypedDataset, TypedDataset.Tables[ 0 ].TableName ) ;
			}
			catch ( System.InvalidOperationException e)
			{
				if ( e.Message == "ExecuteReader: CommandText property has not been initialized" )
				{
					throw new Exception("Stored procedure name is not set! ");
				}
				else
				{
					throw e;
				}
			}
			catch ( System.Exception e )
			{
				throw e;
			}
		}
		public void ExecuteNonQuery()
		{
			try
			{
				// ExecuteNonQuery needs an open connection, so it is opened here. The finally
				// block closes it whether the call succeeds or throws.
				SqlConn.Open();
				Command.CommandType = CommandType.StoredProcedure;
				Command.CommandText = StoredProcedureName;
				Command.ExecuteNonQuery();
			}
			catch
			{
				throw;
			}
			finally 
			{
				SqlConn.Close();
			}
		}
		public object ExecuteScalar()
		{
			try
			{
				SqlConn.Open();
				Command.CommandType = CommandType.StoredProcedure;
				Command.CommandText = StoredProcedureName;
				// Returns the first column of the first row, or null when the procedure yields no
				// rows. The connection is closed after the value is taken.
				return Command.ExecuteScalar();
			}
			catch
			{
				throw;
			}
			finally 
			{
				SqlConn.Close();
			}
		}
		//
		// Manipulations with Parameters
		//
		public void AddParameter( string ParameterName, SqlDbType dbType, object Value )
		{
			SqlParameter dbParameter = new SqlParameter(ParameterName, dbType);
			dbParameter.Value = Value;
			Command.Parameters.Add(dbParameter);
		}
		public void AddParameter( string ParameterName, SqlDbType dbType, object Value, int Size )
		{
			SqlParameter dbParameter = new SqlParameter(ParameterName, dbType, Size );
			dbParameter.Value = Value;
			Command.Parameters.Add(dbParameter);
		}
		public void AddParameter( string ParameterName, object Value )
		{
			SqlParameter dbParameter = new SqlParameter();
			dbParameter.ParameterName = ParameterName;
			dbParameter.Value = Value;
			Command.Parameters.Add(dbParameter);
		}
		/// <summary>
		/// A SqlParameter can belong to only one parameter collection, so passing the same instance
		/// to two procedures throws.
		/// </summary>
		public void AddParameter( SqlParameter Parameter, object Value )
		{
			Parameter.Value = Value;
			Command.Parameters.Add(Parameter);
		}
		public void AddParameter( SqlParameter Parameter )
		{
			Command.Parameters.Add(Parameter);
		}
	}
}
