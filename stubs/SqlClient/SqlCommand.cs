// Stand-in for SQL Server's System.Data.SqlClient, working over MariaDB through MySqlConnector.
// SqlCommand: a text command runs its T-SQL after the rewrites in TSql.cs; a stored procedure
// [sp_x] / dbo.sp_x runs as CALL sp_x(...) with the procedure's declared parameters in order
// (read once from information_schema), each one matched by name to the command's parameter, NULL
// for those left out. OUT and INOUT parameters go through session variables that a last SELECT
// returns; a last OUT parameter RETURN_VALUE carries the T-SQL return status.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using MySqlConnector;

namespace System.Data.SqlClient
{
	public sealed class SqlCommand : DbCommand
	{
		/// <summary>Declared parameters (name, mode, type) by "database.procedure".</summary>
		private static Dictionary<string, string[][]> procedures = new Dictionary<string, string[][]>();

		private string commandText = "";

		public SqlCommand()
		{
		}

		public SqlCommand( string cmdText ) : this( cmdText, null, null )
		{
		}

		public SqlCommand( string cmdText, SqlConnection connection ) : this( cmdText, connection, null )
		{
		}

		public SqlCommand( string cmdText, SqlConnection connection, SqlTransaction transaction )
		{
			CommandText = cmdText;
			Connection = connection;
			Transaction = transaction;
		}

		public override string CommandText { get => commandText; set => commandText = value ?? ""; }
		public override CommandType CommandType { get; set; } = CommandType.Text;
		public override int CommandTimeout { get; set; } = 30;
		public new SqlConnection Connection { get; set; }
		public new SqlParameterCollection Parameters { get; } = new SqlParameterCollection();
		public new SqlTransaction Transaction { get; set; }
		public override UpdateRowSource UpdatedRowSource { get; set; } = UpdateRowSource.Both;
		public override bool DesignTimeVisible { get; set; } = true;

		protected override DbParameterCollection DbParameterCollection => Parameters;
		protected override DbConnection DbConnection { get => Connection; set => Connection = (SqlConnection)value; }
		protected override DbTransaction DbTransaction { get => Transaction; set => Transaction = (SqlTransaction)value; }

		public new SqlParameter CreateParameter() => new SqlParameter();
		protected override DbParameter CreateDbParameter() => CreateParameter();

		/// <summary>
		/// Cancel does nothing in this stub, unlike SqlClient, where it asks the server to stop the
		/// command that is running.
		/// </summary>
		public override void Cancel()
		{
		}

		/// <summary>
		/// Prepare does nothing here, unlike SqlClient, which prepares a text command on the server
		/// and checks that its connection is open.
		/// </summary>
		public override void Prepare()
		{
		}

		public override int ExecuteNonQuery()
		{
			using ( SqlDataReader reader = Run( "ExecuteNonQuery", CommandBehavior.Default ) )
			{
				reader.Close();
				return reader.RecordsAffected;
			}
		}

		/// <summary>The first column of the first row, or null when there is none.</summary>
		public override object ExecuteScalar()
		{
			using ( SqlDataReader reader = Run( "ExecuteScalar", CommandBehavior.Default ) )
			{
				object value = reader.FieldCount > 0 && reader.Read() ? reader.GetValue( 0 ) : null;
				reader.Close();
				return value;
			}
		}

		public new SqlDataReader ExecuteReader() => Run( "ExecuteReader", CommandBehavior.Default );
		public new SqlDataReader ExecuteReader( CommandBehavior behavior ) => Run( "ExecuteReader", behavior );
		protected override DbDataReader ExecuteDbDataReader( CommandBehavior behavior ) => Run( "ExecuteReader", behavior );

		private SqlDataReader Run( string method, CommandBehavior behavior )
		{
			if ( Connection == null )
				throw new InvalidOperationException( method + ": Connection property has not been initialized." );
			if ( commandText.Trim().Length == 0 )
				throw new InvalidOperationException( method + ": CommandText property has not been initialized" );
			if ( Connection.State != ConnectionState.Open )
				throw new InvalidOperationException( method + " requires an open and available Connection. The connection's current state is " + Connection.State.ToString().ToLowerInvariant() + "." );
			MySqlCommand command = new MySqlCommand();
			command.Connection = Connection.Inner;
			command.CommandTimeout = CommandTimeout;
			// The connection string sets IgnoreCommandTransaction: a transaction begun on the
			// connection (BeginTransaction or BEGIN TRANSACTION text) covers every command on it.
			List<KeyValuePair<SqlParameter, string>> outputs = new List<KeyValuePair<SqlParameter, string>>();
			try
			{
				if ( CommandType == CommandType.StoredProcedure )
					BuildCall( command, outputs );
				else
					BuildText( command );
				// Only the CloseConnection flag of the behavior reaches the reader. SqlClient also
				// honours flags such as SingleRow, SchemaOnly and SequentialAccess, which are
				// dropped here.
				return new SqlDataReader( command.ExecuteReader( behavior & CommandBehavior.CloseConnection ), outputs, CommandType == CommandType.StoredProcedure );
			}
			catch ( MySqlException x )
			{
				throw SqlException.From( x );
			}
		}

		private void BuildText( MySqlCommand command )
		{
			command.CommandText = TSql.Rewrite( commandText );
			// The database script replaces procedures: read their parameters again.
			if ( commandText.IndexOf( "procedure", StringComparison.OrdinalIgnoreCase ) >= 0 )
			{
				lock ( procedures )
					procedures.Clear();
			}
			foreach ( SqlParameter p in Parameters )
			{
				if ( p.Direction != ParameterDirection.ReturnValue )
					command.Parameters.AddWithValue( p.ParameterName, ValueOf( p, p.TypeSet ? TSql.TypeOf( p.SqlDbType ) : "" ) );
			}
		}

		private void BuildCall( MySqlCommand command, List<KeyValuePair<SqlParameter, string>> outputs )
		{
			string name = commandText.Replace( "[", "" ).Replace( "]", "" ).Replace( "`", "" ).Trim();
			if ( name.StartsWith( "dbo.", StringComparison.OrdinalIgnoreCase ) )
				name = name.Substring( 4 );
			string[][] declared = Declared( name );
			SqlParameter returnValue = null;
			foreach ( SqlParameter p in Parameters )
			{
				if ( p.Direction == ParameterDirection.ReturnValue )
					returnValue = p;
				else if ( Array.FindIndex( declared, d => string.Equals( d[ 0 ], SqlParameterCollection.Bare( p.ParameterName ), StringComparison.OrdinalIgnoreCase ) ) < 0 )
					throw new SqlException( "Procedure or function " + name + " has too many arguments specified (" + p.ParameterName + ").", null );
			}
			// A procedure without RETURN_VALUE returns 0, as a T-SQL one without RETURN.
			if ( returnValue != null )
				returnValue.Value = 0;
			StringBuilder set = new StringBuilder(), call = new StringBuilder( "CALL `" + name + "`(" ), select = new StringBuilder();
			for ( int i = 0; i < declared.Length; i++ )
			{
				string pname = declared[ i ][ 0 ], mode = declared[ i ][ 1 ], type = declared[ i ][ 2 ];
				SqlParameter p = mode != "IN" && string.Equals( pname, "RETURN_VALUE", StringComparison.OrdinalIgnoreCase ) ? returnValue
					: Parameters.IndexOf( pname ) >= 0 ? Parameters[ pname ] : null;
				string value = "@sqlstubp" + i, variable = "@sqlstubo" + i;
				// A declared parameter with no SqlParameter gets NULL here. SQL Server would
				// instead use the parameter's declared default, or fail with an error saying the
				// parameter was not supplied.
				command.Parameters.AddWithValue( value, p == null || p.Direction == ParameterDirection.ReturnValue ? DBNull.Value : ValueOf( p, type ) );
				if ( i > 0 )
					call.Append( ", " );
				if ( mode == "IN" )
				{
					call.Append( value );
					continue;
				}
				call.Append( variable );
				set.Append( set.Length == 0 ? "SET " : ", " ).Append( variable ).Append( " = " ).Append( value );
				if ( p != null && p.Direction != ParameterDirection.Input )
				{
					select.Append( select.Length == 0 ? "SELECT " : ", " ).Append( variable ).Append( " AS `" ).Append( SqlDataReader.OutputsMark ).Append( i ).Append( '`' );
					outputs.Add( new KeyValuePair<SqlParameter, string>( p, type ) );
				}
			}
			call.Append( ')' );
			command.CommandText = ( set.Length > 0 ? set + "; " : "" ) + call + ( select.Length > 0 ? "; " + select : "" );
		}

		/// <summary>The procedure's parameters in declared order: { name, IN/OUT/INOUT, type }.</summary>
		private string[][] Declared( string name )
		{
			string key = ( Connection.Inner.Database + "." + name ).ToLowerInvariant();
			string[][] declared;
			lock ( procedures )
			{
				if ( procedures.TryGetValue( key, out declared ) )
					return declared;
			}
			MySqlCommand query = new MySqlCommand( "SELECT p.PARAMETER_NAME, p.PARAMETER_MODE, LOWER(p.DTD_IDENTIFIER) FROM information_schema.ROUTINES r " +
				"LEFT JOIN information_schema.PARAMETERS p ON p.SPECIFIC_SCHEMA = r.ROUTINE_SCHEMA AND p.SPECIFIC_NAME = r.SPECIFIC_NAME AND p.ROUTINE_TYPE = 'PROCEDURE' " +
				"WHERE r.ROUTINE_SCHEMA = DATABASE() AND r.ROUTINE_NAME = @name AND r.ROUTINE_TYPE = 'PROCEDURE' ORDER BY p.ORDINAL_POSITION", Connection.Inner );
			query.Parameters.AddWithValue( "@name", name );
			List<string[]> rows = new List<string[]>();
			bool found = false;
			using ( MySqlDataReader reader = query.ExecuteReader() )
			{
				while ( reader.Read() )
				{
					found = true;
					if ( !reader.IsDBNull( 0 ) )
						rows.Add( new string[] { reader.GetString( 0 ), reader.GetString( 1 ), reader.GetString( 2 ) } );
				}
			}
			if ( !found )
				throw new SqlException( "Could not find stored procedure '" + name + "'.", null );
			declared = rows.ToArray();
			lock ( procedures )
				procedures[ key ] = declared;
			return declared;
		}

		/// <summary>The parameter's value converted as SQL Server would for the given type, strings cut to Size.</summary>
		private static object ValueOf( SqlParameter p, string type )
		{
			object value = TSql.ToType( p.Value, type );
			string s = value as string;
			if ( s != null && p.TypeSet && p.Size > 0 && s.Length > p.Size )
				value = s.Substring( 0, p.Size );
			return value;
		}
	}
}
