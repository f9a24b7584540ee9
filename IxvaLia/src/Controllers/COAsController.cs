using System.Security.Principal;
using System.Web.Http;
using System.Web.Http.Description;
using System.Collections.Generic;
using NorteNix.Models;
using IxvaLia.TelneZa;

namespace IxvaLia.Controllers
{
    /// <summary>
    /// Charts of accounts depend only on the client, not on a fiscal year.
    /// </summary>
    public class COAsController : ClientDependentController
    {
        /// <summary>
        /// Represents the route for getting the general chart of accounts including views
        /// </summary>
        /// <returns></returns>
        [Route("coas")]
        [ResponseType(typeof(IList<COA>))]
        [HttpGet]
        public IHttpActionResult Get()
        {
            return Ok(GetFenvaVikManager().GetCOAs());
        }

        /// <summary>
        /// Represents the route for getting a specific chart of account given its COA ID
        /// </summary>
        /// <param name="id"> The COA ID of the chart of account </param>
        /// <returns></returns>
        [Route("coas/{id}")]
        [ResponseType(typeof(COA))]
        [HttpGet]
        public IHttpActionResult Get(int id)
        {
            // Unlike the other single-item routes, there is no 404 check, so a missing COA comes
            // back as an OK response.
            return Ok(GetFenvaVikManager().GetCOA(id)); 
        }
    }
}
