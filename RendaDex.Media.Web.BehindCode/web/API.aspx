<%@ Page Language="C#" AutoEventWireup="true" Inherits="RendaDex.Media.Web.API" %>
