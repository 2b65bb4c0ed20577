<%@ Page Language="C#" AutoEventWireup="false" Inherits="BraroRia.Authentication.Roles.RolesAssignment" %>
<%@ Register TagPrefix="uc1" TagName="Header" Src="../Templates/Header.ascx" %>
<html>
<head runat="server">
	<title>Project Tracking - Roles Assignment</title>
	<link href="~/gfx/ProjectTracking.css" rel="stylesheet" type="text/css" runat="server" />
	<script type="text/javascript">
	// Ticks or clears every box of the list as the check-all box says.
	function OnCheckAll(checkAllId, listId) {
		var boxes = document.getElementById(listId).getElementsByTagName("input");
		for (var i = 0; i < boxes.length; i++)
			boxes[i].checked = document.getElementById(checkAllId).checked;
	}
	// Ticks the check-all box when every box of the list is ticked.
	function UpdateCheckAll(checkAllId, listId) {
		var boxes = document.getElementById(listId).getElementsByTagName("input");
		var all = true;
		for (var i = 0; i < boxes.length; i++)
			all = all && boxes[i].checked;
		document.getElementById(checkAllId).checked = all;
	}
	</script>
</head>
<body>
	<form id="Form1" runat="server">
		<uc1:Header id="Header1" runat="server" />
		User: <asp:DropDownList id="ddlUser" runat="server" AutoPostBack="True" />
		Project: <asp:DropDownList id="ddlProject" runat="server" AutoPostBack="True" />
		<table>
			<tr>
				<td valign="top"><b>Project roles</b><br />
					<input id="CheckAllProject" type="checkbox" runat="server" /> Check all
					<asp:CheckBoxList id="cblRoles" runat="server" /></td>
				<td valign="top"><b>Global roles</b><br />
					<input id="CheckAllGlobal" type="checkbox" runat="server" /> Check all
					<asp:CheckBoxList id="cblGlobalRoles" runat="server" /></td>
			</tr>
		</table>
		<asp:Label id="lblError" runat="server" CssClass="Error" /><br />
		<asp:Button id="btnUpdate" runat="server" Text="Update" />
		<asp:Button id="btnBack" runat="server" Text="Back" />
	</form>
</body>
</html>
