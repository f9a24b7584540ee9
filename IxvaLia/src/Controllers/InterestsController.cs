using System.Web.Http;
using System.Security.Principal;
using System.Web.Http.Description;
using System.Collections.Generic;
using NorteNix.Models;
using IxvaLia.TelneZa;

namespace IxvaLia.Controllers
{
    /// <summary>
    /// Interests depend only on the client, not on a fiscal year.
    /// </summary>
    public class InterestsController : ClientDependentController
    {
        /// <summary>
        /// Represents the route for getting a list of Interests, that are atomically calculated in payable/receivable invoice queries 
        /// </summary>
        /// <returns></returns>
        [Route("interests")]
        [ResponseType(typeof(IList<Interest>))]
        [HttpGet]
        public IHttpActionResult Get()
        {
            // Returns the interest list of the session's current client.
            return Ok(GetFenvaVikManager().GetInterests());
        }

        /// <summary>
        /// Represents the route for getting a interest given a interest ID
        /// </summary>
        /// <param name="id"> The interest ID </param>
        /// <returns></returns>
        [Route("interests/{id}")]
        [ResponseType(typeof(Interest))]
        [HttpGet]
        public IHttpActionResult Get(int id)
        {
            // Looks up by interest id; an unknown id gives 404.
            Interest interest = GetFenvaVikManager().GetInterest(id);
            if (interest == null)
            {
                return NotFound();
            }
            return Ok(interest);
        }
        
    }
}
