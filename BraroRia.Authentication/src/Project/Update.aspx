<%@ Page Language="C#" AutoEventWireup="false" Inherits="BraroRia.Authentication.Project.Update" %>
<%@ Register TagPrefix="uc1" TagName="Header" Src="../Templates/Header.ascx" %>
<html>
<head runat="server">
	<title>Project Tracking - Project Update</title>
	<link href="~/gfx/ProjectTracking.css" rel="stylesheet" type="text/css" runat="server" />
</head>
<body>
	<form id="frmUsers" runat="server">
		<uc1:Header id="Header1" runat="server" />
		<table>
			<tr><td>Name:</td><td><asp:TextBox id="tbName" runat="server" /><asp:RequiredFieldValidator id="RequiredFieldValidator1" runat="server" ControlToValidate="tbName" ErrorMessage="*" /></td></tr>
			<tr><td>Description:</td><td><asp:TextBox id="tbDescription" runat="server" TextMode="MultiLine" Rows="4" Columns="40" /></td></tr>
			<tr><td>Active:</td><td><asp:CheckBox id="chkActive" runat="server" /></td></tr>
		</table>
		<asp:Label id="lblError" runat="server" CssClass="Error" /><br />
		<asp:Button id="btnOk" runat="server" Text="OK" />
		<asp:Button id="btnCancel" runat="server" Text="Cancel" CausesValidation="False" />
	</form>
</body>
</html>
