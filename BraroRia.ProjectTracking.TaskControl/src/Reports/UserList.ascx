<%@ Control Language="C#" AutoEventWireup="false" Inherits="BraroRia.ProjectTracking.TaskControl.Reports.UserList" %>
<script type="text/javascript">
function OnVerifyAllUsers() {
	var boxes = document.getElementById('<%= chklUsers.ClientID %>').getElementsByTagName('input'), any = false;
	for (var i = 0; i < boxes.length; i++) any = any || boxes[i].checked;
	document.getElementById('allUsers').style.display = any ? 'none' : '';
}
</script>
<asp:CheckBoxList id="chklUsers" runat="server" RepeatColumns="4" />
<span id="allUsers">(none ticked: all users)</span>
<script type="text/javascript">OnVerifyAllUsers();</script>
