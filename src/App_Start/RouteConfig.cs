/*
 * Tells routing to skip .axd handler requests and every path under configuration/, leaving them to
 * the normal pipeline.
 */
using System.Web;
using System.Web.Http;
using System.Web.Routing;

namespace WebTicketing.API.App_Start
{
    public class RouteConfig
    {
        public static void RegisterRoutes(RouteCollection routes)
        {
            routes.Ignore("{resource}.axd/{*pathInfo}");
            routes.Ignore("configuration/{*pathInfo}");
        }
    }
}
