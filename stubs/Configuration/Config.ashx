<%@ WebHandler Language="C#" Class="IM.Lib.Configuration.Web.ConfigHandler" %>
