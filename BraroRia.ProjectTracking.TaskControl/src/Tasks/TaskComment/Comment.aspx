<%@ Page Language="C#" AutoEventWireup="false" Inherits="BraroRia.ProjectTracking.TaskControl.Tasks.TaskComment.Comment" %>
<%@ Register TagPrefix="uc1" TagName="Header" Src="../../Templates/Header.ascx" %>
<%@ Register TagPrefix="uc1" TagName="Footer" Src="../../Templates/Footer.ascx" %>
<html>
<body>
	<form id="Form1" runat="server">
		<uc1:Header id="Header1" runat="server" />
		<p>Task: <asp:Label id="TaskCode" runat="server" /> <asp:Label id="TaskName" runat="server" /> - user <asp:Label id="UsrName" runat="server" /></p>
		<asp:DataGrid id="dgComms" runat="server" AutoGenerateColumns="False" DataSource="<%# dsComms %>" DataMember="sp_tmTaskCommentSelect">
			<Columns>
				<asp:ButtonColumn CommandName="Delete" Text="Delete" />
				<asp:BoundColumn DataField="IdTaskComment" Visible="False" />
				<asp:BoundColumn DataField="UserName" HeaderText="User" />
				<asp:BoundColumn DataField="CommentDate" HeaderText="Date" />
				<asp:TemplateColumn HeaderText="Comment"><ItemTemplate><%# Server.HtmlEncode(Convert.ToString(Eval("Comment"))) %></ItemTemplate></asp:TemplateColumn>
			</Columns>
		</asp:DataGrid>
		<p>Comment:<asp:RequiredFieldValidator id="CommentFieldValidator" runat="server" ControlToValidate="CommentText" ErrorMessage="*" ValidationGroup="Comment" /><br />
			<asp:TextBox id="CommentText" runat="server" TextMode="MultiLine" Rows="5" Columns="60" /></p>
		Notify:<asp:CheckBoxList id="cblTaskAssignment" runat="server" RepeatColumns="4" />
		<asp:CheckBox id="chkSavePreferences" runat="server" Text="Keep this choice" /><br />
		<asp:Label id="lblError" runat="server" CssClass="Error" /><br />
		<asp:Button id="CommentSaver" runat="server" Text="Add comment" ValidationGroup="Comment" />
		<asp:Button id="ViewTask" runat="server" Text="Back" CausesValidation="False" />
		<uc1:Footer id="Footer1" runat="server" />
	</form>
</body>
</html>
