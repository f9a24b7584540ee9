/*
 * Serves VAT records through the manager from FiscalYearDependentController, optionally scoped to
 * a VAT period. Routes without a period pass -1 as the period id to the same GetVAT and GetVATs
 * overloads that the period-scoped routes use, so one manager method handles both route shapes.
 * Single-item lookups by id or by code answer 404 when the manager yields null, and list routes
 * return whatever comes back.
 */
using AutoMapper;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;
using IxvaLia.TelneZa;

namespace IxvaLia.Controllers {
    public class VATsController : FiscalYearDependentController {

        [Route("vats")]
        [ResponseType(typeof(IList<NorteNix.Models.VAT>))]
        [HttpGet]
        [Obsolete("use vats/bydate instead")]
        public IHttpActionResult Get() {
            // The int overload receives -1, the same value the period-less single lookups pass,
            // unlike the DateTime overload behind vats/bydate.
            var postings = GetFenvaVikManager().GetVATs(-1);
            return Ok(postings);
        }

        [Route("vats/bydate")]
        [ResponseType(typeof(IList<NorteNix.Models.VAT>))]
        [HttpGet]
        public IHttpActionResult Get(DateTime date) {
            // date binds from the query string, and because it is a DateTime the other GetVATs
            // overload is chosen.
            var postings = GetFenvaVikManager().GetVATs(date);
            return Ok(postings);
        }

        [Route("vatPeriods/{vatPeriodId}/vats")]
        [ResponseType(typeof(IList<NorteNix.Models.VAT>))]
        [HttpGet]
        public IHttpActionResult GetByVatPeriod(int vatPeriodId) {
            var postings = GetFenvaVikManager().GetVATs(vatPeriodId);
            return Ok(postings);
        }

        [Route("vats/{id}")]
        [ResponseType(typeof(NorteNix.Models.VAT))]
        [HttpGet]
        public IHttpActionResult Get(int id) {
            // GetVAT takes the VAT id first and the period second, so here the period is -1.
            var vatModel = GetFenvaVikManager().GetVAT(id, -1);
            if (vatModel == null) {
                return NotFound();
            }
            return Ok(vatModel);
        }

        [Route("vatPeriods/{vatPeriodId}/vats/{id}")]
        [ResponseType(typeof(NorteNix.Models.VAT))]
        [HttpGet]
        public IHttpActionResult Get(int vatPeriodId, int id) {
            var vatModel = GetFenvaVikManager().GetVAT(id, vatPeriodId);
            if (vatModel == null) {
                return NotFound();
            }
            return Ok(vatModel);
        }

        [Route("vats/bycode/{code}")]
        [ResponseType(typeof(NorteNix.Models.VAT))]
        [HttpGet]
        public IHttpActionResult GetByCode(string code) {
            var vatModel = GetFenvaVikManager().GetVAT(code, -1);
            if (vatModel == null) {
                return NotFound();
            }
            return Ok(vatModel);
        }

        [Route("vatPeriods/{vatPeriodId}/vats/bycode/{code}")]
        [ResponseType(typeof(NorteNix.Models.VAT))]
        [HttpGet]
        public IHttpActionResult GetByCode(int vatPeriodId, string code) {
            // The code comes first and the period second, which is the reverse of the order in
            // this method's own parameters.
            var vatModel = GetFenvaVikManager().GetVAT(code, vatPeriodId);
            if (vatModel == null) {
                return NotFound();
            }
            return Ok(vatModel);
        }


    }

}
