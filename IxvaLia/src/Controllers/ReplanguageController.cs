/*
 * Read-only HTTP endpoints that list report languages or fetch one by id. A null lookup becomes
 * 404.
 */
using System.Collections.Generic;
using System.Web.Http;
using System.Web.Http.Description;

using NorteNix.Models;

namespace IxvaLia.Controllers {

  public class RepLanguageController : ClientDependentController {

    [Route("replanguages")]
    [ResponseType(typeof(IList<RepLanguage>))]
    [HttpGet]
    public IHttpActionResult Get() {
      return Ok(GetFenvaVikManager().GetRepLanguages());
    }

    [Route("replanguages/{id}")]
    [ResponseType(typeof(RepLanguage))]
    [HttpGet]
    public IHttpActionResult Get(int id) {
      // GetRepLanguage returns null for an unknown id, which becomes 404.
      var rlType = GetFenvaVikManager().GetRepLanguage(id);

      if (rlType == null) {
        return NotFound();
      }

      return Ok(rlType);
    }

  }
}
