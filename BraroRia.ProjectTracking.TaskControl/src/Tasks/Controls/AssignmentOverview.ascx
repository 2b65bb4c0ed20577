<%@ Control Language="C#" AutoEventWireup="false" Inherits="BraroRia.ProjectTracking.TaskControl.Tasks.Controls.AssignmentOverview" %>
<asp:Label id="lblError" runat="server" CssClass="Error" Visible="False" />
<asp:DataGrid id="DataGrid1" runat="server" AutoGenerateColumns="False">
	<Columns>
		<asp:BoundColumn DataField="Username" HeaderText="User" />
		<asp:BoundColumn DataField="FirstName" HeaderText="First name" />
		<asp:BoundColumn DataField="LastName" HeaderText="Last name" />
	</Columns>
</asp:DataGrid>
