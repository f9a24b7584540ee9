using System.Security.Principal;
using System.Web.Http;
using System.Web.Http.Description;
using System.Collections.Generic;
using NorteNix.Models;
using IxvaLia.TelneZa;

namespace IxvaLia.Controllers
{
    /// <summary>
    /// Currencies need a fiscal year, unlike countries or payment terms, which need only the
    /// client.
    /// </summary>
    public class CurrenciesController : FiscalYearDependentController
    {
        /// <summary>
        /// Represents the route for getting a list of the currencies available 
        /// </summary>
        /// <returns></returns>
        [Route("currencies")]
        [ResponseType(typeof(IList<Currency>))]
        [HttpGet]
        public IHttpActionResult Get()
        {
            return Ok(GetFenvaVikManager().GetCurrencies());
        }

        /// <summary>
        /// Represents the route for getting a currency for a given id
        /// </summary>
        /// <param name="id"> The id of the currency </param>
        /// <returns></returns>
        [Route("currencies/{id}")]
        [ResponseType(typeof(Currency))]
        [HttpGet]
        public IHttpActionResult Get(int id)
        {
            // Looks up the currency in the fiscal year currently set for the session.
            Currency currency = GetFenvaVikManager().GetCurrency(id); 
            if (currency == null)
            {
                return NotFound();
            }
            return Ok(currency);
        }

        /// <summary>
        /// Represents the route for getting a currency by its code
        /// </summary>
        /// <param name="code"> The code of the currency </param>
        /// <returns></returns>
        [Route("currencies/bycode/{code}")]
        [ResponseType(typeof(Currency))]
        [HttpGet]
        public IHttpActionResult GetByCode(string code)
        {
            // The string code is passed to the manager as it is, with no change of case.
            Currency currency = GetFenvaVikManager().GetCurrency(code);
            if (currency == null)
            {
                // An unknown code gives 404.
                return NotFound();
            }
            return Ok(currency);
        }
    }
}
