<%@ Page Language="C#" AutoEventWireup="false" Inherits="BraroRia.Authentication.User.ResetPassword" %>
<%@ Register TagPrefix="uc1" TagName="Header" Src="../Templates/Header.ascx" %>
<html>
<head runat="server">
	<title>Project Tracking - User Password Reset</title>
	<link href="~/gfx/ProjectTracking.css" rel="stylesheet" type="text/css" runat="server" />
</head>
<body>
	<form id="frmUsers" runat="server">
		<uc1:Header id="Header1" runat="server" />
		<table>
			<tr><td colspan="2"><asp:Label id="lblUser" runat="server" Text="New password for user ?" /></td></tr>
			<tr><td>Password:</td><td><asp:TextBox id="txbPassword1" runat="server" TextMode="Password" /><asp:RequiredFieldValidator id="RequiredFieldValidator1" runat="server" ControlToValidate="txbPassword1" ErrorMessage="*" /></td></tr>
			<tr><td>Confirm password:</td><td><asp:TextBox id="txbPassword2" runat="server" TextMode="Password" /><asp:RequiredFieldValidator id="RequiredFieldValidator2" runat="server" ControlToValidate="txbPassword2" ErrorMessage="*" />
				<asp:CompareValidator id="CompareValidator1" runat="server" ControlToValidate="txbPassword2" ControlToCompare="txbPassword1" ErrorMessage="The passwords do not match." /></td></tr>
		</table>
		<asp:Label id="lblError" runat="server" CssClass="Error" /><br />
		<asp:Button id="btnOk" runat="server" Text="OK" />
		<asp:Button id="btnCancel" runat="server" Text="Cancel" CausesValidation="False" />
	</form>
</body>
</html>
