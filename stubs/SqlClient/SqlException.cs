// Stand-in for SQL Server's System.Data.SqlClient, working over MariaDB through MySqlConnector.
// SqlException: every error the server reports, carrying the server's message.
using System;
using System.Data.Common;
using MySqlConnector;

namespace System.Data.SqlClient
{
	public sealed class SqlException : DbException
	{
		private int number;

		public SqlException( string message, Exception inner ) : base( message, inner )
		{
			MySqlException x = inner as MySqlException;
			number = x == null ? 50000 : x.Number;
		}

		/// <summary>The server's error number (MariaDB's numbering; 50000 for errors raised here).</summary>
		public int Number
		{
			get { return number; }
		}

		internal static SqlException From( MySqlException x )
		{
			return new SqlException( x.Message, x );
		}
	}
}
