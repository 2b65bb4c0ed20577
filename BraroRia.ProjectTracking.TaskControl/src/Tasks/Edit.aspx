<%@ Page Language="C#" AutoEventWireup="false" Inherits="BraroRia.ProjectTracking.TaskControl.Tasks.Update" %>
<%@ Register TagPrefix="uc1" TagName="Header" Src="../Templates/Header.ascx" %>
<%@ Register TagPrefix="uc1" TagName="Footer" Src="../Templates/Footer.ascx" %>
<%@ Register TagPrefix="uc1" TagName="DateTimeSelector" Src="../Templates/DateTimeSelector.ascx" %>
<html>
<body>
	<form id="Form1" runat="server">
		<uc1:Header id="Header1" runat="server" />
		<table width="100%">
			<tr>
				<td valign="top">
					<table id="TaskDetails" runat="server">
						<tr><td>Task code:</td><td><asp:TextBox id="txbTaskCode" runat="server" />
							<asp:RequiredFieldValidator id="RequiredFieldValidator1" runat="server" ControlToValidate="txbTaskCode" ErrorMessage="*" /></td></tr>
						<tr><td>Task name:</td><td><asp:TextBox id="txbTaskName" runat="server" Columns="50" />
							<asp:RequiredFieldValidator id="RequiredFieldValidator2" runat="server" ControlToValidate="txbTaskName" ErrorMessage="*" /></td></tr>
						<tr><td>Category:</td><td><asp:DropDownList id="ddlTaskCategory" runat="server" DataSource="<%# dsTaskCreate1 %>"
							DataMember="sp_tmGetCategory" DataTextField="ProjectCategory" DataValueField="IdCategory" /></td></tr>
						<tr><td>Type:</td><td><asp:DropDownList id="ddlTaskType" runat="server" DataSource="<%# dsTaskCreate1 %>"
							DataMember="sp_tmGetTaskTypes" DataTextField="Description" DataValueField="IdTaskType" /></td></tr>
						<tr><td>Priority:</td><td><asp:DropDownList id="ddlTaskPriority" runat="server" DataSource="<%# dsTaskCreate1 %>"
							DataMember="sp_tmGetTaskPriorities" DataTextField="Description" DataValueField="IdTaskPriority" /></td></tr>
						<tr><td>Status:</td><td><asp:DropDownList id="ddlTaskStatus" runat="server" DataSource="<%# dsTaskCreate1 %>"
							DataMember="sp_tmGetTaskStatuses" DataTextField="Description" DataValueField="IdTaskStatus" /></td></tr>
						<tr><td>Start from:</td><td><uc1:DateTimeSelector id="StartFrom" runat="server" /></td></tr>
						<tr><td>Finish to:</td><td><uc1:DateTimeSelector id="FinishTo" runat="server" /></td></tr>
						<tr><td>Estimation:</td><td><asp:TextBox id="txbEstimationTime" runat="server" Columns="6" />
							<asp:DropDownList id="ddlTimeUnit" runat="server"><asp:ListItem Value="m">minutes</asp:ListItem><asp:ListItem Value="h">hours</asp:ListItem><asp:ListItem Value="d">days</asp:ListItem></asp:DropDownList>
							<asp:RequiredFieldValidator id="RequiredFieldValidator3" runat="server" ControlToValidate="txbEstimationTime" ErrorMessage="*" />
							<asp:RegularExpressionValidator id="RegularExpressionValidator1" runat="server" ControlToValidate="txbEstimationTime" ValidationExpression="\d+(\.\d+)?" ErrorMessage="Enter a number." /></td></tr>
					</table>
					<table id="Assignments" runat="server" visible="false">
						<tr><td>Assigned users:<asp:CheckBoxList id="cblTaskAssignment" runat="server" RepeatColumns="4" /></td></tr>
					</table>
					<asp:Label id="lblNoAssignments" runat="server" Visible="False" Text="No user can be assigned to this task." />
				</td>
				<td id="tdTaskDescription" runat="server" valign="top">
					<table id="TaskDescription" runat="server">
						<tr><td>Description:<br /><asp:TextBox id="txbDescription" runat="server" TextMode="MultiLine" Rows="12" Columns="50" /></td></tr>
					</table>
				</td>
			</tr>
		</table>
		<input id="hLastAssignments" type="hidden" runat="server" />
		<asp:Label id="lblError" runat="server" CssClass="Error" /><br />
		<asp:Button id="btnOk" runat="server" Text="OK" />
		<asp:Button id="btnCancel" runat="server" Text="Cancel" CausesValidation="False" />
		<uc1:Footer id="Footer1" runat="server" />
	</form>
</body>
</html>
