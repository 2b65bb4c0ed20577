/*
 * Holds a folder tree's selected folder id and per-folder state entries, marked serializable.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using BraroRia.ProjectTracking.SourceControl.VO;
using BraroRia.ProjectTracking.SourceControl.DB;


namespace BraroRia.ProjectTracking.SourceControl.UI
{
    /// <summary>
    /// As a struct it copies by value, but copies still share one FolderState array.
    /// </summary>
    [Serializable()]
    public struct FolderTreeState
    {
        public int IdFolderSelected;
        public FolderState[] FolderState;
    }

}
