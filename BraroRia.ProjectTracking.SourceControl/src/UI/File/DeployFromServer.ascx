<%@ Control Language="C#" AutoEventWireup="false" Inherits="BraroRia.ProjectTracking.SourceControl.UI.File.DeployFromServer" %>
<asp:Label id="lblDeployURI" runat="server" Text="Deploy folder on the server:" />
<asp:TextBox id="txtDeployURL" runat="server" Columns="60" />
<asp:RequiredFieldValidator id="RequiredFieldValidator1" runat="server" ControlToValidate="txtDeployURL" ErrorMessage="Enter the deploy folder." CssClass="Error" />
<asp:RegularExpressionValidator id="RegularExpressionValidator1" runat="server" ControlToValidate="txtDeployURL" ValidationExpression="([A-Za-z]:\\|\\\\|/|file:).*" ErrorMessage="Enter a full path." CssClass="Error" /><br />
Local folder: <asp:Label id="lblLocalFolderSrv" runat="server" CssClass="root" />
<asp:DataGrid id="dgFiles" runat="server" DataSource="<%# dsFileList %>" DataMember="sp_scGetQuickDeployFiles" AutoGenerateColumns="False" CssClass="DataTable" HeaderStyle-CssClass="DataTableHeader" SelectedItemStyle-CssClass="DataTableSel">
	<Columns>
		<asp:TemplateColumn>
			<ItemTemplate><input id="chkFile" type="checkbox" checked runat="server" /><input type="hidden" class="f" value="<%# Eval("IdFile") %>?<%# Eval("Relative Path") %>?<%# Eval("Full Path") %>?<%# Eval("MD5") %>" /></ItemTemplate>
		</asp:TemplateColumn>
		<asp:BoundColumn DataField="File Name" HeaderText="File" />
		<asp:BoundColumn DataField="File Size" HeaderText="Size" />
		<asp:BoundColumn DataField="Modified" HeaderText="Modified" />
		<asp:BoundColumn DataField="Relative Path" HeaderText="Path" />
		<asp:BoundColumn DataField="IdFile" HeaderText="Id" />
		<asp:BoundColumn DataField="MD5" HeaderText="MD5" />
	</Columns>
</asp:DataGrid>
<asp:Button id="btnDeploy" runat="server" Text="Deploy" />
<asp:Button id="btnBack" runat="server" Text="Back" CausesValidation="False" />
