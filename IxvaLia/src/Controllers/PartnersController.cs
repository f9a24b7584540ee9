/*
 * Read-only HTTP endpoints that list partners or fetch one by id. A null lookup becomes 404.
 */
using System.Collections.Generic;
using System.Web.Http;
using System.Web.Http.Description;
using NorteNix.Models;

namespace IxvaLia.Controllers {

  public class PartnersController : ClientDependentController {

    [Route("partners")]
    [ResponseType(typeof(IList<Partner>))]
    [HttpGet]
    public IHttpActionResult Get() {
      return Ok(GetFenvaVikManager().GetPartners());
    }

    [Route("partners/{id}")]
    [ResponseType(typeof(Partner))]
    [HttpGet]
    public IHttpActionResult Get(int id) {
      var partner = GetFenvaVikManager().GetPartner(id);

      if (partner == null) {
        return NotFound();
      }

      return Ok(partner);
    }

  }
}
