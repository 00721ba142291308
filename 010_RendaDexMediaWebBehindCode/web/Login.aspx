<%@ Page Language="C#" AutoEventWireup="true" Inherits="RendaDex.Media.Web.Login" %>
<html><body><form id="form1" runat="server"></form></body></html>
