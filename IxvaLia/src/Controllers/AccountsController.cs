/*
 * Serves accounts through a controller that requires a fiscal year: the full list, one account by
 * id with 404 when the manager returns null, and an account's postings between two dates.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;
using NorteNix.Models;
using IxvaLia.TelneZa;

namespace IxvaLia.Controllers
{
    public class AccountsController : FiscalYearDependentController
    {
        [ResponseType(typeof(IList<Account>))]
        [HttpGet, Route("accounts")]
        public IHttpActionResult Get()
        {
            var accounts = GetFenvaVikManager().GetAccounts();
            return Ok(accounts);
        }

        [ResponseType(typeof(Account))]
        [HttpGet, Route("accounts/{id}")]
        public IHttpActionResult Get(int id)
        {
            var account = GetFenvaVikManager().GetAccount(id);
            if(account == null)
            {
                return NotFound();
            }
            return Ok(account);
        }

        /// <summary>
        /// Both dates are read from the query string, and the postings list goes back as it is,
        /// with no 404 check for an unknown account id.
        /// </summary>
        [ResponseType(typeof(IList<BalancePosting>))]
        [HttpGet, Route("accounts/{id}/statement")]
        public IHttpActionResult GetStatement(int id, [FromUri] DateTime dateFrom, [FromUri] DateTime dateUntil)
        {
            var statements = GetFenvaVikManager().GetAccountStatement(id, dateFrom, dateUntil);
            return Ok(statements);
        }
    }
}
