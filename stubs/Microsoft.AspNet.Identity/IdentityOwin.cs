// Stand-in for Microsoft.AspNet.Identity.Owin: one instance of a type per request, created by a factory
// and disposed after the request, and the external sign-in cookie. Written from the callers in IxvaLia.
using System;
using System.Threading.Tasks;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin;
using Microsoft.Owin.Security.Cookies;

namespace Microsoft.AspNet.Identity.Owin
{
	public static class OwinContextExtensions
	{
		internal static string Key<T>() { return "AspNet.Identity.Owin:" + typeof(T).AssemblyQualifiedName; }

		public static TManager GetUserManager<TManager>(this IOwinContext context)
		{
			return context.Get<TManager>(Key<TManager>());
		}
	}

	class PerOwinContextMiddleware<T> : OwinMiddleware where T : IDisposable
	{
		readonly Func<IdentityFactoryOptions<T>, IOwinContext, T> create;
		readonly IdentityFactoryOptions<T> options;

		public PerOwinContextMiddleware(OwinMiddleware next, Func<IdentityFactoryOptions<T>, IOwinContext, T> create, IdentityFactoryOptions<T> options) : base(next)
		{
			this.create = create;
			this.options = options;
		}

		public override async Task Invoke(IOwinContext context)
		{
			using (var instance = create(options, context))
			{
				context.Set(OwinContextExtensions.Key<T>(), instance);
				await Next.Invoke(context);
			}
		}
	}
}

namespace Owin
{
	public static class IdentityAppBuilderExtensions
	{
		public static IAppBuilder CreatePerOwinContext<T>(this IAppBuilder app, Func<IdentityFactoryOptions<T>, IOwinContext, T> createCallback) where T : class, IDisposable
		{
			var options = new IdentityFactoryOptions<T> { DataProtectionProvider = app.GetDataProtectionProvider() };
			return app.Use(next => new PerOwinContextMiddleware<T>(next, createCallback, options));
		}

		public static void UseExternalSignInCookie(this IAppBuilder app, string externalAuthenticationType)
		{
			app.UseCookieAuthentication(new CookieAuthenticationOptions
			{
				AuthenticationType = externalAuthenticationType,
				ExpireTimeSpan = TimeSpan.FromMinutes(5)
			});
		}
	}
}
