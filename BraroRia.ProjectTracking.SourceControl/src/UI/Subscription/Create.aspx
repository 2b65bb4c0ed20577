<%@ Page Language="C#" AutoEventWireup="false" Inherits="BraroRia.ProjectTracking.SourceControl.UI.Subscription.Create" %>
<%@ Register TagPrefix="uc1" TagName="scHeader" Src="../../Templates/UserControls/scHeader.ascx" %>
<%@ Register TagPrefix="uc1" TagName="UserOverview" Src="~/Authentication/User/UserOverview.ascx" %>
<html>
<head><title>Source Control</title></head>
<body>
	<uc1:scHeader id="scHeader1" runat="server" />
	<form id="frmUsers" runat="server">
		<asp:Label id="Label2" runat="server" Text="Subscriber" />
		<uc1:UserOverview id="UserOverview1" runat="server" />
		<table>
			<tr><td><asp:Label id="Label1" runat="server" Text="Description:" /></td><td><asp:TextBox id="txbDescription" runat="server" MaxLength="300" Columns="60" />
				<asp:RequiredFieldValidator id="RequiredFieldValidator3" runat="server" ControlToValidate="txbDescription" ErrorMessage="Enter the description." CssClass="Error" /></td></tr>
			<tr><td><asp:Label id="Label3" runat="server" Text="Notify:" /></td><td><asp:DropDownList id="ddlType" runat="server" AutoPostBack="True"><asp:ListItem Value="I">Immediately</asp:ListItem><asp:ListItem Value="D">Daily</asp:ListItem><asp:ListItem Value="W">Weekly</asp:ListItem></asp:DropDownList></td></tr>
			<tr><td><asp:Label id="Label4" runat="server" Text="Weekday:" /></td><td><asp:DropDownList id="ddlWeekday" runat="server" Enabled="False"><asp:ListItem Value="0">Sunday</asp:ListItem><asp:ListItem Value="1">Monday</asp:ListItem><asp:ListItem Value="2">Tuesday</asp:ListItem><asp:ListItem Value="3">Wednesday</asp:ListItem><asp:ListItem Value="4">Thursday</asp:ListItem><asp:ListItem Value="5">Friday</asp:ListItem><asp:ListItem Value="6">Saturday</asp:ListItem></asp:DropDownList></td></tr>
			<tr><td><asp:Label id="Label5" runat="server" Text="Hour:" /></td><td><asp:DropDownList id="ddlHour" runat="server" Enabled="False"><asp:ListItem>0</asp:ListItem><asp:ListItem>1</asp:ListItem><asp:ListItem>2</asp:ListItem><asp:ListItem>3</asp:ListItem><asp:ListItem>4</asp:ListItem><asp:ListItem>5</asp:ListItem><asp:ListItem>6</asp:ListItem><asp:ListItem>7</asp:ListItem><asp:ListItem>8</asp:ListItem><asp:ListItem>9</asp:ListItem><asp:ListItem>10</asp:ListItem><asp:ListItem>11</asp:ListItem><asp:ListItem>12</asp:ListItem><asp:ListItem>13</asp:ListItem><asp:ListItem>14</asp:ListItem><asp:ListItem>15</asp:ListItem><asp:ListItem>16</asp:ListItem><asp:ListItem>17</asp:ListItem><asp:ListItem>18</asp:ListItem><asp:ListItem>19</asp:ListItem><asp:ListItem>20</asp:ListItem><asp:ListItem>21</asp:ListItem><asp:ListItem>22</asp:ListItem><asp:ListItem>23</asp:ListItem></asp:DropDownList></td></tr>
			<tr><td><asp:Label id="Label6" runat="server" Text="Changes before notifying:" /></td><td><asp:TextBox id="txbChangesMax" runat="server" Text="1" MaxLength="9" />
				<asp:RequiredFieldValidator id="RequiredFieldValidator1" runat="server" ControlToValidate="txbChangesMax" ErrorMessage="Enter the number of changes." CssClass="Error" />
				<asp:RegularExpressionValidator id="RegularExpressionValidator1" runat="server" ControlToValidate="txbChangesMax" ValidationExpression="[1-9][0-9]*" ErrorMessage="Enter a number from 1." CssClass="Error" /></td></tr>
			<tr><td><asp:Label id="lblHost" runat="server" /></td><td><asp:TextBox id="txbUrl" runat="server" MaxLength="255" Columns="60" /></td></tr>
		</table>
		<asp:Label id="lblError" runat="server" CssClass="Error" Visible="False" /><br />
		<asp:Button id="btnOk" runat="server" Text="OK" />
		<asp:Button id="btnCancel" runat="server" Text="Cancel" CausesValidation="False" />
	</form>
</body>
</html>
