<%@ Control Language="C#" AutoEventWireup="false" Inherits="BraroRia.ProjectTracking.SourceControl.Templates.UserControls.scHeader" %>
<table class="Header" width="100%">
	<tr>
		<td><asp:Image id="imgLeft" runat="server" ImageUrl="~/gfx/blank.gif" /> <b>Project Tracking</b> <asp:Label id="lblCaption" runat="server" CssClass="Caption" /></td>
		<td align="right"><asp:Label id="lblFirstName" runat="server" /> <asp:Label id="lblLastName" runat="server" /> <asp:HyperLink id="lnkLogOff" runat="server" Text="Log off" /> <asp:Image id="imgRight" runat="server" ImageUrl="~/gfx/blank.gif" /></td>
	</tr>
</table>
<script type="text/javascript">
	// A page that holds the client component (object scc) goes to its help page when the browser can't create it,
	// through itself with NoActiveX (scHeader.ascx.cs), so that it leaves the page history.
	function scCheckComponent() {
		var scc = document.getElementById("scc");
		if (scc && scc.object == null) location.replace(location.href + (location.search ? "&" : "?") + "NoActiveX=1");
	}
	if (window.attachEvent) window.attachEvent("onload", scCheckComponent); else window.addEventListener("load", scCheckComponent, false);
</script>
