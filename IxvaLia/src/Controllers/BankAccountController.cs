/*
 * Manages a client's bank accounts: list, lookup by numeric id or by name, save and delete. Each
 * action gets a manager from GetFenvaVikManager and hands the call straight on, and the lookups
 * turn a null result into 404.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;
using NorteNix.Models;
using IxvaLia.TelneZa;

namespace IxvaLia.Controllers
{
    public class BankAccountController : ClientDependentController
    {
        [ResponseType(typeof(IList<BankAccount>))]
        [HttpGet, Route("bankaccounts")]
        public IHttpActionResult Get()
        {
            var bankAccounts = GetFenvaVikManager().GetBankAccounts();
            return Ok(bankAccounts);
        }

        [ResponseType(typeof(BankAccount))]
        [HttpGet, Route("bankaccounts/{id}")]
        public IHttpActionResult Get(int id)
        {
            var bankAccount = GetFenvaVikManager().GetBankAccount(id);
            if (bankAccount == null)
            {
                return NotFound();
            }
            return Ok(bankAccount);
        }

        /// <summary>
        /// Name lookups sit under their own byname segment, so they never share a path shape with
        /// the numeric id route.
        /// </summary>
        [ResponseType(typeof(BankAccount))]
        [HttpGet, Route("bankaccounts/byname/{name}")]
        public IHttpActionResult Get(string name)
        {
            var bankAccount = GetFenvaVikManager().GetBankAccount(name);
            if (bankAccount == null)
            {
                return NotFound();
            }
            return Ok(bankAccount);
        }

        [HttpPost, Route("bankaccounts")]
        public IHttpActionResult Post([FromBody]BankAccount bankAccount)
        {
            // The JSON body is bound into BankAccount, and whatever SaveBankAccount returns is
            // sent back as the 200 body.
            var tm = GetFenvaVikManager();
            return Ok(tm.SaveBankAccount(bankAccount));
        }

        [HttpDelete, Route("bankaccounts/{id}")]
        public IHttpActionResult Delete(int id)
        {
            // The reply is true once DeleteBankAccount returns; an exception from it is not caught
            // here.
            var tm = GetFenvaVikManager();
            tm.DeleteBankAccount(id);
            return Ok(true);
        }
    }
}
