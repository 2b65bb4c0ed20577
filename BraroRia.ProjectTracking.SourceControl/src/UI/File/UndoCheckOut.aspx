<%@ Page Language="C#" AutoEventWireup="false" Inherits="BraroRia.ProjectTracking.SourceControl.UI.File.UndoCheckOut" %>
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
	// The control puts the server's copy of each file back, read-only; the server step then
	// undoes the check-outs (hFileSelection = "id,id").
	function btnOk_onclick() {
		var rows = [], ids = [], a = document.getElementsByTagName("input");
		for (var i = 0; i < a.length; i++)
			if (a[i].className == "f") { rows.push(a[i].value); ids.push(a[i].value.split("?")[0]); }
		var root = "", s = document.getElementsByTagName("span");
		for (var i = 0; i < s.length && root == ""; i++) if (s[i].className == "root") root = s[i].innerText;
		var err = scc.Download(root, location.href.replace(/\/UI\/.*$/i, "/Client/Download.aspx"), rows.length, rows.join("\n") + "\n", 1);
		if (err != "") { alert(err); return false; }
		document.getElementById("hFileSelection").value = ids.join(",");
		return true;
	}
	</script>
	<form id="frmUndoCheckOut" runat="server">
		<asp:DataGrid id="uwgFiles" runat="server" DataSource="<%# dsFileList %>" DataMember="sp_scGetFileList" AutoGenerateColumns="False" CssClass="DataTable" HeaderStyle-CssClass="DataTableHeader" SelectedItemStyle-CssClass="DataTableSel">
			<Columns>
				<asp:TemplateColumn>
					<HeaderTemplate>Local folder: <asp:Label id="lblRoot" runat="server" CssClass="root" /></HeaderTemplate>
					<ItemTemplate><%# HttpUtility.HtmlEncode(Eval("Relative Path")) %><input type="hidden" class="f" value="<%# Eval("IdFile") %>?<%# HttpUtility.HtmlEncode(Eval("Relative Path")) %>?<%# HttpUtility.HtmlEncode(Eval("Full Path")) %>?<%# Eval("MD5") %>" /></ItemTemplate>
				</asp:TemplateColumn>
			</Columns>
		</asp:DataGrid>
		<asp:Label id="lblError" runat="server" CssClass="Error" /><br />
		<input id="hFileSelection" type="hidden" runat="server" />
		<input id="btnOk" type="button" value="Undo check-out" runat="server" />
		<asp:Button id="btnCancel" runat="server" Text="Cancel" />
		<asp:Button id="btnUndoCheckOutSrv" runat="server" style="display:none" />
	</form>
</body>
</html>
