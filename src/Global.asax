<%@ Application Codebehind="Global.asax.cs" Inherits="web.velveria.co.kr.MvcApplication" Language="C#" %>
