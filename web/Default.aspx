<%@ Page Language="C#" AutoEventWireup="false" Inherits="BraroRia.Authentication.Common.PageBase" %>
<%@ Register TagPrefix="uc1" TagName="Header" Src="~/Authentication/Templates/Header.ascx" %>
<html>
<head runat="server">
	<title>Project Tracking</title>
	<link href="~/gfx/ProjectTracking.css" rel="stylesheet" type="text/css" runat="server" />
</head>
<body>
	<form id="Form1" runat="server">
		<uc1:Header id="Header1" runat="server" />
		<ul>
			<li><a href="Authentication/">Administration</a></li>
			<li><a href="SourceControl/">Source Control</a></li>
			<li><a href="TaskControl/">Task Control</a></li>
		</ul>
	</form>
</body>
</html>
