<%@ Page Language="C#" AutoEventWireup="false" Inherits="BraroRia.ProjectTracking.SourceControl.UI.Configure.File.Types" %>
<%@ Register TagPrefix="uc1" TagName="scHeader" Src="../../../Templates/UserControls/scHeader.ascx" %>
<html>
<head><title>Source Control</title></head>
<body>
	<uc1:scHeader id="scHeader1" runat="server" />
	<form id="frm" runat="server">
		<asp:DataGrid id="dgTypes" runat="server" DataSource="<%# dsFileType %>" DataMember="sp_scFileTypeGetAll" AutoGenerateColumns="False" CssClass="DataTable" HeaderStyle-CssClass="DataTableHeader" SelectedItemStyle-CssClass="DataTableSel">
			<Columns>
				<asp:HyperLinkColumn DataTextField="Extension" DataNavigateUrlField="IdFileType" DataNavigateUrlFormatString="TypesUpdate.aspx?FileTypeId={0}" HeaderText="Extension" />
				<asp:BoundColumn DataField="Description" HeaderText="Description" />
			</Columns>
		</asp:DataGrid>
		<a href="TypesAdd.aspx">Add file type</a><br />
		<asp:Button id="btnBack" runat="server" Text="Back" />
	</form>
</body>
</html>
