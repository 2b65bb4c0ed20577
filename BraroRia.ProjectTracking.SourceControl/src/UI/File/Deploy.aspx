<%@ Page Language="C#" AutoEventWireup="false" Inherits="BraroRia.ProjectTracking.SourceControl.UI.File.Deploy" %>
<%@ Register TagPrefix="uc1" TagName="scHeader" Src="../../Templates/UserControls/scHeader.ascx" %>
<%@ Register TagPrefix="uc1" TagName="DeployFromServer" Src="DeployFromServer.ascx" %>
<%@ Register TagPrefix="uc1" TagName="DeployFromClient" Src="DeployFromClient.ascx" %>
<html>
<head><title>Source Control</title></head>
<body>
	<uc1:scHeader id="scHeader1" runat="server" />
	<object id="scc" classid="clsid:8B34B516-539D-4808-8084-4876FDB59AE0" width="0" height="0"></object>
	<form id="frmGetLatestVersion" runat="server">
		<asp:Label id="lblFrom" runat="server" Text="Deploy from:" />
		<asp:RadioButtonList id="rbFrom" runat="server" AutoPostBack="True" RepeatDirection="Horizontal" RepeatLayout="Flow">
			<asp:ListItem Value="Server" Selected="True">Server</asp:ListItem>
			<asp:ListItem Value="Client">Client</asp:ListItem>
		</asp:RadioButtonList><br />
		<uc1:DeployFromServer id="DeployFromServer1" runat="server" />
		<uc1:DeployFromClient id="DeployFromClient1" runat="server" Visible="False" />
		<asp:Label id="lblError" runat="server" CssClass="Error" />
	</form>
</body>
</html>
