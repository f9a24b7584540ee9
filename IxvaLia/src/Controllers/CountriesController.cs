using System.Web.Http;
using System.Security.Principal;
using System.Web.Http.Description;
using System.Collections.Generic;
using NorteNix.Models;
using IxvaLia.TelneZa;

namespace IxvaLia.Controllers
{
    /// <summary>
    /// Countries are read through the session's current client.
    /// </summary>
    public class CountriesController : ClientDependentController
    {
        /// <summary>
        /// Represents the route for getting a list of the countries 
        /// </summary>
        /// <returns></returns>
        [Route("countries")]
        [ResponseType(typeof(IList<Country>))]
        [HttpGet]
        public IHttpActionResult Get()
        {
            return Ok(GetFenvaVikManager().GetCountries());
        }

        /// <summary>
        /// Represents the route for getting a country for a given id
        /// </summary>
        /// <param name="id"> The id of the country </param>
        /// <returns></returns>
        [Route("countries/{id}")]
        [ResponseType(typeof(Country))]
        [HttpGet]
        public IHttpActionResult Get(int id)
        {
            // Looks up by the numeric id.
            Country country = GetFenvaVikManager().GetCountry(id); 
            if (country == null)
            {
                return NotFound();
            }
            return Ok(country);
        }

        /// <summary>
        /// Represents the route for getting a country for a given code
        /// </summary>
        /// <param name="code"> The code of the country</param>
        /// <returns></returns>
        [Route("countries/bycode/{code}")]
        [ResponseType(typeof(Country))]
        [HttpGet]
        public IHttpActionResult GetByCode(string code)
        {
            // The string code goes to a different overload from the numeric id above.
            Country country = GetFenvaVikManager().GetCountry(code);
            if (country == null)
            {
                // An unknown code gives 404, the same as an unknown id.
                return NotFound();
            }
            return Ok(country);
        }

    }
}
