<%@ Page Language="C#" AutoEventWireup="false" Inherits="BraroRia.ProjectTracking.SourceControl.UI.ActiveXProblem" %>
<%@ Register TagPrefix="uc1" TagName="scHeader" Src="../Templates/UserControls/scHeader.ascx" %>
<html>
<head><title>Source Control</title></head>
<body>
	<uc1:scHeader id="scHeader1" runat="server" />
	<form id="frm" runat="server">
		<asp:Image id="ActiveXLogo" runat="server" ImageUrl="~/gfx/blank.gif" />
		<p>The Source Control client component (ActiveX) could not be started in this browser.
		Source Control moves files between the server and your computer through this component, so file commands need it.</p>
		<ul>
			<li>Use Internet Explorer on Windows.</li>
			<li>Add this site to the trusted sites and allow signed ActiveX controls to be downloaded and run.</li>
			<li>Reload the page and accept the installation of the component.</li>
		</ul>
		<asp:Button id="btnBack" runat="server" Text="Back" />
	</form>
</body>
</html>
