using System.Linq;
using System.Security.Principal;
using System.Web.Http;
using System.Web.Http.Description;

using NorteNix.Models;
using IxvaLia.TelneZa;

namespace IxvaLia.Controllers
{
    /// <summary>
    /// General ledger queries run against the session's current fiscal year.
    /// </summary>
    public class GLController : FiscalYearDependentController
    {
        /// <summary>
        /// Makes a query for getting G/L from a given criteria described in a dataview object
        /// </summary>
        /// <param name="dataView"> It a dataview object that has a linefilter, filter, sorting, etc fields that are used for getting the query logic </param>
        /// <returns> </returns>
        [ApiExplorerSettings(IgnoreApi = true)]
        [Route("gl")]
        [HttpPost]
        public IHttpActionResult Post(DataView dataView)
        {
            // topValue is read from the request body; the manager writes the results into the same
            // dataView, which is then returned.
            GetFenvaVikManager().GetPostings(dataView, dataView.topValue);
            return Ok(dataView);
        }
    }
}
