// Stand-in for Owin (the IAppBuilder interface) and Microsoft.Owin's app builder: middleware are chained in
// the order they are added; the last one passes to a 404 end. Written from the callers in IxvaLia.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Owin;
using Microsoft.Owin.Security.DataProtection;

namespace Owin
{
	public interface IAppBuilder
	{
		IDictionary<string, object> Properties { get; }
		IAppBuilder Use(Func<OwinMiddleware, OwinMiddleware> middleware);
	}

	public static class AppBuilderUseExtensions
	{
		/// <summary>Adds middleware T, built with the next middleware and then args.</summary>
		public static IAppBuilder Use<T>(this IAppBuilder app, params object[] args) where T : OwinMiddleware
		{
			return app.Use(next => (OwinMiddleware)Activator.CreateInstance(typeof(T),
				System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic,
				null, new object[] { next }.Concat(args).ToArray(), null));
		}

		internal static IDataProtectionProvider GetDataProtectionProvider(this IAppBuilder app)
		{
			object provider;
			if (!app.Properties.TryGetValue("security.DataProtectionProvider", out provider))
				app.Properties["security.DataProtectionProvider"] = provider = new ProcessDataProtectionProvider();
			return (IDataProtectionProvider)provider;
		}
	}

	class AppBuilder : IAppBuilder
	{
		readonly List<Func<OwinMiddleware, OwinMiddleware>> middlewares = new List<Func<OwinMiddleware, OwinMiddleware>>();

		public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();

		public IAppBuilder Use(Func<OwinMiddleware, OwinMiddleware> middleware)
		{
			middlewares.Add(middleware);
			return this;
		}

		/// <summary>The first middleware of the chain.</summary>
		public OwinMiddleware Build()
		{
			OwinMiddleware next = new NotFoundMiddleware();
			for (int i = middlewares.Count - 1; i >= 0; i--)
				next = middlewares[i](next);
			return next;
		}
	}
}
