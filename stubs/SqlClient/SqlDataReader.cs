// Stand-in for SQL Server's System.Data.SqlClient, working over MariaDB through MySqlConnector.
// SqlDataReader: the result sets as SQL Server types them (64-bit and unsigned integers as Int32,
// BIT as bool). A procedure's output values come in a last result set of SqlCommand's making:
// the reader keeps it from its caller and puts the values into the command's parameters.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using MySqlConnector;

namespace System.Data.SqlClient
{
	/// <summary>
	/// Wraps a MariaDB reader and retypes each result set in Begin; a set whose first column name
	/// starts with OutputsMark is not shown to the caller. Its single row goes into the output
	/// parameters and the remaining sets are drained, after which Read and NextResult return false.
	/// </summary>
	public sealed class SqlDataReader : DbDataReader
	{
		/// <summary>Names the columns of the result set that carries output values.</summary>
		internal const string OutputsMark = "sqlstubout";

		private MySqlDataReader inner;
		private List<KeyValuePair<SqlParameter, string>> outputs;
		private Type[] types = new Type[ 0 ];
		private bool done;
		private bool closed;
		private int recordsAffected = -1;
		private bool procedure;

		internal SqlDataReader( MySqlDataReader inner, List<KeyValuePair<SqlParameter, string>> outputs, bool procedure )
		{
			this.inner = inner;
			this.outputs = outputs;
			this.procedure = procedure;
			Begin();
		}

		/// <summary>The inner reader stands on a new result set: type it, or take the output values.</summary>
		private void Begin()
		{
			if ( inner.FieldCount > 0 && inner.GetName( 0 ).StartsWith( OutputsMark ) )
			{
				inner.Read();
				for ( int i = 0; i < outputs.Count; i++ )
				{
					SqlParameter p = outputs[ i ].Key;
					object value = inner.GetValue( i );
					if ( value is byte[] && ( outputs[ i ].Value.Contains( "char" ) || outputs[ i ].Value.Contains( "text" ) ) )
						value = Encoding.UTF8.GetString( (byte[])value );
					value = TSql.ToType( value, outputs[ i ].Value );
					if ( p.Direction == ParameterDirection.ReturnValue )
						value = value is DBNull ? 0 : Convert.ToInt32( value );
					else if ( value is long && (long)value >= int.MinValue && (long)value <= int.MaxValue )
						value = (int)(long)value;
					p.Value = value;
				}
				while ( inner.NextResult() )
				{
				}
				done = true;
				types = new Type[ 0 ];
				return;
			}
			types = new Type[ inner.FieldCount ];
			for ( int i = 0; i < types.Length; i++ )
			{
				Type type = inner.GetFieldType( i );
				// BIGINT and unsigned columns are reported and returned as Int32 here, unlike
				// SqlClient, which gives Int64 for bigint. A value beyond Int32's range makes
				// GetValue throw OverflowException.
				if ( inner.GetDataTypeName( i ) == "BIT" )
					type = typeof( bool );
				else if ( type == typeof( long ) || type == typeof( ulong ) || type == typeof( uint ) )
					type = typeof( int );
				types[ i ] = type;
			}
		}

		public override bool Read()
		{
			if ( done || closed )
				return false;
			try
			{
				return inner.Read();
			}
			catch ( MySqlException x )
			{
				throw SqlException.From( x );
			}
		}

		public override bool NextResult()
		{
			if ( done || closed )
				return false;
			try
			{
				if ( !inner.NextResult() )
				{
					done = true;
					types = new Type[ 0 ];
					return false;
				}
				Begin();
				return !done;
			}
			catch ( MySqlException x )
			{
				throw SqlException.From( x );
			}
		}

		/// <summary>Reads to the end, so that output parameters are set, as SqlClient does.</summary>
		public override void Close()
		{
			if ( closed )
				return;
			try
			{
				while ( NextResult() )
				{
				}
			}
			finally
			{
				recordsAffected = inner.RecordsAffected;
				inner.Dispose();
				closed = true;
			}
		}

		/// <summary>
		/// MariaDB counts a procedure's rows only when the CALL ends: until then -1 ("not known")
		/// rather than 0, which DbDataAdapter.Update would take as a row not saved.
		/// </summary>
		public override int RecordsAffected => closed ? recordsAffected : procedure && inner.RecordsAffected <= 0 ? -1 : inner.RecordsAffected;
		public override int Depth => 0;
		public override int FieldCount => types.Length;
		public override bool HasRows => !done && !closed && inner.HasRows;
		public override bool IsClosed => closed;
		public override object this[ int ordinal ] => GetValue( ordinal );
		public override object this[ string name ] => GetValue( GetOrdinal( name ) );

		public override object GetValue( int ordinal )
		{
			object value = inner.GetValue( ordinal );
			if ( value is DBNull || value.GetType() == types[ ordinal ] )
				return value;
			if ( types[ ordinal ] == typeof( bool ) )
				return Convert.ToUInt64( value ) != 0;
			if ( types[ ordinal ] == typeof( int ) )
				return Convert.ToInt32( value );
			return value;
		}

		public override int GetValues( object[] values )
		{
			int count = Math.Min( values.Length, FieldCount );
			for ( int i = 0; i < count; i++ )
				values[ i ] = GetValue( i );
			return count;
		}

		public override string GetName( int ordinal ) => inner.GetName( ordinal );
		public override int GetOrdinal( string name ) => inner.GetOrdinal( name );
		public override Type GetFieldType( int ordinal ) => types[ ordinal ];
		public override string GetDataTypeName( int ordinal ) => inner.GetDataTypeName( ordinal );
		public override bool IsDBNull( int ordinal ) => inner.IsDBNull( ordinal );
		public override bool GetBoolean( int ordinal ) => Convert.ToBoolean( GetValue( ordinal ) );
		public override byte GetByte( int ordinal ) => Convert.ToByte( GetValue( ordinal ) );
		public override short GetInt16( int ordinal ) => Convert.ToInt16( GetValue( ordinal ) );
		public override int GetInt32( int ordinal ) => Convert.ToInt32( GetValue( ordinal ) );
		public override long GetInt64( int ordinal ) => Convert.ToInt64( GetValue( ordinal ) );
		public override decimal GetDecimal( int ordinal ) => Convert.ToDecimal( GetValue( ordinal ) );
		public override double GetDouble( int ordinal ) => Convert.ToDouble( GetValue( ordinal ) );
		public override float GetFloat( int ordinal ) => Convert.ToSingle( GetValue( ordinal ) );
		public override DateTime GetDateTime( int ordinal ) => inner.GetDateTime( ordinal );
		public override string GetString( int ordinal ) => inner.GetString( ordinal );
		public override char GetChar( int ordinal ) => inner.GetChar( ordinal );
		public override Guid GetGuid( int ordinal ) => inner.GetGuid( ordinal );
		public override IEnumerator GetEnumerator() => new DbEnumerator( this );

		public override long GetBytes( int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length )
		{
			return inner.GetBytes( ordinal, dataOffset, buffer, bufferOffset, length );
		}

		public override long GetChars( int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length )
		{
			return inner.GetChars( ordinal, dataOffset, buffer, bufferOffset, length );
		}

		public override DataTable GetSchemaTable()
		{
			DataTable schema = done ? null : inner.GetSchemaTable();
			if ( schema != null )
			{
				foreach ( DataRow row in schema.Rows )
					row[ "DataType" ] = types[ Convert.ToInt32( row[ "ColumnOrdinal" ] ) ];
			}
			return schema;
		}
	}
}
