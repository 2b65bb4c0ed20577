<%@ Page Language="C#" AutoEventWireup="false" Inherits="BraroRia.ProjectTracking.SourceControl.UI.Configure.Main" %>
<%@ Register TagPrefix="uc1" TagName="scHeader" Src="../../Templates/UserControls/scHeader.ascx" %>
<html>
<head><title>Source Control</title></head>
<body>
	<uc1:scHeader id="scHeader1" runat="server" />
	<form id="frmUsers" runat="server">
		<ul>
			<li><a href="Preferences.aspx">Preferences</a></li>
			<li><a href="File/Types.aspx">File types</a></li>
			<li><a href="../User/ChangePassword.aspx">Change password</a></li>
		</ul>
		<asp:Label id="lblError" runat="server" CssClass="Error" />
	</form>
</body>
</html>
