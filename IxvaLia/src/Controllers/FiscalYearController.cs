/*
 * Manages a client's fiscal years: list, fetch by id, save and delete, each forwarded to the
 * manager.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;
using NorteNix.Models;
using IxvaLia.TelneZa;

namespace IxvaLia.Controllers
{
    public class FiscalYearController : ClientDependentController
    {
        [ResponseType(typeof(IList<FiscalYear>))]
        [HttpGet, Route("fiscalyears")]
        public IHttpActionResult Get()
        {
            var fiscalYears = GetFenvaVikManager().GetFiscalYears();
            return Ok(fiscalYears);
        }

        [ResponseType(typeof(FiscalYear))]
        [HttpGet, Route("fiscalyears/{id}")]
        public IHttpActionResult Get(int id)
        {
            var tm = GetFenvaVikManager();
            // Unlike the other lookups, no null check is made here, so an unknown id still gets
            // 200 with whatever GetFiscalYear returns.
            return Ok(tm.GetFiscalYear(id));
        }

        [HttpPost, Route("fiscalyears")]
        public IHttpActionResult Post([FromBody]FiscalYear fiscalYear)
        {
            var tm = GetFenvaVikManager();
            // The bound FiscalYear is saved, and the return value of SaveFiscalYear becomes the
            // 200 body.
            return Ok(tm.SaveFiscalYear(fiscalYear));
        }

        [HttpDelete, Route("fiscalyears/{id}")]
        public IHttpActionResult Delete(int id)
        {
            var tm = GetFenvaVikManager();
            // True is returned once DeleteFiscalYear completes without throwing.
            tm.DeleteFiscalYear(id);
            return Ok(true);
        }
    }
}
