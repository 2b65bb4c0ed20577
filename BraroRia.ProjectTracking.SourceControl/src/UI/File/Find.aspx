<%@ Page Language="C#" AutoEventWireup="false" Inherits="BraroRia.ProjectTracking.SourceControl.UI.File.Find" %>
<%@ Register TagPrefix="uc1" TagName="scHeader" Src="~/SourceControl/Templates/UserControls/scHeader.ascx" %>
<%@ Register TagPrefix="uc1" TagName="DateTimeSelector" Src="~/TaskControl/Templates/DateTimeSelector.ascx" %>
<html>
<head runat="server">
	<title>Source Control</title>
	<link href="~/gfx/ProjectTracking.css" rel="stylesheet" type="text/css" runat="server" />
</head>
<body>
	<uc1:scHeader id="scHeader1" runat="server" />
	<script type="text/javascript">
	// The ticked results' file ids, "id,id" (each file once), for the chosen command.
	function GetFileSelection() {
		var ids = [], a = document.getElementsByTagName("span");
		for (var i = 0; i < a.length; i++) {
			var id = a[i].getAttribute("IdFile"), box = a[i].getElementsByTagName("input")[0];
			if (id && box && box.checked && ("," + ids.join(",") + ",").indexOf("," + id + ",") < 0) ids.push(id);
		}
		document.getElementById("hFileSelection").value = ids.join(",");
	}
	</script>
	<form id="frmUsers" runat="server">
		<table>
			<tr><td><asp:CheckBox id="chkFileName" runat="server" Text="File name" AutoPostBack="True" /></td>
				<td><div id="tbFileName" runat="server"><asp:TextBox id="txbFileName" runat="server" Columns="40" /></div></td></tr>
			<tr><td><asp:CheckBox id="chkUser" runat="server" Text="Modified by" AutoPostBack="True" /></td>
				<td><div id="cboUsers" runat="server"><asp:DropDownList id="ddlUser" runat="server" /></div></td></tr>
			<tr><td><asp:CheckBox id="chkAction" runat="server" Text="Action" AutoPostBack="True" /></td>
				<td><div id="cboActions" runat="server"><asp:DropDownList id="ddlAction" runat="server" /></div></td></tr>
			<tr><td><asp:CheckBox id="chkDateInterval" runat="server" Text="Modified between" AutoPostBack="True" /></td>
				<td><div id="dtsDateRange" runat="server"><uc1:DateTimeSelector id="FileModifiedFrom" runat="server" /> and <uc1:DateTimeSelector id="FileModifiedTo" runat="server" /></div></td></tr>
			<tr><td><asp:CheckBox id="chkComment" runat="server" Text="Comment" AutoPostBack="True" /></td>
				<td><div id="tbComment" runat="server"><asp:TextBox id="txbComment" runat="server" Columns="40" /></div></td></tr>
			<tr><td colspan="2"><asp:CheckBox id="chkOnlyLatest" runat="server" Text="Latest revisions only" Checked="True" />
				<asp:CheckBox id="chkLimit" runat="server" Text="Limit the number of results" Checked="True" /></td></tr>
		</table>
		<asp:Button id="btnFind" runat="server" Text="Find" />
		<asp:Button id="btnBack" runat="server" Text="Back" /><br />
		<asp:Label id="lblError" runat="server" CssClass="Error" />
		<asp:DataGrid id="dgResults" runat="server" DataSource="<%# dsFileFind1 %>" DataMember="sp_scFileFind" AutoGenerateColumns="False" CssClass="DataTable" HeaderStyle-CssClass="DataTableHeader" SelectedItemStyle-CssClass="DataTableSel" AllowPaging="True" PageSize="25">
			<Columns>
				<asp:TemplateColumn><ItemTemplate><nobr><asp:CheckBox id="chkFile" runat="server" Visible='<%# !IsDuplicate(Container.ItemIndex, Convert.ToString(Eval("Name"))) %>' /></nobr></ItemTemplate></asp:TemplateColumn>
				<asp:BoundColumn DataField="Folder" HeaderText="Folder" />
				<asp:BoundColumn DataField="Name" HeaderText="Name" />
				<asp:BoundColumn DataField="Status" HeaderText="Status" />
				<asp:BoundColumn DataField="CurrentOwner" HeaderText="Owner" />
				<asp:BoundColumn DataField="ModifiedOn" HeaderText="Modified" />
				<asp:BoundColumn DataField="Description" HeaderText="Description" />
			</Columns>
		</asp:DataGrid>
		<input id="hFileSelection" type="hidden" runat="server" />
		<asp:Panel id="pnlButtons" runat="server">
			<asp:Button id="btnCheckOut" runat="server" Text="Check out" />
			<asp:Button id="btnCheckIn" runat="server" Text="Check in" />
			<asp:Button id="btnUndoCheckOut" runat="server" Text="Undo check-out" />
			<asp:Button id="btnGetLatest" runat="server" Text="Get latest version" />
			<asp:Button id="btnHistory" runat="server" Text="History" />
			<asp:Button id="btnRemove" runat="server" Text="Remove" />
		</asp:Panel>
	</form>
</body>
</html>
