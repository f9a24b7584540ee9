// Stand-in for Microsoft.Owin.StaticFiles and Microsoft.Owin.FileSystems: GET requests for files under a
// folder are answered with the file. Written from the callers in IxvaLia.
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Owin;
using Microsoft.Owin.FileSystems;
using Microsoft.Owin.StaticFiles;

namespace Microsoft.Owin.FileSystems
{
	public interface IFileSystem
	{
		/// <summary>The full path of the file at subpath, or null when there is none.</summary>
		string GetFile(string subpath);
	}

	public class PhysicalFileSystem : IFileSystem
	{
		readonly string root;

		public PhysicalFileSystem(string root)
		{
			this.root = Path.GetFullPath(root);
		}

		public string GetFile(string subpath)
		{
			var path = Path.GetFullPath(Path.Combine(root, subpath.TrimStart('/')));
			return path.StartsWith(root, StringComparison.Ordinal) && File.Exists(path) ? path : null;
		}
	}
}

namespace Microsoft.Owin.StaticFiles
{
	public class StaticFileOptions
	{
		public IFileSystem FileSystem { get; set; }
		public bool ServeUnknownFileTypes { get; set; }
	}

	class StaticFileMiddleware : OwinMiddleware
	{
		readonly StaticFileOptions options;

		public StaticFileMiddleware(OwinMiddleware next, StaticFileOptions options) : base(next)
		{
			this.options = options;
		}

		public override async Task Invoke(IOwinContext context)
		{
			string file = context.Request.Method == "GET" || context.Request.Method == "HEAD" ? options.FileSystem.GetFile(Uri.UnescapeDataString(context.Request.Path.Value)) : null;
			string type = file == null ? null : System.Web.MimeMapping.GetMimeMapping(file);
			if (file == null || (type == "application/octet-stream" && !options.ServeUnknownFileTypes))
			{
				await Next.Invoke(context);
				return;
			}
			context.Response.ContentType = type;
			using (var stream = File.OpenRead(file))
				await stream.CopyToAsync(context.Response.Body);
		}
	}
}

namespace Owin
{
	public static class StaticFileExtensions
	{
		public static IAppBuilder UseStaticFiles(this IAppBuilder app, StaticFileOptions options)
		{
			return app.Use(next => new StaticFileMiddleware(next, options));
		}
	}
}
