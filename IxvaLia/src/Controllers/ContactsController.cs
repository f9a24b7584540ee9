/*
 * Serves the contact data by reading the JSON file named by GlobalSettings.ContactFile on every
 * request and returning its text unchanged as UTF-8 application/json; the ApiExplorerSettings
 * attribute keeps the route out of generated API descriptions.
 */
using System.IO;
using System.Net.Http;
using System.Net;
using System.Text;

using System.Web.Http;
using System.Web.Http.Description;

namespace IxvaLia.Controllers
{
    [ApiExplorerSettings(IgnoreApi = true)]
    public class ContactsController : ObbenixBaseController
    {
        #region Contact

        /// <summary>
        /// Gets the contact data
        /// </summary>
        /// <returns></returns>
        [Route("contact")]
        [HttpGet]
        public HttpResponseMessage Get()
        {
            string contactJson = File.ReadAllText(GlobalSettings.ContactFile);

            HttpResponseMessage result = Request.CreateResponse(HttpStatusCode.OK);
            // Setting StringContent directly skips content negotiation, so the file text is sent
            // as-is rather than serialized again as a JSON string.
            result.Content = new StringContent(contactJson, Encoding.UTF8, "application/json");
            return result;
        }
        #endregion
    }
}
