/*
 * Plugs into the OWIN OAuth server to issue tokens for the resource-owner password grant. Client
 * authentication is accepted unconditionally, and the user credentials are checked by
 * WebTicketLib.LoginMitarbeiter. On success, an identity with sub, role and name claims is
 * validated; on failure, the grant ends with invalid_grant and the login's exception message.
 */
using Microsoft.Owin.Security.OAuth;
using System.Security.Claims;
using System.Threading.Tasks;
using WebTicketing.API.Lib;

namespace WebTicketing.API.Providers
{
    public class SimpleAuthorizationServerProvider : OAuthAuthorizationServerProvider
    {
        public override async Task ValidateClientAuthentication(OAuthValidateClientAuthenticationContext context)
        {
            context.Validated();
        }

        public override async Task GrantResourceOwnerCredentials(OAuthGrantResourceOwnerCredentialsContext context)
        {

            context.OwinContext.Response.Headers.Add("Access-Control-Allow-Origin", new[] { "*" });

            // The user name is upper-cased only for the login check; the claims below keep the
            // spelling the client sent.
            var login = WebTicketLib.LoginMitarbeiter(context.UserName.ToUpper(), context.Password);

            if (login.ResultOK)
            {
                var identity = new ClaimsIdentity(context.Options.AuthenticationType);
                identity.AddClaim(new Claim("sub", context.UserName));
                identity.AddClaim(new Claim("role", "user"));
                identity.AddClaim(new Claim("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name", context.UserName));

                context.Validated(identity);

            }
            else
                context.SetError("invalid_grant", login.Exceptionmessage);
        }
    }
}
