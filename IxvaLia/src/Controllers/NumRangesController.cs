/*
 * Read-only HTTP endpoints for number ranges, listed or fetched by id or by code. The class
 * derives from FiscalYearDependentController, and a null lookup becomes 404.
 */
using System.Collections.Generic;
using System.Web.Http;
using System.Web.Http.Description;

using NorteNix.Models;

namespace IxvaLia.Controllers {

  public class NumRangesController : FiscalYearDependentController {

    [Route("numranges")]
    [ResponseType(typeof(IList<NumRange>))]
    [HttpGet]
    public IHttpActionResult Get() {
      return Ok(GetFenvaVikManager().GetNumRanges());
    }

    [Route("numranges/{id}")]
    [ResponseType(typeof(NumRange))]
    [HttpGet]
    public IHttpActionResult Get(int id) {
      var rlType = GetFenvaVikManager().GetNumRange(id);

      if (rlType == null) {
        return NotFound();
      }

      return Ok(rlType);
    }

    [Route("numranges/bycode/{code}")]
    [ResponseType(typeof(NumRange))]
    [HttpGet]
    public IHttpActionResult GetByCode(string code) {
      // The string overload of GetNumRange searches by code; a number in this segment is still
      // treated as a code.
      var rlType = GetFenvaVikManager().GetNumRange(code);

      if (rlType == null) {
        return NotFound();
      }

      return Ok(rlType);
    }

  }
}
