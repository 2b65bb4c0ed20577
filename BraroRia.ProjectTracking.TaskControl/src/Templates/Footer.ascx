<%@ Control Language="C#" AutoEventWireup="false" Inherits="BraroRia.ProjectTracking.TaskControl.Templates.Footer" %>
<hr />
<small>Project Tracking - Task Control</small>
