// Stand-in for the settings editor of IM.Lib.Configuration.Web, which can't be had: the pages
// EditConfig.aspx (each registered setting with its value, a drop-down where a mapping rule gives
// choices; saving changes the registered instances in place and writes the configuration rows)
// and Config.ashx/ConfigSave (writes the current settings into the configuration rows).
using System;
using System.Linq;
using System.Web;
using System.Web.UI;

namespace IM.Lib.Configuration.Web
{
    public class EditConfigPage : Page
    {
        private string _message;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (Request.HttpMethod != "POST")
            {
                return;
            }
            foreach (object settings in IMConfigurationManager.Registered)
            {
                foreach (string name in IMConfigurationManager.Settings(settings).Keys)
                {
                    string value = Request.Form[settings.GetType().Name + ":" + name];
                    if (value != null)
                    {
                        IMConfigurationManager.SetValue(settings, name, value);
                    }
                }
            }
            IMConfigurationManager.Save();
            _message = "Configuration saved.";
        }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<!DOCTYPE html><html><head><title>Configuration</title></head><body><form method=\"post\">");
            writer.Write("<h1>Configuration " + HttpUtility.HtmlEncode(Request.QueryString["cfgType"]) + "</h1>");
            if (_message != null)
            {
                writer.Write("<p id=\"message\">" + _message + "</p>");
            }
            foreach (object settings in IMConfigurationManager.Registered)
            {
                writer.Write("<h2>" + settings.GetType().Name + "</h2><table>");
                foreach (var setting in IMConfigurationManager.Settings(settings))
                {
                    string field = HttpUtility.HtmlAttributeEncode(settings.GetType().Name + ":" + setting.Key);
                    string value = Convert.ToString(setting.Value, System.Globalization.CultureInfo.InvariantCulture);
                    var choices = setting.Value is bool
                        ? new[] { "True", "False" }.Select(b => new Mappings.ValueInfo(b, b)).ToList()
                        : IMConfigurationManager.Choices(settings, setting.Key);
                    writer.Write("<tr><td><label for=\"" + field + "\">" + HttpUtility.HtmlEncode(setting.Key) + "</label></td><td>");
                    if (choices == null)
                    {
                        writer.Write("<input id=\"" + field + "\" name=\"" + field + "\" value=\"" + HttpUtility.HtmlAttributeEncode(value) + "\" />");
                    }
                    else
                    {
                        writer.Write("<select id=\"" + field + "\" name=\"" + field + "\"><option value=\"\"></option>");
                        foreach (var choice in choices)
                        {
                            string selected = choice.Value == value ? " selected" : "";
                            writer.Write("<option value=\"" + HttpUtility.HtmlAttributeEncode(choice.Value) + "\"" + selected + ">" + HttpUtility.HtmlEncode(choice.Text) + "</option>");
                        }
                        writer.Write("</select>");
                    }
                    writer.Write("</td></tr>");
                }
                writer.Write("</table>");
            }
            writer.Write("<input type=\"submit\" name=\"save\" value=\"Save\" /></form></body></html>");
        }
    }

    public class ConfigHandler : IHttpHandler
    {
        public bool IsReusable => true;

        public void ProcessRequest(HttpContext context)
        {
            if (context.Request.PathInfo != "/ConfigSave")
            {
                context.Response.StatusCode = 404;
                return;
            }
            IMConfigurationManager.Save();
            context.Response.ContentType = "text/plain";
            context.Response.Write("Configuration saved.");
        }
    }
}
