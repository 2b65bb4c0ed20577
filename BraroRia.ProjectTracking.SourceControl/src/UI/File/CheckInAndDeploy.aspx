<%@ Page Language="C#" AutoEventWireup="false" Inherits="BraroRia.ProjectTracking.SourceControl.UI.File.CheckInAndDeploy" %>
<%@ Register TagPrefix="uc1" TagName="scHeader" Src="../../Templates/UserControls/scHeader.ascx" %>
<%@ Register TagPrefix="uc1" TagName="DeployFromServer" Src="DeployFromServer.ascx" %>
<%@ Register TagPrefix="uc1" TagName="DeployFromClient" Src="DeployFromClient.ascx" %>
<%@ Register TagPrefix="uc1" TagName="TaskChooser" Src="TaskChooser.ascx" %>
<html>
<head><title>Source Control</title></head>
<body>
	<uc1:scHeader id="scHeader1" runat="server" />
	<object id="scc" classid="clsid:8B34B516-539D-4808-8084-4876FDB59AE0" width="0" height="0"></object>
	<script type="text/javascript">
	// The control checks in the files of the shown grid as CheckIn.aspx does; then the server
	// step deploys them (from the server, or from here through OnDeploy after the reply).
	function btnOk_onclick() {
		var rows = [], a = document.getElementById("<%= GetGridId %>").getElementsByTagName("input"), root = "";
		for (var i = 0; i < a.length; i++) if (a[i].className == "f") rows.push(a[i].value);
		a = document.getElementsByTagName("span");
		for (var i = 0; i < a.length && root == ""; i++) if (a[i].className == "root") root = a[i].innerText;
		var url = location.href.replace(/\/UI\/.*$/i, "/Client/Upload.aspx") + "?Comment=" + encodeURIComponent(document.getElementById("tbComment").value)
			+ "&TaskId=" + document.getElementById("<%= TaskChooser1.ComboClientID %>").value;
		var err = scc.Upload(root, url, rows.length, rows.join("\n") + "\n", 1);
		if (err != "") { alert(err); return; }
		document.getElementById("btnCheckInSrv").click();
	}
	</script>
	<form id="frmCheckIn" runat="server">
		<asp:Label id="lblFrom" runat="server" Text="Deploy from:" />
		<asp:RadioButtonList id="rbFrom" runat="server" AutoPostBack="True" RepeatDirection="Horizontal" RepeatLayout="Flow">
			<asp:ListItem Value="Server" Selected="True">Server</asp:ListItem>
			<asp:ListItem Value="Client">Client</asp:ListItem>
		</asp:RadioButtonList><br />
		<uc1:DeployFromServer id="DeployFromServer1" runat="server" />
		<uc1:DeployFromClient id="DeployFromClient1" runat="server" Visible="False" />
		<uc1:TaskChooser id="TaskChooser1" runat="server" /><br />
		<asp:Label id="Label2" runat="server" Text="Comment:" /><br />
		<asp:TextBox id="tbComment" runat="server" TextMode="MultiLine" Rows="3" Columns="60" /><br />
		<asp:Label id="lblError" runat="server" CssClass="Error" /><br />
		<input id="btnOk" type="button" value="Check in and deploy" onclick="btnOk_onclick()" runat="server" />
		<asp:Button id="btnBack" runat="server" Text="Back" CausesValidation="False" />
		<asp:Button id="btnCheckInSrv" runat="server" style="display:none" />
	</form>
	<% if (DoClientDeploy) { %><script type="text/javascript">OnDeploy();</script><% } %>
</body>
</html>
