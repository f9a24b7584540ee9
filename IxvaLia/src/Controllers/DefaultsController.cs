/*
 * Returns the manager's Defaults for the fiscal year in context, answering 404 when that property
 * is null.
 */
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;
using NorteNix.Models;
using IxvaLia.TelneZa;

namespace IxvaLia.Controllers
{
    public class DefaultsController : FiscalYearDependentController
    {
        [ResponseType(typeof(Defaults))]
        [HttpGet, Route("defaults")]
        public IHttpActionResult Get()
        {
            var defaults = GetFenvaVikManager().Defaults;
            if (defaults == null)
            {
                return NotFound();
            }
            return Ok(defaults);
        }
    }
}
