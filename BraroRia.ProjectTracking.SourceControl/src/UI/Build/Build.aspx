<%@ Page Language="C#" AutoEventWireup="false" Inherits="BraroRia.ProjectTracking.SourceControl.UI.Build.Build" %>
<%@ Register TagPrefix="uc1" TagName="scHeader" Src="../../Templates/UserControls/scHeader.ascx" %>
<html>
<head><title>Source Control</title></head>
<body>
	<uc1:scHeader id="scHeader1" runat="server" />
	<object id="scc" classid="clsid:8B34B516-539D-4808-8084-4876FDB59AE0" width="0" height="0"></object>
	<script type="text/javascript">
	// The control downloads the build's revisions into the build folder (all of them when
	// sForceDownload is 1), runs the command there and uploads the output files to Upload.aspx
	// (Init=1 first, then FullPath, sizes and MD5 added to the URL).
	function btnOk_onclick() {
		var rows = [], a = document.getElementsByTagName("input");
		for (var i = 0; i < a.length; i++) if (a[i].className == "f") rows.push(a[i].value);
		var c = location.href.replace(/\/UI\/.*$/i, "/Client/"), v = function (id) { return document.getElementById(id).value; };
		var err = scc.Build(v("cmd"), v("folder"), v("clear"), c + "Download.aspx", c + "Upload.aspx" + v("ul"), rows.length, rows.join("\n") + "\n");
		if (err != "") { alert(err); return false; }
		return true;
	}
	</script>
	<form id="frm" runat="server">
		Build: <%# Row["Name"] %><br />
		Command: <input id="cmd" type="text" readonly value="<%# Server.HtmlEncode(Row["BuildCommand"].ToString()) %>" size="60" /><br />
		Folder: <input id="folder" type="text" readonly value="<%# Server.HtmlEncode(Folder) %>" size="60" />
		<input id="clear" type="hidden" value="<%# Row["ClearBuildFolder"].Equals(true) ? 1 : 0 %>" /><input id="ul" type="hidden" value="<%# UploadQuery %>" />
		<asp:DataGrid id="dgFiles" runat="server" DataSource="<%# dsFiles %>" DataMember="Table" AutoGenerateColumns="False" CssClass="DataTable" HeaderStyle-CssClass="DataTableHeader" SelectedItemStyle-CssClass="DataTableSel">
			<Columns>
				<asp:TemplateColumn HeaderText="File">
					<ItemTemplate><%# Eval("File Name") %><input type="hidden" class="f" value="-1&amp;RevisionId=<%# Eval("IdRevision") %>?\<%# Eval("File Name") %>?<%# Folder %>\<%# Eval("File Name") %>?<%# Eval("MD5Sum") %>" /></ItemTemplate>
				</asp:TemplateColumn>
				<asp:BoundColumn DataField="File Size" HeaderText="Size" />
				<asp:BoundColumn DataField="Modified On" HeaderText="Modified" />
			</Columns>
		</asp:DataGrid>
		<asp:Label id="lblError" runat="server" CssClass="Error" /><br />
		<input id="btnOk" type="button" value="Build" runat="server" />
		<asp:Button id="btnBack" runat="server" Text="Back" />
		<asp:Button id="btnOkSrv" runat="server" style="display:none" />
	</form>
</body>
</html>
