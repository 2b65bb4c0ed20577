// Stand-in for SQL Server's System.Data.SqlClient, working over MariaDB through MySqlConnector.
// TSql: the rewrites that make the T-SQL text commands MariaDB SQL, and the conversions that
// SQL Server makes of parameter values.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace System.Data.SqlClient
{
	internal static class TSql
	{
		// Keywords that start a statement; one that follows another statement without ';' gets one.
		private static readonly string[] starters = { "insert", "delete", "update", "select", "declare", "exec", "execute", "set", "while", "return", "print" };
		// Words after which those keywords go on with the same statement (union select, for update,
		// on delete, on duplicate key update, character set).
		private static readonly string[] joiners = { "union", "all", "except", "intersect", "for", "on", "key", "character" };
		// Built-in functions that MariaDB does not find with a space before the parenthesis.
		private static readonly string[] builtins = { "cast", "convert", "count", "sum", "min", "max", "avg", "coalesce" };

		/// <summary>
		/// [name] -> `name`; the dbo. prefix dropped; nvarchar/nchar/ntext -> varchar/char/text;
		/// BEGIN/COMMIT/ROLLBACK TRAN[SACTION] -> START TRANSACTION/COMMIT/ROLLBACK; "cast (" ->
		/// "cast("; ALTER DATABASE ... SET SINGLE_USER ...; dropped (MariaDB drops a database that
		/// other sessions have open); a batch starting with DECLARE or EXEC -> one BEGIN NOT ATOMIC
		/// ... END (Batch); and a ';' between statements when the text has none and no BEGIN ... END
		/// block. String literals and comments are left alone.
		/// </summary>
		public static string Rewrite( string sql )
		{
			List<string> t = Lex( sql );
			bool hasSemicolon = false, hasBlock = false;
			for ( int i = 0; i < t.Count; i++ )
			{
				string w = t[ i ].ToLowerInvariant();
				int n = Next( t, i );
				string next = n < t.Count ? t[ n ].ToLowerInvariant() : "";
				if ( ( w == "dbo" || w == "`dbo`" ) && next == "." )
				{
					t[ i ] = "";
					t[ n ] = "";
				}
				else if ( w == "nvarchar" || w == "nchar" || w == "ntext" )
					t[ i ] = t[ i ].Substring( 1 );
				else if ( ( w == "begin" || w == "commit" || w == "rollback" ) && ( next == "tran" || next == "transaction" ) )
				{
					t[ i ] = w == "begin" ? "START TRANSACTION" : w.ToUpperInvariant();
					for ( int k = i + 1; k <= n; k++ )
						t[ k ] = "";
				}
				else if ( Array.IndexOf( builtins, w ) >= 0 && i + 2 < t.Count && t[ i + 2 ] == "(" && IsSpace( t[ i + 1 ] ) )
					t[ i + 1 ] = "";
				else if ( w == "alter" && next == "database" )
				{
					int end = t.IndexOf( ";", i );
					end = end < 0 ? t.Count - 1 : end;
					if ( t.GetRange( i, end - i + 1 ).Exists( x => x.ToLowerInvariant() == "single_user" ) )
						for ( int k = i; k <= end; k++ )
							t[ k ] = "";
				}
				else if ( w == ";" )
					hasSemicolon = true;
				else if ( w == "begin" )
					hasBlock = true;
			}
			int f = Next( t, -1 );
			string first = f < t.Count ? t[ f ].ToLowerInvariant() : "";
			if ( first == "declare" || first == "exec" || first == "execute" )
				return Batch( t );
			if ( !hasSemicolon && !hasBlock && first != "create" && first != "alter" )
				AddSemicolons( t );
			return string.Concat( t.ToArray() );
		}

		/// <summary>
		/// A T-SQL batch of DECLARE @x type / EXEC [@r =] proc args [OUT] / IF (...) BEGIN ... END /
		/// RAISERROR('message', severity, state) -> BEGIN NOT ATOMIC SET @x = NULL; CALL proc(args[,
		/// @r]); IF (...) THEN ... END IF; SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'message'; END.
		/// The return status @r goes to the procedure's last OUT RETURN_VALUE parameter.
		/// </summary>
		private static string Batch( List<string> t )
		{
			StringBuilder b = new StringBuilder( "BEGIN NOT ATOMIC " );
			string close = "", ret = null;
			bool skip = false, call = false, args = false;
			Func<string> end = () => ( call ? ( ret == null ? "" : ( args ? ", " : "" ) + ret ) + ")" : "" ) + close;
			for ( int i = Next( t, -1 ); i < t.Count; i++ )
			{
				string w = t[ i ].ToLowerInvariant();
				if ( w == "declare" || w == "exec" || w == "execute" || w == "if" || w == "end" )
				{
					b.Append( end() );
					close = w == "if" ? "" : ";";
					skip = call = args = false;
					ret = null;
					int n = Next( t, i );
					if ( w == "declare" )
					{
						b.Append( "SET " + t[ n ] + " = NULL" );
						skip = true;
					}
					else if ( w == "if" || w == "end" )
					{
						b.Append( w == "if" ? "IF" : "END IF" );
						continue;
					}
					else
					{
						if ( t[ n ].StartsWith( "@" ) && Next( t, n ) < t.Count && t[ Next( t, n ) ] == "=" )
						{
							ret = t[ n ];
							n = Next( t, Next( t, n ) );
						}
						b.Append( "CALL " + t[ n ] + "(" );
						call = true;
					}
					i = n;
				}
				else if ( w == "begin" )
					b.Append( "THEN" );
				else if ( w == "raiserror" )
				{
					int n = Next( t, Next( t, i ) );
					b.Append( "SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = " + t[ n ] + ";" );
					i = t.IndexOf( ")", n );
				}
				else if ( !skip && !( call && ( w == "out" || w == "output" ) ) )
				{
					b.Append( t[ i ] );
					args |= call && !IsSpace( w );
				}
			}
			return b.Append( end() ).Append( " END" ).ToString();
		}

		private static void AddSemicolons( List<string> t )
		{
			int depth = 0, last = -1;
			string first = null, previous = "";
			bool sawValues = false, sawSelect = false, sawSet = false;
			for ( int i = 0; i < t.Count; i++ )
			{
				string w = t[ i ].ToLowerInvariant();
				if ( w == "" || IsSpace( w ) || w.StartsWith( "--" ) || w.StartsWith( "/*" ) )
					continue;
				if ( w == "(" )
					depth++;
				else if ( w == ")" )
					depth--;
				else if ( depth == 0 && IsWord( w ) )
				{
					if ( first == null )
						first = w;
					else if ( Array.IndexOf( starters, w ) >= 0 && Array.IndexOf( joiners, previous ) < 0
						&& !( w == "select" && first == "insert" && !sawValues && !sawSelect )
						&& !( w == "set" && first == "update" && !sawSet ) )
					{
						t[ last ] += ";";
						first = w;
						sawValues = sawSelect = sawSet = false;
					}
					if ( w == "values" )
						sawValues = true;
					else if ( w == "select" )
						sawSelect = true;
					else if ( w == "set" )
						sawSet = true;
				}
				previous = w;
				last = i;
			}
		}

		/// <summary>Words, spaces, literals, comments and single characters; [x] comes out as `x`.</summary>
		private static List<string> Lex( string s )
		{
			List<string> t = new List<string>();
			int i = 0;
			while ( i < s.Length )
			{
				char c = s[ i ];
				int j = i + 1;
				if ( char.IsWhiteSpace( c ) )
				{
					while ( j < s.Length && char.IsWhiteSpace( s[ j ] ) )
						j++;
				}
				else if ( IsWordChar( c ) )
				{
					while ( j < s.Length && IsWordChar( s[ j ] ) )
						j++;
				}
				else if ( c == '\'' || c == '"' || c == '`' )
				{
					while ( j < s.Length && !( s[ j ] == c && ( j + 1 >= s.Length || s[ j + 1 ] != c ) ) )
						j += s[ j ] == c || ( s[ j ] == '\\' && c != '`' ) ? 2 : 1;
					j = Math.Min( j + 1, s.Length );
				}
				else if ( c == '-' && j < s.Length && s[ j ] == '-' )
				{
					while ( j < s.Length && s[ j ] != '\n' )
						j++;
				}
				else if ( c == '/' && j < s.Length && s[ j ] == '*' )
				{
					int end = s.IndexOf( "*/", j + 1, StringComparison.Ordinal );
					j = end < 0 ? s.Length : end + 2;
				}
				else if ( c == '[' )
				{
					StringBuilder name = new StringBuilder( "`" );
					while ( j < s.Length && !( s[ j ] == ']' && ( j + 1 >= s.Length || s[ j + 1 ] != ']' ) ) )
					{
						name.Append( s[ j ] == '`' ? "``" : s[ j ].ToString() );
						j += s[ j ] == ']' ? 2 : 1;
					}
					t.Add( name.Append( '`' ).ToString() );
					i = Math.Min( j + 1, s.Length );
					continue;
				}
				t.Add( s.Substring( i, j - i ) );
				i = j;
			}
			return t;
		}

		/// <summary>The index of the next token after i that is neither space nor comment.</summary>
		private static int Next( List<string> t, int i )
		{
			i++;
			while ( i < t.Count && ( IsSpace( t[ i ] ) || t[ i ].StartsWith( "--" ) || t[ i ].StartsWith( "/*" ) ) )
				i++;
			return i;
		}

		private static bool IsWordChar( char c )
		{
			return char.IsLetterOrDigit( c ) || c == '_' || c == '@' || c == '#' || c == '$';
		}

		private static bool IsWord( string w )
		{
			return IsWordChar( w[ 0 ] );
		}

		private static bool IsSpace( string w )
		{
			return w.Length > 0 && char.IsWhiteSpace( w[ 0 ] );
		}

		/// <summary>The MariaDB type name standing for a SqlDbType, for the conversions below.</summary>
		public static string TypeOf( SqlDbType type )
		{
			switch ( type )
			{
				case SqlDbType.Int: case SqlDbType.SmallInt: case SqlDbType.TinyInt: case SqlDbType.BigInt: return "int";
				case SqlDbType.Bit: return "bit";
				case SqlDbType.Decimal: case SqlDbType.Money: case SqlDbType.SmallMoney: return "decimal";
				case SqlDbType.Float: case SqlDbType.Real: return "double";
				case SqlDbType.DateTime: case SqlDbType.SmallDateTime: case SqlDbType.Date: case SqlDbType.DateTime2: return "datetime";
				default: return "";
			}
		}

		private static bool IsBool( string type )
		{
			return type.StartsWith( "bit" ) || type.StartsWith( "bool" ) || type.StartsWith( "tinyint(1)" );
		}

		/// <summary>
		/// A value converted as SQL Server converts it to a parameter of the given MariaDB type
		/// ("int", "decimal", "tinyint(1)" for bit, ...): '5' -> 5, '' -> 0, '5.5' -> 5.5,
		/// true -> 1; null -> DBNull. Values for other types go as they are.
		/// </summary>
		public static object ToType( object value, string type )
		{
			if ( value == null || value is DBNull )
				return DBNull.Value;
			if ( value is Enum )
				value = Convert.ToInt64( value );
			string s = value as string;
			if ( s != null )
				s = s.Trim();
			try
			{
				if ( IsBool( type ) )
				{
					if ( s == null )
						return Convert.ToDouble( value, CultureInfo.InvariantCulture ) != 0;
					if ( s == "" || string.Equals( s, "false", StringComparison.OrdinalIgnoreCase ) )
						return false;
					if ( string.Equals( s, "true", StringComparison.OrdinalIgnoreCase ) )
						return true;
					return double.Parse( s, CultureInfo.InvariantCulture ) != 0;
				}
				switch ( type.Split( '(' )[ 0 ] )
				{
					case "int": case "integer": case "tinyint": case "smallint": case "mediumint": case "bigint":
						if ( s == null )
							return value is bool ? ( (bool)value ? 1L : 0L ) : Convert.ToInt64( Math.Truncate( Convert.ToDecimal( value, CultureInfo.InvariantCulture ) ) );
						return s == "" ? 0L : long.Parse( s, NumberStyles.Integer, CultureInfo.InvariantCulture );
					case "decimal": case "numeric":
						if ( s == null )
							return value is bool ? ( (bool)value ? 1m : 0m ) : Convert.ToDecimal( value, CultureInfo.InvariantCulture );
						return decimal.Parse( s, NumberStyles.Float, CultureInfo.InvariantCulture );
					case "float": case "double": case "real":
						if ( s == null )
							return value is bool ? ( (bool)value ? 1d : 0d ) : Convert.ToDouble( value, CultureInfo.InvariantCulture );
						return s == "" ? 0d : double.Parse( s, NumberStyles.Float, CultureInfo.InvariantCulture );
					case "date": case "datetime": case "timestamp":
						if ( s == null )
							return (DateTime)value;
						if ( s == "" )
							return new DateTime( 1900, 1, 1 );
						DateTime d;
						if ( DateTime.TryParse( s, CultureInfo.InvariantCulture, DateTimeStyles.None, out d ) )
							return d;
						return DateTime.Parse( s, CultureInfo.CurrentCulture );
					default:
						return value;
				}
			}
			catch ( Exception x )
			{
				if ( x is FormatException || x is InvalidCastException || x is OverflowException )
					throw new SqlException( "Conversion failed when converting the value '" + value + "' to data type " + type + ".", x );
				throw;
			}
		}
	}
}
