/*
 * Read-only HTTP endpoints for languages: list all, or fetch one by numeric id or by code. Each
 * action asks the manager returned by GetFenvaVikManager and turns a null lookup into 404 instead
 * of an empty 200.
 */
using System.Collections.Generic;
using System.Web.Http;
using System.Web.Http.Description;

using NorteNix.Models;

namespace IxvaLia.Controllers {

  public class LanguagesController : ClientDependentController {

    [Route("languages")]
    [ResponseType(typeof(IList<Language>))]
    [HttpGet]
    public IHttpActionResult Get() {
      return Ok(GetFenvaVikManager().GetLanguages());
    }

    [Route("languages/{id}")]
    [ResponseType(typeof(Language))]
    [HttpGet]
    public IHttpActionResult Get(int id) {
      var rlType = GetFenvaVikManager().GetLanguage(id);

      if (rlType == null) {
        return NotFound();
      }

      return Ok(rlType);
    }

    [Route("languages/bycode/{code}")]
    [ResponseType(typeof(Language))]
    [HttpGet]
    public IHttpActionResult GetByCode(string code) {
      // The code segment is bound as a string and passed to the string overload of GetLanguage, so
      // "languages/bycode/5" searches by code, not by id.
      var rlType = GetFenvaVikManager().GetLanguage(code);

      if (rlType == null) {
        return NotFound();
      }

      return Ok(rlType);
    }

  }
}
