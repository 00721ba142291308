<%@ Application Language="C#" Inherits="RendaDex.Media.Web.Global" %>
