<%@ Page Language="C#" AutoEventWireup="false" Inherits="BraroRia.ProjectTracking.SourceControl.UI.File.GetLatestVersion" %>
<%@ Register TagPrefix="uc1" TagName="scHeader" Src="~/SourceControl/Templates/UserControls/scHeader.ascx" %>
<html>
<head runat="server">
	<title>Source Control</title>
	<link href="~/gfx/ProjectTracking.css" rel="stylesheet" type="text/css" runat="server" />
</head>
<body>
	<uc1:scHeader id="scHeader1" runat="server" />
	<object id="scc" classid="clsid:8B34B516-539D-4808-8084-4876FDB59AE0" width="0" height="0"></object>
	<script type="text/javascript">
	// The whole job is the control's: it writes the latest revision of each listed file,
	// read-only, under the local folder.
	function btnOk_onclick() {
		var rows = [], a = document.getElementsByTagName("input"), root = "";
		for (var i = 0; i < a.length; i++) if (a[i].className == "f") rows.push(a[i].value);
		a = document.getElementsByTagName("span");
		for (var i = 0; i < a.length && root == ""; i++) if (a[i].className == "root") root = a[i].innerText;
		var err = scc.Download(root, location.href.replace(/\/UI\/.*$/i, "/Client/Download.aspx"), rows.length, rows.join("\n") + "\n", 1);
		if (err != "") alert(err); else document.getElementById("btnCancel").click();
	}
	</script>
	<form id="frmGetLatestVersion" runat="server">
		<asp:DataGrid id="dgFiles" runat="server" DataSource="<%# dsFileList %>" DataMember="sp_scGetFileList" AutoGenerateColumns="False" CssClass="DataTable" HeaderStyle-CssClass="DataTableHeader" SelectedItemStyle-CssClass="DataTableSel">
			<Columns>
				<asp:TemplateColumn>
					<HeaderTemplate>Local folder: <asp:Label id="lblRoot" runat="server" CssClass="root" /></HeaderTemplate>
					<ItemTemplate><%# HttpUtility.HtmlEncode(Eval("Relative Path")) %><input type="hidden" class="f" value="<%# Eval("IdFile") %>?<%# HttpUtility.HtmlEncode(Eval("Relative Path")) %>?<%# HttpUtility.HtmlEncode(Eval("Full Path")) %>?<%# Eval("MD5") %>" /></ItemTemplate>
				</asp:TemplateColumn>
			</Columns>
		</asp:DataGrid>
		<asp:Label id="Label2" runat="server" Text="Existing local copies are overwritten." /><br />
		<asp:Label id="lblError" runat="server" CssClass="Error" /><br />
		<input id="btnOk" type="button" value="Get latest version" onclick="btnOk_onclick()" runat="server" />
		<asp:Button id="btnCancel" runat="server" Text="Cancel" />
	</form>
</body>
</html>
