<%@ Page Language="C#" AutoEventWireup="false" Inherits="BraroRia.ProjectTracking.SourceControl.UI.User.ChangePassword" %>
<%@ Register TagPrefix="uc1" TagName="scHeader" Src="../../Templates/UserControls/scHeader.ascx" %>
<html>
<head><title>Source Control</title></head>
<body>
	<uc1:scHeader id="ScHeader1" runat="server" />
	<form id="frmChangePassword" runat="server">
		<table>
			<tr><td><asp:Label id="Label1" runat="server" Text="Old password:" /></td><td><asp:TextBox id="tbOldPassword" runat="server" TextMode="Password" /></td></tr>
			<tr><td><asp:Label id="Label2" runat="server" Text="New password:" /></td><td><asp:TextBox id="tbNewPassword" runat="server" TextMode="Password" />
				<asp:RequiredFieldValidator id="RequiredFieldValidator1" runat="server" ControlToValidate="tbNewPassword" ErrorMessage="Enter the new password." CssClass="Error" /></td></tr>
			<tr><td><asp:Label id="Label3" runat="server" Text="Confirm new password:" /></td><td><asp:TextBox id="tbNewPasswordConfirm" runat="server" TextMode="Password" />
				<asp:RequiredFieldValidator id="RequiredFieldValidator2" runat="server" ControlToValidate="tbNewPasswordConfirm" ErrorMessage="Confirm the new password." CssClass="Error" />
				<asp:CompareValidator id="CompareValidator1" runat="server" ControlToValidate="tbNewPasswordConfirm" ControlToCompare="tbNewPassword" ErrorMessage="The passwords do not match." CssClass="Error" /></td></tr>
		</table>
		<asp:Label id="lblError" runat="server" CssClass="Error" Visible="False" /><br />
		<asp:Button id="btnOk" runat="server" Text="OK" />
		<asp:Button id="btnBack" runat="server" Text="Back" CausesValidation="False" />
	</form>
</body>
</html>
