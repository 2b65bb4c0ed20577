<%@ Page Language="C#" AutoEventWireup="false" Inherits="BraroRia.ProjectTracking.TaskControl.Tasks.TaskProgress.TimeSheet" %>
<%@ Register TagPrefix="uc1" TagName="Header" Src="../../Templates/Header.ascx" %>
<%@ Register TagPrefix="uc1" TagName="Footer" Src="../../Templates/Footer.ascx" %>
<%@ Register TagPrefix="uc1" TagName="DateTimeSelector" Src="../../Templates/DateTimeSelector.ascx" %>
<html>
<head>
	<script type="text/javascript">
	<%= GenerateTasksArray() %>
	/* Choosing a task ticks its current status. */
	function OnTaskChanged(select) {
		var ids = ['rbPlanning', 'rbStarting', 'rbInProgress', 'rbFinish', 'rbHasErrors'];
		for (var i = 0; i < at.length; i++)
			if (at[i] == select.value && ids[ats[i] - 1])
				document.getElementById(ids[ats[i] - 1]).checked = true;
	}
	</script>
</head>
<body>
	<form id="Form1" runat="server">
		<uc1:Header id="Header1" runat="server" />
		<table><tr><td>Day:</td><td><uc1:DateTimeSelector id="DateTimeSelector1" runat="server" /></td><td><asp:Button id="btnRefresh" runat="server" Text="Show" /></td></tr></table>
		<asp:DataGrid id="dgTimeSheets" runat="server" AutoGenerateColumns="False" ShowFooter="True" DataSource="<%# dsTimeSheet1 %>" DataMember="sp_tmTaskSheetsSelectByUser">
			<Columns>
				<asp:BoundColumn DataField="idTaskSheets" Visible="False" />
				<asp:BoundColumn DataField="TaskName" HeaderText="Task" FooterText="Total" />
				<asp:TemplateColumn HeaderText="Time spent"><ItemTemplate><%# Eval("TimeSpent") %></ItemTemplate><FooterTemplate><%# GetTotalSpentTime() %></FooterTemplate></asp:TemplateColumn>
				<asp:BoundColumn DataField="Description" HeaderText="Status" />
				<asp:BoundColumn DataField="Comment" HeaderText="Comment" />
				<asp:ButtonColumn CommandName="Update" Text="Edit" />
				<asp:ButtonColumn CommandName="Delete" Text="Delete" />
			</Columns>
		</asp:DataGrid>
		<asp:Label id="lblMsg" runat="server" Text="No time sheet entries for this day." Visible="False" />
		<table>
			<tr><td>Task:</td><td><select id="ddlTask" runat="server" onchange="OnTaskChanged(this)"></select>
				<asp:TextBox id="txbTask" runat="server" ReadOnly="True" Visible="False" Columns="50" /></td></tr>
			<tr><td>Time spent:</td><td><asp:DropDownList id="ddlHour" runat="server" /> h <asp:DropDownList id="ddlMinute" runat="server" /> min</td></tr>
			<tr><td>Status:</td><td><asp:RadioButton id="rbPlanning" runat="server" GroupName="Status" Text="Planning" />
				<asp:RadioButton id="rbStarting" runat="server" GroupName="Status" Text="Starting" />
				<asp:RadioButton id="rbInProgress" runat="server" GroupName="Status" Text="In process" />
				<asp:RadioButton id="rbFinish" runat="server" GroupName="Status" Text="Finished" />
				<asp:RadioButton id="rbHasErrors" runat="server" GroupName="Status" Text="Has errors" /></td></tr>
			<tr><td valign="top">Comment:</td><td><asp:TextBox id="CommentText" runat="server" TextMode="MultiLine" Rows="4" Columns="50" /></td></tr>
		</table>
		<asp:Label id="lblError" runat="server" CssClass="Error" /><br />
		<asp:Button id="btnAdd" runat="server" Text="Add" />
		<asp:Button id="btnUpdate" runat="server" Text="Update" Visible="False" />
		<asp:Button id="btnCancel" runat="server" Text="Cancel" Visible="False" />
		<asp:Button id="btnBack" runat="server" Text="Back" />
		<uc1:Footer id="Footer1" runat="server" />
	</form>
</body>
</html>
