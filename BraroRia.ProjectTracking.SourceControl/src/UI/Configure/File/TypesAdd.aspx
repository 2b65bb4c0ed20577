<%@ Page Language="C#" AutoEventWireup="false" Inherits="BraroRia.ProjectTracking.SourceControl.UI.Configure.File.TypesAdd" %>
<%@ Register TagPrefix="uc1" TagName="scHeader" Src="../../../Templates/UserControls/scHeader.ascx" %>
<html>
<head><title>Source Control</title></head>
<body>
	<uc1:scHeader id="scHeader1" runat="server" />
	<form id="frm" runat="server">
		<table>
			<tr><td><asp:Label id="Label1" runat="server" Text="Extension:" /></td><td><asp:TextBox id="tbExtension" runat="server" MaxLength="20" />
				<asp:RequiredFieldValidator id="RequiredFieldValidator1" runat="server" ControlToValidate="tbExtension" ErrorMessage="Enter the extension." CssClass="Error" /></td></tr>
			<tr><td><asp:Label id="Label2" runat="server" Text="Description:" /></td><td><asp:TextBox id="tbDescription" runat="server" MaxLength="100" Columns="60" /></td></tr>
		</table>
		<asp:Label id="lblError" runat="server" CssClass="Error" Visible="False" /><br />
		<asp:Button id="btnOK" runat="server" Text="OK" />
		<asp:Button id="btnCancel" runat="server" Text="Cancel" CausesValidation="False" />
	</form>
</body>
</html>
