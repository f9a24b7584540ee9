/*
 * Manages the client's bank list: list, lookup by numeric id or by code, save and delete, each
 * passed directly to the manager.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;
using NorteNix.Models;
using IxvaLia.TelneZa;

namespace IxvaLia.Controllers
{
    public class BanksController : ClientDependentController
    {
        [ResponseType(typeof(IList<Bank>))]
        [HttpGet, Route("banks")]
        public IHttpActionResult Get()
        {
            var banks = GetFenvaVikManager().GetBanks();
            return Ok(banks);
        }

        [ResponseType(typeof(Bank))]
        [HttpGet, Route("banks/{id}")]
        public IHttpActionResult Get(int id)
        {
            // Both lookups map a null from the manager to 404, so a missing bank is not answered
            // with 200.
            var bank = GetFenvaVikManager().GetBank(id);
            if (bank == null)
            {
                return NotFound();
            }
            return Ok(bank);
        }

        [ResponseType(typeof(Bank))]
        [HttpGet, Route("banks/bycode/{code}")]
        public IHttpActionResult GetByCode(string code)
        {
            var bank = GetFenvaVikManager().GetBank(code);
            if (bank == null)
            {
                return NotFound();
            }
            return Ok(bank);
        }

        [HttpPost, Route("banks")]
        public IHttpActionResult Post([FromBody]Bank bank)
        {
            // The 200 body is the return value of SaveBank, unchanged.
            var tm = GetFenvaVikManager();
            return Ok(tm.SaveBank(bank));
        }

        [HttpDelete, Route("banks/{id}")]
        public IHttpActionResult Delete(int id)
        {
            // True is sent after DeleteBank returns; exceptions from it propagate out of the
            // action.
            var tm = GetFenvaVikManager();
            tm.DeleteBank(id);
            return Ok(true);
        }
    }
}
