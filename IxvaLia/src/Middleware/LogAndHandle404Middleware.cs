/*
 * OWIN middleware that buffers each response, logs its start and finish with the URL and client
 * IP, and logs the body when the final status is not 200. When the web app is hosted, a 404 for a
 * URI without /api/ is replaced by index.html with status 200. Cancellations are logged and
 * swallowed; other exceptions are logged and rethrown.
 */
using Microsoft.Owin;
using System;
using System.IO;
using System.Threading.Tasks;

namespace IxvaLia.Middleware
{
    class LogAndHandle404Middleware : OwinMiddleware
    {
        public LogAndHandle404Middleware(OwinMiddleware next) : base(next)
        {
        }

        public override async Task Invoke(IOwinContext context)
        {
            using (var buffer = new MemoryStream())
            {
                var stream = context.Response.Body;
                context.Response.Body = buffer;
                string url = "unknown url";
                if (context != null && context.Request != null && context.Request.Uri != null)
                {
                    url = context.Request.Uri.ToString();
                }
                string clientIp = "unknown ip";
                if (context != null && context.Request != null && context.Request.RemoteIpAddress != null)
                {
                    clientIp = context.Request.RemoteIpAddress.ToString();
                }
                try
                {
                    Logger.LogInfo(string.Format("Start: {0} from {1}", url, clientIp));
                    await Next.Invoke(context);
                    if (GlobalSettings.HostWebApp && context.Response.StatusCode == 404 && !context.Request.Uri.AbsoluteUri.Contains("/api/"))
                    {
                        Logger.LogInfo("redirect to index.html");
                        context.Response.ContentType = "text/html";
                        // The 404 body already in the buffer is dropped first, because
                        // Response.Body is still the buffer and the page is written into it.
                        buffer.SetLength(0);
                        using (var fileStream = FileManager.GetFileStream(Path.Combine(GlobalSettings.WebAppRoot, "index.html")))
                        {
                            fileStream.CopyTo(context.Response.Body);
                            context.Response.StatusCode = 200;
                        }
                    }
                    Logger.LogInfo(string.Format("Finish {0} from {1}: Result {2}", url, clientIp, context.Response.StatusCode));

                    // Any other status, 201 and 204 included, has its body logged as an error; the
                    // index.html fallback is not logged, since it was set to 200.
                    if (context.Response.StatusCode != 200)
                    {
                        // Rewind, because writes leave the position at the end; the copy at the
                        // bottom rewinds again after this read.
                        buffer.Seek(0, SeekOrigin.Begin);
                        string responseBody = await new StreamReader(buffer).ReadToEndAsync();
                        Logger.LogError(string.Format("Response body: {0}", responseBody));
                    }
                }
                catch (TaskCanceledException)
                {
                    // A canceled request is only logged, and the buffered body is still copied out
                    // below.
                    Logger.LogInfo(string.Format("Canceled: {0}", url));
                }
                catch (Exception e)
                {
                    Logger.LogError(string.Format("Url:{0}\nException: {1}\n{2}", url, e.Message, e.StackTrace));
                    throw e;
                }

                context.Response.Body = stream;

                buffer.Seek(0, SeekOrigin.Begin);
                await buffer.CopyToAsync(stream);
            }
        }
    }
}
