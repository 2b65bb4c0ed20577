/*
 * Builds a drop-down HTML menu from an XML file. Each node under the document root becomes a menu
 * item: the root's direct children form the top bar, and deeper nodes form nested pop-up panels.
 * The tree is loaded either by an explicit LoadMenu call or lazily at PreRender, then rendered
 * recursively into a literal along with a small client script that shows and hides panels on
 * timers. Clicking a leaf item writes its command into a hidden field and posts back through the
 * button given in CommandButton, after which the page reads the choice from Command.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Xml;

namespace BraroRia.ProjectTracking.Common.Menu
{
	public class Menu : System.Web.UI.UserControl
	{
		#region Internal structures
		//
		// Internal structures
		//
		protected enum MenuItemType { Root, Main, SubMenu }
		/// <summary>
		/// One node of the menu tree. Its type is fixed by depth when AddSubItem creates it, and
		/// the type decides which markup RenderOpen and RenderClose emit.
		/// </summary>
		protected class MenuItem
		{
			protected MenuItem _Parent;

			protected string _Name;
			public string Name { get {	return _Name; }	}
			protected string _Command;
			public string Command { get { return _Command; } }
			protected MenuItemType _Type;
			public MenuItemType Type { get { return _Type; } }
			protected System.Collections.ArrayList _Items = new System.Collections.ArrayList();
			public int ItemsCount { get { return _Items.Count; } }
			public MenuItem this[int Index] { get { return (MenuItem)_Items[Index]; } }

			public MenuItem()
			{
				_Type = MenuItemType.Root;
				_Name = "Root";
				_Command = "";
				_Parent = null;
			}
			public void LoadXml( XmlNode nodeSource )
			{
				string strName;
				string strCommand;
				MenuItem item;

				// Every child node becomes an item, not only elements. A missing attribute, or a
				// node with no attribute collection, throws inside the try and leaves that value
				// empty.
				foreach ( XmlNode node in nodeSource.ChildNodes )
				{
					strName = "";
					strCommand = "";
					try
					{
						strName = node.Attributes[ "Name" ].Value;
					}
					catch {}
					try
					{
						strCommand = node.Attributes[ "Command" ].Value;
					}
					catch {}

					item = AddSubItem( strName, strCommand );
					item.LoadXml( node );
				}
			}
			public MenuItem AddSubItem( string Name, string Command )
			{
				MenuItem item = new MenuItem();
				item._Parent = this;
				item._Name = Name;
				item._Command = Command;
				// Children of the root become Main, and children of a Main or SubMenu item become
				// SubMenu. A file four levels deep therefore gives Root, Main, SubMenu, SubMenu.
				switch( _Type )
				{
					case MenuItemType.Root :
						item._Type = MenuItemType.Main;
						break;
					case MenuItemType.Main :
					case MenuItemType.SubMenu :
						item._Type = MenuItemType.SubMenu;
						break;
				}

				_Items.Add( item );
				return item;


			}
			public string Render( HtmlInputHidden hCommand, HtmlInputButton CommandButton, string ParentId, string RootStyle, string MainStyle, string PanelStyle, string ItemStyle, string ItemOverStyle )
			{
				string strReturn = RenderOpen( hCommand, CommandButton, ParentId, RootStyle, MainStyle, PanelStyle, ItemStyle, ItemOverStyle );

				foreach ( MenuItem item in _Items )
				{
					strReturn += item.Render( hCommand, CommandButton, ParentId, RootStyle, MainStyle, PanelStyle, ItemStyle, ItemOverStyle );
				}

				strReturn += RenderClose();

				return strReturn;
			}
			protected string RenderOpen( HtmlInputHidden hCommand, HtmlInputButton CommandButton, string ParentId, string RootStyle, string MainStyle, string PanelStyle, string ItemStyle, string ItemOverStyle )
			{
				// ParentId is passed down unchanged, so every id is the control's ClientID
				// followed by the item's own Command, not a path. Two items with the same Command
				// get the same id.
				string strId = ParentId + Command;

				switch( _Type )
				{
					case MenuItemType.Root :
					{
						return string.Format( "<table id='{0}' class='{1}'><tr>", strId, RootStyle );
					}
					case MenuItemType.Main :
					{
						return string.Format( "<td nowrap onclick='miShow(\"{0}\")' class='{2}'><div class='{5}' onmouseover='className=\"{4}\"' onmouseout='className=\"{5}\"'>{1}</div><div id='{0}' style='border:1px outset;display:none;position:absolute;z-order:1000;' onmouseover='miOver(\"{0}\")' onmouseout='miOut(\"{0}\")'><table width='100%' class='{3}'>", 
							strId,
							Name,
							MainStyle,
							PanelStyle,
							ItemOverStyle,
							ItemStyle
						);
					}
					case MenuItemType.SubMenu :
					{
						// A SubMenu with no children is a leaf. If its Name is empty, it closes
						// the current panel table and opens a fresh one, splitting the panel into
						// two blocks.
						if ( _Items.Count == 0 )
						{
							if ( Name == "" ) 
							{
								return string.Format( "</table><table width='100%' class='{0}'>", PanelStyle );
							}
							else
							{
								// The click stores Command in the hidden field, then runs
								// CommandButton's postback script. CommandButton must therefore be
								// set before PreRender whenever the menu has a named leaf.
								return string.Format( "<tr><td colspan='2' nowrap><div class='{6}' onmouseover='className=\"{3}\"' onmouseout='className=\"{6}\"' onclick=\"document.all['{4}'].value='{2}';{5}\">{1}</div></td></tr>", 
									strId,
									Name,
									Command,
									ItemOverStyle,
									hCommand.ClientID,
									CommandButton.Page.GetPostBackClientHyperlink( CommandButton, ""),
									ItemStyle
									);
							}
						}
						else
						{
							return string.Format( "<tr><td nowrap><div class='{4}' onmouseover='className=\"{3}\"' onmouseout='className=\"{4}\"' onclick='miShow(\"{0}\")'>{1}</div></td><td align='right'>&gt;&gt;<div id='{0}' style='border:1px outset;display:none;position:absolute' onmouseover='miOver(\"{0}\")' onmouseout='miOut(\"{0}\")'><table width='100%' class='{2}'>", 
								strId,
								Name,
								PanelStyle,
								ItemOverStyle,
								ItemStyle
								);
						}
					}
					default :
					{
						return "";				
					}
				}
			}
			protected string RenderClose()
			{
				switch( _Type )
				{
					case MenuItemType.Root :
					{
						return "</tr></table>";
					}
					case MenuItemType.Main :
					{
						return "</table></div></td>";
					}
					case MenuItemType.SubMenu :
					{
						// A leaf SubMenu already wrote a complete row in RenderOpen, so only items
						// with children need closing tags here.
						if ( _Items.Count > 0 )
						{
							return "</table></div></td></tr>";
						}
						break;
					}
				}
				return "";
			}
		}

		#endregion

		#region Local variables - Web Form Designer Items
		protected HtmlInputHidden hMenuCommand;
		protected Literal lMenu;
		#endregion

		#region Attributes
		public string XmlFile			= "";
		public string MainStyle			= "";
		public string PanelStyle		= "";
		public string ItemStyle			= "";
		public string ItemOverStyle		= "";
		public string RootStyle			= "";
		#endregion

		#region Properties
		public string Command
		{
			get
			{
				// Holds the command of the clicked leaf, written by the client script just before
				// postback.
				return hMenuCommand.Value;
			}
		}

		public HtmlInputButton CommandButton
		{
			set
			{
				_CommandButton = value;
			}
		}
		#endregion
		//
		// VARIABLES
		//
		protected bool Loaded = false;
		protected MenuItem Root = new MenuItem();
		protected HtmlInputButton _CommandButton = null;

		//
		// EVENTS
		//		
		private void Page_Load(object sender, System.EventArgs e)
		{
		}
		//
		// METHODS
		//
		public void LoadMenu( string XmlFile )
		{
			this.XmlFile = XmlFile;
			LoadMenu();
		}
		public void LoadMenu()
		{
			XmlDocument xmlDoc= new XmlDocument();
			// With no resolver, external DTDs and entities referenced by the file are not fetched.
			xmlDoc.XmlResolver = null;
			xmlDoc.Load( Server.MapPath( XmlFile ) );
			// Root is never cleared, so each call appends the file's items to any already loaded.
			Root.LoadXml( xmlDoc.DocumentElement );
			Loaded = true;
		}

		protected override void OnPreRender(EventArgs e)
		{
			// A page can call LoadMenu with its own file earlier in the lifecycle. Otherwise the
			// XmlFile field, set from markup, is used here.
			if ( !Loaded)
			{
				LoadMenu();
			}

			// The script is registered under one key per page, so several menus on a page share
			// one copy. miShow shows a panel and schedules its hiding after 2000 ms. miOver
			// cancels the pending timer while the pointer is inside, and miOut restarts it with
			// 500 ms by default.
			if ( !this.Page.IsClientScriptBlockRegistered("SourceControlMenu") )
			{
				this.Page.RegisterClientScriptBlock( 
					"SourceControlMenu", 
					"<script>"+
						"function miShow(ContainerId) {"+
							"document.all[ ContainerId ].style.display = 'block';"+
							"miOut(ContainerId,2000);" +
						"}"+

						"function miHide(ItemId) {" +
							"document.all[ ItemId ].style.display = 'none';" +
							"document.all[ ItemId ].TimerId = null;" +
						"}" +

						"function miOut(ItemId,Timeout) { " +
							"if (document.all[ ItemId ].TimerId != null) { " +
							"clearTimeout(document.all[ ItemId ].TimerId); } " +
							"document.all[ ItemId ].TimerId = setTimeout('miHide(\"' + ItemId + '\")', Timeout==null?500:Timeout);" +
						"}" +

						"function miOver(ItemId) {" +
							"if (document.all[ ItemId ].TimerId != null) {" +
							"clearTimeout(document.all[ ItemId ].TimerId);" +
							"document.all[ ItemId ].TimerId = null;" +
						"}" +
						"}" +

						"function miClk(ItemId,Command) {" +
							"document.all[ ItemId ].value = Command;" +
						"}" +
						"</script>"
				);
			}

			lMenu.Text = Root.Render( hMenuCommand, _CommandButton, this.ClientID, RootStyle, MainStyle, PanelStyle, ItemStyle, ItemOverStyle );
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
