/*
 * Handles a request by flushing the response as it stands, writing no body; IsReusable lets one
 * instance serve many requests.
 */
using System;
using System.Linq;
using System.Web;

namespace WebTicketing.API.Handlers
{
  public class CorsHandler : IHttpHandler
  {
    public bool IsReusable => true;

    public void ProcessRequest(HttpContext context)
    {
      var hasHeader = context.Response.Headers.AllKeys.Contains("Access-Control-Allow-Origin");
      context.Response.Flush();
    }
  }
}
