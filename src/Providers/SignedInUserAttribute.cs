using System;
using System.Net;
using System.Net.Http;
using System.Security.Principal;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;

namespace WebTicketing.API.Providers
{
    /// <summary>
    /// Refuses (403) an action whose userName argument names another user than the signed-in one.
    /// </summary>
    public class SignedInUserAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            object userName;
            if (actionContext.ActionArguments.TryGetValue("userName", out userName) && !IsSignedInUser(actionContext.RequestContext.Principal, userName as string))
            {
                actionContext.Response = actionContext.Request.CreateResponse(HttpStatusCode.Forbidden);
            }
        }

        /// <summary>Whether the name is the signed-in user's, compared as WebTicketLib.GetUser compares it.</summary>
        public static bool IsSignedInUser(IPrincipal user, string userName) =>
            string.Equals(userName?.Trim(), user.Identity.Name?.Trim(), StringComparison.OrdinalIgnoreCase);
    }
}
