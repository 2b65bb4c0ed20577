<%@ Page Language="C#" AutoEventWireup="false" Inherits="BraroRia.ProjectTracking.TaskControl.Reports.TimeSheetsSummary" %>
<%@ Register TagPrefix="uc1" TagName="ReportHeader" Src="~/TaskControl/Templates/ReportHeader.ascx" %>
<%@ Register TagPrefix="uc1" TagName="Footer" Src="~/TaskControl/Templates/Footer.ascx" %>
<html>
<body>
	<form id="Form1" runat="server">
		<uc1:ReportHeader id="ReportHeader1" runat="server" />
		<table>
			<tr><td>User</td><td><asp:DropDownList id="ddlUser" runat="server" /></td></tr>
			<tr><td>Project</td><td><asp:DropDownList id="ddlProject" runat="server" /></td></tr>
			<tr><td>From</td><td><asp:DropDownList id="ddlMonthFrom" runat="server"><asp:ListItem Value="1">Jan</asp:ListItem><asp:ListItem Value="2">Feb</asp:ListItem><asp:ListItem Value="3">Mar</asp:ListItem><asp:ListItem Value="4">Apr</asp:ListItem><asp:ListItem Value="5">May</asp:ListItem><asp:ListItem Value="6">Jun</asp:ListItem><asp:ListItem Value="7">Jul</asp:ListItem><asp:ListItem Value="8">Aug</asp:ListItem><asp:ListItem Value="9">Sep</asp:ListItem><asp:ListItem Value="10">Oct</asp:ListItem><asp:ListItem Value="11">Nov</asp:ListItem><asp:ListItem Value="12">Dec</asp:ListItem></asp:DropDownList>
				<asp:DropDownList id="ddlYearFrom" runat="server"><asp:ListItem>2015</asp:ListItem><asp:ListItem>2016</asp:ListItem><asp:ListItem>2017</asp:ListItem><asp:ListItem>2018</asp:ListItem><asp:ListItem>2019</asp:ListItem><asp:ListItem>2020</asp:ListItem><asp:ListItem>2021</asp:ListItem><asp:ListItem>2022</asp:ListItem><asp:ListItem>2023</asp:ListItem><asp:ListItem>2024</asp:ListItem><asp:ListItem>2025</asp:ListItem><asp:ListItem>2026</asp:ListItem><asp:ListItem>2027</asp:ListItem><asp:ListItem>2028</asp:ListItem><asp:ListItem>2029</asp:ListItem><asp:ListItem>2030</asp:ListItem><asp:ListItem>2031</asp:ListItem><asp:ListItem>2032</asp:ListItem><asp:ListItem>2033</asp:ListItem><asp:ListItem>2034</asp:ListItem><asp:ListItem>2035</asp:ListItem></asp:DropDownList></td></tr>
			<tr><td>To</td><td><asp:DropDownList id="ddlMonthTo" runat="server"><asp:ListItem Value="1">Jan</asp:ListItem><asp:ListItem Value="2">Feb</asp:ListItem><asp:ListItem Value="3">Mar</asp:ListItem><asp:ListItem Value="4">Apr</asp:ListItem><asp:ListItem Value="5">May</asp:ListItem><asp:ListItem Value="6">Jun</asp:ListItem><asp:ListItem Value="7">Jul</asp:ListItem><asp:ListItem Value="8">Aug</asp:ListItem><asp:ListItem Value="9">Sep</asp:ListItem><asp:ListItem Value="10">Oct</asp:ListItem><asp:ListItem Value="11">Nov</asp:ListItem><asp:ListItem Value="12">Dec</asp:ListItem></asp:DropDownList>
				<asp:DropDownList id="ddlYearTo" runat="server"><asp:ListItem>2015</asp:ListItem><asp:ListItem>2016</asp:ListItem><asp:ListItem>2017</asp:ListItem><asp:ListItem>2018</asp:ListItem><asp:ListItem>2019</asp:ListItem><asp:ListItem>2020</asp:ListItem><asp:ListItem>2021</asp:ListItem><asp:ListItem>2022</asp:ListItem><asp:ListItem>2023</asp:ListItem><asp:ListItem>2024</asp:ListItem><asp:ListItem>2025</asp:ListItem><asp:ListItem>2026</asp:ListItem><asp:ListItem>2027</asp:ListItem><asp:ListItem>2028</asp:ListItem><asp:ListItem>2029</asp:ListItem><asp:ListItem>2030</asp:ListItem><asp:ListItem>2031</asp:ListItem><asp:ListItem>2032</asp:ListItem><asp:ListItem>2033</asp:ListItem><asp:ListItem>2034</asp:ListItem><asp:ListItem>2035</asp:ListItem></asp:DropDownList></td></tr>
			<tr><td>Subtotals by</td><td><asp:RadioButtonList id="rbGroupBy" runat="server" RepeatDirection="Horizontal">
				<asp:ListItem Value="Week" Selected="True">Week</asp:ListItem><asp:ListItem Value="Month">Month</asp:ListItem><asp:ListItem Value="MonthWeek">Month and week</asp:ListItem></asp:RadioButtonList></td></tr>
		</table>
		<asp:Label id="lblError" runat="server" CssClass="Error" /><br />
		<asp:Button id="btnGenerate" runat="server" Text="Generate" />
		<asp:Button id="btnCancel" runat="server" Text="Cancel" />
		<asp:DataGrid id="dgTimeSheets" runat="server" DataSource="<%# dsTimeSheetsSummary1 %>" DataMember="sp_tmReportTimeSheetsSummary" AutoGenerateColumns="False">
			<Columns>
				<asp:BoundColumn DataField="Timestamp" HeaderText="Date" DataFormatString="{0:yyyy-MM-dd}" />
				<asp:BoundColumn DataField="Week" HeaderText="Week" />
				<asp:BoundColumn DataField="UserName" HeaderText="User" />
				<asp:BoundColumn DataField="Project" HeaderText="Project" />
				<asp:BoundColumn DataField="Task" HeaderText="Task" />
				<asp:BoundColumn DataField="SpentInHours" HeaderText="Spent" />
			</Columns>
		</asp:DataGrid>
		<uc1:Footer id="Footer1" runat="server" />
	</form>
</body>
</html>
