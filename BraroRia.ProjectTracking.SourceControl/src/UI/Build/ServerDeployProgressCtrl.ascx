<%@ Control Language="C#" AutoEventWireup="false" Inherits="BraroRia.ProjectTracking.SourceControl.UI.Build.ServerDeployProgressCtrl" %>
<table width="100%">
	<tr><td id="tdStatus" runat="server"><asp:Label id="lblStatus" runat="server" Text="Deploying from the server:" /></td></tr>
	<tr><td id="tdProgress" runat="server"><iframe src="<%# ResolveUrl("ServerDeployProgress.aspx?DeployKey=" + Server.UrlEncode(DeployKey)) %>" width="100%" height="60" frameborder="0"></iframe></td></tr>
</table>
