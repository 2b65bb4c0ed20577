<%@ Page Language="C#" AutoEventWireup="false" Inherits="BraroRia.ProjectTracking.SourceControl.UI.scMainFull" %>
<%@ Register TagPrefix="uc1" TagName="scHeader" Src="../Templates/UserControls/scHeader.ascx" %>
<%@ Register TagPrefix="uc1" TagName="scMainFullCtrl" Src="scMainFullCtrl.ascx" %>
<html>
<head><title>Source Control</title></head>
<body>
	<uc1:scHeader id="scHeader1" runat="server" />
	<form id="frmMain" runat="server">
		<uc1:scMainFullCtrl id="ucMain" runat="server" />
	</form>
</body>
</html>
