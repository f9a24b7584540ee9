/*
 * OWIN middleware that, when the web app is hosted, answers any request whose absolute URI
 * contains the logo file name by streaming the logo file as image/png and stops there; every other
 * request goes on to Next.
 */
using Microsoft.Owin;
using System;
using System.Threading.Tasks;

namespace IxvaLia.Middleware
{
    class FileReplacementMiddleware : OwinMiddleware
    {
        public FileReplacementMiddleware(OwinMiddleware next) : base(next)
        {
        }

        public override async Task Invoke(IOwinContext context)
        {
            // When the web app is not hosted, the request is passed straight on to the rest of
            // the pipeline.
            if (GlobalSettings.HostWebApp)
            {
                // This is a substring test over the whole absolute URI, query string included, so
                // any URL that merely contains the name is served the logo.
                if (context.Request.Uri.AbsoluteUri.Contains(GlobalSettings.LogoFileName))
                {
                    Logger.LogInfo("Logo file request: {0}", context.Request.Uri);
                    using (var stream = FileManager.GetFileStream(GlobalSettings.LogoFilePath))
                    {
                        context.Response.ContentType = "image/png";
                        await stream.CopyToAsync(context.Response.Body);
                    }
                }
                else
                {
                    await Next.Invoke(context);
                }
            }
            else
            {
                await Next.Invoke(context);
            }
        }
    }
}
