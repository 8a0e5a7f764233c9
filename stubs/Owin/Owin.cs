// Stand-in for Owin, Microsoft.Owin (with its SystemWeb host, CORS and OAuth parts) and
// Microsoft.AspNet.WebApi.Owin, which are not served: the pipeline that Startup builds, run for
// each ASP.NET request by the HTTP module OwinHttpModule (registered in Web.config).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Security.Claims;
using System.Threading.Tasks;
using System.Web;
using Microsoft.Owin;

namespace Owin
{
    public interface IAppBuilder
    {
        IAppBuilder Use(Func<IOwinContext, Func<Task>, Task> middleware);
    }
}

namespace Microsoft.Owin
{
    public struct PathString
    {
        public PathString(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }

    public interface IOwinContext
    {
        OwinRequest Request { get; }
        OwinResponse Response { get; }
        ClaimsPrincipal User { get; set; }
    }

    public class OwinContext : IOwinContext
    {
        public OwinContext(HttpContextBase http)
        {
            HttpContext = http;
            Request = new OwinRequest(http.Request);
            Response = new OwinResponse();
        }

        public HttpContextBase HttpContext { get; }
        public OwinRequest Request { get; }
        public OwinResponse Response { get; }
        /// <summary>
        /// This user starts null rather than as ASP.NET's HttpContext.User, as it would on the
        /// SystemWeb host, and it is never copied back, so only the bearer middleware sets a user.
        /// </summary>
        public ClaimsPrincipal User { get; set; }
    }

    public class OwinRequest
    {
        private readonly HttpRequestBase _request;

        public OwinRequest(HttpRequestBase request)
        {
            _request = request;
        }

        public string Method => _request.HttpMethod;
        public string Path => _request.Path;
        public Uri Uri => _request.Url;
        public bool IsSecure => _request.IsSecureConnection;
        public NameValueCollection Headers => _request.Headers;
        public NameValueCollection Form => _request.Form;
        public Stream Body => _request.InputStream;
    }

    public class OwinResponse
    {
        public int StatusCode { get; set; } = 200;
        public string ReasonPhrase { get; set; }
        public IDictionary<string, string[]> Headers { get; } = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
        public MemoryStream Body { get; } = new MemoryStream();

        /// <summary>Set by the middleware that answers the request; otherwise it goes on to ASP.NET.</summary>
        public bool Answered { get; set; }

        public void Answer(int statusCode, string contentType, string text)
        {
            StatusCode = statusCode;
            Headers["Content-Type"] = new[] { contentType };
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(text);
            Body.Write(bytes, 0, bytes.Length);
            Answered = true;
        }
    }
}

namespace Microsoft.Owin.Host.SystemWeb
{
    using System.Configuration;
    using System.Linq;
    using global::Owin;

    public class OwinHttpModule : IHttpModule
    {
        private static readonly object _lock = new object();
        private static Func<IOwinContext, Task> _pipeline;

        public void Init(HttpApplication application)
        {
            // Middleware runs here at PostAuthenticateRequest, whereas Katana's SystemWeb host
            // runs it at PreHandlerExecute unless stage markers say otherwise.
            application.PostAuthenticateRequest += (sender, e) => Run(((HttpApplication)sender).Context);
        }

        public void Dispose()
        {
        }

        private static void Run(HttpContext http)
        {
            var context = new OwinContext(new HttpContextWrapper(http));
            // The pipeline runs off the request thread, so no await waits for ASP.NET's context.
            Task.Run(() => Pipeline()(context)).GetAwaiter().GetResult();

            var response = context.Response;
            foreach (var header in response.Headers.Where(h => !string.Equals(h.Key, "Content-Length", StringComparison.OrdinalIgnoreCase)))
            {
                if (string.Equals(header.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
                {
                    http.Response.ContentType = header.Value[0];
                }
                else
                {
                    Array.ForEach(header.Value, value => http.Response.AppendHeader(header.Key, value));
                }
            }
            if (response.Answered)
            {
                http.Response.StatusCode = response.StatusCode;
                if (response.ReasonPhrase != null)
                {
                    http.Response.StatusDescription = response.ReasonPhrase;
                }
                if (response.Body.Length > 0)
                {
                    response.Body.WriteTo(http.Response.OutputStream);
                }
                http.ApplicationInstance.CompleteRequest();
            }
        }

        /// <summary>Built once, by the Configuration method of the class that owin:appStartup names.</summary>
        private static Func<IOwinContext, Task> Pipeline()
        {
            lock (_lock)
            {
                if (_pipeline == null)
                {
                    var builder = new AppBuilder();
                    // Only this setting, which must name the full type, is read, whereas Katana
                    // can also find the class through OwinStartupAttribute or a class named
                    // Startup; here, a missing setting fails on the first request.
                    string name = ConfigurationManager.AppSettings["owin:appStartup"];
                    Type startup = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).First(t => t != null);
                    startup.GetMethod("Configuration").Invoke(Activator.CreateInstance(startup), new object[] { builder });
                    _pipeline = builder.Build();
                }
                return _pipeline;
            }
        }

        private class AppBuilder : IAppBuilder
        {
            private readonly List<Func<IOwinContext, Func<Task>, Task>> _middlewares = new List<Func<IOwinContext, Func<Task>, Task>>();

            public IAppBuilder Use(Func<IOwinContext, Func<Task>, Task> middleware)
            {
                _middlewares.Add(middleware);
                return this;
            }

            public Func<IOwinContext, Task> Build()
            {
                Func<IOwinContext, Task> next = context => Task.FromResult(0);
                for (int i = _middlewares.Count - 1; i >= 0; i--)
                {
                    var middleware = _middlewares[i];
                    var following = next;
                    next = context => middleware(context, () => following(context));
                }
                return next;
            }
        }
    }
}
