/*
 * Stores client settings as named strings holding JSON: it lists the names, reads one back as
 * parsed JSON, and saves a posted JSON value.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;
using NorteNix.Models;
using IxvaLia.TelneZa;

namespace IxvaLia.Controllers
{
    public class ClientSettingsController : ClientDependentController
    {
        [ResponseType(typeof(string[]))]
        [HttpGet, Route("settings")]
        public IHttpActionResult Get()
        {
            var settings = GetFenvaVikManager().GetClientSettingsNames();
            return Ok(settings);
        }

        [ResponseType(typeof(string))]
        [HttpGet, Route("settings/{name}")]
        public IHttpActionResult Get(string name)
        {
            var settings = GetFenvaVikManager().GetClientSettings(name);
            // Blank or whitespace text is answered as JSON null; otherwise the stored text is
            // parsed, so the reply is the JSON itself and not a quoted string.
            return Json(string.IsNullOrWhiteSpace(settings) ? null : JsonConvert.DeserializeObject(settings));
        }

        [ResponseType(typeof(string))]
        [HttpPost, Route("settings/{name}")]
        public IHttpActionResult Post([FromBody]JToken value, [FromUri]string name)
        {
            var tm = GetFenvaVikManager();
            // JToken.ToString writes indented JSON text, which is what Get later parses back.
            tm.SaveClientSettings(name, value.ToString());
            return Ok();
        }
    }
}
