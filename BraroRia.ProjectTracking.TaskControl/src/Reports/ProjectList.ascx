<%@ Control Language="C#" AutoEventWireup="false" Inherits="BraroRia.ProjectTracking.TaskControl.Reports.ProjectList" %>
<asp:CheckBoxList id="cblProjects" runat="server" />
