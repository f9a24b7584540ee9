using System.Web.Http;
using System.Security.Principal;
using System.Web.Http.Description;
using System.Collections.Generic;
using NorteNix.Models;
using IxvaLia.TelneZa;

namespace IxvaLia.Controllers
{
    /// <summary>
    /// Cost centers depend only on the client.
    /// </summary>
    public class CostCentersController : ClientDependentController
    {
        /// <summary>
        /// Represents the route for getting the cost centers available
        /// </summary>
        /// <returns></returns>
        [Route("costcenters")]
        [ResponseType(typeof(IList<CostCenter>))]
        [HttpGet]
        public IHttpActionResult Get()
        {
            return Ok(GetFenvaVikManager().GetCostCenters());
        }


        /// <summary>
        /// Represents the route to get a specific cost center
        /// </summary>
        /// <param name="id"> The id of the cost center </param>
        /// <returns></returns>
        [Route("costcenters/{id}")]
        [ResponseType(typeof(CostCenter))]
        [HttpGet]
        public IHttpActionResult Get(int id)
        {
            // Looks up the cost center in the client currently set on the session.
            CostCenter costCenter = GetFenvaVikManager().GetCostCenter(id);
            if (costCenter == null)
            {
                // An unknown id gives 404, not an empty 200.
                return NotFound();
            }
            return Ok(costCenter);
        }

        /// <summary>
        /// Represents the route for inserting or updating a cost center (complex route)
        /// </summary>
        /// <param name="costCenter"> The cost center object </param>
        /// <returns></returns>
        [Route("costcenters")]
        [HttpPost]
        public IHttpActionResult Post([FromBody]CostCenter costCenter)
        {
            // The same route both inserts and updates; the manager decides which from the object.
            FenvaVikManager manager = GetFenvaVikManager();
            return Ok(manager.SaveCostCenter(costCenter));
        }
    }
}
