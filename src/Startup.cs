/*
 * Builds the OWIN pipeline: OAuth token issuing and bearer-token validation are registered first,
 * then Web API formatters and routes, CORS allowing any origin, and Web API itself, so each
 * request passes through them in that order.
 */
using ACS.Radix;
using ACS.Radix.Helper;
using Microsoft.Owin;
using Microsoft.Owin.Cors;
using Microsoft.Owin.Security.OAuth;
using Owin;
using System;
using System.Configuration;
using System.Web.Http;
using WebTicketing.API.Providers;

namespace WebTicketing.API
{
    public class Startup
    {
        public void Configuration(IAppBuilder app)
        {
            HttpConfiguration config = new HttpConfiguration();
            ConfigureOAuth(app);
            WebApiConfig.Register(config);
            app.UseCors(CorsOptions.AllowAll);
            app.UseWebApi(config);

        
        }

        public void ConfigureOAuth(IAppBuilder app)
        {
            // Token lifetime is a day count read from configuration with double.Parse, so 0.5
            // gives twelve hours and a non-numeric value throws at startup.
            OAuthAuthorizationServerOptions oAuthServerOptions = new OAuthAuthorizationServerOptions()
            {
                AllowInsecureHttp = false,
                TokenEndpointPath = new PathString("/token"),
                AccessTokenExpireTimeSpan = TimeSpan.FromDays(double.Parse(global::WebTicketing.API.Configuration.AcsSettings.Settings.WebTicketingConfig.ExpirationTokenInDays)),
                Provider = new SimpleAuthorizationServerProvider()
            };
            app.UseOAuthAuthorizationServer(oAuthServerOptions);
            app.UseOAuthBearerAuthentication(new OAuthBearerAuthenticationOptions());
        }
    }
}
