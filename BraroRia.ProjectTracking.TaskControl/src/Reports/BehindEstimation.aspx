<%@ Page Language="C#" AutoEventWireup="false" Inherits="BraroRia.ProjectTracking.TaskControl.Reports.BehindEstimation" %>
<%@ Register TagPrefix="uc1" TagName="ReportHeader" Src="~/TaskControl/Templates/ReportHeader.ascx" %>
<%@ Register TagPrefix="uc1" TagName="Footer" Src="~/TaskControl/Templates/Footer.ascx" %>
<%@ Register TagPrefix="uc1" TagName="DateTimeSelector" Src="~/TaskControl/Templates/DateTimeSelector.ascx" %>
<%@ Register TagPrefix="uc1" TagName="ProjectList" Src="ProjectList.ascx" %>
<%@ Register TagPrefix="uc1" TagName="ReportTasks" Src="ReportTasks.ascx" %>
<html>
<body>
	<form id="Form1" runat="server">
		<uc1:ReportHeader id="ReportHeader1" runat="server" />
		<table>
			<tr id="trProject" runat="server"><td>Projects</td><td><uc1:ProjectList id="ProjectList1" runat="server" /></td></tr>
			<tr><td>Finish from</td><td><uc1:DateTimeSelector id="FinishFrom" runat="server" /></td></tr>
			<tr><td>Finish to</td><td><uc1:DateTimeSelector id="FinishTo" runat="server" /></td></tr>
		</table>
		<asp:Label id="lblError" runat="server" CssClass="Error" EnableViewState="False" /><br />
		<asp:Button id="btnGenerate" runat="server" Text="Generate" />
		<asp:Button id="btnSelectProjects" runat="server" Text="Select projects" Visible="False" />
		<asp:Button id="btnCancel" runat="server" Text="Cancel" />
		<uc1:ReportTasks id="ReportTasks1" runat="server" />
		<uc1:Footer id="Footer1" runat="server" />
	</form>
</body>
</html>
