<%@ Control Language="C#" AutoEventWireup="false" Inherits="BraroRia.ProjectTracking.TaskControl.Tasks.Controls.AttachmentOverview" %>
<script type="text/javascript">
/* Puts the clicked row's attachment into the hidden fields and posts the download button. */
function <%= ClientID %>_Download(link) {
	document.getElementById('<%= hTaskAttachmentID.ClientID %>').value = link.getAttribute('data-id');
	document.getElementById('<%= hContentType.ClientID %>').value = link.getAttribute('data-type');
	document.getElementById('<%= hFileName.ClientID %>').value = link.getAttribute('data-name');
	document.getElementById('<%= btnDownload.ClientID %>').click();
	return false;
}
</script>
<input id="hTaskAttachmentID" type="hidden" runat="server" />
<input id="hContentType" type="hidden" runat="server" />
<input id="hFileName" type="hidden" runat="server" />
<input id="btnDownload" type="button" runat="server" style="display:none" />
<asp:Label id="lblError" runat="server" CssClass="Error" Visible="False" />
<asp:DataGrid id="DataGrid1" runat="server" AutoGenerateColumns="False">
	<Columns>
		<asp:TemplateColumn HeaderText="File"><ItemTemplate><a href="#" onclick="return <%# ClientID %>_Download(this)"
			data-id='<%# Eval("IdTaskAttachment") %>' data-type='<%# HttpUtility.HtmlAttributeEncode(Convert.ToString(Eval("ContentType"))) %>'
			data-name='<%# HttpUtility.HtmlAttributeEncode(Convert.ToString(Eval("FileName"))) %>'><%# Server.HtmlEncode(Convert.ToString(Eval("FileName"))) %></a></ItemTemplate></asp:TemplateColumn>
		<asp:BoundColumn DataField="FileLength" HeaderText="Size" />
		<asp:TemplateColumn HeaderText="Description"><ItemTemplate><%# Server.HtmlEncode(Convert.ToString(Eval("Description"))) %></ItemTemplate></asp:TemplateColumn>
		<asp:BoundColumn DataField="Username" HeaderText="User" />
		<asp:BoundColumn DataField="AttachDate" HeaderText="Date" />
	</Columns>
</asp:DataGrid>
