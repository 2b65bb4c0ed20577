<%@ Page Language="C#" AutoEventWireup="false" Inherits="BraroRia.ProjectTracking.SourceControl.UI.Folder.Delete" %>
<%@ Register TagPrefix="uc1" TagName="scHeader" Src="../../Templates/UserControls/scHeader.ascx" %>
<html>
<head><title>Source Control</title></head>
<body>
	<uc1:scHeader id="scHeader1" runat="server" />
	<form id="frmProjectDelete" runat="server">
		Folder: <asp:Label id="lblNameData" runat="server" CssClass="Caption" /><br />
		<asp:Label id="lblWarning" runat="server" Text="The folder, its sub-folders and all their files will be deleted." /><br />
		<asp:Label id="lblError" runat="server" CssClass="Error" Visible="False" /><br />
		<asp:Button id="btnOk" runat="server" Text="Delete" />
		<asp:Button id="btnCancel" runat="server" Text="Cancel" />
	</form>
</body>
</html>
