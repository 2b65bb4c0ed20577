// Stand-in for SQL Server's System.Data.SqlClient, working over MariaDB through MySqlConnector.
// SqlConnection takes a SQL Server connection string (server, data source, port, database,
// initial catalog, uid, user id, user, pwd, password, pooling, integrated security; other keys are
// dropped) and opens a MariaDB connection; SqlTransaction wraps the MariaDB transaction. Windows
// authentication connects as the account this process runs under, without a password: ./site start
// makes that account on the stand-in server, which listens on this machine only.
using System;
using System.Data;
using System.Data.Common;
using MySqlConnector;

namespace System.Data.SqlClient
{
	public sealed class SqlConnection : DbConnection
	{
		private string connectionString = "";
		private MySqlConnection inner = new MySqlConnection();

		public SqlConnection()
		{
		}

		public SqlConnection( string connectionString )
		{
			ConnectionString = connectionString;
		}

		internal MySqlConnection Inner => inner;

		public override string ConnectionString
		{
			get { return connectionString; }
			set
			{
				connectionString = value ?? "";
				inner.ConnectionString = Translate( connectionString );
			}
		}

		public override string Database => inner.Database;
		public override string DataSource => inner.DataSource;
		public override string ServerVersion => inner.ServerVersion;
		public override ConnectionState State => inner.State;

		public override void Open()
		{
			try
			{
				inner.Open();
			}
			catch ( MySqlException x )
			{
				throw SqlException.From( x );
			}
		}

		public override void Close() => inner.Close();

		public override void ChangeDatabase( string databaseName )
		{
			try
			{
				inner.ChangeDatabase( databaseName );
			}
			catch ( MySqlException x )
			{
				throw SqlException.From( x );
			}
		}

		public new SqlTransaction BeginTransaction() => BeginTransaction( IsolationLevel.Unspecified );

		public new SqlTransaction BeginTransaction( IsolationLevel isolationLevel )
		{
			try
			{
				return new SqlTransaction( this, isolationLevel == IsolationLevel.Unspecified ? inner.BeginTransaction() : inner.BeginTransaction( isolationLevel ) );
			}
			catch ( MySqlException x )
			{
				throw SqlException.From( x );
			}
		}

		protected override DbTransaction BeginDbTransaction( IsolationLevel isolationLevel ) => BeginTransaction( isolationLevel );
		public new SqlCommand CreateCommand() => new SqlCommand( null, this );
		protected override DbCommand CreateDbCommand() => CreateCommand();

		protected override void Dispose( bool disposing )
		{
			if ( disposing )
				inner.Dispose();
			base.Dispose( disposing );
		}

		/// <summary>
		/// SQL Server connection string -> MySqlConnector's: server or data source ("host" or
		/// "host,port"), port, database or initial catalog, uid, user id or user, pwd or password,
		/// pooling. Integrated security (Windows authentication) connects as this process's account.
		/// The other keys are dropped.
		/// </summary>
		private static string Translate( string sqlServerForm )
		{
			DbConnectionStringBuilder source = new DbConnectionStringBuilder();
			source.ConnectionString = sqlServerForm;
			MySqlConnectionStringBuilder target = new MySqlConnectionStringBuilder();
			bool integrated = false;
			foreach ( string key in source.Keys )
			{
				string value = Convert.ToString( source[ key ] ).Trim();
				switch ( key.ToLowerInvariant() )
				{
					case "server": case "data source":
						int comma = value.IndexOf( ',' );
						if ( comma >= 0 )
						{
							target.Port = uint.Parse( value.Substring( comma + 1 ).Trim() );
							value = value.Substring( 0, comma );
						}
						target.Server = value;
						break;
					case "port":
						target.Port = uint.Parse( value );
						break;
					case "database": case "initial catalog":
						target.Database = value;
						break;
					case "uid": case "user id": case "user":
						target.UserID = value;
						break;
					case "pwd": case "password":
						target.Password = value;
						break;
					case "pooling":
						target.Pooling = IsTrue( value );
						break;
					case "integrated security":
						integrated = IsTrue( value );
						break;
					// persist security info, workstation id, packet size, ...: nothing to map.
				}
			}
			if ( integrated )
			{
				target.UserID = Environment.UserName;
				target.Password = "";
			}
			target.AllowUserVariables = true;
			target.ConvertZeroDateTime = true;
			target.TreatTinyAsBoolean = true;
			target.GuidFormat = MySqlGuidFormat.None;
			target.IgnoreCommandTransaction = true;
			target.UseAffectedRows = false;
			target.CharacterSet = "utf8mb4";
			target.SslMode = MySqlSslMode.None;
			return target.ConnectionString;
		}

		private static bool IsTrue( string value ) => Array.IndexOf( new string[] { "true", "yes", "sspi" }, value.ToLowerInvariant() ) >= 0;
	}

	public sealed class SqlTransaction : DbTransaction
	{
		private SqlConnection connection;
		private MySqlTransaction inner;

		internal SqlTransaction( SqlConnection connection, MySqlTransaction inner )
		{
			this.connection = connection;
			this.inner = inner;
		}

		public new SqlConnection Connection => connection;
		protected override DbConnection DbConnection => connection;
		public override IsolationLevel IsolationLevel => inner.IsolationLevel;

		public override void Commit()
		{
			try
			{
				inner.Commit();
			}
			catch ( MySqlException x )
			{
				throw SqlException.From( x );
			}
		}

		public override void Rollback()
		{
			try
			{
				inner.Rollback();
			}
			catch ( MySqlException x )
			{
				throw SqlException.From( x );
			}
		}

		protected override void Dispose( bool disposing )
		{
			if ( disposing )
				inner.Dispose();
			base.Dispose( disposing );
		}
	}
}
