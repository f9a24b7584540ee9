/*
 * Issues OAuth bearer tokens by logging the caller in to a remote application server rather than
 * checking a local user store. GrantResourceOwnerCredentials reads the posted form, rejects any
 * server other than the configured one, and normalises the language, keep-alive and session
 * fields. It then calls ApplicationUserManager.GetAppUser and, on success, builds a bearer
 * identity carrying the session, server and localization claims, and also signs in a cookie
 * identity. A failure is reported through SetError plus an X-Challenge header and ends the grant
 * without a ticket. TokenEndpoint copies the properties made by CreateProperties into the token
 * response.
 */
using System;
using System.Collections.Generic;
using System.Security.Claims;
using System.Threading.Tasks;
using System.Web.Http;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.Cookies;
using Microsoft.Owin.Security.OAuth;
using System.Configuration;

namespace IxvaLia
{
    /// <summary>
    /// Provider of authorization
    /// </summary>
    public class ApplicationOAuthProvider : OAuthAuthorizationServerProvider
    {
        /// <summary>
        /// Client id whose redirect URI ValidateClientRedirectUri accepts; the constructor sets it
        /// once and never lets it be null.
        /// </summary>
        private readonly string _publicClientId;

        public ApplicationOAuthProvider(string publicClientId)
        {
            if (publicClientId == null)
            {
                throw new ArgumentNullException("publicClientId");
            }

            _publicClientId = publicClientId;
        }

        public override async Task GrantResourceOwnerCredentials(OAuthGrantResourceOwnerCredentialsContext context)
        {
            var userManager = context.OwinContext.GetUserManager<ApplicationUserManager>();

            string _userName = context.UserName;
            string _userPassword = context.Password;

            Logger.LogInfo("context.UserName: {0}", _userName);

            var formData = await context.Request.ReadFormAsync();

            // A blank field falls back to the configured address, so the server claim added later
            // always holds that configured value.
            string serverIP = formData["server"];
            if (string.IsNullOrWhiteSpace(serverIP))
                serverIP = GlobalSettings.ServerAddress;
            else if (serverIP != GlobalSettings.ServerAddress)
            {
                // Only the application server of this REST server's settings (SERVERIP:SERVERPORT) is logged in to.
                context.SetError("Login Error", "Invalid Server");
                // The status code and message go into a custom header as well as into the error
                // set on the context, then the grant ends with no ticket.
                context.Response.Headers.Add("X-Challenge", new[] { 400.ToString(), "Invalid Server" });
                return;
            }

            string localization = formData["localization"];
            if (string.IsNullOrWhiteSpace(localization))
                localization = ConfigurationManager.AppSettings["defaultLocalization"];

            bool keepAlive = false;
            // TryParse leaves keepAlive false for a missing or unreadable value such as "yes";
            // only true or false, in any case, are read.
            bool.TryParse(formData["keep_alive"], out keepAlive);

            bool useSSL = GlobalSettings.UseSSL;

            // Only an exact, case-sensitive match of app_id marks the caller as the web
            // application.
            bool isWebApp = !string.IsNullOrWhiteSpace(formData["app_id"]) && formData["app_id"] == "obbenix-web";

            string sessionID = formData["sessionID"];

            // A session id that is not a valid GUID is blanked, so GetAppUser creates a fresh
            // session; for example "abc" becomes empty.
            if (!string.IsNullOrEmpty(sessionID))
            {
                Guid sesGuidCheck = Guid.Empty;

                if (!Guid.TryParse(sessionID, out sesGuidCheck))
                    sessionID = string.Empty;
            }

            ApplicationUser user;
            try
            {
                user = await userManager.GetAppUser(serverIP, _userName, _userPassword, useSSL, 
                    isWebApp, localization, sessionID, keepAlive);
            }
            catch (Exception ex)
            {
                // GetBaseException reduces a chain of inner exceptions to the innermost one, whose
                // message is what the client sees.
                ex = ex.GetBaseException();

                string excMessage = ex.Message;

                Logger.LogException("GrantResourceOwnerCredentials userManager.GetAppUser", ex);

                // For an HttpResponseException, such as the FenvaVikAPIException thrown by
                // GetAppUser when Connect fails, the reason phrase carries the server's message.
                if (ex is HttpResponseException)
                    excMessage = (ex as HttpResponseException).Response.ReasonPhrase;

                context.SetError("Login Error", excMessage);

                context.Response.Headers.Add("X-Challenge", new[] { 400.ToString(), excMessage });
                return;
            }

            // Two identities are made: the bearer one goes into the token ticket with the extra
            // claims below, and the cookie one is signed in on its own without them.
            ClaimsIdentity oAuthIdentity = await user.GenerateUserIdentityAsync(userManager,
               "Bearer");

            ClaimsIdentity cookiesIdentity = await user.GenerateUserIdentityAsync(userManager,
                CookieAuthenticationDefaults.AuthenticationType);

            oAuthIdentity.AddClaims(new[] {
                new Claim("Obbenix.Claims.SessionID", user.SessionID.ToString()),
                new Claim("Obbenix.Claims.ServerIP", serverIP),
                new Claim("Obbenix.Claims.LocalizationCode", localization)
            });

            // The properties hold only the user name, which TokenEndpoint later echoes in the
            // token response.
            AuthenticationProperties properties = CreateProperties(context.UserName);

            AuthenticationTicket ticket = new AuthenticationTicket(oAuthIdentity, properties);
            context.Validated(ticket);
            context.Request.Context.Authentication.SignIn(cookiesIdentity);
        }

        public override Task TokenEndpoint(OAuthTokenEndpointContext context)
        {
            // Each ticket property, here just userName, is added to the JSON token response next
            // to the access token.
            foreach (var property in context.Properties.Dictionary)
            {
                context.AdditionalResponseParameters.Add(property.Key, property.Value);
            }

            return Task.FromResult<object>(null);
        }

        public override Task ValidateClientAuthentication(OAuthValidateClientAuthenticationContext context)
        {
            // Only requests that name no client id are validated; a request with any client id is
            // left unvalidated here.
            if (context.ClientId == null)
            {
                context.Validated();
            }

            return Task.FromResult<object>(null);
        }

        public override Task ValidateClientRedirectUri(OAuthValidateClientRedirectUriContext context)
        {
            if (context.ClientId == _publicClientId)
            {
                // The only accepted redirect is the root of the host and port that received the
                // request; any path other than "/" fails the comparison.
                Uri expectedRootUri = new Uri(context.Request.Uri, "/");

                if (expectedRootUri.AbsoluteUri == context.RedirectUri)
                {
                    context.Validated();
                }
            }

            return Task.FromResult<object>(null);
        }

        public static AuthenticationProperties CreateProperties(string userName)
        {
            IDictionary<string, string> data = new Dictionary<string, string>
            {
                { "userName", userName }
            };
            return new AuthenticationProperties(data);
        }

        /// <summary>
        /// Delegates to the base behaviour unchanged.
        /// </summary>
        public override Task ValidateAuthorizeRequest(OAuthValidateAuthorizeRequestContext context)
        {
            return base.ValidateAuthorizeRequest(context);
        }
    }

}
