// Stand-in for SQL Server's System.Data.SqlClient, working over MariaDB through MySqlConnector.
// SqlParameter and SqlParameterCollection: plain holders; SqlCommand turns them into MariaDB
// parameters (see SqlCommand.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace System.Data.SqlClient
{
	public sealed class SqlParameter : DbParameter
	{
		private static readonly SqlDbType[] sqlTypes = { SqlDbType.Int, SqlDbType.BigInt, SqlDbType.SmallInt, SqlDbType.TinyInt, SqlDbType.Bit,
			SqlDbType.Decimal, SqlDbType.Float, SqlDbType.Real, SqlDbType.DateTime, SqlDbType.Image, SqlDbType.VarChar, SqlDbType.NVarChar };
		private static readonly DbType[] dbTypes = { DbType.Int32, DbType.Int64, DbType.Int16, DbType.Byte, DbType.Boolean,
			DbType.Decimal, DbType.Double, DbType.Single, DbType.DateTime, DbType.Binary, DbType.AnsiString, DbType.String };
		private string name = "";
		private SqlDbType sqlDbType = SqlDbType.NVarChar;
		private string sourceColumn = "";
		internal SqlParameterCollection Parent;

		public SqlParameter()
		{
		}

		public SqlParameter( string parameterName, object value )
		{
			ParameterName = parameterName;
			Value = value;
		}

		public SqlParameter( string parameterName, SqlDbType dbType )
		{
			ParameterName = parameterName;
			SqlDbType = dbType;
		}

		public SqlParameter( string parameterName, SqlDbType dbType, int size ) : this( parameterName, dbType )
		{
			Size = size;
		}

		public SqlParameter( string parameterName, SqlDbType dbType, int size, string sourceColumn ) : this( parameterName, dbType, size )
		{
			SourceColumn = sourceColumn;
		}

		public SqlParameter( string parameterName, SqlDbType dbType, int size, ParameterDirection direction, bool isNullable,
			byte precision, byte scale, string sourceColumn, DataRowVersion sourceVersion, object value ) : this( parameterName, dbType, size, sourceColumn )
		{
			Direction = direction;
			IsNullable = isNullable;
			// Precision and Scale are not overridden, so DbParameter drops these and reads 0;
			// SqlClient keeps them.
			Precision = precision;
			Scale = scale;
			SourceVersion = sourceVersion;
			Value = value;
		}

		public override string ParameterName { get => name; set => name = value ?? ""; }

		/// <summary>True once a type was given; an untyped parameter sends its value as it is.</summary>
		internal bool TypeSet { get; private set; }

		public SqlDbType SqlDbType { get => sqlDbType; set { sqlDbType = value; TypeSet = true; } }

		public override DbType DbType
		{
			// Only the twelve types listed map; any other SqlDbType reads as DbType.String, where
			// SqlClient maps each.
			get => Array.IndexOf( sqlTypes, sqlDbType ) < 0 ? DbType.String : dbTypes[ Array.IndexOf( sqlTypes, sqlDbType ) ];
			// An unlisted DbType becomes NVarChar; SqlClient maps Guid, Currency and fixed-length
			// strings to their own types and throws for unmappable ones.
			set => SqlDbType = Array.IndexOf( dbTypes, value ) < 0 ? SqlDbType.NVarChar : sqlTypes[ Array.IndexOf( dbTypes, value ) ];
		}

		public override void ResetDbType()
		{
			sqlDbType = SqlDbType.NVarChar;
			TypeSet = false;
		}

		public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
		public override bool IsNullable { get; set; }
		public override int Size { get; set; }
		public override bool SourceColumnNullMapping { get; set; }
		public override DataRowVersion SourceVersion { get; set; } = DataRowVersion.Current;
		/// <summary>
		/// Setting Value leaves SqlDbType at NVarChar and TypeSet false; SqlClient infers the type
		/// from the value.
		/// </summary>
		public override object Value { get; set; }

		public override string SourceColumn { get => sourceColumn; set => sourceColumn = value ?? ""; }

		public override string ToString() => name;
	}

	public sealed class SqlParameterCollection : DbParameterCollection
	{
		private List<SqlParameter> items = new List<SqlParameter>();

		internal SqlParameterCollection()
		{
		}

		public new SqlParameter this[ int index ] { get => items[ index ]; set => SetParameter( index, value ); }
		public new SqlParameter this[ string parameterName ] { get => (SqlParameter)GetParameter( parameterName ); set => SetParameter( parameterName, value ); }

		public SqlParameter Add( SqlParameter value )
		{
			Adopt( value );
			items.Add( value );
			return value;
		}

		/// <summary>The obsolete Add(name, value): the same as AddWithValue.</summary>
		public SqlParameter Add( string parameterName, object value ) => Add( new SqlParameter( parameterName, value ) );
		public SqlParameter AddWithValue( string parameterName, object value ) => Add( new SqlParameter( parameterName, value ) );
		public SqlParameter Add( string parameterName, SqlDbType sqlDbType ) => Add( new SqlParameter( parameterName, sqlDbType ) );
		public SqlParameter Add( string parameterName, SqlDbType sqlDbType, int size ) => Add( new SqlParameter( parameterName, sqlDbType, size ) );
		public SqlParameter Add( string parameterName, SqlDbType sqlDbType, int size, string sourceColumn ) => Add( new SqlParameter( parameterName, sqlDbType, size, sourceColumn ) );

		public override int Add( object value )
		{
			Add( (SqlParameter)value );
			return items.Count - 1;
		}

		public override void AddRange( Array values )
		{
			foreach ( object value in values )
				Add( value );
		}

		public override int Count => items.Count;
		public override object SyncRoot => ( (ICollection)items ).SyncRoot;
		public override bool Contains( object value ) => items.Contains( value as SqlParameter );
		public override bool Contains( string value ) => IndexOf( value ) >= 0;
		public override void CopyTo( Array array, int index ) => ( (ICollection)items ).CopyTo( array, index );
		public override IEnumerator GetEnumerator() => items.GetEnumerator();
		public override int IndexOf( object value ) => items.IndexOf( value as SqlParameter );
		public override void Remove( object value ) => RemoveAt( IndexOf( value ) );
		/// <summary>
		/// A missing name gives index -1, so List throws ArgumentOutOfRangeException; SqlClient
		/// throws IndexOutOfRangeException.
		/// </summary>
		public override void RemoveAt( string parameterName ) => RemoveAt( IndexOf( parameterName ) );
		protected override DbParameter GetParameter( int index ) => items[ index ];
		protected override void SetParameter( string parameterName, DbParameter value ) => SetParameter( IndexOf( parameterName ), value );

		/// <summary>By name, ignoring case and a leading '@'.</summary>
		public override int IndexOf( string parameterName )
		{
			return items.FindIndex( p => string.Equals( Bare( p.ParameterName ), Bare( parameterName ), StringComparison.OrdinalIgnoreCase ) );
		}

		public override void Clear()
		{
			foreach ( SqlParameter p in items )
				p.Parent = null;
			items.Clear();
		}

		public override void Insert( int index, object value )
		{
			Adopt( (SqlParameter)value );
			items.Insert( index, (SqlParameter)value );
		}

		public override void RemoveAt( int index )
		{
			items[ index ].Parent = null;
			items.RemoveAt( index );
		}

		protected override DbParameter GetParameter( string parameterName )
		{
			int i = IndexOf( parameterName );
			if ( i < 0 )
				throw new IndexOutOfRangeException( "An SqlParameter with ParameterName '" + parameterName + "' is not contained by this SqlParameterCollection." );
			return items[ i ];
		}

		protected override void SetParameter( int index, DbParameter value )
		{
			items[ index ].Parent = null;
			Adopt( (SqlParameter)value );
			items[ index ] = (SqlParameter)value;
		}

		internal static string Bare( string parameterName ) => parameterName.StartsWith( "@" ) ? parameterName.Substring( 1 ) : parameterName;

		/// <summary>As in SqlClient, a parameter belongs to one collection only.</summary>
		private void Adopt( SqlParameter value )
		{
			if ( value == null )
				throw new ArgumentNullException( "value", "The SqlParameterCollection only accepts non-null SqlParameter type objects." );
			// A parameter already in this collection passes and can be added twice; SqlClient
			// throws ArgumentException.
			if ( value.Parent != null && value.Parent != this )
				throw new ArgumentException( "The SqlParameter is already contained by another SqlParameterCollection." );
			value.Parent = this;
		}
	}
}
