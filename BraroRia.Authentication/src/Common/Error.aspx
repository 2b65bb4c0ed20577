<%@ Page Language="C#" AutoEventWireup="false" Inherits="BraroRia.Authentication.Common.Error" %>
<html>
<head runat="server">
	<title>Project Tracking - Error</title>
	<link href="~/gfx/ProjectTracking.css" rel="stylesheet" type="text/css" runat="server" />
</head>
<body>
	<h2>Error</h2>
	<p>The request could not be completed: <asp:Label id="lblErrorMsg" runat="server" CssClass="Error" /></p>
	<p>If the problem persists, contact the <%= GetAdminEmail() %>.</p>
	<p><a href="../../">Home page</a></p>
</body>
</html>
