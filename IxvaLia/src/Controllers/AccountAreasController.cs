/*
 * Serves the account areas the manager knows for the client in context, either as a full list or
 * as one item by id.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;
using NorteNix.Models;
using IxvaLia.TelneZa;

namespace IxvaLia.Controllers
{
    public class AccountAreasController : ClientDependentController
    {
        [ResponseType(typeof(IList<AccountArea>))]
        [HttpGet, Route("accountareas")]
        public IHttpActionResult Get()
        {
            var worksites = GetFenvaVikManager().GetAccountAreas();
            return Ok(worksites);
        }

        [ResponseType(typeof(AccountArea))]
        [HttpGet, Route("accountareas/{id}")]
        public IHttpActionResult Get(int id)
        {
            var worksite = GetFenvaVikManager().GetAccountArea(id);
            // A null from the manager means no area has that id, and it becomes a 404 rather than
            // a 200 with an empty body.
            if(worksite == null)
            {
                return NotFound();
            }
            return Ok(worksite);
        }
    }
}
