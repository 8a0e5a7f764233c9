<%@ Application Codebehind="Global.asax.cs" Inherits="WebTicketing.API.Global" Language="C#" %>
