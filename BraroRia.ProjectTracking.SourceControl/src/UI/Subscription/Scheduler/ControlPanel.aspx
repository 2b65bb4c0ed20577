<%@ Page Language="C#" AutoEventWireup="false" Inherits="BraroRia.ProjectTracking.SourceControl.UI.Subscription.Scheduler.ControlPanel" %>
<%@ Register TagPrefix="uc1" TagName="scHeader" Src="../../../Templates/UserControls/scHeader.ascx" %>
<html>
<head><title>Source Control</title></head>
<body>
	<uc1:scHeader id="scHeader1" runat="server" />
	<form id="frm" runat="server">
		<asp:Label id="lblStatus" runat="server" /><br />
		<asp:Button id="btnStart" runat="server" Text="Start" />
		<asp:Button id="btnStop" runat="server" Text="Stop" />
		<asp:Button id="btnBack" runat="server" Text="Back" />
	</form>
</body>
</html>
