<%@ Page Language="C#" AutoEventWireup="false" Inherits="BraroRia.ProjectTracking.SourceControl.UI.NoProjectFolder" %>
<%@ Register TagPrefix="uc1" TagName="scHeader" Src="../Templates/UserControls/scHeader.ascx" %>
<html>
<head><title>Source Control</title></head>
<body>
	<uc1:scHeader id="scHeader1" runat="server" />
	<form id="frm" runat="server">
		<p>No local working folder is set for this project. File commands need it to know where your copies of the files are.</p>
		<asp:LinkButton id="LinkButton1" runat="server" Text="Set the local working folder" />
	</form>
</body>
</html>
