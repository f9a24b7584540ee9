// Stand-in for Microsoft.Owin.Security.OAuth (Katana's OAuth 2.0 authorization server and bearer tokens):
// the password grant at the token endpoint issues sealed bearer tokens; the bearer middleware reads them
// back from the Authorization header of later requests. Written from the callers in IxvaLia.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.Owin;
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.DataProtection;
using Microsoft.Owin.Security.OAuth;
using Newtonsoft.Json;

namespace Microsoft.Owin.Security.OAuth
{
	public static class OAuthDefaults
	{
		public const string AuthenticationType = "Bearer";
	}

	public class OAuthAuthorizationServerOptions
	{
		public PathString TokenEndpointPath { get; set; }
		public PathString AuthorizeEndpointPath { get; set; }
		public OAuthAuthorizationServerProvider Provider { get; set; }
		public TimeSpan AccessTokenExpireTimeSpan { get; set; } = TimeSpan.FromMinutes(20);
		public bool AllowInsecureHttp { get; set; }
	}

	public abstract class BaseOAuthContext
	{
		protected BaseOAuthContext(IOwinContext context)
		{
			OwinContext = context;
		}

		public IOwinContext OwinContext { get; }
		public IOwinRequest Request { get { return OwinContext.Request; } }
		public IOwinResponse Response { get { return OwinContext.Response; } }
		public bool IsValidated { get; private set; }
		public string Error { get; private set; }
		public string ErrorDescription { get; private set; }

		public bool Validated()
		{
			IsValidated = true;
			Error = null;
			return true;
		}

		public void SetError(string error, string errorDescription = null)
		{
			IsValidated = false;
			Error = error;
			ErrorDescription = errorDescription;
		}
	}

	public class OAuthValidateClientAuthenticationContext : BaseOAuthContext
	{
		public OAuthValidateClientAuthenticationContext(IOwinContext context, string clientId) : base(context)
		{
			ClientId = clientId;
		}

		public string ClientId { get; }
	}

	public class OAuthValidateClientRedirectUriContext : BaseOAuthContext
	{
		public OAuthValidateClientRedirectUriContext(IOwinContext context, string clientId, string redirectUri) : base(context)
		{
			ClientId = clientId;
			RedirectUri = redirectUri;
		}

		public string ClientId { get; }
		public string RedirectUri { get; }
	}

	public class OAuthValidateAuthorizeRequestContext : BaseOAuthContext
	{
		public OAuthValidateAuthorizeRequestContext(IOwinContext context, string clientId) : base(context)
		{
			ClientId = clientId;
		}

		public string ClientId { get; }
	}

	public class OAuthGrantResourceOwnerCredentialsContext : BaseOAuthContext
	{
		public OAuthGrantResourceOwnerCredentialsContext(IOwinContext context, string clientId, string userName, string password) : base(context)
		{
			ClientId = clientId;
			UserName = userName;
			Password = password;
		}

		public string ClientId { get; }
		public string UserName { get; }
		public string Password { get; }
		public AuthenticationTicket Ticket { get; private set; }

		public bool Validated(AuthenticationTicket ticket)
		{
			Ticket = ticket;
			return Validated();
		}
	}

	public class OAuthTokenEndpointContext : BaseOAuthContext
	{
		public OAuthTokenEndpointContext(IOwinContext context, AuthenticationTicket ticket) : base(context)
		{
			Identity = ticket.Identity;
			Properties = ticket.Properties;
		}

		public ClaimsIdentity Identity { get; }
		public AuthenticationProperties Properties { get; }
		public IDictionary<string, object> AdditionalResponseParameters { get; } = new Dictionary<string, object>(StringComparer.Ordinal);
	}

	/// <summary>Every step leaves the request unvalidated unless overridden; a valid redirect URI is enough for an authorize request.</summary>
	public class OAuthAuthorizationServerProvider
	{
		public virtual Task ValidateClientAuthentication(OAuthValidateClientAuthenticationContext context) { return Task.FromResult(0); }
		public virtual Task ValidateClientRedirectUri(OAuthValidateClientRedirectUriContext context) { return Task.FromResult(0); }
		public virtual Task GrantResourceOwnerCredentials(OAuthGrantResourceOwnerCredentialsContext context)
		{
			context.SetError("unsupported_grant_type");
			return Task.FromResult(0);
		}
		public virtual Task TokenEndpoint(OAuthTokenEndpointContext context) { return Task.FromResult(0); }

		public virtual Task ValidateAuthorizeRequest(OAuthValidateAuthorizeRequestContext context)
		{
			context.Validated();
			return Task.FromResult(0);
		}
	}

	/// <summary>Token endpoint (password grant) and authorize endpoint checks.</summary>
	class OAuthAuthorizationServerMiddleware : OwinMiddleware
	{
		readonly OAuthAuthorizationServerOptions options;
		readonly IDataProtector protector;

		public OAuthAuthorizationServerMiddleware(OwinMiddleware next, OAuthAuthorizationServerOptions options, IDataProtector protector) : base(next)
		{
			this.options = options;
			this.protector = protector;
		}

		public override async Task Invoke(IOwinContext context)
		{
			bool secure = options.AllowInsecureHttp || context.Request.Scheme == Uri.UriSchemeHttps;
			if (secure && context.Request.Method == "POST" && context.Request.Path.Equals(options.TokenEndpointPath))
				await Token(context);
			else if (secure && options.AuthorizeEndpointPath.HasValue && context.Request.Path.Equals(options.AuthorizeEndpointPath) && !await Authorize(context))
				return;
			else
				await Next.Invoke(context);
		}

		async Task Token(IOwinContext context)
		{
			var form = await context.Request.ReadFormAsync();
			var client = new OAuthValidateClientAuthenticationContext(context, form["client_id"]);
			await options.Provider.ValidateClientAuthentication(client);
			if (!client.IsValidated)
			{
				await Error(context, client.Error ?? "invalid_client", client.ErrorDescription);
				return;
			}
			if (form["grant_type"] != "password")
			{
				await Error(context, "unsupported_grant_type", null);
				return;
			}
			var grant = new OAuthGrantResourceOwnerCredentialsContext(context, client.ClientId, form["username"], form["password"]);
			await options.Provider.GrantResourceOwnerCredentials(grant);
			if (!grant.IsValidated || grant.Ticket == null)
			{
				await Error(context, grant.Error ?? "invalid_grant", grant.ErrorDescription);
				return;
			}
			var ticket = grant.Ticket;
			ticket.Properties.IssuedUtc = DateTimeOffset.UtcNow;
			ticket.Properties.ExpiresUtc = ticket.Properties.IssuedUtc + options.AccessTokenExpireTimeSpan;
			var endpoint = new OAuthTokenEndpointContext(context, ticket);
			await options.Provider.TokenEndpoint(endpoint);

			var answer = new Dictionary<string, object>
			{
				{ "access_token", ticket.Protect(protector) },
				{ "token_type", "bearer" },
				{ "expires_in", (long)options.AccessTokenExpireTimeSpan.TotalSeconds }
			};
			foreach (var p in endpoint.AdditionalResponseParameters)
				answer[p.Key] = p.Value;
			await Json(context, 200, answer);
		}

		/// <summary>False when the request was answered with an error.</summary>
		async Task<bool> Authorize(IOwinContext context)
		{
			var query = System.Web.HttpUtility.ParseQueryString(context.Request.Uri.Query);
			var redirect = new OAuthValidateClientRedirectUriContext(context, query["client_id"], query["redirect_uri"]);
			await options.Provider.ValidateClientRedirectUri(redirect);
			if (!redirect.IsValidated)
			{
				await Error(context, redirect.Error ?? "invalid_request", redirect.ErrorDescription);
				return false;
			}
			var request = new OAuthValidateAuthorizeRequestContext(context, redirect.ClientId);
			await options.Provider.ValidateAuthorizeRequest(request);
			if (!request.IsValidated)
			{
				await Error(context, request.Error ?? "invalid_request", request.ErrorDescription);
				return false;
			}
			await Next.Invoke(context);
			return true;
		}

		static Task Error(IOwinContext context, string error, string description)
		{
			var answer = new Dictionary<string, object> { { "error", error } };
			if (description != null)
				answer["error_description"] = description;
			return Json(context, 400, answer);
		}

		static Task Json(IOwinContext context, int status, object answer)
		{
			context.Response.StatusCode = status;
			context.Response.ContentType = "application/json;charset=UTF-8";
			context.Response.Headers["Cache-Control"] = new[] { "no-cache" };
			return context.Response.WriteAsync(JsonConvert.SerializeObject(answer));
		}
	}

	/// <summary>Reads "Authorization: Bearer TOKEN" into an identity of the ticket's type.</summary>
	class OAuthBearerAuthenticationMiddleware : OwinMiddleware
	{
		readonly IDataProtector protector;

		public OAuthBearerAuthenticationMiddleware(OwinMiddleware next, IDataProtector protector) : base(next)
		{
			this.protector = protector;
		}

		public override Task Invoke(IOwinContext context)
		{
			var header = context.Request.Headers.GetValues("Authorization")?.FirstOrDefault();
			if (header != null && header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
			{
				var ticket = AuthenticationTicket.Unprotect(protector, header.Substring(7).Trim());
				if (ticket != null)
				{
					((AuthenticationManager)context.Authentication).Authenticated[OAuthDefaults.AuthenticationType] = ticket.Identity;
					context.Request.User = new ClaimsPrincipal(ticket.Identity);
				}
			}
			return Next.Invoke(context);
		}
	}
}

namespace Owin
{
	public static class OAuthAuthorizationServerExtensions
	{
		/// <summary>The authorization server and the bearer token reader share one protector.</summary>
		public static IAppBuilder UseOAuthBearerTokens(this IAppBuilder app, OAuthAuthorizationServerOptions options)
		{
			var protector = app.GetDataProtectionProvider().Create("OAuth", "Access_Token");
			app.Use(next => new OAuthAuthorizationServerMiddleware(next, options, protector));
			return app.Use(next => new OAuthBearerAuthenticationMiddleware(next, protector));
		}
	}
}
