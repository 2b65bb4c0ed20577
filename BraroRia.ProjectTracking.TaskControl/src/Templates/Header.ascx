<%@ Control Language="C#" AutoEventWireup="false" Inherits="BraroRia.ProjectTracking.TaskControl.Templates.Header" %>
<%@ Register TagPrefix="uc1" TagName="Toolbar" Src="Toolbar.ascx" %>
<table class="Header" width="100%">
	<tr>
		<td><b>Project Tracking</b> <asp:Label id="lblCaption" runat="server" CssClass="Caption" /></td>
		<td align="right"><asp:Label id="lblFirstName" runat="server" /> <asp:Label id="lblLastName" runat="server" /> <asp:HyperLink id="lnkLogOff" runat="server" Text="Log off" /></td>
	</tr>
</table>
<uc1:Toolbar id="Toolbar1" runat="server" />
