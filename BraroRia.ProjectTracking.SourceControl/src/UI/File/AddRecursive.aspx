<%@ Page Language="C#" AutoEventWireup="false" Inherits="BraroRia.ProjectTracking.SourceControl.UI.File.AddRecursive" %>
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
	// Lists every file below the local folder (each path ending "\r\n") and posts the list;
	// the server keeps the ones that may be added.
	function btnScan_onclick() {
		var err = scc.RecursiveFileSearchInit(document.getElementById("txt").value), list = "", f;
		if (err != "") { alert(err); return; }
		while ((f = scc.RecursiveFileSearchNextFile()) != "") list += f + "\r\n";
		scc.RecursiveFileSearchClose();
		document.getElementById("ihFileListRaw").value = list;
		document.forms[0].submit();
	}
	// Uploads each listed file as a new file, as Add does.
	function btnOk_onclick() {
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
	<form id="frmAdd" runat="server">
		<asp:Literal id="lUserId" runat="server" />
		Local folder: <input id="txt" type="text" size="60" runat="server" />
		<input id="btnScan" type="button" value="Scan" onclick="btnScan_onclick()" runat="server" />
		<input id="ihFileListRaw" type="hidden" runat="server" />
		<asp:DataGrid id="uwgFiles" runat="server" AutoGenerateColumns="False" CssClass="DataTable" HeaderStyle-CssClass="DataTableHeader" SelectedItemStyle-CssClass="DataTableSel">
			<Columns>
				<asp:TemplateColumn HeaderText="File"><ItemTemplate><span class="path"><%# Eval("File Name") %></span></ItemTemplate></asp:TemplateColumn>
				<asp:TemplateColumn HeaderText="Project folder"><ItemTemplate>in <asp:Label id="lblFolder" runat="server" /></ItemTemplate></asp:TemplateColumn>
			</Columns>
		</asp:DataGrid>
		<asp:Label id="lblError" runat="server" CssClass="Error" /><br />
		<input id="btnOk" type="button" value="Add to project" onclick="btnOk_onclick()" runat="server" />
		<asp:Button id="btnCancel" runat="server" Text="Cancel" />
	</form>
</body>
</html>
