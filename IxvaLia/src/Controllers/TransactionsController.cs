/*
 * Exposes transaction endpoints over Web API routes, each fetching the manager from the base class
 * and passing route or query values straight to it. Single-item lookups by Guid or document number
 * answer 404 when the manager yields null, while list, save and delete answers are wrapped in a
 * 200 unchanged. The new-transaction route reuses the Guid lookup with Guid.Empty, then sets the
 * requested type on the returned model before sending it. The controller declares no fields of its
 * own.
 */
using AutoMapper;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;
using IxvaLia.TelneZa;

namespace IxvaLia.Controllers {
    /// <summary>
    /// Every action reaches the accounting system through GetFenvaVikManager(); a null result
    /// is turned into 404 rather than an empty 200.
    /// </summary>
    public class TransactionsController : FiscalYearDependentController {

        [Route("transactions/{id}")]
        [ResponseType(typeof(NorteNix.Models.Transaction))]
        [HttpGet]
        public IHttpActionResult Get(Guid id) {
            var transactionModel = GetFenvaVikManager().GetTransaction(id);
            if (transactionModel == null) {
                return NotFound();
            }
            return Ok(transactionModel);
        }

        [Route("transactions/bydocnum/{docNum}")]
        [ResponseType(typeof(NorteNix.Models.Transaction))]
        [HttpGet]
        public IHttpActionResult GetByDocNum(int docNum) {
            // docNum is an int, so this calls the int overload of GetTransaction, not the Guid one
            // used by Get(Guid).
            var transactionModel = GetFenvaVikManager().GetTransaction(docNum);
            if (transactionModel == null) {
                return NotFound();
            }
            return Ok(transactionModel);
        }

        [Route("transactions")]
        [ResponseType(typeof(IList<NorteNix.Models.Transaction>))]
        [HttpGet]
        public IHttpActionResult Get() {
            var transactionModels = GetFenvaVikManager().GetTransactions();
            return Ok(transactionModels);
        }

        [Route("vatPosting")]
        [ResponseType(typeof(NorteNix.Models.Posting))]
        [HttpGet]
        public IHttpActionResult GetVatPosting(string vatCode, decimal grossAmount, decimal grossFcAmount, bool isInclusive = true) {
            var serviceMan = GetFenvaVikManager();
            return Ok(serviceMan.GetVatPosting(vatCode, grossAmount, grossFcAmount, isInclusive));
        }

        [Route("transactions/new/{transactionType}")]
        [ResponseType(typeof(NorteNix.Models.Transaction))]
        [HttpGet]
        public IHttpActionResult New(int transactionType) {
            // Guid.Empty asks the manager for the record under the empty key. The route's type is
            // then written onto that result, and nothing in this action saves it.
            var transactionModel = GetFenvaVikManager().GetTransaction(Guid.Empty);
            if (transactionModel == null) {
                return NotFound();
            }
            transactionModel.transactionTypeFID = transactionType;
            return Ok(transactionModel);
        }

        [Route("transactions")]
        [HttpPost]
        public IHttpActionResult Post([FromBody]NorteNix.Models.Transaction transaction) {
            var serviceMan = GetFenvaVikManager();
            var newTransaction = serviceMan.SaveTransaction(transaction);
            return Ok(newTransaction);
        }

        [Route("transactions/{id}")]
        [HttpDelete]
        public IHttpActionResult Delete(Guid id) {
            GetFenvaVikManager().DeleteTransaction(id);
            // Ok(true) is sent only after DeleteTransaction returns, so any exception it throws
            // escapes before this line.
            return Ok(true);
        }

    }

}
