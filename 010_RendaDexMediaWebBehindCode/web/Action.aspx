<%@ Page Language="C#" AutoEventWireup="true" Inherits="RendaDex.Media.Web.Action" %>
<html><body><form id="form1" runat="server"></form></body></html>
