<%@ Control Language="C#" AutoEventWireup="false" Inherits="BraroRia.ProjectTracking.SourceControl.UI.FolderTree" %>
<input id="hSel" type="hidden" runat="server" /><input id="hTrack" type="hidden" runat="server" />
<asp:Literal id="ltTree" runat="server" EnableViewState="False" />
