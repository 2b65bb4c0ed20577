<%@ Page Language="C#" AutoEventWireup="false" Inherits="BraroRia.Authentication.Rights.RightsAssingment" %>
<%@ Register TagPrefix="uc1" TagName="Header" Src="../Templates/Header.ascx" %>
<html>
<head runat="server">
	<title>Project Tracking - Rights Assignment</title>
	<link href="~/gfx/ProjectTracking.css" rel="stylesheet" type="text/css" runat="server" />
</head>
<body>
	<form id="Form1" runat="server">
		<uc1:Header id="Header1" runat="server" />
		Role: <asp:DropDownList id="ddlRoles" runat="server" AutoPostBack="True" />
		<asp:CheckBox id="chkSelectAll" runat="server" AutoPostBack="True" Text="Check All" />
		<asp:CheckBoxList id="cblRights" runat="server" />
		<asp:Label id="lblError" runat="server" CssClass="Error" /><br />
		<asp:Button id="btnUpdate" runat="server" Text="Update" />
		<asp:Button id="btnBack" runat="server" Text="Back" />
	</form>
</body>
</html>
