<%@ Page Language="C#" AutoEventWireup="false" Inherits="BraroRia.ProjectTracking.SourceControl.UI.Build.Manage" %>
<%@ Register TagPrefix="uc1" TagName="scHeader" Src="../../Templates/UserControls/scHeader.ascx" %>
<html>
<head><title>Source Control</title></head>
<body>
	<uc1:scHeader id="scHeader1" runat="server" />
	<form id="frmEdit" runat="server">
		<asp:Label id="Label1" runat="server" Text="Project:" /> <asp:Label id="lblProjectName" runat="server" Text='<%# dsProject.sp_scProjectGetAll[0]["Name"] %>' /><br />
		<asp:Label id="Label2" runat="server" Text="Description:" /> <asp:Label id="lblProjectDescription" runat="server" Text='<%# dsProject.sp_scProjectGetAll[0]["Description"] %>' /><br />
		<asp:Label id="Label3" runat="server" Text="Builds:" />
		<asp:DataGrid id="dgBuilds" runat="server" DataSource="<%# dsBuildAllForProject %>" DataMember="sp_scBuildGetAllForProject" AutoGenerateColumns="False" CssClass="DataTable" HeaderStyle-CssClass="DataTableHeader" SelectedItemStyle-CssClass="DataTableSel" AllowPaging="True" PageSize="15">
			<Columns>
				<asp:BoundColumn DataField="IdBuild" HeaderText="Id" />
				<asp:ButtonColumn CommandName="Select" DataTextField="Name" HeaderText="Name" />
				<asp:BoundColumn DataField="Description" HeaderText="Description" />
				<asp:BoundColumn DataField="Timestamp" HeaderText="Created" />
				<asp:BoundColumn DataField="BuildStatusDescription" HeaderText="Status" />
				<asp:BoundColumn DataField="DeployStatusDescription" HeaderText="Deploy status" />
				<asp:BoundColumn DataField="TotalFilesCount" HeaderText="Files" />
				<asp:BoundColumn DataField="TotalFilesSize" HeaderText="Size" />
				<asp:BoundColumn DataField="BuildFilesCount" HeaderText="Output files" />
				<asp:BoundColumn DataField="BuildFilesSize" HeaderText="Output size" />
			</Columns>
		</asp:DataGrid>
		<asp:Label id="lblError" runat="server" CssClass="Error" /><br />
		<asp:Button id="btnNew" runat="server" Text="New" />
		<asp:Button id="btnEdit" runat="server" Text="Edit" />
		<asp:Button id="btnDelete" runat="server" Text="Delete" />
		<asp:Button id="btnBuild" runat="server" Text="Build" />
		<asp:Button id="btnGet" runat="server" Text="Get" />
		<asp:Button id="btnClearBuild" runat="server" Text="Clear output" />
		<asp:Button id="btnDeploy" runat="server" Text="Deploy" />
		<asp:Button id="btnDeploySetup" runat="server" Text="Deploy setup" />
		<asp:Button id="btnBack" runat="server" Text="Back" />
	</form>
</body>
</html>
