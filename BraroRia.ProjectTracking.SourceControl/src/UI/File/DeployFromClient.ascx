<%@ Control Language="C#" AutoEventWireup="false" Inherits="BraroRia.ProjectTracking.SourceControl.UI.File.DeployFromClient" %>
<script type="text/javascript">
// The control downloads each ticked file ("path?id*md5" lines) from Client/Download.aspx
// ("&FileId=" + id added) and writes it under the deploy folder; "" or the error text.
function OnDeploy() {
	var lines = [], a = document.getElementById("<%= dgFiles.ClientID %>").getElementsByTagName("input");
	for (var i = 0; i < a.length; i++) if (a[i].className == "d" && a[i].checked) lines.push(a[i].value);
	var r = scc.QuickDeploy(location.href.replace(/\/UI\/.*$/i, "/Client/Download.aspx?"), document.getElementById("<%= tbDeployURI.ClientID %>").value, lines.join("\r\n") + "\r\n", "");
	document.getElementById("<%= lblReturnValue.ClientID %>").value = r;
	if (r != "") { alert(r); return false; }
	return true;
}
</script>
<asp:ValidationSummary id="ValidationSummary1" runat="server" CssClass="Error" />
<asp:Label id="lblDeployURI" runat="server" Text="Deploy folder:" />
<input id="tbDeployURI" type="text" runat="server" size="60" value='<%# dsDeploy.sp_scGetDeploy.Count > 0 ? dsDeploy.sp_scGetDeploy[0]["DeployURL"] : "" %>' />
<asp:RequiredFieldValidator id="RequiredFieldValidator1" runat="server" ControlToValidate="tbDeployURI" ErrorMessage="Enter the deploy folder." Text="*" />
<asp:RegularExpressionValidator id="RegularExpressionValidator1" runat="server" ControlToValidate="tbDeployURI" ValidationExpression="([A-Za-z]:\\|\\\\|/|file:).*" ErrorMessage="Enter a full path." Text="*" /><br />
Local folder: <asp:Label id="lblLocalFolderSrv" runat="server" CssClass="root" />
<asp:DataGrid id="dgFiles" runat="server" DataSource="<%# dsFileList %>" DataMember="sp_scGetQuickDeployFiles" AutoGenerateColumns="False" CssClass="DataTable" HeaderStyle-CssClass="DataTableHeader" SelectedItemStyle-CssClass="DataTableSel">
	<Columns>
		<asp:TemplateColumn>
			<ItemTemplate><input type="checkbox" class="d" checked value="<%# Eval("Relative Path").ToString().Substring(1) %>?<%# Eval("IdFile") %>*<%# Eval("MD5") %>" /><input type="hidden" class="f" value="<%# Eval("IdFile") %>?<%# Eval("Relative Path") %>?<%# Eval("Full Path") %>?<%# Eval("MD5") %>" /></ItemTemplate>
		</asp:TemplateColumn>
		<asp:BoundColumn DataField="File Name" HeaderText="File" />
		<asp:BoundColumn DataField="File Size" HeaderText="Size" />
		<asp:BoundColumn DataField="Modified" HeaderText="Modified" />
		<asp:BoundColumn DataField="Relative Path" HeaderText="Path" />
	</Columns>
</asp:DataGrid>
<input id="lblReturnValue" type="hidden" runat="server" />
<input id="btnDeploy" type="button" value="Deploy" runat="server" />
<asp:Button id="btnBack" runat="server" Text="Back" CausesValidation="False" />
<asp:Button id="btnDeploySrv" runat="server" style="display:none" />
