<%@ Page Language="C#" AutoEventWireup="false" Inherits="BraroRia.ProjectTracking.TaskControl.Tasks.TaskAttachment.Attach" %>
<%@ Register TagPrefix="uc1" TagName="Header" Src="../../Templates/Header.ascx" %>
<%@ Register TagPrefix="uc1" TagName="Footer" Src="../../Templates/Footer.ascx" %>
<html>
<body>
	<form id="Form1" runat="server" enctype="multipart/form-data">
		<uc1:Header id="Header1" runat="server" />
		<p>Task: <asp:Label id="TaskCode" runat="server" /> <asp:Label id="TaskName" runat="server" /> - user <asp:Label id="UserName" runat="server" /></p>
		<asp:DataGrid id="dgAtts" runat="server" AutoGenerateColumns="False" AllowPaging="True" PageSize="10" AllowSorting="True">
			<Columns>
				<asp:ButtonColumn CommandName="Download" Text="Download" />
				<asp:TemplateColumn HeaderText="Description" SortExpression="Description"><ItemTemplate><%# Server.HtmlEncode(Convert.ToString(Eval("Description"))) %></ItemTemplate></asp:TemplateColumn>
				<asp:BoundColumn DataField="UserName" HeaderText="User" SortExpression="UserName" />
				<asp:BoundColumn DataField="AttachDate" HeaderText="Date" SortExpression="AttachDate" />
				<asp:BoundColumn DataField="FileName" HeaderText="File" SortExpression="FileName" />
				<asp:BoundColumn DataField="ContentType" HeaderText="Type" SortExpression="ContentType" />
				<asp:BoundColumn DataField="FileLength" HeaderText="Size" SortExpression="FileLength" />
				<asp:BoundColumn DataField="IdTaskAttachment" Visible="False" />
				<asp:ButtonColumn CommandName="Delete" Text="Delete" />
			</Columns>
		</asp:DataGrid>
		<asp:Panel id="AttachForm" runat="server">
			<table>
				<tr><td>File:</td><td><input id="FileAttachment" type="file" runat="server" />
					<asp:RequiredFieldValidator id="AttachFieldValidator" runat="server" ControlToValidate="FileAttachment" ErrorMessage="*" ValidationGroup="Attach" /></td></tr>
				<tr><td>Description:</td><td><asp:TextBox id="AttachDescription" runat="server" Columns="50" /></td></tr>
			</table>
			<asp:Button id="AttachSaver" runat="server" Text="Attach" ValidationGroup="Attach" />
		</asp:Panel>
		<asp:Button id="ViewTask" runat="server" Text="Back" CausesValidation="False" />
		<uc1:Footer id="Footer1" runat="server" />
	</form>
</body>
</html>
