/*
 * Base for controllers that need a fiscal year: it sets a fiscalYearId integer route prefix and
 * passes true as fiscalYearRequiered.
 */
using System.Net.Http;
using System.Web.Http;
using NorteNix.Models;
using IxvaLia.TelneZa;

namespace IxvaLia.Controllers
{
    [RoutePrefix("fiscalYears/{fiscalYearId:int}")]
    public class FiscalYearDependentController : ClientDependentController
    {
        public FiscalYearDependentController() : base(true) { }
    }
}
