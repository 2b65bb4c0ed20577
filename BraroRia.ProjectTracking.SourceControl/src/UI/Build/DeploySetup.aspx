<%@ Page Language="C#" AutoEventWireup="false" Inherits="BraroRia.ProjectTracking.SourceControl.UI.Build.DeploySetup" %>
<%@ Register TagPrefix="uc1" TagName="scHeader" Src="../../Templates/UserControls/scHeader.ascx" %>
<html>
<head><title>Source Control</title></head>
<body>
	<uc1:scHeader id="scHeader1" runat="server" />
	<form id="frm" runat="server">
		Deploy folder: <asp:TextBox id="tbDeployURL" runat="server" MaxLength="2000" Columns="60" />
		<asp:RequiredFieldValidator id="RequiredFieldValidator1" runat="server" ControlToValidate="tbDeployURL" ErrorMessage="Enter the deploy folder." CssClass="Error" /><br />
		<asp:CheckBox id="chkReceiveNotifications" runat="server" Text="Receive notifications" /><br />
		<asp:Label id="lblError" runat="server" CssClass="Error" /><br />
		<asp:Button id="btnOk" runat="server" Text="OK" />
		<asp:Button id="btnCancel" runat="server" Text="Cancel" CausesValidation="False" />
	</form>
</body>
</html>
