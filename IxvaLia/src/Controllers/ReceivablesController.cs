/*
 * HTTP endpoints for the receivables side: invoices, party invoices, manual payments and paying an
 * invoice. isDebtor is always true, so every invoice and payment query here asks the manager for
 * the debtor side. Invoices and manual payments saved here get their personRoleFID set from the
 * constants before reaching the manager, so the client cannot choose the role.
 */
using System;
using System.Collections.Generic;
using System.Web.Http;
using System.Web.Http.Description;

using NorteNix.Models;
using IxvaLia.TelneZa;

namespace IxvaLia.Controllers {

  public class ReceivablesController : FiscalYearDependentController {

    /// <summary>
    /// Values stamped into personRoleFID: 2 for the debtor side used by this controller, 3 for the
    /// creditor branch in PostManualPayment.
    /// </summary>
    private const int PersonRoleDebtor = 2;
    private const int PersonRoleCreditor = 3;

    /// <summary>
    /// Never changed in this class, so the ternary in PostManualPayment always picks
    /// PersonRoleDebtor.
    /// </summary>
    bool isDebtor = true;

    [Route("receivables/invoices")]
    [ResponseType(typeof(IList<Invoice>))]
    [HttpGet]
    public IHttpActionResult Get(bool? onlyOpen = null) {
      // A missing onlyOpen query value defaults to false, which gives the same list as GetAll.
      return Ok(GetFenvaVikManager().GetInvoices(isDebtor, onlyOpen ?? false));
    }

    [Route("receivables/invoices/all")]
    [ResponseType(typeof(IList<Invoice>))]
    [HttpGet]
    public IHttpActionResult GetAll() {
      return Ok(GetFenvaVikManager().GetInvoices(isDebtor, false));
    }

    [Route("receivables/invoices/open")]
    [ResponseType(typeof(IList<Invoice>))]
    [HttpGet]
    public IHttpActionResult GetOpen() {
      return Ok(GetFenvaVikManager().GetInvoices(isDebtor, true));
    }

    [Route("receivables/invoices/{id}")]
    [ResponseType(typeof(Invoice))]
    public IHttpActionResult Get(Guid id) {
      var invoice =  GetFenvaVikManager().GetInvoice(id);

      if (invoice == null) {
        return NotFound();
      }

      return Ok(invoice);
    }

    [Route("receivables/invoices/new")]
    [ResponseType(typeof(Invoice))]
    [HttpGet]
    public IHttpActionResult New() {
      // Guid.Empty asks GetInvoice for a new, unsaved invoice instead of a stored one; the debtor
      // role is set on it before it is returned.
      var invoice = GetFenvaVikManager().GetInvoice(Guid.Empty);

      if (invoice == null) {
        return NotFound();
      }

      invoice.personRoleFID = PersonRoleDebtor;

      return Ok(invoice);
    }

    [Route("receivables/invoices")]
    [HttpPost]
    public IHttpActionResult Post([FromBody] Invoice invoice) {
      // Any personRoleFID in the body is replaced, so receivables invoices are always saved with
      // the debtor role.
      invoice.personRoleFID = PersonRoleDebtor;
      var tsm = GetFenvaVikManager();
      return Ok(tsm.SaveInvoice(invoice));
    }

    [Route("receivables/invoices/{id}")]
    [HttpDelete]
    public IHttpActionResult Delete(Guid id) {
      // Returns true whenever DeleteInvoice returns; failures propagate as exceptions.
      GetFenvaVikManager().DeleteInvoice(id);
      return Ok(true);
    }

    [Route("receivables/parties/{id}/invoices")]
    [ResponseType(typeof(IList<Invoice>))]
    [HttpGet]
    public IHttpActionResult GetPartyInvoices(int id, bool? onlyOpen = null) {
      // Same onlyOpen default as the unscoped list, limited to the party with this id.
      return Ok(GetFenvaVikManager().GetPartyInvoices(id, isDebtor, onlyOpen ?? false));
    }

    [Route("receivables/parties/{id}/invoices/open")]
    [ResponseType(typeof(IList<Invoice>))]
    [HttpGet]
    public IHttpActionResult GetOpenPartyInvoices(int id) {
      return Ok(GetFenvaVikManager().GetPartyInvoices(id, isDebtor, true));
    }

    [Route("receivables/parties/{id}/invoices/all")]
    [ResponseType(typeof(IList<Invoice>))]
    [HttpGet]
    public IHttpActionResult GetAllPartyInvoices(int id) {
      return Ok(GetFenvaVikManager().GetPartyInvoices(id, isDebtor, false));
    }

    [Route("receivables/invoices/byinvoicenum/{invoiceNum}")]
    [ResponseType(typeof(Invoice))]
    public IHttpActionResult GetByInvoiceNum(int invoiceNum) {
      // As with the Guid lookup, this action has no HttpGet attribute and relies on the "Get" name
      // prefix.
      var invoice = GetFenvaVikManager().GetInvoiceByInvoiceNum(invoiceNum, true);

      if (invoice == null) {
        return NotFound();
      }

      return Ok(invoice);
    }

    [Route("receivables/invoices/byfreeinvoicenum/{freeInvoiceNum}")]
    [ResponseType(typeof(Invoice))]
    public IHttpActionResult GetByFreeInvoiceNum(string freeInvoiceNum) {
      var invoice = GetFenvaVikManager().GetInvoiceByFreeInvoiceNum(freeInvoiceNum, true);

      if (invoice == null) {
        return NotFound();
      }

      return Ok(invoice);
    }

    [ApiExplorerSettings(IgnoreApi = true)]
    [Route("receivables/invoices/dataview")]
    [HttpPost]
    public IHttpActionResult Post(DataView dataView) {
      var tsm = GetFenvaVikManager();
      tsm.GetReceivablesInvoices(dataView);
      return Ok(dataView);
    }
    
    [Route("receivables/manualpayments")]
    [ResponseType(typeof(IList<Payment>))]
    [HttpGet]
    public IHttpActionResult GetManualPayments() {
      return Ok(GetFenvaVikManager().GetManualPayments(isDebtor));
    }

    [Route("receivables/manualpayments/{id}")]
    [ResponseType(typeof(Payment))]
    [HttpGet]
    public IHttpActionResult GetManualPayment(Guid id) {
      var tsm = GetFenvaVikManager();
      return Ok(tsm.GetManualPayment(id));
    }

    [Route("receivables/manualpayments")]
    [ResponseType(typeof(Payment))]
    [HttpPost]
    public IHttpActionResult PostManualPayment([FromBody] Payment payment) {
      // With isDebtor always true, this sets 2 (debtor) on every payment posted here.
      payment.personRoleFID = isDebtor ? PersonRoleDebtor : PersonRoleCreditor;
      var tsm = GetFenvaVikManager();
      return Ok(tsm.SaveManualPayment(payment));
    }

    [Route("receivables/manualpayments/{id}")]
    [HttpDelete]
    public IHttpActionResult DeleteManualPayment(Guid id) {
      GetFenvaVikManager().DeleteManualPayment(id);
      return Ok(true);
    }

    [Route("receivables/invoices/{id}/pay")]
    [HttpPost]
    [ResponseType(typeof(Payment))]
    public IHttpActionResult PayInvoice(Guid id, [FromUri] DateTime date) {
      var tsm = GetFenvaVikManager();
      return Ok(tsm.PayInvoiceById(id, date));
    }

  }
}
