<%@ Page Language="C#" AutoEventWireup="false" Inherits="BraroRia.ProjectTracking.SourceControl.UI.Build.Get" %>
<%@ Register TagPrefix="uc1" TagName="scHeader" Src="../../Templates/UserControls/scHeader.ascx" %>
<html>
<head><title>Source Control</title></head>
<body>
	<uc1:scHeader id="scHeader1" runat="server" />
	<object id="scc" classid="clsid:8B34B516-539D-4808-8084-4876FDB59AE0" width="0" height="0"></object>
	<script type="text/javascript">
	// The control writes the build's output files under the build folder (writable).
	function btnOk_onclick() {
		var rows = [], a = document.getElementsByTagName("input");
		for (var i = 0; i < a.length; i++) if (a[i].className == "f") rows.push(a[i].value);
		var err = scc.Download(document.getElementById("folder").value, location.href.replace(/\/UI\/.*$/i, "/Client/Download.aspx"), rows.length, rows.join("\n") + "\n", 0);
		if (err != "") { alert(err); return false; }
		return true;
	}
	</script>
	<form id="frm" runat="server">
		Build: <%# Row["Name"] %><br />
		Folder: <input id="folder" type="text" readonly value="<%# Server.HtmlEncode(Folder) %>" size="60" />
		<asp:DataGrid id="dgFiles" runat="server" DataSource="<%# dsFiles %>" DataMember="Table1" AutoGenerateColumns="False" CssClass="DataTable" HeaderStyle-CssClass="DataTableHeader" SelectedItemStyle-CssClass="DataTableSel">
			<Columns>
				<asp:TemplateColumn HeaderText="File">
					<ItemTemplate><%# Eval("File Name") %><input type="hidden" class="f" value="-1&amp;RevisionId=<%# Eval("IdRevision") %>?\<%# Eval("File Name") %>?<%# Folder %>\<%# Eval("File Name") %>?<%# Eval("MD5Sum") %>" /></ItemTemplate>
				</asp:TemplateColumn>
				<asp:BoundColumn DataField="File Size" HeaderText="Size" />
				<asp:BoundColumn DataField="Modified On" HeaderText="Modified" />
			</Columns>
		</asp:DataGrid>
		<asp:Label id="lblError" runat="server" CssClass="Error" /><br />
		<input id="btnOk" type="button" value="Get" runat="server" />
		<asp:Button id="btnBack" runat="server" Text="Back" />
		<asp:Button id="btnOkSrv" runat="server" style="display:none" />
	</form>
</body>
</html>
