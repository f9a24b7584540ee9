/*
 * Hidden test endpoint: a GET on api/values returns a fixed string and is left out of API
 * descriptions.
 */
using System.Web.Http;

namespace PellaRex.Controllers
{
    [System.Web.Http.Description.ApiExplorerSettings(IgnoreApi = true)]
    public class ValuesController : ApiController
    {
        [Route("api/values")]
        [HttpGet()]
        public string Get()
        {
            return "values!!!!!!:";
        }
    }
}
