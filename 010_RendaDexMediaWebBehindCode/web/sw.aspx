<%@ Page Language="C#" AutoEventWireup="true" Inherits="RendaDex.Media.Web.sw" %>
<html><body><form id="form1" runat="server"></form></body></html>
