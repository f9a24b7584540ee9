/*
 * Exposes manual payments over HTTP. Each action gets a FenvaVikManager from the inherited
 * GetFenvaVikManager and passes the call straight through. Saves, deletes and paying an invoice
 * catch FenvaVikAPIException and return it as FenvaVikAPIErrorResult. The two reads have no error
 * mapping.
 */
using System;
using System.Collections.Generic;
using System.Web.Http;
using System.Web.Http.Description;
using IxvaLia.TelneZa;
using NorteNix.Models;

namespace IxvaLia.Controllers
{
    [ApiExplorerSettings(IgnoreApi = true)]
    public class ManualPaymentController : FiscalYearDependentController
    {
        [Route("manualpayments")]
        [ResponseType(typeof(IList<Payment>))]
        public IHttpActionResult Get()
        {
            IxvaLia.TelneZa.FenvaVikManager fenvaVikManager = GetFenvaVikManager();
            return Ok<IList<NorteNix.Models.Payment>>(fenvaVikManager.GetManualPayments(null));
        }

        [Route("manualpayments/{id}")]
        [ResponseType(typeof(Payment))]
        public IHttpActionResult Get(Guid id)
        {
            IxvaLia.TelneZa.FenvaVikManager fenvaVikManager = GetFenvaVikManager();
            // The manager's result goes straight into Ok; unlike the invoice lookup, this action
            // has no NotFound branch.
            return Ok<Payment>(fenvaVikManager.GetManualPayment(id));
        }

        [Route("manualpayments")]
        public IHttpActionResult Post([FromBody]Payment payment)
        {
            try
            {
                IxvaLia.TelneZa.FenvaVikManager fenvaVikManager = GetFenvaVikManager();
                return Ok(fenvaVikManager.SaveManualPayment(payment));
            }
            catch (IxvaLia.TelneZa.FenvaVikAPIException e)
            {
                return new FenvaVikAPIErrorResult(e);
            }
        }

        [Route("manualpayments/{id}")]
        public IHttpActionResult Delete(Guid id)
        {
            try
            {
                IxvaLia.TelneZa.FenvaVikManager fenvaVikManager = GetFenvaVikManager();
                fenvaVikManager.DeleteManualPayment(id);
                // The body is true once DeleteManualPayment returns without throwing.
                return Ok(true);
            }
            catch (IxvaLia.TelneZa.FenvaVikAPIException e)
            {
                return new FenvaVikAPIErrorResult(e);
            }
        }

        /// <summary>
        /// Pays the item identified by id through PayInvoiceById and returns the manager's result.
        /// The date passed is DateTime.Today, which is the server's local date with the time set to
        /// midnight. [HttpPost] is required because the method name has no verb prefix.
        /// </summary>
        [Route("manualpayments/pay/{id}")]
        [HttpPost]
        [ResponseType(typeof(Payment))]
        public IHttpActionResult PayInvoice(Guid id)
        {
            try
            {
                IxvaLia.TelneZa.FenvaVikManager fenvaVikManager = GetFenvaVikManager();
                return Ok(fenvaVikManager.PayInvoiceById(id, DateTime.Today));
            }
            catch (IxvaLia.TelneZa.FenvaVikAPIException e)
            {
                return new FenvaVikAPIErrorResult(e);
            }
        }
    }
}
