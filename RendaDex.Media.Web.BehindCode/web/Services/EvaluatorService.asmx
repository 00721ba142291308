<%@ WebService Language="C#" CodeBehind="EvaluatorService.asmx.cs" Class="RendaDex.Media.Web.Services.EvaluatorService" %>
