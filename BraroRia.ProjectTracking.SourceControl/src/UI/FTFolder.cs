/*
 * Models a folder tree for display, where each FTFolder holds an id, a name, a lookup value, an
 * expanded flag and its children, and points back to its parent. GetHTML renders a node and then
 * its children as nested div markup whose element ids and onclick calls carry the folder id.
 * Select, Toggle and Find search depth-first in pre-order and stop at the first match. GetState
 * flattens expansion flags into FolderState entries that SetState reapplies by id onto a tree
 * built again.
 */
using System;
using System.Collections;
using System.Web;

namespace BraroRia.ProjectTracking.SourceControl.UI
{
	/// <summary>
	/// A serializable pair of folder id and expanded flag, which GetState collects and SetState
	/// matches by id.
	/// </summary>
	[Serializable]
	public struct FolderState
	{
		public int		IdFolder;
		public bool		Expanded;

		public FolderState( int IdFolder, bool Expanded )
		{
			this.IdFolder	= IdFolder;
			this.Expanded	= Expanded;
		}
	}

	[Serializable]
	public class FTFolder
	{
		#region Public field(s)
		public int			IdFolder		= -1;
		public string		Name			= "\\";
		public string		Value			= "";
		public bool			Expanded		= false;
		/// <summary>
		/// This list is public, but children added straight into it get no parent link.
		/// AddSubFolder, the SubFolders setter and both indexers set _ParentFolder, and GetHTML
		/// relies on a null parent to tell the root apart.
		/// </summary>
		public ArrayList	_SubFolders		= new ArrayList();
		public FTFolder		_ParentFolder	= null;
		#endregion // Public field(s)

		#region Constructor(s)
		public FTFolder()
		{
		}

		public FTFolder( int IdFolder, string Name, string Value, bool Expanded )
		{
			this.IdFolder	= IdFolder;
			this.Name		= Name;
			this.Value		= Value;
			this.Expanded	= Expanded;
		}
		#endregion // Constructor(s)

		#region Properties
		public FTFolder ParentFolder
		{
			get { return _ParentFolder; }
		}

		public FTFolder[] SubFolders
		{
			get { return (FTFolder[])_SubFolders.ToArray( typeof(FTFolder) ); }
			set
			{
				_SubFolders = new ArrayList( value );
				foreach( FTFolder folder in _SubFolders )
					folder._ParentFolder = this;
			}
		}

		public FTFolder this[ int Index ]
		{
			get { return (FTFolder)_SubFolders[Index]; }
			set
			{
				_SubFolders[Index] = value;
				((FTFolder)_SubFolders[Index])._ParentFolder = this;
			}
		}

		/// <summary>
		/// Matches the first child whose Name is equal by ordinal, case-sensitive comparison. The
		/// getter returns null when nothing matches, but the setter throws.
		/// </summary>
		public FTFolder this[ string Name ]
		{
			get
			{
				foreach( FTFolder folder in _SubFolders )
				{
					if( folder.Name == Name )
						return folder;
				}
				return null;
			}
			set
			{
				for( int i = 0; i < _SubFolders.Count; i++ )
				{
					if( ((FTFolder)_SubFolders[i]).Name == Name )
					{
						_SubFolders[i] = value;
						((FTFolder)_SubFolders[i])._ParentFolder = this;
						return;
					}
				}
				throw new Exception( "Invalid folder name." );
			}
		}
		#endregion // Properties

		#region Public method(s)
		public FTFolder AddSubFolder( FTFolder folder )
		{
			_SubFolders.Add( folder );
			folder._ParentFolder = this;
			return folder;
		}

		public string GetHTML( int Selected, string SelectColor, string SelectBack )
		{
			return GetHTML( Selected, SelectColor, SelectBack, 0 );
		}

		public string GetHTML( int Selected, string SelectColor, string SelectBack, int Depth )
		{
			string	html	= "<div class='ft_cont'";
			string	id		= IdFolder.ToString();

			if( _SubFolders.Count == 0 )
			{
				// Leaf folders have no toggle image, so their spacer is one step of 16 wider to
				// line up. At depth 2 a leaf gets 48, while a folder with children gets 32 plus
				// its toggle image.
				html += "><span style='width:" + ((Depth + 1) * 16).ToString() + "'></span>";
				html += "<img src='" + HttpContext.Current.Request.ApplicationPath + "/gfx/tree/fc.gif'>";
			}
			else
			{
				string appPath = HttpContext.Current.Request.ApplicationPath;

				html += "><span style='width:" + (Depth * 16).ToString() + "'></span>";
				// Element ids join a prefix with IdFolder, so two folders sharing an id give
				// duplicate ids in the page. The expanded attribute and both images follow the
				// current Expanded flag.
				html += "<img id='ftfe" + id + "' expanded='" + (Expanded ? "1" : "0") +
					"' onclick='ft_tgl(" + id + ")' src='" + appPath + "/gfx/tree/" + (Expanded ? "m" : "p") + ".gif'>";
				html += "<img id='ftff" + id + "' src='" + appPath + "/gfx/tree/" + (Expanded ? "fo" : "fc") + ".gif'>";
			}

			html += "&nbsp<span id='ftft" + id + "' class='ft_name'";

			if( Selected == IdFolder )
				html += " style='background-color:" + SelectBack + "; color:" + SelectColor + ";'";

			// Only a node without a parent shows the label Root, and its real name goes into the
			// tooltip.
			if( ParentFolder == null )
				html += " onclick='ft_sel(" + id + ")' title='" + HttpUtility.HtmlEncode( Name ) + "'>Root</span>";
			else
				html += " onclick='ft_sel(" + id + ")'> " + HttpUtility.HtmlEncode( Name ) + " </span>";

			html += "</div>";

			if( _SubFolders.Count > 0 )
			{
				html += "<div id='ftfs" + id + "' class='" + (Expanded ? "ft_expn" : "ft_coll") + "'>";
				foreach( FTFolder folder in _SubFolders )
					html += folder.GetHTML( Selected, SelectColor, SelectBack, Depth + 1 );
				html += "</div>";
			}

			return html;
		}

		/// <summary>
		/// Returns IdFolder when this node or any descendant has that id, otherwise -2, which
		/// differs from the default id of -1.
		/// </summary>
		public int Select( int IdFolder )
		{
			if( this.IdFolder == IdFolder )
				return IdFolder;

			foreach( FTFolder folder in _SubFolders )
			{
				int result = folder.Select( IdFolder );
				if( result != -2 )
					return result;
			}
			return -2;
		}

		/// <summary>
		/// Flips the first match in pre-order and returns it, or returns null when no node has that
		/// id.
		/// </summary>
		public FTFolder Toggle( int IdFolder )
		{
			if( this.IdFolder == IdFolder )
			{
				Expanded = !Expanded;
				return this;
			}

			foreach( FTFolder folder in _SubFolders )
			{
				FTFolder result = folder.Toggle( IdFolder );
				if( result != null )
					return result;
			}
			return null;
		}

		/// <summary>
		/// Appends this node and then its subtree in pre-order, and returns the same list.
		/// </summary>
		public ArrayList GetState( ArrayList state )
		{
			state.Add( new FolderState( IdFolder, Expanded ) );
			foreach( FTFolder folder in _SubFolders )
				state = folder.GetState( state );
			return state;
		}

		/// <summary>
		/// Every entry with this node's id is applied, so among duplicates the last one wins. A
		/// node with no entry keeps its current Expanded value.
		/// </summary>
		public void SetState( FolderState[] state )
		{
			foreach( FolderState folderState in state )
			{
				if( folderState.IdFolder == IdFolder )
					Expanded = folderState.Expanded;
			}
			foreach( FTFolder folder in _SubFolders )
				folder.SetState( state );
		}

		public FTFolder Find( int IdFolder )
		{
			if( this.IdFolder == IdFolder )
				return this;

			foreach( FTFolder folder in _SubFolders )
			{
				FTFolder result = folder.Find( IdFolder );
				if( result != null )
					return result;
			}
			return null;
		}

		public FTFolder Find( string Value )
		{
			if( this.Value == Value )
				return this;

			foreach( FTFolder folder in _SubFolders )
			{
				FTFolder result = folder.Find( Value );
				if( result != null )
					return result;
			}
			return null;
		}
		#endregion // Public method(s)
	}
}
