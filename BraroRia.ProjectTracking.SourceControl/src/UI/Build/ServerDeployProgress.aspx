<%@ Page Language="C#" AutoEventWireup="false" Inherits="BraroRia.ProjectTracking.SourceControl.UI.Build.ServerDeployProgress" %>
<html>
<head><title>Source Control</title><meta http-equiv="refresh" content="1" /></head>
<body>
	<table id="tRuler" runat="server" width="100%" class="DataTable"><tr><td><div id="sPercent" runat="server" class="DataTableSel">&nbsp;</div></td></tr></table>
	<asp:Label id="lblFileName" runat="server" /> <asp:Label id="lblDetail" runat="server" />
</body>
</html>
