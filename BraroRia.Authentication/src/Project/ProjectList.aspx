<%@ Page Language="C#" AutoEventWireup="false" Inherits="BraroRia.Authentication.Project.ProjectList" %>
<%@ Register TagPrefix="uc1" TagName="Header" Src="../Templates/Header.ascx" %>
<html>
<head runat="server">
	<title>Project Tracking - Project List</title>
	<link href="~/gfx/ProjectTracking.css" rel="stylesheet" type="text/css" runat="server" />
</head>
<body>
	<form id="Form1" runat="server">
		<uc1:Header id="Header1" runat="server" />
		<asp:DataGrid id="dgProjects" runat="server" AutoGenerateColumns="False" CssClass="DataTable" HeaderStyle-CssClass="DataTableHeader">
			<Columns>
				<asp:HyperLinkColumn DataTextField="Name" DataNavigateUrlField="IdProject" DataNavigateUrlFormatString="Update.aspx?ProjectId={0}" HeaderText="Project" />
				<asp:BoundColumn DataField="Description" HeaderText="Description" />
				<asp:BoundColumn DataField="Active" HeaderText="Active" />
			</Columns>
		</asp:DataGrid>
		<asp:Label id="lblError" runat="server" CssClass="Error" /><br />
		<asp:Button id="btnBack" runat="server" Text="Back" />
	</form>
</body>
</html>
