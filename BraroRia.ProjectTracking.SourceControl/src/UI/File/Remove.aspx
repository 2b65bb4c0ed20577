<%@ Page Language="C#" AutoEventWireup="false" Inherits="BraroRia.ProjectTracking.SourceControl.UI.File.Remove" %>
<%@ Register TagPrefix="uc1" TagName="scHeader" Src="~/SourceControl/Templates/UserControls/scHeader.ascx" %>
<html>
<head runat="server">
	<title>Source Control</title>
	<link href="~/gfx/ProjectTracking.css" rel="stylesheet" type="text/css" runat="server" />
</head>
<body>
	<uc1:scHeader id="scHeader1" runat="server" />
	<script type="text/javascript">
	// The ticked rows' file ids, "id,id", for the server's delete.
	function GetFileSelection() {
		var ids = [], a = document.getElementsByTagName("input");
		for (var i = 0; i < a.length; i++) if (a[i].className == "f" && a[i].checked) ids.push(a[i].value);
		document.getElementById("hFileSelection").value = ids.join(",");
	}
	</script>
	<form id="frm" runat="server">
		<asp:DataGrid id="uwgFiles" runat="server" DataSource="<%# dsFileList %>" DataMember="sp_scGetFileList" AutoGenerateColumns="False" CssClass="DataTable" HeaderStyle-CssClass="DataTableHeader" SelectedItemStyle-CssClass="DataTableSel">
			<Columns>
				<asp:TemplateColumn>
					<HeaderTemplate>Local folder: <asp:Label id="lblRoot" runat="server" /></HeaderTemplate>
					<ItemTemplate><input type="checkbox" class="f" value="<%# Eval("IdFile") %>" checked="checked" /> <%# HttpUtility.HtmlEncode(Eval("Relative Path")) %></ItemTemplate>
				</asp:TemplateColumn>
			</Columns>
		</asp:DataGrid>
		<asp:CheckBox id="chkFromDB" runat="server" Text="Delete from the database as well" /><br />
		<asp:Label id="lblError" runat="server" CssClass="Error" /><br />
		<input id="hFileSelection" type="hidden" runat="server" />
		<asp:Button id="btnOk" runat="server" Text="Remove" />
		<asp:Button id="btnCancel" runat="server" Text="Cancel" />
	</form>
</body>
</html>
