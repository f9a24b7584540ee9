/*
 * Read-only HTTP endpoints for pay types, listed or fetched by id or by name. Each lookup turns a
 * null result into 404.
 */
using System.Collections.Generic;
using System.Web.Http;
using System.Web.Http.Description;

using NorteNix.Models;

namespace IxvaLia.Controllers {

  public class PayTypeController : ClientDependentController {

    [Route("paytypes")]
    [ResponseType(typeof(IList<PayType>))]
    [HttpGet]
    public IHttpActionResult Get() {
      return Ok(GetFenvaVikManager().GetPayTypes());
    }

    [Route("paytypes/{id}")]
    [ResponseType(typeof(PayType))]
    [HttpGet]
    public IHttpActionResult Get(int id) {
      var paytype = GetFenvaVikManager().GetPayType(id);

      if (paytype == null) {
        return NotFound();
      }

      return Ok(paytype);
    }

    [Route("paytypes/byname/{name}")]
    [ResponseType(typeof(PayType))]
    [HttpGet]
    public IHttpActionResult GetByCode(string name) {
      // The action is named GetByCode, but it binds the name segment and calls the string overload
      // of GetPayType.
      var paytype = GetFenvaVikManager().GetPayType(name);

      if (paytype == null) {
        return NotFound();
      }

      return Ok(paytype);
    }

  }
}
