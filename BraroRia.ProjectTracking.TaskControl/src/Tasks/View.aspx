<%@ Page Language="C#" AutoEventWireup="false" Inherits="BraroRia.ProjectTracking.TaskControl.Tasks.View" %>
<%@ Register TagPrefix="uc1" TagName="Header" Src="../Templates/Header.ascx" %>
<%@ Register TagPrefix="uc1" TagName="Footer" Src="../Templates/Footer.ascx" %>
<%@ Register TagPrefix="uc1" TagName="TaskOverview" Src="Controls/TaskOverview.ascx" %>
<%@ Register TagPrefix="uc1" TagName="TimesheetOverview" Src="Controls/TimesheetOverview.ascx" %>
<%@ Register TagPrefix="uc1" TagName="CommentOverview" Src="Controls/CommentOverview.ascx" %>
<%@ Register TagPrefix="uc1" TagName="AttachmentOverview" Src="Controls/AttachmentOverview.ascx" %>
<%@ Register TagPrefix="uc1" TagName="AssignmentOverview" Src="Controls/AssignmentOverview.ascx" %>
<html>
<body>
	<form id="Form1" runat="server">
		<uc1:Header id="Header1" runat="server" />
		<h3>Task <asp:LinkButton id="btnEditTask" runat="server" Text="Edit" /></h3>
		<uc1:TaskOverview id="TaskOverview1" runat="server" />
		<h3>Assignments <asp:LinkButton id="btnEditAssignments" runat="server" Text="Edit" /></h3>
		<uc1:AssignmentOverview id="AssignmentOverview1" runat="server" />
		<h3>Time sheets</h3>
		<uc1:TimesheetOverview id="TimesheetOverview1" runat="server" />
		<h3>Comments <asp:LinkButton id="btnEditComments" runat="server" Text="Edit" /></h3>
		<uc1:CommentOverview id="CommentOverview1" runat="server" />
		<h3>Attachments <asp:LinkButton id="btnEditAttachments" runat="server" Text="Edit" /></h3>
		<uc1:AttachmentOverview id="AttachmentOverview1" runat="server" />
		<uc1:Footer id="Footer1" runat="server" />
	</form>
</body>
</html>
