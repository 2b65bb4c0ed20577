<%@ Page Language="C#" AutoEventWireup="false" Inherits="BraroRia.ProjectTracking.TaskControl._Default" %>
