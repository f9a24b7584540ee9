/*
 * Read-only HTTP endpoints that list report jobs or fetch one by id. A null lookup becomes 404.
 */
using System.Collections.Generic;
using System.Web.Http;
using System.Web.Http.Description;

using NorteNix.Models;

namespace IxvaLia.Controllers {

  public class ReportJobController : ClientDependentController {

    [Route("reportjobs")]
    [ResponseType(typeof(IList<ReportJob>))]
    [HttpGet]
    public IHttpActionResult Get() {
      return Ok(GetFenvaVikManager().GetReportJobs());
    }

    [Route("reportjobs/{id}")]
    [ResponseType(typeof(ReportJob))]
    [HttpGet]
    public IHttpActionResult Get(int id) {
      // A null result from GetReportJob is answered with 404.
      var rlType = GetFenvaVikManager().GetReportJob(id);

      if (rlType == null) {
        return NotFound();
      }

      return Ok(rlType);
    }

  }
}
