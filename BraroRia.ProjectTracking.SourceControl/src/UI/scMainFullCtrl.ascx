<%@ Control Language="C#" AutoEventWireup="false" Inherits="BraroRia.ProjectTracking.SourceControl.UI.scMainFullCtrl" %>
<%@ Register TagPrefix="uc1" TagName="FolderTree" Src="FolderTree.ascx" %>
<%@ Register TagPrefix="uc1" TagName="Menu" Src="~/ProjectTracking/Common/Menu/Menu.ascx" %>
<script>
// Row i of dgDetails (span dgr<i>: f = IdFile, d = IdFolder) toggles its selection; the
// selected files and folders go to hFileSel / hFolderSel as "id,id,".
function ToggleRow(i) {
	var s = document.getElementById('dgr' + i), tr = s.parentNode;
	while (tr.tagName != 'TR') tr = tr.parentNode;
	s.sel = !s.sel;
	tr.className = s.sel ? 'DataTableSel' : '';
	var f = '', d = '', a = document.getElementsByTagName('span');
	for (var k = 0; k < a.length; k++) {
		if (!a[k].sel) continue;
		if (parseInt(a[k].getAttribute('f')) > 0) f += a[k].getAttribute('f') + ',';
		else d += a[k].getAttribute('d') + ',';
	}
	document.getElementById('<%= hFileSel.ClientID %>').value = f;
	document.getElementById('<%= hFolderSel.ClientID %>').value = d;
}
</script>
<table class="Toolbar">
	<tr>
		<td>
			<asp:ImageButton id="ibHome" runat="server" ImageUrl="~/gfx/blank.gif" AlternateText="Home page" />
			<asp:ImageButton id="ibTaskControl" runat="server" ImageUrl="~/gfx/blank.gif" AlternateText="Task Control" />
			<asp:ImageButton id="ibAdministration" runat="server" ImageUrl="~/gfx/blank.gif" AlternateText="Administration" />
			<asp:Image id="Image1" runat="server" ImageUrl="~/gfx/blank.gif" />
			<asp:ImageButton id="ibCheckOut" runat="server" ImageUrl="~/gfx/blank.gif" AlternateText="Check out" />
			<asp:ImageButton id="ibCheckIn" runat="server" ImageUrl="~/gfx/blank.gif" AlternateText="Check in" />
			<asp:ImageButton id="ibUndoCheckOut" runat="server" ImageUrl="~/gfx/blank.gif" AlternateText="Undo check out" />
			<asp:Image id="Image2" runat="server" ImageUrl="~/gfx/blank.gif" />
			<asp:ImageButton id="ibGetLatest" runat="server" ImageUrl="~/gfx/blank.gif" AlternateText="Get latest version" />
			<asp:ImageButton id="ibHistory" runat="server" ImageUrl="~/gfx/blank.gif" AlternateText="History" />
			<asp:Image id="Image3" runat="server" ImageUrl="~/gfx/blank.gif" />
			<asp:ImageButton id="ibAdd" runat="server" ImageUrl="~/gfx/blank.gif" AlternateText="Add files" />
			<asp:ImageButton id="ibAddFolder" runat="server" ImageUrl="~/gfx/blank.gif" AlternateText="Add a local folder" />
			<asp:ImageButton id="ibRemove" runat="server" ImageUrl="~/gfx/blank.gif" AlternateText="Remove" />
			<asp:Image id="Image4" runat="server" ImageUrl="~/gfx/blank.gif" />
			<asp:ImageButton id="ibFind" runat="server" ImageUrl="~/gfx/blank.gif" AlternateText="Find" />
			<asp:Image id="Image5" runat="server" ImageUrl="~/gfx/blank.gif" />
		</td>
		<td>
			<uc1:Menu id="Menu" runat="server" XmlFile="~/SourceControl/Templates/Menu.xml" RootStyle="Menu" PanelStyle="MenuPanel" ItemStyle="MenuItem" ItemOverStyle="MenuItemOver" />
			<input id="btnMenu" type="button" runat="server" style="display:none" />
			<input id="hFileSel" type="hidden" runat="server" /><input id="hFolderSel" type="hidden" runat="server" />
		</td>
	</tr>
</table>
<table width="100%">
	<tr valign="top">
		<td width="25%"><uc1:FolderTree id="FolderTree1" runat="server" /></td>
		<td>
			<asp:DataGrid id="dgDetails" runat="server" DataSource="<%# dsFolderDetails %>" DataMember="sp_scGetFolderDetails"
				AutoGenerateColumns="False" EnableViewState="False" Width="100%">
				<Columns>
					<asp:TemplateColumn HeaderText="Name">
						<ItemTemplate><span id="dgr<%# Container.ItemIndex %>" f="<%# DataBinder.Eval(Container.DataItem, "IdFile") %>" d="<%# DataBinder.Eval(Container.DataItem, "IdFolder") %>"><%# DataBinder.Eval(Container.DataItem, "File Name") %></span></ItemTemplate>
					</asp:TemplateColumn>
					<asp:BoundColumn DataField="Type" HeaderText="Type" />
					<asp:BoundColumn DataField="File Size" HeaderText="Size" />
					<asp:BoundColumn DataField="Status Code" HeaderText="Status" />
					<asp:BoundColumn DataField="Owner" HeaderText="Owner" />
					<asp:BoundColumn DataField="Modified" HeaderText="Modified" />
					<asp:BoundColumn DataField="Last Action Description" HeaderText="Last action" />
				</Columns>
			</asp:DataGrid>
		</td>
	</tr>
</table>
