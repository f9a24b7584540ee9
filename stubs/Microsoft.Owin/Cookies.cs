// Stand-in for Microsoft.Owin.Security.Cookies (Katana cookie authentication): an identity signed in with
// the cookie's authentication type goes out sealed in a cookie and comes back as that type's identity.
// Written from the callers in IxvaLia.
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Owin;
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.Cookies;
using Microsoft.Owin.Security.DataProtection;

namespace Microsoft.Owin.Security.Cookies
{
	public static class CookieAuthenticationDefaults
	{
		public const string AuthenticationType = "Cookies";
		public const string CookiePrefix = ".AspNet.";
	}

	public class CookieAuthenticationOptions
	{
		public string AuthenticationType { get; set; } = CookieAuthenticationDefaults.AuthenticationType;
		public string CookieName { get; set; }
		public TimeSpan ExpireTimeSpan { get; set; } = TimeSpan.FromDays(14);
	}

	class CookieAuthenticationMiddleware : OwinMiddleware
	{
		readonly CookieAuthenticationOptions options;
		readonly IDataProtector protector;
		readonly string cookieName;

		public CookieAuthenticationMiddleware(OwinMiddleware next, CookieAuthenticationOptions options, IDataProtector protector) : base(next)
		{
			this.options = options;
			this.protector = protector;
			cookieName = options.CookieName ?? CookieAuthenticationDefaults.CookiePrefix + options.AuthenticationType;
		}

		public override async Task Invoke(IOwinContext context)
		{
			var manager = (AuthenticationManager)context.Authentication;
			var cookie = (context.Request.Headers.GetValues("Cookie") ?? new string[0])
				.SelectMany(h => h.Split(';')).Select(c => c.Trim())
				.FirstOrDefault(c => c.StartsWith(cookieName + "=", StringComparison.Ordinal));
			if (cookie != null)
			{
				var ticket = AuthenticationTicket.Unprotect(protector, cookie.Substring(cookieName.Length + 1));
				if (ticket != null)
					manager.Authenticated[options.AuthenticationType] = ticket.Identity;
			}

			await Next.Invoke(context);

			var identity = manager.SignedIn.LastOrDefault(i => i.AuthenticationType == options.AuthenticationType);
			if (identity != null)
			{
				var ticket = new AuthenticationTicket(identity, null);
				ticket.Properties.ExpiresUtc = DateTimeOffset.UtcNow + options.ExpireTimeSpan;
				context.Response.Headers["Set-Cookie"] = new[] { cookieName + "=" + ticket.Protect(protector) + "; path=/; HttpOnly" };
			}
		}
	}
}

namespace Owin
{
	public static class CookieAuthenticationExtensions
	{
		public static IAppBuilder UseCookieAuthentication(this IAppBuilder app, CookieAuthenticationOptions options)
		{
			var protector = app.GetDataProtectionProvider().Create("Cookies", options.AuthenticationType);
			return app.Use(next => new CookieAuthenticationMiddleware(next, options, protector));
		}
	}
}
