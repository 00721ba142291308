<%@ WebService Language="C#" Class="RendaDex.Media.Web.Services.DBService" %>
