using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;
using System.Collections.Generic;
using NorteNix.Models;
using IxvaLia.TelneZa;

namespace IxvaLia.Controllers
{
    /// <summary>
    /// Uses only the client, while COA tree views also need a fiscal year.
    /// </summary>
    public class COAViewsController : ClientDependentController
    {
        /// <summary>
        /// Represents the route for getting a list of the all charts of accounts (just security charts of accounts)
        /// </summary>
        /// <returns> Returns a list of security charts of accounts</returns>
        [Route("coaviews")]
        [ResponseType(typeof(IList<COAView>))]
        [HttpGet]
        public IHttpActionResult Get()
        {
            return Ok(GetFenvaVikManager().GetCOAViews());
        }


        /// <summary>
        /// Represents the route for getting a specific chart of account
        /// </summary>
        /// <param name="id"> The id of the security chart of account (It is not the same that the coa id)</param>
        /// <returns></returns>
        [Route("coaviews/{id}")]
        [ResponseType(typeof(COAView))]
        [HttpGet]
        public IHttpActionResult Get(int id)
        {
            // The id is the security chart id, which is a different id from the COA id used in
            // "coas/{id}".
            COAView coaView = GetFenvaVikManager().GetCOAView(id);
            if (coaView == null)
            {
                // An unknown id gives 404.
                return NotFound();
            }
            return Ok(coaView);
        }
    }
}
