// Stand-in for Microsoft.Owin.Hosting and Microsoft.Owin.Host.HttpListener (Katana self-host): WebApp.Start
// runs the startup class's Configuration(IAppBuilder) and serves the built pipeline on an HttpListener.
// Written from the callers in IxvaLia.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Owin.Hosting.Engine;
using Owin;

namespace Microsoft.Owin.Hosting
{
	public static class WebApp
	{
		/// <summary>Serves the application of TStartup at url until the result is disposed.</summary>
		public static IDisposable Start<TStartup>(string url)
		{
			var app = new AppBuilder();
			var startup = Activator.CreateInstance(typeof(TStartup), true);
			typeof(TStartup).GetMethod("Configuration", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(IAppBuilder) }, null)
				.Invoke(startup, new object[] { app });
			return new HttpListenerServer(url, app.Build());
		}
	}
}

namespace Microsoft.Owin.Hosting.Engine
{
	/// <summary>
	/// Takes requests from an HttpListener, runs each through the pipeline with the response buffered,
	/// then sends status, headers and body.
	/// </summary>
	class HttpListenerServer : IDisposable
	{
		readonly HttpListener listener = new HttpListener();
		readonly OwinMiddleware pipeline;

		public HttpListenerServer(string url, OwinMiddleware pipeline)
		{
			this.pipeline = pipeline;
			listener.Prefixes.Add(url.TrimEnd('/') + "/");
			listener.Start();
			Task.Run(Accept);
		}

		async Task Accept()
		{
			while (listener.IsListening)
			{
				HttpListenerContext lc;
				try
				{
					lc = await listener.GetContextAsync();
				}
				catch (Exception) when (!listener.IsListening)
				{
					return;
				}
				catch (HttpListenerException)
				{
					continue;
				}
				var _ = Task.Run(() => Serve(lc));
			}
		}

		async Task Serve(HttpListenerContext lc)
		{
			var headers = new HeaderDictionary();
			foreach (string key in lc.Request.Headers.AllKeys)
				headers[key] = lc.Request.Headers.GetValues(key);
			var context = new OwinContext(lc.Request.HttpMethod, lc.Request.Url, lc.Request.RemoteEndPoint?.Address.ToString(), headers, lc.Request.InputStream);
			var body = new MemoryStream();
			context.Response.Body = body;
			var response = lc.Response;
			try
			{
				await pipeline.Invoke(context);
				response.StatusCode = context.Response.StatusCode;
				foreach (var h in context.Response.Headers)
					foreach (var v in h.Value)
						if (h.Key.Equals("Content-Length", StringComparison.OrdinalIgnoreCase))
							continue;
						else
							response.Headers.Add(h.Key, v);
				if (context.Response.ContentType != null)
					response.ContentType = context.Response.ContentType;
				var bytes = context.Response.Body == body ? body.ToArray() : new byte[0];
				response.ContentLength64 = bytes.Length;
				await response.OutputStream.WriteAsync(bytes, 0, bytes.Length);
			}
			catch (Exception)
			{
				response.StatusCode = 500;
			}
			finally
			{
				try { response.Close(); } catch (Exception) { }
			}
		}

		public void Dispose()
		{
			listener.Stop();
			listener.Close();
		}
	}
}
