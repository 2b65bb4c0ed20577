<%@ Page Language="C#" AutoEventWireup="false" Inherits="BraroRia.ProjectTracking.SourceControl.UI.Build.Deploy" %>
<%@ Register TagPrefix="uc1" TagName="scHeader" Src="../../Templates/UserControls/scHeader.ascx" %>
<%@ Register TagPrefix="uc1" TagName="ServerDeployProgressCtrl" Src="ServerDeployProgressCtrl.ascx" %>
<html>
<head><title>Source Control</title></head>
<body>
	<uc1:scHeader id="scHeader1" runat="server" />
	<form id="frm" runat="server">
		Build: <asp:DropDownList id="ddlBuild" runat="server" DataTextField="Name" DataValueField="IdBuild" AutoPostBack="True" /><br />
		Deploy folder: <asp:Label id="lblDeployURL" runat="server" CssClass="folder" /><br />
		<asp:DataGrid id="dgFiles" runat="server" DataSource="<%# dsFiles %>" DataMember="Table" AutoGenerateColumns="False" CssClass="DataTable" HeaderStyle-CssClass="DataTableHeader" SelectedItemStyle-CssClass="DataTableSel">
			<Columns>
				<asp:BoundColumn DataField="File Name" HeaderText="File" />
				<asp:BoundColumn DataField="File Size" HeaderText="Size" />
				<asp:BoundColumn DataField="Modified On" HeaderText="Modified" />
				<asp:BoundColumn DataField="MD5Sum" HeaderText="MD5" />
			</Columns>
		</asp:DataGrid>
		<uc1:ServerDeployProgressCtrl id="ServerDeployProgressCtrl1" runat="server" Visible="False" />
		<asp:Label id="lblError" runat="server" CssClass="Error" /><br />
		<asp:Button id="btnDeploy" runat="server" Text="Deploy" />
		<asp:Button id="btnBack" runat="server" Text="Back" />
	</form>
</body>
</html>
