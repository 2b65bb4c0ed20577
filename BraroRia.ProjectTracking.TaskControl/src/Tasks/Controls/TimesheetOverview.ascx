<%@ Control Language="C#" AutoEventWireup="false" Inherits="BraroRia.ProjectTracking.TaskControl.Tasks.Controls.TimesheetOverview" %>
<asp:Label id="lblError" runat="server" CssClass="Error" Visible="False" />
<asp:DataGrid id="DataGrid1" runat="server" AutoGenerateColumns="False">
	<Columns>
		<asp:BoundColumn DataField="UserName" HeaderText="User" />
		<asp:BoundColumn DataField="ProgressDate" HeaderText="Date" DataFormatString="{0:d}" />
		<asp:TemplateColumn HeaderText="Time spent">
			<ItemTemplate><%# BraroRia.ProjectTracking.Utility.FormatTime((int)DataBinder.Eval(Container.DataItem, "TimeSpent")) %></ItemTemplate>
		</asp:TemplateColumn>
		<asp:BoundColumn DataField="Description" HeaderText="Status" />
		<asp:BoundColumn DataField="Comment" HeaderText="Comment" />
	</Columns>
</asp:DataGrid>
Total time spent: <asp:Label id="lblTotal" runat="server" />
