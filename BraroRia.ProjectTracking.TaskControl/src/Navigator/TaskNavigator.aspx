<%@ Page Language="C#" AutoEventWireup="false" Inherits="BraroRia.ProjectTracking.TaskControl.Navigator.TaskNavigator" %>
<%@ Register TagPrefix="uc1" TagName="Header" Src="../Templates/Header.ascx" %>
<%@ Register TagPrefix="uc1" TagName="Footer" Src="../Templates/Footer.ascx" %>
<html>
<head>
	<script type="text/javascript">
	/* A click on a row keeps its task id for the action buttons and marks the row. */
	function OnRowSelected(id) {
		document.getElementById('hselTaskId').value = id;
		var rows = document.getElementById('dgTasks').rows;
		for (var i = 1; i < rows.length; i++)
			rows[i].style.backgroundColor = rows[i].getAttribute('TaskId') == id ? '#ffd' : '';
		var ids = ['btnDetails', 'btnEdit', 'btnAssignments', 'btnAttachments', 'btnComments', 'btnDelete'];
		for (var j = 0; j < ids.length; j++)
			document.getElementById(ids[j]).disabled = false;
	}
	function SetAll(box, ids) {
		for (var i = 0; i < ids.length; i++)
			document.getElementById(ids[i]).checked = box.checked;
	}
	</script>
</head>
<body>
	<form id="Form1" runat="server">
		<uc1:Header id="Header1" runat="server" />
		<input id="hselProject" type="hidden" runat="server" value="-1" />
		<input id="hselCategory" type="hidden" runat="server" value="0" />
		<input id="hselUser" type="hidden" runat="server" value="0" />
		<input id="hselTaskType" type="hidden" runat="server" value="0" />
		<input id="hselTaskView" type="hidden" runat="server" value="All" />
		<input id="hselTaskId" type="hidden" runat="server" value="0" />
		<table>
			<tr><td>Project:</td><td><asp:DropDownList id="cboProjects" runat="server" AutoPostBack="True" DataSource="<%# dsProjects1 %>"
				DataMember="sp_tmGetProjectsForUser" DataTextField="Name" DataValueField="IdProject" /></td>
				<td>Category:</td><td><asp:DropDownList id="cboCategories" runat="server" DataSource="<%# dsCategories1 %>"
				DataMember="sp_tmGetProjectCategories" DataTextField="Description" DataValueField="IdCategory" /></td>
				<td>User:</td><td><asp:DropDownList id="cboUsers" runat="server" DataSource="<%# dsGetUsers1 %>"
				DataMember="sp_tmGetUsers" DataTextField="UserName" DataValueField="IdUser" /></td>
				<td>View:</td><td><asp:DropDownList id="cboTaskViews" runat="server">
					<asp:ListItem Value="All">All tasks</asp:ListItem>
					<asp:ListItem Value="AssignedToMe">Assigned to me</asp:ListItem>
					<asp:ListItem Value="CreatedByMe">Created by me</asp:ListItem>
					<asp:ListItem Value="Last7Days">Changed in the last 7 days</asp:ListItem>
					<asp:ListItem Value="Last30Days">Changed in the last 30 days</asp:ListItem>
				</asp:DropDownList></td></tr>
			<tr><td>Type:</td><td colspan="7">
				<asp:RadioButton id="rbTaskTypesAll" runat="server" GroupName="TaskType" Text="All" onclick="document.getElementById('hselTaskType').value=0" />
				<asp:RadioButton id="rbIssue" runat="server" GroupName="TaskType" Text="Issue" onclick="document.getElementById('hselTaskType').value=1" />
				<asp:RadioButton id="rbNewFeaure" runat="server" GroupName="TaskType" Text="New feature" onclick="document.getElementById('hselTaskType').value=2" />
				<asp:RadioButton id="rbImprovement" runat="server" GroupName="TaskType" Text="Improvement" onclick="document.getElementById('hselTaskType').value=3" />
				<asp:RadioButton id="rbDocumentation" runat="server" GroupName="TaskType" Text="Documentation" onclick="document.getElementById('hselTaskType').value=4" />
				<asp:RadioButton id="rbTesting" runat="server" GroupName="TaskType" Text="Testing" onclick="document.getElementById('hselTaskType').value=5" /></td></tr>
			<tr><td>Status:</td><td colspan="7"><input id="statusall" type="checkbox" runat="server" onclick="SetAll(this, ['cbPlanning', 'cbStarting', 'cbInProcess', 'cbFinish', 'cbHasErrors'])" /> All
				<asp:CheckBox id="cbPlanning" runat="server" Text="Planning" /> <asp:CheckBox id="cbStarting" runat="server" Text="Starting" />
				<asp:CheckBox id="cbInProcess" runat="server" Text="In process" /> <asp:CheckBox id="cbFinish" runat="server" Text="Finished" />
				<asp:CheckBox id="cbHasErrors" runat="server" Text="Has errors" /></td></tr>
			<tr><td>Priority:</td><td colspan="7"><input id="priorityall" type="checkbox" runat="server" onclick="SetAll(this, ['cbBlocker', 'cbCritical', 'cbMajor', 'cbMinor', 'cbTrivial'])" /> All
				<asp:CheckBox id="cbBlocker" runat="server" Text="Blocker" /> <asp:CheckBox id="cbCritical" runat="server" Text="Critical" />
				<asp:CheckBox id="cbMajor" runat="server" Text="Major" /> <asp:CheckBox id="cbMinor" runat="server" Text="Minor" />
				<asp:CheckBox id="cbTrivial" runat="server" Text="Trivial" /></td></tr>
		</table>
		<asp:Button id="btnApply" runat="server" Text="Apply" />
		<%-- Page_Load binds the page on every request; on a postback the grid is first rebuilt from the shown view so that its sort links raise their events. --%>
		<asp:DataGrid id="dgTasks" runat="server" AutoGenerateColumns="False" AllowSorting="True" DataSource="<%# IsPostBack ? TasksDataView : null %>">
			<Columns>
				<asp:BoundColumn DataField="IdTask" Visible="False" />
				<asp:TemplateColumn HeaderText="Type" SortExpression="TaskTypeId"><ItemTemplate><asp:Image runat="server" ImageUrl='<%# Eval("TypeImageUrl") %>' /></ItemTemplate></asp:TemplateColumn>
				<asp:TemplateColumn HeaderText="Status" SortExpression="TaskStatusId"><ItemTemplate><asp:Image runat="server" ImageUrl='<%# Eval("StatusImageUrl") %>' /></ItemTemplate></asp:TemplateColumn>
				<asp:TemplateColumn SortExpression="TaskPriorityId"><ItemTemplate><asp:Image runat="server" ImageUrl='<%# Eval("PriorityImageUrl") %>' /></ItemTemplate></asp:TemplateColumn>
				<asp:TemplateColumn HeaderText="Priority" SortExpression="TaskPriorityId"><ItemTemplate><span class='<%# GetPriorityName((int)Eval("TaskPriorityId")) %>'><%# GetPriorityName((int)Eval("TaskPriorityId")) %></span></ItemTemplate></asp:TemplateColumn>
				<asp:BoundColumn DataField="TaskCode" HeaderText="Code" SortExpression="TaskCode" />
				<asp:TemplateColumn HeaderText="Task" SortExpression="TaskName"><ItemTemplate><%# Server.HtmlEncode(Convert.ToString(Eval("TaskName"))) %></ItemTemplate></asp:TemplateColumn>
				<asp:BoundColumn DataField="PCDescription" HeaderText="Category" SortExpression="PCDescription" />
				<asp:BoundColumn DataField="StartFrom" HeaderText="Start" SortExpression="StartFrom" DataFormatString="{0:d}" />
				<asp:BoundColumn DataField="FinishTo" HeaderText="Finish" SortExpression="FinishTo" DataFormatString="{0:d}" />
				<asp:BoundColumn DataField="EstimationTime" HeaderText="Estimated (min)" SortExpression="EstimationTime" />
				<asp:BoundColumn DataField="TimeSpent" HeaderText="Spent (min)" SortExpression="TimeSpent" />
			</Columns>
		</asp:DataGrid>
		<asp:Button id="btnDetails" runat="server" Text="Details" />
		<asp:Button id="btnEdit" runat="server" Text="Edit" />
		<asp:Button id="btnAssignments" runat="server" Text="Assignments" />
		<asp:Button id="btnAttachments" runat="server" Text="Attachments" />
		<asp:Button id="btnComments" runat="server" Text="Comments" />
		<asp:Button id="btnDelete" runat="server" Text="Delete" />
		<asp:Button id="btnBack" runat="server" Text="Back" />
		<uc1:Footer id="Footer1" runat="server" />
	</form>
	<script type="text/javascript">
	var r = document.getElementById(['rbTaskTypesAll', 'rbIssue', 'rbNewFeaure', 'rbImprovement', 'rbDocumentation', 'rbTesting'][document.getElementById('hselTaskType').value]);
	if (r) r.checked = true;
	</script>
</body>
</html>
