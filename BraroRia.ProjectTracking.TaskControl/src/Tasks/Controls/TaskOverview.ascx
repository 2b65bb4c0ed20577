<%@ Control Language="C#" AutoEventWireup="false" Inherits="BraroRia.ProjectTracking.TaskControl.Tasks.Controls.TaskOverview" %>
<asp:Label id="lblError" runat="server" CssClass="Error" Visible="False" />
<table>
	<tr><td>Task code:</td><td><asp:Label id="lblTaskCode" runat="server" /></td></tr>
	<tr><td>Task name:</td><td><asp:Label id="lblTaskName" runat="server" /></td></tr>
	<tr><td>Project:</td><td><asp:Label id="lblProject" runat="server" /></td></tr>
	<tr><td>Category:</td><td><asp:Label id="lblCategory" runat="server" /></td></tr>
	<tr><td>Type:</td><td><asp:Label id="lblTaskType" runat="server" /></td></tr>
	<tr><td>Status:</td><td><asp:Label id="lblTaskStatus" runat="server" /></td></tr>
	<tr><td>Priority:</td><td><asp:Label id="lblTaskPriority" runat="server" /></td></tr>
	<tr><td>Start from:</td><td><asp:Label id="lblStartFrom" runat="server" /></td></tr>
	<tr><td>Finish to:</td><td><asp:Label id="lblFinishTo" runat="server" /></td></tr>
	<tr><td>Estimation:</td><td><asp:Label id="lblEstimationTime" runat="server" /></td></tr>
	<tr><td>Description:</td><td><asp:Label id="lblDescription" runat="server" /></td></tr>
</table>
