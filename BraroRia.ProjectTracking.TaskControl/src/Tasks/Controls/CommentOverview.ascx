<%@ Control Language="C#" AutoEventWireup="false" Inherits="BraroRia.ProjectTracking.TaskControl.Tasks.Controls.CommentOverview" %>
<asp:Label id="lblError" runat="server" CssClass="Error" Visible="False" />
<asp:DataGrid id="DataGrid1" runat="server" AutoGenerateColumns="False">
	<Columns>
		<asp:BoundColumn DataField="UserName" HeaderText="User" />
		<asp:BoundColumn DataField="CommentDate" HeaderText="Date" />
		<asp:TemplateColumn HeaderText="Comment">
			<ItemTemplate><%# Server.HtmlEncode(Convert.ToString(DataBinder.Eval(Container.DataItem, "Comment"))) %></ItemTemplate>
		</asp:TemplateColumn>
	</Columns>
</asp:DataGrid>
