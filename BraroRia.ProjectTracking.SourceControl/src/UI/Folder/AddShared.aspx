<%@ Page Language="C#" AutoEventWireup="false" Inherits="BraroRia.ProjectTracking.SourceControl.UI.Folder.AddShared" %>
<%@ Register TagPrefix="uc1" TagName="scHeader" Src="../../Templates/UserControls/scHeader.ascx" %>
<html>
<head><title>Source Control</title></head>
<body>
	<uc1:scHeader id="scHeader1" runat="server" />
	<form id="frm" runat="server">
		<asp:Label id="lblProjects" runat="server" Text="Share folders of project:" />
		<asp:DropDownList id="ddlProjects" runat="server" />
		<asp:Button id="btnShowFolders" runat="server" Text="Show folders" /><br />
		<asp:DataGrid id="dgrFolders" runat="server" DataSource="<%# dsFolders1 %>" DataMember="sp_scGetFoldersForProject" AutoGenerateColumns="False"
			CssClass="DataTable" HeaderStyle-CssClass="DataTableHeader" SelectedItemStyle-CssClass="DataTableSel">
			<Columns>
				<asp:TemplateColumn><ItemTemplate><asp:CheckBox id="cbSelect" runat="server" /></ItemTemplate></asp:TemplateColumn>
				<asp:BoundColumn DataField="IdFolder" HeaderText="Id" />
				<asp:BoundColumn DataField="RelativePath" HeaderText="Folder" />
				<asp:BoundColumn DataField="Name" HeaderText="Name" />
				<asp:BoundColumn DataField="ProjectId" HeaderText="Project" />
			</Columns>
		</asp:DataGrid>
		<asp:CheckBox id="cbSubfolders" runat="server" Text="With sub-folders" /><br />
		<asp:Label id="lblError" runat="server" CssClass="Error" /><br />
		<asp:Button id="btnOk" runat="server" Text="OK" />
		<asp:Button id="btnCancel" runat="server" Text="Cancel" />
	</form>
</body>
</html>
