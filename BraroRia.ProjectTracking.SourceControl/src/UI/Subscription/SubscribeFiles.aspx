<%@ Page Language="C#" AutoEventWireup="false" Inherits="BraroRia.ProjectTracking.SourceControl.UI.Subscription.SubscribeFiles" %>
<%@ Register TagPrefix="uc1" TagName="scHeader" Src="../../Templates/UserControls/scHeader.ascx" %>
<html>
<head><title>Source Control</title></head>
<body>
	<uc1:scHeader id="scHeader1" runat="server" />
	<form id="frmUsers" runat="server">
		<asp:Label id="Label2" runat="server" Text="Selected files:" />
		<asp:DataGrid id="dgSelectedFiles" runat="server" DataSource="<%# dsFileList %>" DataMember="sp_scGetFileList" AutoGenerateColumns="False" CssClass="DataTable" HeaderStyle-CssClass="DataTableHeader" SelectedItemStyle-CssClass="DataTableSel">
			<Columns>
				<asp:BoundColumn DataField="IdFile" HeaderText="Id" />
				<asp:BoundColumn DataField="Relative Path" HeaderText="File" />
			</Columns>
		</asp:DataGrid>
		<asp:Label id="Label4" runat="server" Text="Subscription:" />
		<asp:DropDownList id="ddlSubscriptions" runat="server" AutoPostBack="True" />
		<table>
			<tr><td><asp:Label id="Label5" runat="server" Text="Notify:" /></td><td><asp:DropDownList id="ddlType" runat="server" Enabled="False"><asp:ListItem Value="I">Immediately</asp:ListItem><asp:ListItem Value="D">Daily</asp:ListItem><asp:ListItem Value="W">Weekly</asp:ListItem></asp:DropDownList></td></tr>
			<tr><td><asp:Label id="Label6" runat="server" Text="Weekday:" /></td><td><asp:DropDownList id="ddlWeekday" runat="server" Enabled="False"><asp:ListItem Value="0">Sunday</asp:ListItem><asp:ListItem Value="1">Monday</asp:ListItem><asp:ListItem Value="2">Tuesday</asp:ListItem><asp:ListItem Value="3">Wednesday</asp:ListItem><asp:ListItem Value="4">Thursday</asp:ListItem><asp:ListItem Value="5">Friday</asp:ListItem><asp:ListItem Value="6">Saturday</asp:ListItem></asp:DropDownList></td></tr>
			<tr><td><asp:Label id="Label7" runat="server" Text="Hour:" /></td><td><asp:DropDownList id="ddlHour" runat="server" Enabled="False"><asp:ListItem>0</asp:ListItem><asp:ListItem>1</asp:ListItem><asp:ListItem>2</asp:ListItem><asp:ListItem>3</asp:ListItem><asp:ListItem>4</asp:ListItem><asp:ListItem>5</asp:ListItem><asp:ListItem>6</asp:ListItem><asp:ListItem>7</asp:ListItem><asp:ListItem>8</asp:ListItem><asp:ListItem>9</asp:ListItem><asp:ListItem>10</asp:ListItem><asp:ListItem>11</asp:ListItem><asp:ListItem>12</asp:ListItem><asp:ListItem>13</asp:ListItem><asp:ListItem>14</asp:ListItem><asp:ListItem>15</asp:ListItem><asp:ListItem>16</asp:ListItem><asp:ListItem>17</asp:ListItem><asp:ListItem>18</asp:ListItem><asp:ListItem>19</asp:ListItem><asp:ListItem>20</asp:ListItem><asp:ListItem>21</asp:ListItem><asp:ListItem>22</asp:ListItem><asp:ListItem>23</asp:ListItem></asp:DropDownList></td></tr>
			<tr><td><asp:Label id="Label8" runat="server" Text="Changes before notifying:" /></td><td><asp:TextBox id="txbChangesMax" runat="server" ReadOnly="True" /></td></tr>
			<tr><td><asp:Label id="Label9" runat="server" Text="Changes counted:" /></td><td><asp:TextBox id="txbChangesCount" runat="server" ReadOnly="True" /></td></tr>
			<tr><td>Host:</td><td><asp:TextBox id="txbUrl" runat="server" ReadOnly="True" /></td></tr>
		</table>
		<asp:Button id="btnSelect" runat="server" Text="Add the selected files" Enabled="False" />
		<asp:Button id="btnRemove" runat="server" Text="Remove all files" Enabled="False" />
		<asp:DataGrid id="dgIncludedFiles" runat="server" AutoGenerateColumns="False" CssClass="DataTable" HeaderStyle-CssClass="DataTableHeader" SelectedItemStyle-CssClass="DataTableSel">
			<Columns>
				<asp:BoundColumn DataField="FileId" HeaderText="Id" />
				<asp:BoundColumn DataField="Relative Path" HeaderText="Subscribed file" />
				<asp:ButtonColumn CommandName="Delete" Text="Remove" />
			</Columns>
		</asp:DataGrid>
		<asp:Label id="lblError" runat="server" CssClass="Error" /><br />
		<asp:Button id="btnOk" runat="server" Text="OK" />
		<asp:Button id="btnCancel" runat="server" Text="Cancel" />
	</form>
</body>
</html>
