/*
 * Serves several lookup tables in one call. The caller names the tables in strings, and each name,
 * compared in lower case, selects one FenvaVikManager getter. Each non-null result is turned into
 * a list of objects and added to an outer list in the order the names were given, so the client
 * reads the tables by position. A single unrecognised name ends the request with 404 and drops
 * every table already gathered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using System.Web.Http.Description;
using IxvaLia.TelneZa;
using NorteNix.Models;

namespace IxvaLia.Controllers
{
    [ApiExplorerSettings(IgnoreApi = true)]
    public class MDController : FiscalYearDependentController
    {
        [Route("md")]
        [ResponseType(typeof(IList<IList<Object>>))]
        public IHttpActionResult Get(string[] strings)
        {
            // Outer result, with one entry for each name whose getter returned a non-null list.
            IList<List<Object>> lists = new List<List<Object>>();

            // Example: ["Banks","VATs"] gives [banks, vats]. If GetBanks returns null, the answer
            // is just [vats], so later tables move up one position. A repeated name adds its table
            // again, and an empty array gives 200 with an empty list.
            foreach(String s in strings)
            {
                // Lowering makes the match case-insensitive: "PayTerms" and "payterms" reach the
                // same case.
                switch(s.ToLower())
                {
                    case "banks":
                        IList<Bank> banks = GetFenvaVikManager().GetBanks();
                        if(banks != null)
                        {
                            // Cast<object>() followed by ToList copies the typed items into a
                            // List<object>, so tables of different element types fit in one outer
                            // list; the other cases repeat this step.
                            var tmpList = (banks.Cast<object>()).ToList<Object>();
                            lists.Add(tmpList);
                        }
                        break;

                    case "bankaccounts":
                        IList<BankAccount> bankAccounts = GetFenvaVikManager().GetBankAccounts();
                        if(bankAccounts != null)
                        {
                            var tmpList = (bankAccounts.Cast<object>()).ToList<Object>();
                            lists.Add(tmpList);
                        }
                        break;

                    case "countries":
                        IList<Country> countries = GetFenvaVikManager().GetCountries();
                        if(countries != null)
                        {
                            var tmpList = (countries.Cast<object>()).ToList<Object>();
                            lists.Add(tmpList);
                        }
                        break;

                    case "currencies":
                        IList<Currency> currencies = GetFenvaVikManager().GetCurrencies();
                        if(currencies != null)
                        {
                            var tmpList = (currencies.Cast<object>()).ToList<Object>();
                            lists.Add(tmpList);
                        }
                        break;

                    case "interests":
                        IList<Interest> interests = GetFenvaVikManager().GetInterests();
                        if(interests != null)
                        {
                            var tmpList = (interests.Cast<object>()).ToList<Object>();
                            lists.Add(tmpList);
                        }
                        break;

                    case "languages":
                        IList<Language> languages = GetFenvaVikManager().GetLanguages();
                        if(languages != null)
                        {
                            var tmpList = (languages.Cast<object>()).ToList<Object>();
                            lists.Add(tmpList);
                        }
                        break;

                    case "payterms":
                        IList<PayTerm> payTerms = GetFenvaVikManager().GetPayTerms();
                        if(payTerms != null)
                        {
                            var tmpList = (payTerms.Cast<object>()).ToList<Object>();
                            lists.Add(tmpList);
                        }
                        break;

                    case "paytypes":
                        IList<PayType> payTypes = GetFenvaVikManager().GetPayTypes();
                        if(payTypes != null)
                        {
                            var tmpList = (payTypes.Cast<object>()).ToList<Object>();
                            lists.Add(tmpList);
                        }
                        break;

                    case "vats":
                        IList<VAT> vats = GetFenvaVikManager().GetVATs();
                        if(vats != null)
                        {
                            var tmpList = (vats.Cast<object>()).ToList<Object>();
                            lists.Add(tmpList);
                        }
                        break;

                    case "accounts":
                        IList<Account> accounts = GetFenvaVikManager().GetAccounts();
                        if(accounts != null)
                        {
                            var tmpList = (accounts.Cast<object>()).ToList<Object>();
                            lists.Add(tmpList);
                        }
                        break;

                    // Any name outside the ten cases returns here, even after other tables were
                    // fetched, so ["banks","foo"] gets 404 rather than a partial result.
                    default:
                        return NotFound();
                }
            }
            return Ok(lists);
        }
    }
}
