<%@ Page Language="C#" AutoEventWireup="false" Inherits="BraroRia.Authentication.User.Update" %>
<%@ Register TagPrefix="uc1" TagName="Header" Src="../Templates/Header.ascx" %>
<%@ Register TagPrefix="uc1" TagName="DateTimeSelector" Src="../Templates/DateTimeSelector.ascx" %>
<html>
<head runat="server">
	<title>Project Tracking - User Update</title>
	<link href="~/gfx/ProjectTracking.css" rel="stylesheet" type="text/css" runat="server" />
</head>
<body>
	<form id="frmUsers" runat="server">
		<uc1:Header id="Header1" runat="server" />
		<table>
			<tr><td>User name:</td><td><asp:TextBox id="txbUsername" runat="server" /><asp:RequiredFieldValidator id="RequiredFieldValidator3" runat="server" ControlToValidate="txbUsername" ErrorMessage="*" /></td></tr>
			<tr><td>First name:</td><td><asp:TextBox id="txbFirstname" runat="server" /><asp:RequiredFieldValidator id="RequiredFieldValidator4" runat="server" ControlToValidate="txbFirstname" ErrorMessage="*" /></td></tr>
			<tr><td>Last name:</td><td><asp:TextBox id="txbLastname" runat="server" /><asp:RequiredFieldValidator id="RequiredFieldValidator5" runat="server" ControlToValidate="txbLastname" ErrorMessage="*" /></td></tr>
			<tr><td>Title:</td><td><asp:TextBox id="txbTitle" runat="server" /></td></tr>
			<tr><td>Time zone:</td><td><asp:DropDownList id="ddlTimeZone" runat="server">
				<asp:ListItem Value="-12.00">GMT-12:00</asp:ListItem>
				<asp:ListItem Value="-11.00">GMT-11:00</asp:ListItem>
				<asp:ListItem Value="-10.00">GMT-10:00</asp:ListItem>
				<asp:ListItem Value="-9.00">GMT-09:00</asp:ListItem>
				<asp:ListItem Value="-8.00">GMT-08:00</asp:ListItem>
				<asp:ListItem Value="-7.00">GMT-07:00</asp:ListItem>
				<asp:ListItem Value="-6.00">GMT-06:00</asp:ListItem>
				<asp:ListItem Value="-5.00">GMT-05:00</asp:ListItem>
				<asp:ListItem Value="-4.00">GMT-04:00</asp:ListItem>
				<asp:ListItem Value="-3.50">GMT-03:30</asp:ListItem>
				<asp:ListItem Value="-3.00">GMT-03:00</asp:ListItem>
				<asp:ListItem Value="-2.00">GMT-02:00</asp:ListItem>
				<asp:ListItem Value="-1.00">GMT-01:00</asp:ListItem>
				<asp:ListItem Value="0.00" Selected="True">GMT+00:00</asp:ListItem>
				<asp:ListItem Value="1.00">GMT+01:00</asp:ListItem>
				<asp:ListItem Value="2.00">GMT+02:00</asp:ListItem>
				<asp:ListItem Value="3.00">GMT+03:00</asp:ListItem>
				<asp:ListItem Value="3.50">GMT+03:30</asp:ListItem>
				<asp:ListItem Value="4.00">GMT+04:00</asp:ListItem>
				<asp:ListItem Value="4.50">GMT+04:30</asp:ListItem>
				<asp:ListItem Value="5.00">GMT+05:00</asp:ListItem>
				<asp:ListItem Value="5.50">GMT+05:30</asp:ListItem>
				<asp:ListItem Value="5.75">GMT+05:45</asp:ListItem>
				<asp:ListItem Value="6.00">GMT+06:00</asp:ListItem>
				<asp:ListItem Value="6.50">GMT+06:30</asp:ListItem>
				<asp:ListItem Value="7.00">GMT+07:00</asp:ListItem>
				<asp:ListItem Value="8.00">GMT+08:00</asp:ListItem>
				<asp:ListItem Value="9.00">GMT+09:00</asp:ListItem>
				<asp:ListItem Value="9.50">GMT+09:30</asp:ListItem>
				<asp:ListItem Value="10.00">GMT+10:00</asp:ListItem>
				<asp:ListItem Value="11.00">GMT+11:00</asp:ListItem>
				<asp:ListItem Value="12.00">GMT+12:00</asp:ListItem>
				<asp:ListItem Value="13.00">GMT+13:00</asp:ListItem>
			</asp:DropDownList></td></tr>
			<tr><td>Allowed IP address:</td><td><asp:TextBox id="txbIPAddress" runat="server" /></td></tr>
			<tr><td>E-mail:</td><td><asp:TextBox id="txbEmail" runat="server" /></td></tr>
			<tr><td>Send credentials:</td><td><asp:CheckBox id="chkSendCredentials" runat="server" /></td></tr>
			<tr><td>Expires:</td><td><asp:CheckBox id="chkExpires" runat="server" AutoPostBack="True" /> <uc1:DateTimeSelector id="DateTimeSelector1" runat="server" /></td></tr>
		</table>
		<asp:Label id="lblError" runat="server" CssClass="Error" /><br />
		<asp:Button id="btnOk" runat="server" Text="OK" />
		<asp:Button id="btnCancel" runat="server" Text="Cancel" CausesValidation="False" />
	</form>
</body>
</html>
