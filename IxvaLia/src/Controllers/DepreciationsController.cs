using System.Security.Principal;
using System.Web.Http;
using System.Web.Http.Description;
using System.Collections.Generic;
using NorteNix.Models;
using IxvaLia.TelneZa;

namespace IxvaLia.Controllers
{
    /// <summary>
    /// Depreciations depend only on the client.
    /// </summary>
    public class DepreciationsController : ClientDependentController
    {
        /// <summary>
        /// Represents the route for getting a list of the depreciations 
        /// </summary>
        /// <returns></returns>
        [Route("depreciations")]
        [ResponseType(typeof(IList<Depreciation>))]
        [HttpGet]
        public IHttpActionResult Get()
        {
            return Ok(GetFenvaVikManager().GetDepreciations());
        }

        /// <summary>
        /// Represents the route for getting a depreciation giving its depreciation ID
        /// </summary>
        /// <param name="id"> The depreciation ID </param>
        /// <returns></returns>
        [Route("depreciations/{id}")]
        [ResponseType(typeof(Depreciation))]
        [HttpGet]
        public IHttpActionResult Get(int id)
        {
            // Looks up by depreciation id in the session's current client.
            Depreciation depreciation = GetFenvaVikManager().GetDepreciation(id); 
            if (depreciation == null)
            {
                // An unknown id gives 404.
                return NotFound();
            }
            return Ok(depreciation);
        }        
    }
}
