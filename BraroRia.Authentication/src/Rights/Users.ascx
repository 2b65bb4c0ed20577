<%@ Control Language="C#" AutoEventWireup="false" Inherits="BraroRia.Authentication.Rights.Users" %>
<asp:DataGrid id="dgRights" runat="server" DataSource="<%# dsRights1 %>" DataMember="atRight" AutoGenerateColumns="False"
	CssClass="DataTable" HeaderStyle-CssClass="DataTableHeader">
	<Columns>
		<asp:TemplateColumn HeaderText="Description">
			<ItemTemplate><%# Eval("Description") %></ItemTemplate>
			<EditItemTemplate><asp:TextBox id="txtDescription" runat="server" Text='<%# Eval("Description") %>' /></EditItemTemplate>
		</asp:TemplateColumn>
		<asp:BoundColumn DataField="Name" HeaderText="Right" ReadOnly="True" />
		<asp:EditCommandColumn EditText="Edit" UpdateText="Update" CancelText="Cancel" />
	</Columns>
</asp:DataGrid>
<asp:Label id="lblError" runat="server" CssClass="Error" /><br />
<asp:Button id="btnBack" runat="server" Text="Back" />
