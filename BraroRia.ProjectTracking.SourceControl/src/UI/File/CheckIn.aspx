<%@ Page Language="C#" AutoEventWireup="false" Inherits="BraroRia.ProjectTracking.SourceControl.UI.File.CheckIn" %>
<%@ Register TagPrefix="uc1" TagName="scHeader" Src="~/SourceControl/Templates/UserControls/scHeader.ascx" %>
<%@ Register TagPrefix="uc1" TagName="TaskChooser" Src="TaskChooser.ascx" %>
<html>
<head runat="server">
	<title>Source Control</title>
	<link href="~/gfx/ProjectTracking.css" rel="stylesheet" type="text/css" runat="server" />
</head>
<body>
	<uc1:scHeader id="scHeader1" runat="server" />
	<object id="scc" classid="clsid:8B34B516-539D-4808-8084-4876FDB59AE0" width="0" height="0"></object>
	<script type="text/javascript">
	// The control uploads each listed file to Client/Upload.aspx, adding FileId, FileSize,
	// FileSizeCompressed and MD5 (NotChanged=1 for an unchanged file) to the URL; then the
	// server step adds the comment to the chosen task.
	function btnOk_onclick() {
		var rows = [], a = document.getElementsByTagName("input"), root = "";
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
		<asp:DataGrid id="dgFiles" runat="server" DataSource="<%# dsFileList %>" DataMember="sp_scGetFileList" AutoGenerateColumns="False" CssClass="DataTable" HeaderStyle-CssClass="DataTableHeader" SelectedItemStyle-CssClass="DataTableSel">
			<Columns>
				<asp:TemplateColumn HeaderText="Local folder">
					<ItemTemplate><nobr><asp:Label id="lblRoot" runat="server" CssClass="root" /></nobr></ItemTemplate>
				</asp:TemplateColumn>
				<asp:TemplateColumn HeaderText="File">
					<ItemTemplate><%# HttpUtility.HtmlEncode(Eval("Relative Path")) %><input type="hidden" class="f" value="<%# Eval("IdFile") %>?<%# HttpUtility.HtmlEncode(Eval("Relative Path")) %>?<%# HttpUtility.HtmlEncode(Eval("Full Path")) %>?<%# Eval("MD5") %>" /></ItemTemplate>
				</asp:TemplateColumn>
			</Columns>
		</asp:DataGrid>
		<asp:Label id="lblLocalFolderSrv" runat="server" />
		<uc1:TaskChooser id="TaskChooser1" runat="server" /><br />
		<asp:Label id="Label2" runat="server" Text="Comment:" /><br />
		<asp:TextBox id="tbComment" runat="server" TextMode="MultiLine" Rows="3" Columns="60" /><br />
		<asp:Label id="lblError" runat="server" CssClass="Error" /><br />
		<input id="btnOk" type="button" value="Check in" onclick="btnOk_onclick()" runat="server" />
		<asp:Button id="btnCancel" runat="server" Text="Cancel" />
		<asp:Button id="btnCheckInSrv" runat="server" style="display:none" />
	</form>
</body>
</html>
