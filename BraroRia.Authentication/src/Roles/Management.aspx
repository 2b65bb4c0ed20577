<%@ Page Language="C#" AutoEventWireup="false" Inherits="BraroRia.Authentication.Roles.RolesManagement" %>
<%@ Register TagPrefix="uc1" TagName="Header" Src="../Templates/Header.ascx" %>
<%@ Register TagPrefix="uc1" TagName="Roles" Src="Roles.ascx" %>
<html>
<head runat="server">
	<title>Project Tracking - Roles Management</title>
	<link href="~/gfx/ProjectTracking.css" rel="stylesheet" type="text/css" runat="server" />
</head>
<body>
	<form id="Form1" runat="server">
		<uc1:Header id="Header1" runat="server" />
		<uc1:Roles id="Roles1" runat="server" />
	</form>
</body>
</html>
