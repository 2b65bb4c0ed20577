<%@ Control Language="C#" AutoEventWireup="false" Inherits="BraroRia.ProjectTracking.TaskControl.Reports.ReportTasks" %>
<asp:DataGrid id="dgTasks" runat="server" AutoGenerateColumns="False" AllowSorting="True">
	<Columns>
		<asp:BoundColumn DataField="ReportDate" SortExpression="ReportDate" HeaderText="Date" DataFormatString="{0:yyyy-MM-dd HH:mm}" />
		<asp:BoundColumn DataField="Project" SortExpression="Project" HeaderText="Project" />
		<asp:BoundColumn DataField="TaskCode" SortExpression="TaskCode" HeaderText="Code" />
		<asp:BoundColumn DataField="TaskName" SortExpression="TaskName" HeaderText="Task" />
		<asp:TemplateColumn SortExpression="TaskPriorityId" HeaderText="Priority">
			<ItemTemplate><span class='<%# GetPriorityName((int)Eval("TaskPriorityId")) %>'><%# Eval("TaskPriority") %></span></ItemTemplate>
		</asp:TemplateColumn>
		<asp:BoundColumn DataField="TaskStatus" SortExpression="TaskStatus" HeaderText="Status" />
		<asp:BoundColumn DataField="UserName" SortExpression="UserName" HeaderText="User" />
		<asp:BoundColumn DataField="FinishTo" SortExpression="FinishTo" HeaderText="Finish" DataFormatString="{0:yyyy-MM-dd}" />
		<asp:BoundColumn DataField="EstimationInHours" SortExpression="EstimationTime" HeaderText="Estimated" />
		<asp:BoundColumn DataField="SpentInHours" SortExpression="Spent" HeaderText="Spent" />
		<asp:BoundColumn DataField="Details" SortExpression="Details" HeaderText="Details" />
	</Columns>
</asp:DataGrid>
