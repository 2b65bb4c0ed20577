<%@ Page Language="C#" AutoEventWireup="false" Inherits="BraroRia.ProjectTracking.TaskControl.Reports.UserEfficiency" %>
<%@ Register TagPrefix="uc1" TagName="ReportHeader" Src="~/TaskControl/Templates/ReportHeader.ascx" %>
<%@ Register TagPrefix="uc1" TagName="Footer" Src="~/TaskControl/Templates/Footer.ascx" %>
<%@ Register TagPrefix="uc1" TagName="DateTimeSelector" Src="~/TaskControl/Templates/DateTimeSelector.ascx" %>
<html>
<body>
	<form id="Form1" runat="server">
		<uc1:ReportHeader id="ReportHeader1" runat="server" />
		<table>
			<tr><td>User</td><td><asp:DropDownList id="ddlUsers" runat="server" /></td></tr>
			<tr><td>Worked from</td><td><uc1:DateTimeSelector id="dtsFrom" runat="server" EnableCheckBox="True" /></td></tr>
			<tr><td>Worked to</td><td><uc1:DateTimeSelector id="dtsTo" runat="server" EnableCheckBox="True" /></td></tr>
		</table>
		<asp:Label id="lblError" runat="server" CssClass="Error" EnableViewState="False" /><br />
		<asp:Button id="btnGenerate" runat="server" Text="Generate" />
		<asp:Button id="btnCancel" runat="server" Text="Cancel" />
		<asp:DataGrid id="dgUserEfficiency" runat="server" DataSource="<%# dsReportUserEfficiency1 %>" DataMember="sp_tmReportUserEfficiency" AutoGenerateColumns="False">
			<Columns>
				<asp:BoundColumn DataField="UserName" HeaderText="User" />
				<asp:BoundColumn DataField="Tasks" HeaderText="Tasks" />
				<asp:BoundColumn DataField="EstimatedInHours" HeaderText="Estimated" />
				<asp:BoundColumn DataField="SpentInHours" HeaderText="Spent" />
				<asp:BoundColumn DataField="Efficiency" HeaderText="Efficiency" DataFormatString="{0}%" />
			</Columns>
		</asp:DataGrid>
		<uc1:Footer id="Footer1" runat="server" />
	</form>
</body>
</html>
