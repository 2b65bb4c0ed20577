<%@ Page Language="C#" AutoEventWireup="false" Inherits="BraroRia.Authentication.Common.PageBase" %>
<%@ Register TagPrefix="uc1" TagName="Header" Src="Templates/Header.ascx" %>
<html>
<head runat="server">
	<title>Project Tracking - Administration</title>
	<link href="~/gfx/ProjectTracking.css" rel="stylesheet" type="text/css" runat="server" />
</head>
<body>
	<form id="Form1" runat="server">
		<uc1:Header id="Header1" runat="server" />
		<p>Administration of users, projects, roles and rights: choose from the toolbar or the menu.</p>
	</form>
</body>
</html>
