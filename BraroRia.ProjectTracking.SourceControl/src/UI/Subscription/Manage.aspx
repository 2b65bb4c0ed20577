<%@ Page Language="C#" AutoEventWireup="false" Inherits="BraroRia.ProjectTracking.SourceControl.UI.Subscription.Manage" %>
<%@ Register TagPrefix="uc1" TagName="scHeader" Src="../../Templates/UserControls/scHeader.ascx" %>
<html>
<head><title>Source Control</title></head>
<body>
	<uc1:scHeader id="scHeader1" runat="server" />
	<form id="frmUsers" runat="server">
		<asp:DataGrid id="dgSubscriptions" runat="server" DataSource="<%# dsSubscription1 %>" DataMember="sp_scSubscriptionSelect" AutoGenerateColumns="False" CssClass="DataTable" HeaderStyle-CssClass="DataTableHeader" SelectedItemStyle-CssClass="DataTableSel">
			<Columns>
				<asp:ButtonColumn CommandName="Select" Text="Select" />
				<asp:BoundColumn DataField="IdSubscription" HeaderText="Id" />
				<asp:BoundColumn DataField="Description" HeaderText="Description" />
				<asp:BoundColumn DataField="Type" HeaderText="Type" />
				<asp:BoundColumn DataField="Weekday" HeaderText="Weekday" />
				<asp:BoundColumn DataField="Hour" HeaderText="Hour" />
				<asp:BoundColumn DataField="ChangesMax" HeaderText="Changes to notify" />
				<asp:BoundColumn DataField="ChangesCount" HeaderText="Changes counted" />
				<asp:BoundColumn DataField="URL" HeaderText="Host" />
			</Columns>
		</asp:DataGrid>
		<asp:Label id="lblError" runat="server" CssClass="Error" /><br />
		<asp:Button id="btnCreate" runat="server" Text="Create" />
		<asp:Button id="btnUpdate" runat="server" Text="Update" />
		<asp:Button id="btnDelete" runat="server" Text="Delete" />
		<asp:Button id="btnBack" runat="server" Text="Back" />
	</form>
</body>
</html>
