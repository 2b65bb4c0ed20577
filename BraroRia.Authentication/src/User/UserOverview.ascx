<%@ Control Language="C#" AutoEventWireup="false" Inherits="BraroRia.Authentication.User.UserOverview" %>
<table>
	<tr id="trUser" runat="server"><td>User name:</td><td><asp:Label id="lblUser" runat="server" /></td></tr>
	<tr id="trFirstName" runat="server"><td>First name:</td><td><asp:Label id="lblFirstName" runat="server" /></td></tr>
	<tr id="trLastName" runat="server"><td>Last name:</td><td><asp:Label id="lblLastName" runat="server" /></td></tr>
	<tr id="trTitle" runat="server"><td>Title:</td><td><asp:Label id="lblTitle" runat="server" /></td></tr>
	<tr id="trTimeZone" runat="server"><td>Time zone:</td><td><asp:Label id="lblTimeZone" runat="server" /></td></tr>
	<tr id="trIPAddress" runat="server"><td>Allowed IP address:</td><td><asp:Label id="lblIPAddress" runat="server" /></td></tr>
	<tr id="trEmail" runat="server"><td>E-mail:</td><td><asp:Label id="lblEmail" runat="server" /></td></tr>
	<tr id="trCredentials" runat="server"><td>Send credentials:</td><td><asp:Label id="lblCredentials" runat="server" /></td></tr>
	<tr id="trExpires" runat="server"><td>Expires:</td><td><asp:Label id="lblExpires" runat="server" /></td></tr>
</table>
