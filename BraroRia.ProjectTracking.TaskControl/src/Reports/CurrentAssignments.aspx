<%@ Page Language="C#" AutoEventWireup="false" Inherits="BraroRia.ProjectTracking.TaskControl.Reports.CurrentAssignments" %>
<%@ Register TagPrefix="uc1" TagName="ReportHeader" Src="~/TaskControl/Templates/ReportHeader.ascx" %>
<%@ Register TagPrefix="uc1" TagName="Footer" Src="~/TaskControl/Templates/Footer.ascx" %>
<%@ Register TagPrefix="uc1" TagName="UserList" Src="UserList.ascx" %>
<html>
<body>
	<form id="Form1" runat="server">
		<uc1:ReportHeader id="ReportHeader1" runat="server" />
		<uc1:UserList id="UserList1" runat="server" />
		<asp:Label id="lblError" runat="server" CssClass="Error" EnableViewState="False" /><br />
		<asp:Button id="btnGenerate" runat="server" Text="Generate" />
		<asp:Button id="btnCancel" runat="server" Text="Cancel" />
		<asp:DataGrid id="dgAssgnments" runat="server" DataSource="<%# dsReportCurrentAssignments1 %>" DataMember="sp_tmReportCurrentAssignments" AutoGenerateColumns="False">
			<Columns>
				<asp:BoundColumn DataField="UserName" HeaderText="User" />
				<asp:BoundColumn DataField="Project" HeaderText="Project" />
				<asp:BoundColumn DataField="TaskCode" HeaderText="Code" />
				<asp:BoundColumn DataField="TaskName" HeaderText="Task" />
				<asp:BoundColumn DataField="TaskPriority" HeaderText="Priority" />
				<asp:BoundColumn DataField="TaskStatus" HeaderText="Status" />
				<asp:BoundColumn DataField="FinishTo" HeaderText="Finish" DataFormatString="{0:yyyy-MM-dd}" />
				<asp:BoundColumn DataField="EstimationInHours" HeaderText="Estimated" />
				<asp:BoundColumn DataField="UserTimeSpentInHours" HeaderText="Spent by user" />
				<asp:BoundColumn DataField="TimeSpentInHours" HeaderText="Spent by all" />
			</Columns>
		</asp:DataGrid>
		<uc1:Footer id="Footer1" runat="server" />
	</form>
</body>
</html>
