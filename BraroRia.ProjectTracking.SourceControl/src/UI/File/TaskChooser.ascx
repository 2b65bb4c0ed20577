<%@ Control Language="C#" AutoEventWireup="false" Inherits="BraroRia.ProjectTracking.SourceControl.UI.File.TaskChooser" %>
<asp:Label id="Label" runat="server" Text="Task:" /> <asp:DropDownList id="cboTask" runat="server" />
