<%@ Control Language="C#" AutoEventWireup="false" Inherits="BraroRia.Authentication.Roles.Roles" %>
<asp:DataGrid id="dgrGrid" runat="server" DataSource="<%# dsRoles1 %>" DataMember="atRole" AutoGenerateColumns="False"
	CssClass="DataTable" HeaderStyle-CssClass="DataTableHeader">
	<Columns>
		<asp:TemplateColumn HeaderText="Role">
			<ItemTemplate><%# Eval("Description") %></ItemTemplate>
			<EditItemTemplate><asp:TextBox id="txtDescription" runat="server" Text='<%# Eval("Description") %>' /></EditItemTemplate>
		</asp:TemplateColumn>
		<asp:EditCommandColumn EditText="Edit" UpdateText="Update" CancelText="Cancel" />
		<asp:ButtonColumn CommandName="Delete" Text="Delete" />
	</Columns>
</asp:DataGrid>
<asp:Label id="lblError" runat="server" CssClass="Error" /><br />
<asp:Button id="btnAdd" runat="server" Text="Add" />
<asp:Button id="btnBack" runat="server" Text="Back" />
