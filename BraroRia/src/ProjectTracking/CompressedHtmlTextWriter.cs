/*
 * An HtmlTextWriter that strips whitespace from text before passing it to the wrapped writer. Tabs
 * and carriage returns are dropped, runs of spaces shrink to one, spaces right after a line break
 * vanish, and repeated line breaks shrink to one. The string and character-array Write and
 * WriteLine overloads compress their text and write it straight to the inner writer. The empty
 * NewLine and the empty OutputTabs stop the base class from adding its own line breaks and
 * indentation.
 */
using System.Web.UI;

namespace BraroRia.ProjectTracking
{
	public class CompressedHtmlTextWriter : HtmlTextWriter
	{
		/// <summary>
		/// The wrapped writer, kept so the overrides can write to it directly instead of through
		/// the base class.
		/// </summary>
		private System.IO.TextWriter writer;
		//
		// Constructors
		//
		public CompressedHtmlTextWriter(System.IO.TextWriter writer) : base(writer)
		{
			this.writer = writer;
		}
		public CompressedHtmlTextWriter(System.IO.TextWriter writer, string tabString) : base(writer, tabString) 
		{
			this.writer = writer;
		}
		protected string Compress(string buffer)
		{
			if( buffer == null) 
			{
				return null;
			}
			// lastOldChar only tracks appended characters, so skipped ones leave it unchanged. For
			// example, "a \t\r\n\n  b" becomes "a \nb". It restarts at '\0' on each call, so
			// whitespace split across two writes is not merged.
			char lastOldChar = '\0';
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			foreach( char ch in buffer) 
			{
				switch (ch)
				{
					case '\t' : continue;
					case '\r' : continue;
					case ' ' : 
						switch (lastOldChar)
						{
							case '\n' : continue;
							case ' ' : continue;
							default :
								sb.Append(ch);
								lastOldChar = ch;
								break;
						}
						break;
					case '\n' :
						switch (lastOldChar)
						{
							case '\n' : continue;
							default:
								sb.Append(ch);
								lastOldChar = ch;
								break;
						}
						break;
					case '\v' :
					case '\f' :
						sb.Append(ch);
						lastOldChar = ch;
						break;
					default:
						sb.Append(ch);
						lastOldChar = ch;
						break;

				}

			}
			return sb.ToString();
		}
		/// <summary>
		/// Applies the same rules to an array and returns a new array, which may be shorter than
		/// the input.
		/// </summary>
		protected char[] Compress(char[] bfr)
		{
			if( bfr == null) 
			{
				return null;
			}
			char lastOldChar = '\0';
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			foreach( char ch in bfr) 
			{
				switch (ch)
				{
					case '\t' : continue;
					case '\r' : continue;
					case ' ' : 
						switch (lastOldChar)
						{
							case '\n' : continue;
							case ' ' : continue;
							default :
								sb.Append(ch);
								lastOldChar = ch;
								break;
						}
						break;
					case '\n' :
						switch (lastOldChar)
						{
							case '\n' : continue;
							default:
								sb.Append(ch);
								lastOldChar = ch;
								break;
						}
						break;
					case '\v' :
					case '\f' :
						sb.Append(ch);
						lastOldChar = ch;
						break;
					default:
						sb.Append(ch);
						lastOldChar = ch;
						break;

				}

			}
			return sb.ToString().ToCharArray();
		}

		#region Basic overrides
		public override string NewLine
		{
			// The empty string means the base class writes nothing for its own line ends, and the
			// setter ignores assignments so this cannot be changed.
			get { return ""; }
			set 
			{

			}
		}
		protected override void OutputTabs()
		{
		}
		#endregion

		#region WriteLine overrides - Compressed
		public override void WriteLine(char[] buffer)
		{
			writer.WriteLine( Compress( buffer ) );
		}
		public override void WriteLine(char[] buffer, int index, int count)
		{
			char[] part = Compress( new string( buffer, index, count ).ToCharArray() );
			// The slice is copied and compressed first, then written in full, so the count passed
			// on is the compressed length, not the caller's count.
			writer.WriteLine( part, 0, part.Length );
		}
		public override void WriteLine(string format, object arg0)
		{
			// Only the format string is compressed, so the arguments the inner writer inserts keep
			// their whitespace. Each WriteLine still ends with the inner writer's own line
			// terminator.
			writer.WriteLine( Compress( format ), arg0 );
		}
		public override void WriteLine(string format, object arg0, object arg1)
		{
			writer.WriteLine( Compress( format ), arg0, arg1 );
		}
		public override void WriteLine(string format, object arg0, object arg1, object arg2)
		{
			writer.WriteLine( Compress( format ), arg0, arg1, arg2 );
		}
		public override void WriteLine(string format, params object[] arg)
		{
			writer.WriteLine( Compress( format ), arg );
		}
		public override void WriteLine(string value)
		{
			writer.WriteLine( Compress( value ) );
		}
		#endregion

		#region Write overrides - Compressed
		public override void Write(char[] buffer)
		{
			writer.Write( Compress( buffer ) );
		}
		public override void Write(char[] buffer, int index, int count)
		{
			char[] part = Compress( new string( buffer, index, count ).ToCharArray() );
			writer.Write( part, 0, part.Length );
		}
		public override void Write(string format, object arg0)
		{
			writer.Write( Compress( format ), arg0 );
		}
		public override void Write(string format, object arg0, object arg1)
		{
			writer.Write( Compress( format ), arg0, arg1 );
		}
		public override void Write(string format, object arg0, object arg1, object arg2)
		{
			writer.Write( Compress( format ), arg0, arg1, arg2 );
		}
		public override void Write(string format, params object[] arg)
		{
			writer.Write( Compress( format ), arg );
		}
		public override void Write(string value)
		{
			writer.Write( Compress( value ) );
		}
		#endregion
	}
}
