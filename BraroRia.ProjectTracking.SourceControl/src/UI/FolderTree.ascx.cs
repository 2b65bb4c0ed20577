/*
 * Renders a clickable folder tree whose folder hierarchy, an FTFolder, is kept in Session under a
 * key built from the control's ClientID, so each tree instance has its own. Each request registers
 * the shared client script and styles. On a postback, the select and toggle actions that the
 * browser queued in the hidden hTrack field are replayed against Root and saved to Session.
 * LoadState then reapplies the saved expansion state and selection. OnPreRender turns Root into
 * HTML in ltTree, marking the folder whose id is held in hSel.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace BraroRia.ProjectTracking.SourceControl.UI
{
    public class FolderTree : System.Web.UI.UserControl
    {
        /// <summary>
        /// Holds the selected folder id as text; the client function ft_sel writes it and Selected
        /// reads it.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlInputHidden hSel;
        protected System.Web.UI.WebControls.Literal ltTree;
        /// <summary>
        /// Holds a queue of client actions, each a letter plus a folder id ending in a comma, such
        /// as "t4,s9,"; TrackChanges empties it.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlInputHidden hTrack;

        public string SelectColor
        {
            get
            {
                // The default is stored into ViewState on first read, so later reads and the
                // emitted script use the same value.
                if(this.ViewState["SelectColor"] == null) this.ViewState["SelectColor"] = "#FFFFFF";
                return (string)this.ViewState["SelectColor"];
            }
            set
            {
                this.ViewState["SelectColor"] = value;
            }
        }

        public string SelectBack
        {
            get
            {
                if(this.ViewState["SelectBack"] == null) this.ViewState["SelectBack"] = "#316AC5";
                return (string)this.ViewState["SelectBack"];
            }
            set
            {
                this.ViewState["SelectBack"] = value;
            }
        }
        public int Selected
        {
            get
            {
                try
                {
                    // An empty or non-numeric hidden value yields -1, meaning no selection.
                    return Int32.Parse(hSel.Value);
                }catch
                {
                    return -1;
                }
                
            }
            set
            {
                hSel.Value =  value.ToString();
            }
        }

        public string SelectedRelativePath
        {
            get
            {
                // Walks from the selected folder up to the root, putting each name in front of the
                // result. The root's own name is left out because it has no parent. For Root >
                // Docs > Specs with Specs selected, the result is "Docs\Specs\" with a trailing
                // backslash. If Find returns null, the result is empty.
                FTFolder curFolder = Root.Find(Selected);
                string res = "";
                while(curFolder != null)
                {
                    if(curFolder.ParentFolder != null)
                    {
                        res = curFolder.Name + "\\" + res;
                    }
                    curFolder = curFolder.ParentFolder;
                }
                return res;
            }
        }
        protected string Name
        {
            get
            {
                return Root.Name;
            }
            set
            {
                Root.Name = value;
            }
        }

        public FTFolder Root
        {
            get
            {
                // Creates an empty root on first access, so Root is never null within a session.
                if(Session[this.ClientID + "Root"] == null) Session[this.ClientID + "Root"] = new FTFolder();
                return (FTFolder)Session[this.ClientID + "Root"];
            }
            set
            {
                Session[this.ClientID + "Root"] = value;
            }
        }

        private void Page_Load(object sender, System.EventArgs e)
        {

            GenerateJS();
            RegisterStyles();

            // Queued actions are applied and saved before LoadState runs, so LoadState reapplies a
            // state that already includes this postback's clicks.
            if(IsPostBack)
            {
               TrackChanges();
            }
            
            // Also runs on the first request, restoring any tree state saved by an earlier request
            // in the same session.
            LoadState();


        }


        protected override void OnPreRender(EventArgs e)
        {
            // Rendering happens at PreRender so that changes made by the page's handlers after
            // Load, such as Clear or a new Root, are shown.
            ltTree.Text = Root.GetHTML(Selected, SelectColor, SelectBack);
            base.OnPreRender (e);
        }



        public void Clear()
        {
            // Only the Root entry is replaced; the saved "State" session entry is left as it is.
            Root = new FTFolder();
        }
        



        protected void GenerateJS()
        {
            
            // Flips the folder's expanded flag, swaps the expander and folder images, and shows or
            // hides its subfolder block. The toggle is only queued in hTrack and not posted, so it
            // reaches the server with the next submit.
            string fnTgl = "function ft_tgl(IdFolder) {"+
                           "document.all[\"ftfe\"+IdFolder].expanded = document.all[\"ftfe\"+IdFolder].expanded ^ 1;"+  
                           "ft_fld(IdFolder,\"hTrack\").value += 't' + IdFolder + ',';"+
                           "if (document.all[\"ftfe\"+IdFolder].expanded == 1) {"+
                           "document.all[\"ftfe\"+IdFolder].src=\""+HttpContext.Current.Request.ApplicationPath+"/gfx/tree/m.gif\";" +
                           "document.all[\"ftff\"+IdFolder].src=\""+HttpContext.Current.Request.ApplicationPath+"/gfx/tree/fo.gif\";"+
                           "if (document.all[\"ftfs\"+IdFolder] != null) {document.all[\"ftfs\"+IdFolder].style.display=\"block\";}"+
                           "} else {"+
                           "document.all[\"ftfe\"+IdFolder].src=\""+HttpContext.Current.Request.ApplicationPath+"/gfx/tree/p.gif\";"+
                           "document.all[\"ftff\"+IdFolder].src=\""+HttpContext.Current.Request.ApplicationPath+"/gfx/tree/fc.gif\";"+
                           "if (document.all[\"ftfs\"+IdFolder] != null) {document.all[\"ftfs\"+IdFolder].style.display=\"none\";}"+
                           "}}";
            // Removes the highlight from the previously selected name, records the new id, and
            // highlights that name with the configured colours. It then queues an 's' entry and
            // submits the form at once.
            string fnSel = "function ft_sel(IdFolder) {"+
                           "if (document.all[\"ftft\" + ft_fld(IdFolder,\"hSel\").value ] != null) {"+
                           "document.all[\"ftft\" + ft_fld(IdFolder,\"hSel\").value ].style.background = \"\";"+
                           "document.all[\"ftft\" + ft_fld(IdFolder,\"hSel\").value ].style.color = \"\";}"+
                           "ft_fld(IdFolder,\"hSel\").value = IdFolder;"+
                           "document.all[\"ftft\" + ft_fld(IdFolder,\"hSel\").value ].style.backgroundColor = \""+SelectBack+"\";"+
                           "document.all[\"ftft\" + ft_fld(IdFolder,\"hSel\").value ].style.color = \""+SelectColor+"\";"+
                           "ft_fld(IdFolder,\"hTrack\").value += 's' + IdFolder + ',';"+
                           "document.forms[0].submit();}";
           
            
            // Finds the hidden field (id ending in Id) of the tree that holds the folder: a tree's
            // fields come right before its first folder.
            string fnFld = "function ft_fld(IdFolder, Id) {"+
                           "for (var e = document.all[\"ftft\"+IdFolder]; e != null; e = e.parentNode)"+
                           "for (var p = e.previousSibling; p != null; p = p.previousSibling)"+
                           "if (p.id != null && p.id.substr(p.id.length - Id.length) == Id) return p;"+
                           "return null;}";
            // Registered once per page even when several trees are present; the script finds the
            // hidden fields of the tree that was clicked, so each tree keeps its own.
            if(!this.Page.IsClientScriptBlockRegistered("FolderTree_JS"))
                this.Page.RegisterClientScriptBlock("FolderTree_JS","\n<script language=javascript>\n<!--\n"+fnFld+fnTgl+fnSel+"\n//-->\n</script>");

        }

        protected void RegisterStyles()
        {
            string sCont = ".ft_cont {width:100%;white-space:nowrap;cursor:default}";
            string sExpn = ".ft_expn {width:100%;display:block;}";
            string sColl = ".ft_coll {width:100%;display:none;}";
            string sName = ".ft_name {height:16px;padding-left:4px;padding-right:4px;cursor:hand;}";

            // Registered once per page, so every tree on the page shares these classes.
            if(!this.Page.IsClientScriptBlockRegistered("FolderTree_Styles"))
                this.Page.RegisterClientScriptBlock("FolderTree_Styles","<style>"+
                    sCont + sExpn + sColl + sName + "</style>");
        }

        protected void TrackChanges()
        {
            int descrEnd = 0;
            // Each pass reads one entry: the first character is the action and the digits up to
            // the comma are the folder id, so "t12," toggles folder 12. Letters other than s and t
            // are skipped, and the consumed entry is cut off the front.
            while((descrEnd = hTrack.Value.IndexOf(',')) != -1)
            {
                char action = hTrack.Value[0];
                int folderId = int.Parse(hTrack.Value.Substring(1,descrEnd-1));
                switch(action)
                {
                    case 's':
                        Root.Select(folderId);
                        break;
                    case 't':
                        Root.Toggle(folderId);
                        break;
                }
                hTrack.Value = hTrack.Value.Substring(descrEnd+1);
            }
            
            // The state is saved even when no entries were queued.
            SaveState();

        }

        public void SaveState()
        {
            FolderTreeState obj = new FolderTreeState();
            ArrayList lst = new ArrayList();

            // GetState is given an empty ArrayList and returns a list that is converted to a
            // FolderState array.
            obj.FolderState = (FolderState[])Root.GetState(lst).ToArray(typeof(FolderState));

            try
            {
                obj.IdFolderSelected = Int32.Parse(hSel.Value);
            }catch
            {
                obj.IdFolderSelected = -1;
            }

            Session[this.ClientID + "State"] = obj;
            
        }
        public void LoadState()
        {
            // Does nothing when no state has been saved yet for this ClientID.
            if(!(Session[this.ClientID + "State"] is FolderTreeState)) return;
            FolderTreeState obj = (FolderTreeState)Session[this.ClientID + "State"];
            Root.SetState(obj.FolderState);
            // Writing Selected puts the saved id back into hSel, which OnPreRender then uses to
            // mark the selection.
            this.Selected = obj.IdFolderSelected;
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
			Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
    }
}
