<%@ Control Language="C#" AutoEventWireup="false" Inherits="BraroRia.Authentication.Templates.Footer" %>
<hr />
<small>Project Tracking</small>
