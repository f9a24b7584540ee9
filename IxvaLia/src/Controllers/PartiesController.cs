/*
 * HTTP endpoints to list, fetch, save and delete parties and to save or delete a party's creditor
 * and debtor data. Each action gets the manager from GetFenvaVikManager and returns what it
 * produces. The creditor and debtor posts attach the body to the party named in the URI.
 */
using System.Collections.Generic;
using System.Web.Http;
using System.Web.Http.Description;
using NorteNix.Models;
using IxvaLia.TelneZa;

namespace IxvaLia.Controllers {

  public class PartiesController : ClientDependentController {

    [Route("parties")]
    [ResponseType(typeof(IList<Party>))]
    [HttpGet]
    public IHttpActionResult Get() {
      return Ok(GetFenvaVikManager().GetParties());
    }

    [Route("parties/{id}")]
    [ResponseType(typeof(Party))]
    [HttpGet]
    public IHttpActionResult Get(int id) {
      // The result of GetParty is returned as is, with no NotFound branch as in the number
      // lookups.
      return Ok(GetFenvaVikManager().GetParty(id));
    }

    /// <summary>
    /// The route placeholder partynum binds to partyNum because Web API matches parameter names
    /// case-insensitively.
    /// </summary>
    [Route("parties/bynumber/{partynum}")]
    [ResponseType(typeof(Party))]
    [HttpGet]
    public IHttpActionResult GetByNumber(int partyNum) {
      var party = GetFenvaVikManager().GetPartyByPartyNum(partyNum);

      if (party == null) {
        return NotFound();
      }

      return Ok(party);
    }

    [Route("parties/byfreenumber/{freepartynum}")]
    [ResponseType(typeof(Party))]
    [HttpGet]
    public IHttpActionResult GetByFreeNumber(string freePartyNum) {
      var party = GetFenvaVikManager().GetPartyByFreePartyNum(freePartyNum);

      if (party == null) {
        return NotFound();
      }

      return Ok(party);
    }

    [Route("parties")]
    [HttpPost]
    public IHttpActionResult Post([FromBody]Party party) {
      var tsm = GetFenvaVikManager();
      // The saved result from SaveParty is sent back, so the caller can see any values the manager
      // sets.
      return Ok(tsm.SaveParty(party));
    }

    [Route("parties/{id}")]
    [HttpDelete]
    public IHttpActionResult Delete(int id) {
      GetFenvaVikManager().DeleteParty(id);
      // Returns true whenever DeleteParty returns; an exception thrown inside it propagates
      // instead.
      return Ok(true);
    }

    [Route("parties/{id}/creditor")]
    [HttpPost]
    public IHttpActionResult Post([FromBody] Creditor creditor, [FromUri] int id) {
      // The URI id overwrites any partyFID sent in the body, so the creditor always belongs to the
      // party in the route.
      creditor.partyFID = id;
      var tsm = GetFenvaVikManager();
      return Ok(tsm.SaveCreditor(creditor));
    }

    [Route("parties/{id}/creditor")]
    [HttpDelete]
    public IHttpActionResult DeleteCreditor(int id) {
      // The route id is passed to DeleteCreditor unchanged.
      GetFenvaVikManager().DeleteCreditor(id);
      return Ok(true);
    }

    [Route("parties/{id}/debtor")]
    [HttpPost]
    public IHttpActionResult Post([FromBody] Debtor debtor, [FromUri] int id) {
      // The same URI-over-body rule as for creditors applies to the debtor's partyFID.
      debtor.partyFID = id;
      FenvaVikManager tsm = GetFenvaVikManager();
      return Ok(tsm.SaveDebtor(debtor));
    }

    [Route("parties/{id}/debtor")]
    [HttpDelete]
    public IHttpActionResult DeleteDebtor(int id) {
      GetFenvaVikManager().DeleteDebtor(id);
      return Ok(true);
    }
  }
}
