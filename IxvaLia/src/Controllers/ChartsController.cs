/*
 * Builds chart statements over several periods ending at a date, either from a statement code or
 * from a formula, checks a formula, and lists formula templates. The manager reports problems
 * through an out error string, which each action turns into a 400 carrying that text instead of
 * the result.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;
using NorteNix.Models;
using IxvaLia.TelneZa;
using IxvaLia.TelneZa.Helpers;

namespace IxvaLia.Controllers
{
    public class ChartsController : ClientDependentController
    {
        [ResponseType(typeof(Statement))]
        [HttpGet, Route("charts/statement")]
        public IHttpActionResult GetStatement(string code, DateTime date, string periodName, int periodsCount)
        {
            var tm = GetFenvaVikManager();
            string error;
            var statement = tm.GetStatement(code, date, periodName, periodsCount, out error);
            // An error holding only whitespace counts as no error, so the statement is returned
            // with 200.
            if (!string.IsNullOrWhiteSpace(error))
            {
                return BadRequest(error);
            }
            return Ok(statement);
        }

        [ResponseType(typeof(Statement))]
        [HttpGet, Route("charts/formula")]
        public IHttpActionResult GetFormulaStatement(string formula, DateTime date, string periodName, int periodsCount)
        {
            var tm = GetFenvaVikManager();
            string error;
            var statement = tm.GetFormula(formula, date, periodName, periodsCount, out error);
            if (!string.IsNullOrWhiteSpace(error))
            {
                return BadRequest(error);
            }
            return Ok(statement);
        }

        [HttpGet, Route("charts/formula/validate")]
        [ResponseType(typeof(Statement))]
        public IHttpActionResult ValidateFormula(string formula)
        {
            var tm = GetFenvaVikManager();
            string error;
            // Only the error text decides the reply: null or empty gives an empty 200, and
            // anything else gives a 400 with that text.
            tm.ValidateFormula(formula, out error);
            if(string.IsNullOrEmpty(error))
            {
                return Ok();
            }
            return BadRequest(error);
        }

        [HttpGet, Route("charts/formula/templates")]
        [ResponseType(typeof(IList<MisFormulaTree>))]
        public IHttpActionResult GetFormulaList()
        {
            // The template trees from GetFormulasTrees go back unfiltered.
            return Ok(GetFenvaVikManager().GetFormulasTrees());
        }
    }
}
