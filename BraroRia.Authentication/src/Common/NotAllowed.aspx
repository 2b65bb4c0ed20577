<%@ Page Language="C#" AutoEventWireup="false" Inherits="BraroRia.Authentication.Common.NotAllowed" %>
<html>
<head runat="server">
	<title>Project Tracking - Not allowed</title>
	<link href="~/gfx/ProjectTracking.css" rel="stylesheet" type="text/css" runat="server" />
</head>
<body>
	<h2>Not allowed</h2>
	<p>You are not allowed to open this page. To get access, contact the <%= GetAdminEmail() %>.</p>
	<p><a href="../../">Home page</a></p>
</body>
</html>
