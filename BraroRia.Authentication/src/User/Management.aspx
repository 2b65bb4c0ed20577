<%@ Page Language="C#" AutoEventWireup="false" Inherits="BraroRia.Authentication.User.Management" %>
<%@ Register TagPrefix="uc1" TagName="Header" Src="../Templates/Header.ascx" %>
<html>
<head runat="server">
	<title>Project Tracking - User Management</title>
	<link href="~/gfx/ProjectTracking.css" rel="stylesheet" type="text/css" runat="server" />
</head>
<body>
	<form id="Form1" runat="server">
		<uc1:Header id="Header1" runat="server" />
		<asp:DataGrid id="dgrGrid" runat="server" DataSource="<%# dsUsers1 %>" DataMember="sp_scUserGetAll" AutoGenerateColumns="False"
			CssClass="DataTable" HeaderStyle-CssClass="DataTableHeader" SelectedItemStyle-CssClass="DataTableSel">
			<Columns>
				<asp:ButtonColumn CommandName="Select" Text="Select" />
				<asp:BoundColumn DataField="IdUser" HeaderText="Id" />
				<asp:BoundColumn DataField="UserName" HeaderText="User name" />
				<asp:BoundColumn DataField="FirstName" HeaderText="First name" />
				<asp:BoundColumn DataField="LastName" HeaderText="Last name" />
				<asp:BoundColumn DataField="Title" HeaderText="Title" />
				<asp:BoundColumn DataField="TimeZone" HeaderText="Time zone" />
				<asp:BoundColumn DataField="IPAddress" HeaderText="IP address" />
				<asp:BoundColumn DataField="Email" HeaderText="E-mail" />
				<asp:BoundColumn DataField="Expires" HeaderText="Expires" />
				<asp:BoundColumn DataField="Active" HeaderText="Active" />
			</Columns>
		</asp:DataGrid>
		<asp:Label id="lblError" runat="server" CssClass="Error" /><br />
		<asp:Button id="btnCreate" runat="server" Text="Create" />
		<asp:Button id="btnUpdate" runat="server" Text="Update" />
		<asp:Button id="btnResetPassword" runat="server" Text="Reset password" />
		<asp:Button id="btnActivation" runat="server" Text="Activate/Deactivate" />
		<asp:Button id="btnExpired" runat="server" Text="Expire" />
		<asp:Button id="btnBack" runat="server" Text="Back" />
	</form>
</body>
</html>
