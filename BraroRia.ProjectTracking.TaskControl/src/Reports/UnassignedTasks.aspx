<%@ Page Language="C#" AutoEventWireup="false" Inherits="BraroRia.ProjectTracking.TaskControl.Reports.UnassignedTasks" %>
<%@ Register TagPrefix="uc1" TagName="ReportHeader" Src="~/TaskControl/Templates/ReportHeader.ascx" %>
<%@ Register TagPrefix="uc1" TagName="Footer" Src="~/TaskControl/Templates/Footer.ascx" %>
<html>
<body>
	<form id="Form1" runat="server">
		<uc1:ReportHeader id="ReportHeader1" runat="server" />
		Project <asp:DropDownList id="ddlProject" runat="server" />
		<asp:Button id="btnGenerate" runat="server" Text="Generate" />
		<asp:Button id="btnCancel" runat="server" Text="Cancel" /><br />
		<asp:Label id="lblError" runat="server" CssClass="Error" />
		<asp:DataGrid id="dgTasks" runat="server" DataSource="<%# dsReportUnassignedTasks1 %>" DataMember="sp_tmReportUnassignedTasks" AutoGenerateColumns="False">
			<Columns>
				<asp:BoundColumn DataField="Project" HeaderText="Project" />
				<asp:BoundColumn DataField="TaskCode" HeaderText="Code" />
				<asp:BoundColumn DataField="TaskName" HeaderText="Task" />
				<asp:BoundColumn DataField="TaskPriority" HeaderText="Priority" />
				<asp:BoundColumn DataField="TaskStatus" HeaderText="Status" />
				<asp:BoundColumn DataField="CreatedByName" HeaderText="Created by" />
				<asp:BoundColumn DataField="CreatedOn" HeaderText="Created" DataFormatString="{0:yyyy-MM-dd}" />
				<asp:BoundColumn DataField="FinishTo" HeaderText="Finish" DataFormatString="{0:yyyy-MM-dd}" />
				<asp:BoundColumn DataField="EstimationInHours" HeaderText="Estimated" />
			</Columns>
		</asp:DataGrid>
		<uc1:Footer id="Footer1" runat="server" />
	</form>
</body>
</html>
