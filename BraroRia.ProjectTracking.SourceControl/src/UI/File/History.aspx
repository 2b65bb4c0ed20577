<%@ Page Language="C#" AutoEventWireup="false" Inherits="BraroRia.ProjectTracking.SourceControl.UI.File.History" %>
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
	// Shows the two ticked revisions in the user's diff tool (preferences).
	function Compare() {
		var r = [], a = document.getElementsByTagName("input"), url = location.href.replace(/\/UI\/.*$/i, "/Client/Download.aspx?RevisionId=");
		for (var i = 0; i < a.length; i++) if (a[i].className == "f" && a[i].checked) r.push(a[i].value.split("?"));
		if (r.length != 2) { alert("Tick two revisions to compare."); return; }
		scc.Difference(url + r[0][0], r[0][1], url + r[1][0], r[1][1],
			document.getElementById("tbDiffTool").value, document.getElementById("tbDiffToolParams").value);
	}
	</script>
	<form id="frmFileHistory" runat="server">
		<asp:Literal id="lDiffTool" runat="server" /><asp:Literal id="lDiffToolParams" runat="server" />
		<table>
			<tr><td><asp:Label id="Label1" runat="server" Text="File:" /></td><td><asp:Label id="Label10" runat="server" Text='<%# dsFileDetails.sp_scFileGetDetails[0]["Relative Path"] %>' /></td></tr>
			<tr><td><asp:Label id="Label2" runat="server" Text="Type:" /></td><td><asp:Label id="Label11" runat="server" Text='<%# dsFileDetails.sp_scFileGetDetails[0]["Type Description"] %>' /></td></tr>
			<tr><td><asp:Label id="Label3" runat="server" Text="Created on:" /></td><td><asp:Label id="Label12" runat="server" Text='<%# dsFileDetails.sp_scFileGetDetails[0]["Created On"] %>' /></td></tr>
			<tr><td><asp:Label id="Label4" runat="server" Text="Created by:" /></td><td><asp:Label id="Label13" runat="server" Text='<%# dsFileDetails.sp_scFileGetDetails[0]["Created By"] %>' /></td></tr>
			<tr><td><asp:Label id="Label5" runat="server" Text="Last modified:" /></td><td><asp:Label id="Label14" runat="server" Text='<%# dsFileDetails.sp_scFileGetDetails[0]["Last Modified"] %>' /></td></tr>
			<tr><td><asp:Label id="Label6" runat="server" Text="Status:" /></td><td><asp:Label id="Label15" runat="server" Text='<%# dsFileDetails.sp_scFileGetDetails[0]["Current Status"] %>' /></td></tr>
			<tr><td><asp:Label id="Label7" runat="server" Text="Owner:" /></td><td><asp:Label id="Label16" runat="server" Text='<%# dsFileDetails.sp_scFileGetDetails[0]["Current Owner"] %>' /></td></tr>
		</table>
		<asp:DataGrid id="DataGrid1" runat="server" DataSource="<%# dsFileHistory %>" DataMember="sp_scFileHistoryGet" AutoGenerateColumns="False" CssClass="DataTable" HeaderStyle-CssClass="DataTableHeader" SelectedItemStyle-CssClass="DataTableSel">
			<Columns>
				<asp:TemplateColumn><ItemTemplate><input type="checkbox" class="f" value="<%# Eval("IdRevision") %>?<%# Eval("Diff File Name") %>" /></ItemTemplate></asp:TemplateColumn>
				<asp:BoundColumn DataField="Version" HeaderText="Version" />
				<asp:BoundColumn DataField="TimeStamp" HeaderText="Date" />
				<asp:BoundColumn DataField="Action" HeaderText="Action" />
				<asp:BoundColumn DataField="User" HeaderText="User" />
				<asp:BoundColumn DataField="Comment" HeaderText="Comment" />
				<asp:BoundColumn DataField="FileSize" HeaderText="Size" />
				<asp:TemplateColumn><ItemTemplate><a href="History.aspx?FileId=<%# Eval("IdFile") %>&amp;Rollback=<%# Eval("IdRevision") %>">Roll back</a></ItemTemplate></asp:TemplateColumn>
			</Columns>
		</asp:DataGrid>
		<asp:Label id="lblError" runat="server" CssClass="Error" /><br />
		<input type="button" value="Compare" onclick="Compare()" />
		<asp:Button id="btnBack" runat="server" Text="Back" />
	</form>
</body>
</html>
