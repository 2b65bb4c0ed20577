/*
 * Base class for the header controls. SetCaption does nothing here and is overridden by headers
 * that show a caption.
 */
namespace BraroRia.ProjectTracking.TaskControl.Templates
{
	using System;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	/// <summary>
	/// Summary description for HeaderBase.
	/// </summary>
	public class HeaderBase : UserControlBase
	{
		public HeaderBase() {}

		public virtual void SetCaption(string strNewCaption)
		{
		}

		/// <summary>
		/// Takes the resolved path before "scLogin.aspx" as a prefix and cuts that many leading
		/// characters from strLocalURL.
		/// </summary>
		public string MapLocalURL(string strLocalURL)
		{
			string newURL = ResolveUrl("../../scLogin.aspx");
			string prefix = newURL.Substring(0, newURL.IndexOf("scLogin.aspx"));
			return strLocalURL.Substring(prefix.Length);
		}
	}
}
