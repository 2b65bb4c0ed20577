<%@ Page Language="C#" AutoEventWireup="false" Inherits="BraroRia.ProjectTracking.SourceControl.UI.File.CheckOut" %>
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
	// The control writes writable copies of the listed files under the local folder; the
	// server step then marks them checked out (hCheckedOut = "id,id").
	function btnOk_onclick() {
		var rows = [], ids = [], a = document.getElementsByTagName("input"), root = "";
		for (var i = 0; i < a.length; i++)
			if (a[i].className == "f") { rows.push(a[i].value); ids.push(a[i].value.split("?")[0]); }
		a = document.getElementsByTagName("span");
		for (var i = 0; i < a.length && root == ""; i++) if (a[i].className == "root") root = a[i].innerText;
		var err = scc.Download(root, location.href.replace(/\/UI\/.*$/i, "/Client/Download.aspx"), rows.length, rows.join("\n") + "\n", 0);
		if (err != "") { alert(err); return false; }
		document.getElementById("hCheckedOut").value = ids.join(",");
		return true;
	}
	</script>
	<form id="frmCheckOut" runat="server">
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
		<asp:Label id="Label1" runat="server" Text="Comment:" /><br />
		<asp:TextBox id="tbComment" runat="server" TextMode="MultiLine" Rows="3" Columns="60" /><br />
		<asp:Label id="lblError" runat="server" CssClass="Error" /><br />
		<input id="hCheckedOut" type="hidden" runat="server" />
		<input id="btnOk" type="button" value="Check out" runat="server" />
		<asp:Button id="btnCancel" runat="server" Text="Cancel" />
		<asp:Button id="btnCheckOutSrv" runat="server" style="display:none" />
	</form>
</body>
</html>
