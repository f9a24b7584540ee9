/*
 * OWIN middleware that buffers each downstream response. A 400 carrying an X-Challenge header gets
 * the header's first value as its status and a JSON body with the header's second value as
 * message; any other response is copied through unchanged.
 */
using Microsoft.AspNet.Identity;
using Microsoft.Owin;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace IxvaLia.Middleware
{
    class InvalidAuthenticationMiddleware : OwinMiddleware
    {
        public InvalidAuthenticationMiddleware(OwinMiddleware next) : base(next)
        {
        }

        public override async Task Invoke(IOwinContext context)
        {
            using (var buffer = new MemoryStream())
            {
                var stream = context.Response.Body;
                // Writes go to the memory buffer first, so nothing reaches the client before the
                // status and body can be swapped.
                context.Response.Body = buffer;
                try
                {
                    await Next.Invoke(context);
                }
                finally
                {
                    context.Response.Body = stream;
                }

                if (context.Response.StatusCode == 400 && context.Response.Headers.ContainsKey("X-Challenge"))
                {
                    var responseHeaders = context.Response.Headers.GetValues("X-Challenge");
                    // The first value must parse as an integer; for example, values 401 and Token
                    // expired give status 401 and the body {"message":"Token expired"}.
                    context.Response.StatusCode = Convert.ToInt32( responseHeaders[0]);
                    context.Response.Headers.Remove("X-Challenge");

                    var responseText = JsonConvert.SerializeObject(new
                    {
                        message = responseHeaders[1]
                    });
                    context.Response.ContentLength = Encoding.UTF8.GetBytes(responseText).Length;
                    await context.Response.WriteAsync(responseText);
                }
                else
                {
                    // Rewind first, because downstream writes leave the position at the end.
                    buffer.Seek(0, SeekOrigin.Begin);
                    await buffer.CopyToAsync(stream);
                }
            }
        }
    }
}
