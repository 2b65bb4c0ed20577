<%@ Control Language="C#" AutoEventWireup="false" Inherits="BraroRia.ProjectTracking.Common.Menu.Menu" %>
<input id="hMenuCommand" type="hidden" runat="server" />
<asp:Literal id="lMenu" runat="server" EnableViewState="False" />
