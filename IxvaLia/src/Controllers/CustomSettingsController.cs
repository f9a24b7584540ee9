/*
 * Reads and writes per-application custom settings for a client; its attribute hides it from the
 * API explorer.
 */
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;
using NorteNix.Models;
using IxvaLia.TelneZa;

namespace IxvaLia.Controllers
{
    [ApiExplorerSettings(IgnoreApi = true)]
    public class CustomSettingsController : ClientDependentController
    {
        [HttpGet, Route("customsettings/{applicationID}")]
        public HttpResponseMessage Get(string applicationID)
        {
            var tm = GetFenvaVikManager();
            var settings = tm.GetCustomSettings(applicationID);
            // The stored string is written as the body verbatim with a UTF-8 application/json
            // content type and is not parsed, so it must already be JSON for clients to read it.
            var response = Request.CreateResponse(HttpStatusCode.OK);
            response.Content = new StringContent(settings, System.Text.Encoding.UTF8, "application/json");

            return response;
        }

        [HttpPost, Route("customsettings/{applicationID}")]
        public IHttpActionResult Post([FromBody]string settings, string applicationID)
        {
            var tm = GetFenvaVikManager();
            tm.SaveCustomSettings(applicationID, settings);
            return Ok(true);
        }
    }
}
