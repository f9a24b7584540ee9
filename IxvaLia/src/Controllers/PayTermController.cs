using System.Collections.Generic;
using System.Web.Http;
using System.Web.Http.Description;
using NorteNix.Models;


namespace IxvaLia.Controllers
{
    /// <summary>
    /// Payment terms depend only on the client, not on a fiscal year.
    /// </summary>
    public class PayTermController : ClientDependentController
    {
        /// <summary>
        /// Represents the route for getting a list of the payment terms
        /// </summary>
        /// <returns></returns>
        [Route("payterms")]
        [ResponseType(typeof(IList<PayTerm>))]
        [HttpGet]
        public IHttpActionResult Get()
        {
            // Every call gets the manager again, so a client id in the route switches the
            // session's client first.
            return Ok(GetFenvaVikManager().GetPayTerms());
        }

        /// <summary>
        /// Represents the route for getting a payment term for a given id
        /// </summary>
        /// <param name="id"> The id of the payment term </param>
        /// <returns></returns>
        [Route("payterms/{id}")]
        [ResponseType(typeof(PayTerm))]
        [HttpGet]
        public IHttpActionResult Get(int id)
        {
            PayTerm payterm = GetFenvaVikManager().GetPayTerm(id);
            if (payterm == null)
            {
                return NotFound();
            }
            return Ok(payterm);
        }

        /// <summary>
        /// Represents the route for getting a payment term given its code
        /// </summary>
        /// <param name="code"> The code of the payment term </param>
        /// <returns></returns>
        [Route("payterms/bycode/{code}")]
        [ResponseType(typeof(PayTerm))]
        [HttpGet]
        public IHttpActionResult GetByCode(string code)
        {
            // This overload takes a string code; the one above takes an int id.
            PayTerm payTerm = GetFenvaVikManager().GetPayTerm(code);
            if (payTerm == null)
            {
                return NotFound();
            }
            return Ok(payTerm);
        }
    }
}
