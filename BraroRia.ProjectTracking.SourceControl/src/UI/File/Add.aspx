<%@ Page Language="C#" AutoEventWireup="false" Inherits="BraroRia.ProjectTracking.SourceControl.UI.File.Add" %>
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
	// Lets the user pick files (multi-select) and hands their full paths, each ending "\n", to
	// the server, which lists them.
	function OnAdd() {
		var paths = scc.FileBrowse("", "All files (*.*)|*.*||", "", 0x81200).split(/[\r\n]+/), list = "";
		for (var i = 0; i < paths.length; i++) if (paths[i] != "") list += paths[i] + "\n";
		document.getElementById("lblFilesToAdd").value = list;
		return list != "";
	}
	// Uploads each listed file as a new file; the server maps its path onto the project's
	// folders through the user's working folder.
	function OnUpload() {
		var a = document.getElementsByTagName("span"), url = location.href.replace(/\/UI\/.*$/i, "/Client/Upload.aspx")
			+ "?UserId=" + document.getElementById("UserId").value + "&FullPath=";
		for (var i = 0; i < a.length; i++)
			if (a[i].className == "path") {
				var err = scc.Upload(a[i].innerText, url + encodeURIComponent(a[i].innerText), 1, "", 1);
				if (err != "") { alert(err); return; }
			}
		document.getElementById("btnCancel").click();
	}
	</script>
	<form id="frmAddFile" runat="server">
		<asp:Literal id="lUserId" runat="server" />
		<asp:DataGrid id="dgFiles" runat="server" AutoGenerateColumns="False" CssClass="DataTable" HeaderStyle-CssClass="DataTableHeader" SelectedItemStyle-CssClass="DataTableSel">
			<Columns>
				<asp:ButtonColumn CommandName="Select" Text="Select" />
				<asp:TemplateColumn HeaderText="File"><ItemTemplate><span class="path"><%# Container.DataItem %></span></ItemTemplate></asp:TemplateColumn>
			</Columns>
		</asp:DataGrid>
		<asp:Label id="lblError" runat="server" CssClass="Error" /><br />
		<input id="lblFilesToAdd" type="hidden" runat="server" />
		<input id="btnAdd" type="button" value="Browse..." runat="server" />
		<asp:Button id="btnRemove" runat="server" Text="Remove from list" />
		<input type="button" value="Add to project" onclick="OnUpload()" />
		<asp:Button id="btnCancel" runat="server" Text="Cancel" />
		<asp:Button id="btnAddSrv" runat="server" style="display:none" />
	</form>
</body>
</html>
