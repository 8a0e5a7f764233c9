<%@ Page Language="C#" LinePragmas="false" Inherits="IM.Lib.Configuration.Web.EditConfigPage" %>
