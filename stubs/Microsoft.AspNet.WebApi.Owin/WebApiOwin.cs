// Stand-in for Microsoft.AspNet.WebApi.Owin (Web API's OWIN host): requests of the pipeline go to a Web API
// HttpServer built from the HttpConfiguration (Web API 5.2.9 does the routing); the host's user becomes the
// request's principal unless default host authentication is suppressed; HostAuthenticationFilter takes the
// identity of one OWIN authentication type. Written from the callers in IxvaLia.
using System;
using System.Linq;
using System.Net.Http;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using System.Web.Http.Hosting;
using System.Web.Http.Routing;
using Microsoft.Owin;

namespace System.Web.Http
{
	public static class OwinHttpConfigurationExtensions
	{
		/// <summary>Requests start anonymous; only authentication filters give them a principal.</summary>
		public static void SuppressDefaultHostAuthentication(this HttpConfiguration configuration)
		{
			configuration.MessageHandlers.Insert(0, new PassiveAuthenticationMessageHandler());
		}

		internal static IOwinContext GetOwinContext(this HttpRequestMessage request)
		{
			object context;
			return request.Properties.TryGetValue(OwinKey, out context) ? (IOwinContext)context : null;
		}

		internal const string OwinKey = "MS_OwinContext";
	}

	class PassiveAuthenticationMessageHandler : DelegatingHandler
	{
		protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
		{
			var anonymous = new ClaimsPrincipal(new ClaimsIdentity());
			request.GetRequestContext().Principal = anonymous;
			Thread.CurrentPrincipal = anonymous;
			return base.SendAsync(request, cancellationToken);
		}
	}

	public class HostAuthenticationFilter : IAuthenticationFilter
	{
		public HostAuthenticationFilter(string authenticationType)
		{
			AuthenticationType = authenticationType;
		}

		public string AuthenticationType { get; }

		public bool AllowMultiple { get { return true; } }

		public async Task AuthenticateAsync(HttpAuthenticationContext context, CancellationToken cancellationToken)
		{
			var owin = context.Request.GetOwinContext();
			var identity = owin == null ? null : await owin.Authentication.AuthenticateAsync(AuthenticationType);
			if (identity != null)
				context.Principal = new ClaimsPrincipal(identity);
		}

		/// <summary>A refused request names the scheme it wants.</summary>
		public Task ChallengeAsync(HttpAuthenticationChallengeContext context, CancellationToken cancellationToken)
		{
			context.Result = new ChallengeResult(context.Result, AuthenticationType);
			return Task.FromResult(0);
		}

		class ChallengeResult : IHttpActionResult
		{
			readonly IHttpActionResult inner;
			readonly string scheme;

			public ChallengeResult(IHttpActionResult inner, string scheme)
			{
				this.inner = inner;
				this.scheme = scheme;
			}

			public async Task<HttpResponseMessage> ExecuteAsync(CancellationToken cancellationToken)
			{
				var response = await inner.ExecuteAsync(cancellationToken);
				if (response.StatusCode == Net.HttpStatusCode.Unauthorized && !response.Headers.WwwAuthenticate.Any(h => h.Scheme == scheme))
					response.Headers.WwwAuthenticate.Add(new Net.Http.Headers.AuthenticationHeaderValue(scheme));
				return response;
			}
		}
	}
}

namespace Owin
{
	public static class WebApiAppBuilderExtensions
	{
		public static IAppBuilder UseWebApi(this IAppBuilder app, HttpConfiguration configuration)
		{
			var invoker = new HttpMessageInvoker(new HttpServer(configuration));
			return app.Use(next => new HttpMessageHandlerAdapter(next, invoker, configuration));
		}
	}

	/// <summary>Turns the OWIN request into an HttpRequestMessage and Web API's answer back into the OWIN response.</summary>
	class HttpMessageHandlerAdapter : OwinMiddleware
	{
		readonly HttpMessageInvoker invoker;
		readonly HttpConfiguration configuration;

		public HttpMessageHandlerAdapter(OwinMiddleware next, HttpMessageInvoker invoker, HttpConfiguration configuration) : base(next)
		{
			this.invoker = invoker;
			this.configuration = configuration;
		}

		public override async Task Invoke(IOwinContext context)
		{
			using (var request = new HttpRequestMessage(new HttpMethod(context.Request.Method), context.Request.Uri))
			{
				request.Content = new StreamContent(context.Request.Body);
				foreach (var h in context.Request.Headers)
					if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value))
						request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
				request.Properties[OwinHttpConfigurationExtensions.OwinKey] = context;
				request.SetRequestContext(new HttpRequestContext
				{
					Configuration = configuration,
					Principal = context.Request.User,
					IsLocal = context.Request.RemoteIpAddress == "127.0.0.1" || context.Request.RemoteIpAddress == "::1",
					VirtualPathRoot = "/",
					Url = new UrlHelper(request)
				});

				using (var response = await invoker.SendAsync(request, CancellationToken.None))
				{
					context.Response.StatusCode = (int)response.StatusCode;
					foreach (var h in response.Headers)
						context.Response.Headers[h.Key] = h.Value.ToArray();
					if (response.Content != null)
					{
						foreach (var h in response.Content.Headers)
							if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
								context.Response.ContentType = string.Join(", ", h.Value);
							else
								context.Response.Headers[h.Key] = h.Value.ToArray();
						await response.Content.CopyToAsync(context.Response.Body);
					}
				}
			}
		}
	}
}
