<%@ Page Language="C#" AutoEventWireup="false" Inherits="BraroRia.Authentication.Common.PageBase" %>
<html>
<head runat="server">
	<title>Project Tracking - Licence</title>
	<link href="~/gfx/ProjectTracking.css" rel="stylesheet" type="text/css" runat="server" />
</head>
<body>
	<h2>Licence problem</h2>
	<p>Project Tracking cannot be used: the licence key is not valid, or more users are working than the licence allows.
	Contact the administrator.</p>
	<p><a href="../Login.aspx">Log in</a></p>
</body>
</html>
