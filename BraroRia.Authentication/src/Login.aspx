<%@ Page Language="C#" AutoEventWireup="false" Inherits="BraroRia.Authentication.LoginMsg" %>
<html>
<head runat="server">
	<title>Project Tracking - Log in</title>
	<link href="~/gfx/ProjectTracking.css" rel="stylesheet" type="text/css" runat="server" />
</head>
<body>
	<form id="Form1" runat="server">
		<h2>Project Tracking</h2>
		<table>
			<tr><td>User name:</td><td><asp:TextBox id="UserNameTxt" runat="server" /></td></tr>
			<tr><td>Password:</td><td><input id="PasswordTxt" type="password" runat="server" /></td></tr>
			<tr><td></td><td><asp:Button id="LoginBtn" runat="server" Text="Log in" /></td></tr>
		</table>
		<asp:Label id="LoginMsgLbl" runat="server" CssClass="Error" />
	</form>
</body>
</html>
