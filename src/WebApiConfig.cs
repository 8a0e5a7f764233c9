/*
 * Sets up Web API with camel-case JSON property names, ELMAH logging of unhandled exceptions,
 * attribute routes, and a conventional route as fallback.
 */
namespace WebTicketing.API
{
    using Elmah.Contrib.WebApi;
    using Newtonsoft.Json.Serialization;
    using System.Net.Http.Formatting;
    using System.Web.Http;
    using System.Web.Http.ExceptionHandling;

    /// <summary>
    /// WEbAPI config
    /// </summary>
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            // Use camel case for JSON data.
            config.Formatters.JsonFormatter.SerializerSettings.ContractResolver = new CamelCasePropertyNamesContractResolver();

            // Elmah Logger
            config.Services.Add(typeof(IExceptionLogger), new ElmahExceptionLogger());


            // Web API routes
            config.MapHttpAttributeRoutes();

            // Matches api/{controller} and api/{controller}/{id}, e.g. api/orders/5 selects a
            // controller named Orders with id 5; attribute routes mapped earlier are tried first.
            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );
        }
    }
}
