<%@ Page Language="C#" AutoEventWireup="false" Inherits="BraroRia.ProjectTracking.SourceControl.UI.Build.Edit" %>
<%@ Register TagPrefix="uc1" TagName="scHeader" Src="../../Templates/UserControls/scHeader.ascx" %>
<html>
<head><title>Source Control</title></head>
<body>
	<uc1:scHeader id="scHeader1" runat="server" />
	<form id="frmEdit" runat="server">
		<table>
			<tr><td><asp:Label id="Label1" runat="server" Text="Project:" /></td><td><asp:Label id="lblNameData" runat="server" Text='<%# dsProject.sp_scProjectGetAll[0]["Name"] %>' /></td></tr>
			<tr><td><asp:Label id="Label2" runat="server" Text="Project description:" /></td><td><asp:Label id="lblDescriptionData" runat="server" Text='<%# dsProject.sp_scProjectGetAll[0]["Description"] %>' /></td></tr>
			<tr><td><asp:Label id="lblName" runat="server" Text="Name:" /></td><td><asp:TextBox id="tbName" runat="server" MaxLength="30" Text='<%# dsBuild.sp_scBuildGet[0]["Name"] %>' />
				<asp:RequiredFieldValidator id="RequiredFieldValidator1" runat="server" ControlToValidate="tbName" ErrorMessage="Enter a name." CssClass="Error" /></td></tr>
			<tr><td><asp:Label id="lblDescription" runat="server" Text="Description:" /></td><td><asp:TextBox id="tbDescription" runat="server" TextMode="MultiLine" Rows="3" Columns="50" Text='<%# dsBuild.sp_scBuildGet[0]["Description"] %>' /></td></tr>
			<tr><td><asp:Label id="lblCommands" runat="server" Text="Build command:" /></td><td><asp:TextBox id="tbBuildCommand" runat="server" MaxLength="256" Columns="60" Text='<%# dsBuild.sp_scBuildGet[0]["BuildCommand"] %>' /></td></tr>
			<tr><td><asp:Label id="lblBuildFolder" runat="server" Text="Build folder:" /></td><td><input id="tbBuildFolder" type="text" runat="server" maxlength="300" size="60" value='<%# dsBuild.sp_scBuildGet[0]["BuildFolder"] %>' />
				<asp:RequiredFieldValidator id="RequiredFieldValidator2" runat="server" ControlToValidate="tbBuildFolder" ErrorMessage="Enter the build folder." CssClass="Error" />
				<asp:RegularExpressionValidator id="RegularExpressionValidator1" runat="server" ControlToValidate="tbBuildFolder" ValidationExpression="([A-Za-z]:\\|\\\\|/).*" ErrorMessage="Enter a full local path." CssClass="Error" /></td></tr>
			<tr><td></td><td><asp:CheckBox id="chkClearFolder" runat="server" Text="Clear the build folder before a build" Checked='<%# dsBuild.sp_scBuildGet[0]["ClearBuildFolder"].Equals(true) %>' /></td></tr>
		</table>
		<asp:Label id="lblError" runat="server" CssClass="Error" /><br />
		<asp:Button id="btnOk" runat="server" Text="OK" />
		<asp:Button id="btnShowFiles" runat="server" Text="Show files" CausesValidation="False" />
		<asp:Button id="btnDone" runat="server" Text="Back" CausesValidation="False" /><br />
		<asp:Label id="lblFiles" runat="server" Text="Files of the build:" Visible="False" />
		<asp:DataGrid id="dgFiles" runat="server" DataSource="<%# dsBuildFiles %>" DataMember="sp_scGetCurrentBuild" AutoGenerateColumns="False" CssClass="DataTable" HeaderStyle-CssClass="DataTableHeader" SelectedItemStyle-CssClass="DataTableSel" Visible="False">
			<Columns>
				<asp:BoundColumn DataField="File Name" HeaderText="File" />
				<asp:BoundColumn DataField="Modified On" HeaderText="Modified" />
				<asp:BoundColumn DataField="File Size" HeaderText="Size" />
				<asp:BoundColumn DataField="MD5Sum" HeaderText="MD5" />
			</Columns>
		</asp:DataGrid>
	</form>
</body>
</html>
