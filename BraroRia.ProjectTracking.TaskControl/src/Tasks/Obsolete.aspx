<%@ Page Language="C#" AutoEventWireup="false" Inherits="BraroRia.ProjectTracking.TaskControl.Tasks.Obsolete" %>
<%@ Register TagPrefix="uc1" TagName="Header" Src="../Templates/Header.ascx" %>
<%@ Register TagPrefix="uc1" TagName="Footer" Src="../Templates/Footer.ascx" %>
<%@ Register TagPrefix="uc1" TagName="TaskOverview" Src="Controls/TaskOverview.ascx" %>
<html>
<body>
	<form id="Form1" runat="server">
		<uc1:Header id="Header1" runat="server" />
		<uc1:TaskOverview id="TaskOverview1" runat="server" />
		<p><asp:Label id="Label1" runat="server" Text="Make this task obsolete? It will no longer be listed in the navigator and the reports." /></p>
		<asp:Label id="lblError" runat="server" CssClass="Error" /><br />
		<asp:Button id="btnYes" runat="server" Text="Yes" />
		<asp:Button id="btnNo" runat="server" Text="No" />
		<uc1:Footer id="Footer1" runat="server" />
	</form>
</body>
</html>
