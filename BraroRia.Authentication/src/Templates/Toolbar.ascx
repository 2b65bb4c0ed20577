<%@ Control Language="C#" AutoEventWireup="false" Inherits="BraroRia.Authentication.Templates.Toolbar" %>
<%@ Register TagPrefix="uc1" TagName="Menu" Src="~/ProjectTracking/Common/Menu/Menu.ascx" %>
<table class="Toolbar">
	<tr>
		<td>
			<asp:ImageButton id="imgHome" runat="server" ImageUrl="~/gfx/blank.gif" AlternateText="Home" CausesValidation="False" />
			<asp:ImageButton id="imgUsers" runat="server" ImageUrl="~/gfx/blank.gif" AlternateText="Users" CausesValidation="False" />
			<asp:ImageButton id="imgProjects" runat="server" ImageUrl="~/gfx/blank.gif" AlternateText="Projects" CausesValidation="False" />
			<asp:ImageButton id="imgRoles" runat="server" ImageUrl="~/gfx/blank.gif" AlternateText="Roles" CausesValidation="False" />
			<asp:ImageButton id="imgRights" runat="server" ImageUrl="~/gfx/blank.gif" AlternateText="Rights" CausesValidation="False" />
			<asp:ImageButton id="imgSourceControl" runat="server" ImageUrl="~/gfx/blank.gif" AlternateText="Source Control" CausesValidation="False" />
			<asp:ImageButton id="imgTaskControl" runat="server" ImageUrl="~/gfx/blank.gif" AlternateText="Task Control" CausesValidation="False" />
		</td>
		<td>
			<uc1:Menu id="Menu" runat="server" XmlFile="~/Authentication/Templates/Menu.xml" RootStyle="Menu" PanelStyle="MenuPanel" ItemStyle="MenuItem" ItemOverStyle="MenuItemOver" />
			<input id="btnMenu" type="button" runat="server" style="display:none" CausesValidation="False" />
		</td>
	</tr>
</table>
