using System;
using System.Web.Http;
using System.Web.Http.Description;
using System.Collections.Generic;
using NorteNix.Models;
using System.Linq;
using IxvaLia.TelneZa;


namespace IxvaLia.Controllers
{
    /// <summary>
    /// Payables controller: the manager it uses has the session's client and fiscal year switched
    /// to the ones in the route before each call.
    /// </summary>
    public class PayablesController : FiscalYearDependentController
    {
        /// <summary>
        /// Never changes in this class, so every invoice and payment call here asks for the
        /// creditor side (not debtor).
        /// </summary>
        private bool isDebtor = false;

        /// <summary>
        /// Represents the route for to get payable invoices of a given fiscalyear and optionally specifying if to get only open invoices
        /// </summary>
        /// <param name="onlyOpen"></param>
        /// <returns></returns>
        [Route("payables/invoices")]
        [ResponseType(typeof(IList<Invoice>))]
        [HttpGet]
        public IHttpActionResult Get(bool? onlyOpen = null)
        {
            // A missing onlyOpen query value counts as false, so all invoices are returned, the
            // same as "payables/invoices/all".
            return Ok(GetFenvaVikManager().GetInvoices(isDebtor, (onlyOpen != null ) ? onlyOpen.Value : false));
        }


        /// <summary>
        /// Represents the route for to get payable open invoices of a given fiscalyear 
        /// </summary>
        /// <returns></returns>
        [Route("payables/invoices/open")]
        [ResponseType(typeof(IList<Invoice>))]
        [HttpGet]
        public IHttpActionResult GetOpen()
        {
            return Ok(GetFenvaVikManager().GetInvoices(isDebtor, true));
        }

        /// <summary>
        /// Represents the route for to get payable all invoices of a given fiscalyear 
        /// </summary>
        /// <returns></returns>
        [Route("payables/invoices/all")]
        [ResponseType(typeof(IList<Invoice>))]
        [HttpGet]
        public IHttpActionResult GetAll()
        {
            return Ok(GetFenvaVikManager().GetInvoices(isDebtor, false));
        }

        /// <summary>
        /// Gets the information about an specific invoice
        /// </summary>
        /// <param name="id"> The id of the invoice </param>
        /// <returns></returns>
        [Route("payables/invoices/{id}")]
        [ResponseType(typeof(Invoice))]
        [HttpGet]
        public IHttpActionResult Get(Guid id)
        {
            Invoice invoice = GetFenvaVikManager().GetInvoice(id);
            if (invoice == null)
            {
                return NotFound();
            }
            return Ok(invoice);
        }


        /// <summary>
        /// Get an invoice filled with initial values
        /// </summary>
        /// <returns></returns>
        [Route("payables/invoices/new")]
        [ResponseType(typeof(Invoice))]
        [HttpGet]
        public IHttpActionResult New()
        {
            // Guid.Empty asks the manager for a blank invoice with its default values, not for a
            // stored one.
            var invoice = GetFenvaVikManager().GetInvoice(Guid.Empty);  // Gets initial values for a new invoice        
            if (invoice == null) 
            {
                return NotFound();
            }
            
            // Role 3 is the same value Post sets, so a template fetched here and posted back keeps
            // that role.
            invoice.personRoleFID = 3;
            return Ok(invoice);
        }

        /// <summary>
        /// Represents the route for create or update an invoice
        /// </summary>
        /// <param name="invoice"> It is the invoice object to create or update </param>
        /// <returns></returns>
        [Route("payables/invoices")]
        [HttpPost]
        public IHttpActionResult Post([FromBody] Invoice invoice)
        {
            // The role is overwritten whatever the caller sent, so this route only ever saves with
            // role 3.
            invoice.personRoleFID = 3;

            FenvaVikManager manager = GetFenvaVikManager();
            return Ok(manager.SaveInvoice(invoice));
        }


        /// <summary>
        /// Represents the route for deleting an invoice
        /// </summary>
        /// <param name="id"> The id of the invoice </param>
        /// <returns></returns>
        [Route("payables/invoices/{id}")]
        [HttpDelete]
        public IHttpActionResult Delete(Guid id)
        {
            // Always answers true; a failure can only surface as an exception thrown by
            // DeleteInvoice.
            GetFenvaVikManager().DeleteInvoice(id);
            return Ok(true);
        }

        /// <summary>
        /// Get party invoices for a given fiscalyear and optionally get only open invoices
        /// </summary>
        /// <param name="id"> The id of the party </param>
        /// <param name="onlyOpen"> Flag to get or not only open invoices  </param>
        /// <returns></returns>
        [Route("payables/parties/{id}/invoices")]
        [ResponseType(typeof(IList<Invoice>))]
        [HttpGet]
        public IHttpActionResult GetPartyInvoices(int id, bool? onlyOpen = null)
        {
            // As with the invoice list, a missing onlyOpen means every invoice of the party is
            // returned.
            return Ok(GetFenvaVikManager().GetPartyInvoices(id, isDebtor, ((onlyOpen != null) ? onlyOpen.Value : false))); ;
        }

        /// <summary>
        /// Get only open payable invoices for an specific party and fiscalyear
        /// </summary>
        /// <returns></returns>
        [Route("payables/parties/{id}/invoices/open")]
        [ResponseType(typeof(IList<Invoice>))]
        [HttpGet]
        public IHttpActionResult GetOpenPartyInvoices(int id)
        {
            return Ok(GetFenvaVikManager().GetPartyInvoices(id, isDebtor, true));
        }

        /// <summary>
        /// Represents the route for getting all invoices for a given fiscalyear
        /// </summary>
        /// <returns></returns>
        [Route("payables/parties/{id}/invoices/all")]
        [ResponseType(typeof(IList<Invoice>))]
        [HttpGet]
        public IHttpActionResult GetAllPartyInvoices(int id)
        {
            return Ok(GetFenvaVikManager().GetPartyInvoices(id, isDebtor, false));
        }

        /// <summary>
        /// Represents the route for getting an invoice by its number
        /// </summary>
        /// <param name="invoiceNum"> The number of the invoice </param>
        /// <returns></returns>
        [Route("payables/invoices/byinvoicenum/{invoiceNum}")]
        [ResponseType(typeof(Invoice))]
        public IHttpActionResult GetByInvoiceNum(int invoiceNum)
        {
            // No HTTP verb attribute, so Web API picks the verb from the "Get" prefix of the
            // method name.
            Invoice invoice = GetFenvaVikManager().GetInvoiceByInvoiceNum(invoiceNum, false);
            if (invoice == null)
            {
                return NotFound();
            }
            return Ok(invoice);
        }


        /// <summary>
        /// Represents the route for getting an invoice by its free number
        /// </summary>
        /// <param name="freeInvoiceNum"> The free number of the invoice (It is a custom number that user can set) </param>
        /// <returns></returns>
        [Route("payables/invoices/byfreeinvoicenum/{freeInvoiceNum}")]
        [ResponseType(typeof(Invoice))]
        public IHttpActionResult GetByFreeInvoiceNum(string freeInvoiceNum)
        {
            // The free number is a string, so it is matched as given, with no conversion to a
            // number.
            Invoice invoice = GetFenvaVikManager().GetInvoiceByFreeInvoiceNum(freeInvoiceNum, false);
            if (invoice == null)
            {
                return NotFound();
            }
            return Ok(invoice);
        }

        /// <summary>
        /// Kept out of the Swagger docs. The same dataView object is filled by the manager and sent
        /// back.
        /// </summary>
        [ApiExplorerSettings(IgnoreApi = true)]
        [Route("payables/invoices/dataview")]
        [HttpPost]
        public IHttpActionResult Post(DataView dataView)
        {
            GetFenvaVikManager().GetPayablesInvoices(dataView);
            return Ok(dataView);
        }

        #region Payments

        /// <summary>
        /// Represents the route for to get payable manual payments of a given fiscalyear
        /// </summary>
        /// <returns></returns>
        [Route("payables/manualpayments")]
        [ResponseType(typeof(IList<Payment>))]
        [HttpGet]
        public IHttpActionResult GetManualPayments()
        {
            // Uses the same isDebtor flag as the invoices, so only creditor-side manual payments
            // come back.
            return Ok(GetFenvaVikManager().GetManualPayments(isDebtor));
        }

        /// <summary>
        /// Represents the route that give details of a specific payment 
        /// </summary>
        /// <param name="id"> The id of the manual payment </param>
        /// <returns></returns>
        [Route("payables/manualpayments/{id}")]
        [ResponseType(typeof(Payment))]
        [HttpGet]
        public IHttpActionResult GetManualPayment(Guid id)
        {
            FenvaVikManager manager = GetFenvaVikManager();
            // No null check here, so an unknown id gives whatever the manager returns, not a 404.
            return Ok(manager.GetManualPayment(id));
        }

        /// <summary>
        /// Represents the route for creating or updating a payment record
        /// </summary>
        /// <param name="payment"> The payment record to create or update </param>
        /// <returns></returns>
        [Route("payables/manualpayments")]
        [ResponseType(typeof(Payment))]
        [HttpPost]
        public IHttpActionResult PostManualPayment([FromBody] Payment payment)
        {
            // isDebtor is always false in this class, so this always sets role 3, matching the
            // invoices.
            payment.personRoleFID = isDebtor ? 2 : 3;
            FenvaVikManager manager = GetFenvaVikManager();
            return Ok(manager.SaveManualPayment(payment));
        }

        /// <summary>
        /// Represents the route for deleting a payment record
        /// </summary>
        /// <param name="id"> The id of the payment </param>
        /// <returns></returns>
        [Route("payables/manualpayments/{id}")]
        public IHttpActionResult DeleteManualPayment(Guid id)
        {
            // Only the Delete name prefix decides the verb here; there is no HttpDelete attribute.
            GetFenvaVikManager().DeleteManualPayment(id);
            return Ok(true);
        }

        /// <summary>
        /// Represents the route for paying a invoice from an specific date
        /// </summary>
        /// <param name="id"> The id of the invoice to be paid </param>
        /// <param name="date"> The date when this payment is realized </param>
        /// <returns></returns>
        [Route("payables/invoices/{id}/pay")]
        [HttpPost]
        [ResponseType(typeof(Payment))]
        public IHttpActionResult PayInvoice(Guid id, [FromUri]DateTime date)
        {
            FenvaVikManager manager = GetFenvaVikManager();
            // The date comes from the query string because of [FromUri]; a value that cannot be
            // parsed fails model binding.
            return Ok(manager.PayInvoiceById(id, date));
        }

        #endregion
    }
}
