<%@ Page Language="C#" AutoEventWireup="false" Inherits="BraroRia.ProjectTracking.SourceControl.UI.Subscription.GetLatest" %>
<%@ Register TagPrefix="uc1" TagName="scHeader" Src="../../Templates/UserControls/scHeader.ascx" %>
<html>
<head><title>Source Control</title></head>
<body>
	<uc1:scHeader id="scHeader1" runat="server" />
	<object id="scc" classid="clsid:8B34B516-539D-4808-8084-4876FDB59AE0" width="0" height="0"></object>
	<script type="text/javascript">
	// The control writes the latest revision of each listed file under the local folder.
	function GetLatest() {
		var rows = [], a = document.getElementsByTagName("input"), root = "";
		for (var i = 0; i < a.length; i++) if (a[i].className == "f") rows.push(a[i].value);
		a = document.getElementsByTagName("span");
		for (var i = 0; i < a.length && root == ""; i++) if (a[i].className == "root") root = a[i].innerText;
		var err = scc.Download(root, location.href.replace(/\/UI\/.*$/i, "/Client/Download.aspx"), rows.length, rows.join("\n") + "\n", 1);
		alert(err != "" ? err : "The latest versions are in " + root + ".");
	}
	</script>
	<form id="frmGetLatest" runat="server">
		<asp:DataGrid id="dgFiles" runat="server" DataSource="<%# dsFileList %>" DataMember="sp_scGetFileList" AutoGenerateColumns="False" CssClass="DataTable" HeaderStyle-CssClass="DataTableHeader" SelectedItemStyle-CssClass="DataTableSel">
			<Columns>
				<asp:TemplateColumn>
					<HeaderTemplate>Local folder: <asp:Label id="lblRoot" runat="server" CssClass="root" /></HeaderTemplate>
					<ItemTemplate><%# HttpUtility.HtmlEncode(Eval("Relative Path")) %><input type="hidden" class="f" value="<%# Eval("IdFile") %>?<%# HttpUtility.HtmlEncode(Eval("Relative Path")) %>?<%# HttpUtility.HtmlEncode(Eval("Full Path")) %>?<%# Eval("MD5") %>" /></ItemTemplate>
				</asp:TemplateColumn>
			</Columns>
		</asp:DataGrid>
		<asp:Label id="lblError" runat="server" CssClass="Error" /><br />
		<input type="button" value="Get latest versions" onclick="GetLatest()" />
		<asp:Button id="btnCancel" runat="server" Text="Cancel" />
	</form>
</body>
</html>
