<%@ Page Language="C#" AutoEventWireup="false" Inherits="BraroRia.ProjectTracking.SourceControl.UI.Configure.Preferences" %>
<%@ Register TagPrefix="uc1" TagName="scHeader" Src="../../Templates/UserControls/scHeader.ascx" %>
<html>
<head><title>Source Control</title></head>
<body>
	<uc1:scHeader id="scHeader1" runat="server" />
	<form id="frmPreferences" runat="server">
		<table>
			<tr><td colspan="2"><asp:Label id="Label1" runat="server" Text="Main screen" /></td></tr>
			<tr><td><asp:Label id="Label2" runat="server" Text="Show deleted files:" /></td><td><asp:CheckBox id="chkShowDeletedFiles" runat="server" /></td></tr>
			<tr><td colspan="2"><asp:Label id="Label3" runat="server" Text="File history" /></td></tr>
			<tr><td><asp:Label id="Label4" runat="server" Text="Diff tool:" /></td><td><asp:TextBox id="tbDiffTool" runat="server" Columns="60" /></td></tr>
			<tr><td><asp:Label id="Label5" runat="server" Text="Diff tool parameters:" /></td><td><asp:TextBox id="tbDiffToolParams" runat="server" Columns="60" /></td></tr>
		</table>
		<asp:Button id="btnOk" runat="server" Text="OK" />
		<asp:Button id="btnCancel" runat="server" Text="Cancel" CausesValidation="False" />
	</form>
</body>
</html>
