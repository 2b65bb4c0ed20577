<%@ Control Language="C#" AutoEventWireup="false" Inherits="BraroRia.ProjectTracking.TaskControl.Templates.Toolbar" %>
<%@ Register TagPrefix="uc1" TagName="Menu" Src="~/ProjectTracking/Common/Menu/Menu.ascx" %>
<table class="Toolbar">
	<tr>
		<td>
			<asp:ImageButton id="ibNavigator" runat="server" ImageUrl="~/gfx/blank.gif" AlternateText="Task Navigator" CausesValidation="False" />
			<asp:ImageButton id="ibCreateTask" runat="server" ImageUrl="~/gfx/blank.gif" AlternateText="Create Task" CausesValidation="False" />
			<asp:ImageButton id="ibDailyReport" runat="server" ImageUrl="~/gfx/blank.gif" AlternateText="Time Sheet" CausesValidation="False" />
			<asp:ImageButton id="ibTaskReport" runat="server" ImageUrl="~/gfx/blank.gif" AlternateText="Time Sheets Summary" CausesValidation="False" />
			<asp:ImageButton id="ibSourceControl" runat="server" ImageUrl="~/gfx/blank.gif" AlternateText="Source Control" CausesValidation="False" />
			<asp:ImageButton id="ibAdministration" runat="server" ImageUrl="~/gfx/blank.gif" AlternateText="Administration" CausesValidation="False" />
			<asp:ImageButton id="ibHomePage" runat="server" ImageUrl="~/gfx/blank.gif" AlternateText="Home" CausesValidation="False" />
		</td>
		<td>
			<uc1:Menu id="Menu" runat="server" XmlFile="~/TaskControl/Templates/Menu.xml" RootStyle="Menu" PanelStyle="MenuPanel" ItemStyle="MenuItem" ItemOverStyle="MenuItemOver" />
			<input id="btnMenu" type="button" runat="server" style="display:none" CausesValidation="False" />
		</td>
	</tr>
</table>
