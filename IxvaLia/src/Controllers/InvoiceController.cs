/*
 * Exposes invoice records over HTTP. Each action gets a FenvaVikManager from the inherited
 * GetFenvaVikManager, passes the request to one of its invoice methods and turns the result into
 * an HTTP response. Lookups turn a null result into 404 Not Found. Saves and deletes catch
 * FenvaVikAPIException and return it through FenvaVikAPIErrorResult, and any other exception is
 * left to the framework. The actions share no state of their own, because every call fetches the
 * manager again.
 */
using System;
using System.Collections.Generic;
using System.Web.Http;
using System.Web.Http.Description;
using IxvaLia.TelneZa;
using NorteNix.Models;

namespace IxvaLia.Controllers
{
    /// <summary>
    /// IgnoreApi keeps these routes out of Web API's ApiExplorer descriptions, so generated help
    /// pages and listings omit them; routing itself is unaffected.
    /// </summary>
    [ApiExplorerSettings(IgnoreApi = true)]
    public class InvoiceController : FiscalYearDependentController
    {
        [Route("invoices")]
        [ResponseType(typeof(IList<Invoice>))]
        public IHttpActionResult Get()
        {
            IxvaLia.TelneZa.FenvaVikManager fenvaVikManager = GetFenvaVikManager();
            return Ok<IList<NorteNix.Models.Invoice>>(fenvaVikManager.GetInvoices());
        }

        [Route("invoices/{id}")]
        [ResponseType(typeof(Invoice))]
        public IHttpActionResult Get(Guid id)
        {
            IxvaLia.TelneZa.FenvaVikManager fenvaVikManager = GetFenvaVikManager();
            Invoice invoice = fenvaVikManager.GetInvoice(id);
            if (invoice == null)
            {
                return NotFound();
            }
            return Ok<NorteNix.Models.Invoice>(invoice);
        }

        /// <summary>
        /// Asks the manager for the invoice keyed by Guid.Empty, then writes the route's
        /// personRoleFID onto it before returning it. If the manager returns null, the response is
        /// 404 and no field is set. [HttpGet] is required because the method name does not start
        /// with a verb prefix.
        /// </summary>
        [Route("invoices/new/{personRoleFID}")]
        [ResponseType(typeof(Transaction))]
        [HttpGet]
        public IHttpActionResult New(int personRoleFID)
        {
            IxvaLia.TelneZa.FenvaVikManager fenvaVikManager = GetFenvaVikManager();
            Invoice invoice = fenvaVikManager.GetInvoice(Guid.Empty);
            if (invoice == null)
            {
                return NotFound();
            }
            invoice.personRoleFID = personRoleFID;
            return Ok<NorteNix.Models.Invoice>(invoice);
        }

        /// <summary>
        /// debtorOrCreditor is not in the route template, so Web API binds it from the query
        /// string, e.g. invoices/byinvoicenum/42?debtorOrCreditor=true.
        /// </summary>
        [Route("invoices/byinvoicenum/{invoiceNum}")]
        [ResponseType(typeof(NorteNix.Models.Invoice))]
        public IHttpActionResult GetByInvoiceNum(int invoiceNum, bool debtorOrCreditor)
        {
            IxvaLia.TelneZa.FenvaVikManager fenvaVikManager = GetFenvaVikManager();
            NorteNix.Models.Invoice transaction = fenvaVikManager.GetInvoiceByInvoiceNum(invoiceNum, debtorOrCreditor);
            if (transaction == null)
            {
                return NotFound();
            }
            return Ok(transaction);
        }

        /// <summary>
        /// Same as the numeric lookup, but matches on the free-form string number; debtorOrCreditor
        /// again comes from the query string.
        /// </summary>
        [Route("invoices/byfreeinvoicenum/{freeInvoiceNum}")]
        [ResponseType(typeof(NorteNix.Models.Invoice))]
        public IHttpActionResult GetByFreeInvoiceNum(string freeInvoiceNum, bool debtorOrCreditor)
        {
            IxvaLia.TelneZa.FenvaVikManager fenvaVikManager = GetFenvaVikManager();
            NorteNix.Models.Invoice transaction = fenvaVikManager.GetInvoiceByFreeInvoiceNum(freeInvoiceNum, debtorOrCreditor);
            if (transaction == null)
            {
                return NotFound();
            }
            return Ok(transaction);
        }

        [Route("invoices")]
        public IHttpActionResult Post([FromBody]Invoice invoice)
        {
            // The manager is obtained inside the try, so a FenvaVikAPIException thrown while
            // getting it is converted as well.
            try
            {
                IxvaLia.TelneZa.FenvaVikManager fenvaVikManager = GetFenvaVikManager();
                return Ok(fenvaVikManager.SaveInvoice(invoice));
            }
            catch (IxvaLia.TelneZa.FenvaVikAPIException e)
            {
                return new FenvaVikAPIErrorResult(e);
            }
        }

        [Route("invoices/{id}")]
        public IHttpActionResult Delete(Guid id)
        {
            try
            {
                IxvaLia.TelneZa.FenvaVikManager fenvaVikManager = GetFenvaVikManager();
                fenvaVikManager.DeleteInvoice(id);
                // The body is simply true once DeleteInvoice returns without throwing.
                return Ok(true);
            }
            catch (IxvaLia.TelneZa.FenvaVikAPIException e)
            {
                return new FenvaVikAPIErrorResult(e);
            }
        }
    }
}
