// Stand-in for Microsoft.Owin.Cors, Microsoft.Owin.Security.OAuth and
// Microsoft.AspNet.WebApi.Owin, which are not served: CORS, the token endpoint of the password
// grant, bearer authentication and the hand-over to Web API, as app.Use... extensions.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net.Http;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Routing;
using Microsoft.Owin;
using Microsoft.Owin.Cors;
using Microsoft.Owin.Security.OAuth;
using Newtonsoft.Json;

namespace Microsoft.Owin.Cors
{
    public class CorsOptions
    {
        public static readonly CorsOptions AllowAll = new CorsOptions();
    }
}

namespace Microsoft.Owin.Security.OAuth
{
    public class OAuthAuthorizationServerOptions
    {
        public bool AllowInsecureHttp { get; set; }
        public PathString TokenEndpointPath { get; set; }
        public TimeSpan AccessTokenExpireTimeSpan { get; set; } = TimeSpan.FromMinutes(20);
        public OAuthAuthorizationServerProvider Provider { get; set; }
        public string AuthenticationType { get; set; } = "Bearer";
    }

    public class OAuthBearerAuthenticationOptions
    {
    }

    public class OAuthAuthorizationServerProvider
    {
        public virtual Task ValidateClientAuthentication(OAuthValidateClientAuthenticationContext context) => Task.FromResult(0);

        public virtual Task GrantResourceOwnerCredentials(OAuthGrantResourceOwnerCredentialsContext context) => Task.FromResult(0);
    }

    public class OAuthValidateClientAuthenticationContext
    {
        public OAuthValidateClientAuthenticationContext(IOwinContext context)
        {
            OwinContext = context;
        }

        public IOwinContext OwinContext { get; }
        public bool IsValidated { get; private set; }

        public bool Validated() => IsValidated = true;
    }

    public class OAuthGrantResourceOwnerCredentialsContext
    {
        public OAuthGrantResourceOwnerCredentialsContext(IOwinContext context, OAuthAuthorizationServerOptions options, string userName, string password)
        {
            OwinContext = context;
            Options = options;
            UserName = userName;
            Password = password;
        }

        public IOwinContext OwinContext { get; }
        public OAuthAuthorizationServerOptions Options { get; }
        public string UserName { get; }
        public string Password { get; }
        public ClaimsIdentity Identity { get; private set; }
        public string Error { get; private set; }
        public string ErrorDescription { get; private set; }

        public bool Validated(ClaimsIdentity identity)
        {
            Identity = identity;
            return true;
        }

        public void SetError(string error, string errorDescription)
        {
            Error = error;
            ErrorDescription = errorDescription;
        }
    }

    /// <summary>The issued tokens, random strings kept in memory with their identity and expiry.</summary>
    internal static class TokenStore
    {
        /// <summary>
        /// Tokens here are random keys held only in this process's memory, so they are lost when
        /// the app domain ends and no other server can read them, whereas
        /// Microsoft.Owin.Security.OAuth issues self-contained protected tickets.
        /// </summary>
        internal static readonly ConcurrentDictionary<string, Tuple<ClaimsIdentity, DateTime>> Tokens = new ConcurrentDictionary<string, Tuple<ClaimsIdentity, DateTime>>();

        internal static string Issue(ClaimsIdentity identity, TimeSpan lifetime)
        {
            byte[] bytes = new byte[32];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(bytes);
            }
            string token = Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            Tokens[token] = Tuple.Create(identity, DateTime.UtcNow + lifetime);
            return token;
        }

        internal static ClaimsIdentity Find(string token) =>
            token != null && Tokens.TryGetValue(token, out var entry) && entry.Item2 > DateTime.UtcNow ? entry.Item1 : null;
    }
}

namespace Owin
{
    public static class AppBuilderExtensions
    {
        /// <summary>
        /// This stub ignores the options and, for any request with an Origin header, echoes that
        /// origin with credentials allowed and grants whatever method and headers a preflight asks
        /// for, whereas Microsoft.Owin.Cors checks each request against the policy that the options
        /// supply.
        /// </summary>
        public static IAppBuilder UseCors(this IAppBuilder app, CorsOptions options) => app.Use(async (context, next) =>
        {
            string origin = context.Request.Headers["Origin"];
            if (origin == null)
            {
                await next();
                return;
            }
            context.Response.Headers["Access-Control-Allow-Origin"] = new[] { origin };
            context.Response.Headers["Access-Control-Allow-Credentials"] = new[] { "true" };
            string method = context.Request.Headers["Access-Control-Request-Method"];
            if (context.Request.Method == "OPTIONS" && method != null)
            {
                context.Response.Headers["Access-Control-Allow-Methods"] = new[] { method };
                string headers = context.Request.Headers["Access-Control-Request-Headers"];
                if (headers != null)
                {
                    context.Response.Headers["Access-Control-Allow-Headers"] = new[] { headers };
                }
                context.Response.Answer(200, "text/plain", "");
                return;
            }
            await next();
        });

        public static IAppBuilder UseOAuthAuthorizationServer(this IAppBuilder app, OAuthAuthorizationServerOptions options) => app.Use(async (context, next) =>
        {
            if (!string.Equals(context.Request.Path, options.TokenEndpointPath.Value, StringComparison.OrdinalIgnoreCase) || context.Request.Method != "POST")
            {
                await next();
                return;
            }
            // With AllowInsecureHttp false, Katana's token endpoint hands a plain-HTTP request on
            // to the next middleware, while this stub answers it with a 400 error.
            if (!options.AllowInsecureHttp && !context.Request.IsSecure)
            {
                TokenError(context, "invalid_request", "The token endpoint answers only over HTTPS.");
                return;
            }
            var form = context.Request.Form;
            // Only the password grant is served here, whereas the real server also handles the
            // authorization code, refresh token and client credentials grants, and custom grants
            // through its provider.
            if (form["grant_type"] != "password")
            {
                TokenError(context, "unsupported_grant_type", null);
                return;
            }
            var client = new OAuthValidateClientAuthenticationContext(context);
            await options.Provider.ValidateClientAuthentication(client);
            if (!client.IsValidated)
            {
                TokenError(context, "invalid_client", null);
                return;
            }
            var grant = new OAuthGrantResourceOwnerCredentialsContext(context, options, form["username"], form["password"]);
            await options.Provider.GrantResourceOwnerCredentials(grant);
            if (grant.Error != null || grant.Identity == null)
            {
                TokenError(context, grant.Error ?? "invalid_grant", grant.ErrorDescription);
                return;
            }
            string token = TokenStore.Issue(grant.Identity, options.AccessTokenExpireTimeSpan);
            context.Response.Answer(200, "application/json;charset=UTF-8", JsonConvert.SerializeObject(new
            {
                access_token = token,
                token_type = "bearer",
                expires_in = (long)options.AccessTokenExpireTimeSpan.TotalSeconds
            }));
        });

        public static IAppBuilder UseOAuthBearerAuthentication(this IAppBuilder app, OAuthBearerAuthenticationOptions options) => app.Use((context, next) =>
        {
            string authorization = context.Request.Headers["Authorization"];
            if (authorization != null && authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            {
                ClaimsIdentity identity = TokenStore.Find(authorization.Substring(7).Trim());
                if (identity != null)
                {
                    context.User = new ClaimsPrincipal(identity);
                }
            }
            return next();
        });

        public static IAppBuilder UseWebApi(this IAppBuilder app, HttpConfiguration config)
        {
            var server = new HttpServer(config);
            var invoker = new HttpMessageInvoker(server);
            config.EnsureInitialized();
            return app.Use(async (context, next) =>
            {
                var request = new HttpRequestMessage(new HttpMethod(context.Request.Method), context.Request.Uri);
                if (config.Routes.GetRouteData(request) == null)
                {
                    request.Dispose();
                    await next();
                    return;
                }
                request.Content = new StreamContent(context.Request.Body);
                foreach (string name in context.Request.Headers.AllKeys)
                {
                    string[] values = context.Request.Headers.GetValues(name);
                    if (!request.Headers.TryAddWithoutValidation(name, values))
                    {
                        request.Content.Headers.TryAddWithoutValidation(name, values);
                    }
                }
                // As on the SystemWeb host, the ASP.NET context is at hand (a posted file, say).
                request.Properties["MS_HttpContext"] = ((OwinContext)context).HttpContext;
                var principal = context.User ?? new ClaimsPrincipal(new ClaimsIdentity());
                Thread.CurrentPrincipal = principal;
                // VirtualPathRoot is fixed at "/" and IsLocal follows the host named in the URL,
                // whereas the OWIN host takes both from the server's request.
                request.SetRequestContext(new HttpRequestContext
                {
                    Principal = principal,
                    Configuration = config,
                    VirtualPathRoot = "/",
                    Url = new UrlHelper(request),
                    IsLocal = context.Request.Uri.IsLoopback
                });
                using (HttpResponseMessage response = await invoker.SendAsync(request, CancellationToken.None))
                {
                    context.Response.StatusCode = (int)response.StatusCode;
                    context.Response.ReasonPhrase = response.ReasonPhrase;
                    var headers = response.Headers.Concat(response.Content?.Headers ?? Enumerable.Empty<System.Collections.Generic.KeyValuePair<string, System.Collections.Generic.IEnumerable<string>>>());
                    foreach (var header in headers)
                    {
                        context.Response.Headers[header.Key] = header.Value.ToArray();
                    }
                    if (response.Content != null)
                    {
                        await response.Content.CopyToAsync(context.Response.Body);
                    }
                    context.Response.Answered = true;
                }
            });
        }

        /// <summary>
        /// A missing description is sent as error_description null, whereas Katana leaves that
        /// member out.
        /// </summary>
        private static void TokenError(IOwinContext context, string error, string description) =>
            context.Response.Answer(400, "application/json;charset=UTF-8", JsonConvert.SerializeObject(new { error, error_description = description }));
    }
}
