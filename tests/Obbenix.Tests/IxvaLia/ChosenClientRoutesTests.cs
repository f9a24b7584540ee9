using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using IxtaVik;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Obbenix.Tests.IxvaLia
{
    /// <summary>
    /// The REST routes of a chosen client (client "Demo", fiscal year 1) through the REST server as
    /// its App hosts it, each session's client class and server session holding the client.
    /// </summary>
    public class ChosenClientRoutesTests
    {
        const string Client = "clients/1/", Year = "clients/1/fiscalYears/1/";

        /// <summary>The answer of a route as JSON; the status must be the expected one.</summary>
        static JToken Call(HttpClient client, HttpMethod method, string route, string json = null, HttpStatusCode status = HttpStatusCode.OK)
        {
            var answer = client.Send(method, route, json);
            Assert.True(answer.Key == status, route + ": " + (int)answer.Key + " " + answer.Value);
            return answer.Value.Length == 0 ? null : JToken.Parse(answer.Value);
        }

        /// <summary>A command no route sends (the client's master data its screens make), through the session's client class.</summary>
        static TzQuery Command(PelvaTor.TzClientManager manager, TzCommand cmd, params TzDataRow[] rows)
        {
            using (TzQuery query = new TzQuery(cmd))
            {
                foreach (TzDataRow row in rows)
                    query.DS.Tables.Add(row.ExportToDataTable());
                TzQuery reply = manager.ProcessQuery(query, false);
                Assert.Equal(TzCommandError.OK, reply.Result);
                return reply;
            }
        }

        /// <summary>Clients made by POST clients, each with its name and the first five letters of it as its code.</summary>
        static void PostClients(HttpClient client, params string[] names)
        {
            foreach (string name in names)
                Call(client, HttpMethod.Post, "clients", "{\"name\":\"" + name + "\",\"code\":\"" + name.Substring(0, 5).ToUpper() + "\"}");
        }

        static TzDataRow Row(TzTable table, params object[] values)
        {
            var row = new TzDataRow(table);
            for (int i = 0; i < values.Length; i += 2)
                row[(Enum)values[i]].Value = values[i + 1];
            return row;
        }

        /// <summary>
        /// Master data of the client: a country, a currency, a partner and a number range made by
        /// their screens' commands are listed and found (by ID and code; an unknown code is 404), a
        /// currency with the current rate its save keeps, listed with its ISO code and its daily rate,
        /// another's changed code kept;
        /// a bank and a cost centre created through their routes are listed, the bank (address, zip code, post
        /// address, city, PC account, SWIFT) listed, read and found by its code with all of them; a bank account of
        /// the bank, created with a spaced IBAN, is read with it normalised; the bank is not deleted while the account
        /// uses it (400, both unchanged), then the account and the bank are; the defaults give the year's default number range (the one saved, which the year takes) and its current number.
        /// </summary>
        [Fact]
        public void MasterDataRoutesAnswerTheClientsRows()
        {
            HostedRestServer.WithChosenClient((client, manager, clientDB) =>
            {
                Command(manager, TzCommand.SaveCountries, Row(TzTable.Country, TzCountryFilter.CountryIsoCode, "CH", TzCountryFilter.CountryName, "Switzerland")).Dispose();
                Command(manager, TzCommand.CurrencySave, Row(TzTable.Currency, TzCurrencyFilter.Isocode, "CHF", TzCurrencyFilter.Name, "Swiss franc")).Dispose();
                Command(manager, TzCommand.CurrencySave, Row(TzTable.Currency, TzCurrencyFilter.Isocode, "EUR", TzCurrencyFilter.Name, "Euro", TzCurrencyFilter.tz_CurrencyCurrentRate, 0.95m)).Dispose();
                Command(manager, TzCommand.PartnerSave, Row(TzTable.Partner, TzPartnerFilter.Name, "Holding AG", TzPartnerFilter.Participation, 40m)).Dispose();
                Command(manager, TzCommand.NumRangeSave, Row(TzTable.NumRange, TzNumRangeFilter.StartNum, 1, TzNumRangeFilter.CurrNum, 7, TzNumRangeFilter.StopNum, 99999)).Dispose();

                Assert.Equal("Switzerland", (string)Call(client, HttpMethod.Get, Client + "countries").Single()["name"]);
                Assert.Equal("CH", (string)Call(client, HttpMethod.Get, Client + "countries/1")["code"]);
                Assert.Equal(1, (int)Call(client, HttpMethod.Get, Client + "countries/bycode/CH")["id"]);
                Call(client, HttpMethod.Get, Client + "countries/bycode/DE", status: HttpStatusCode.NotFound);
                Assert.Equal("Swiss franc", (string)Call(client, HttpMethod.Get, Year + "currencies/bycode/CHF")["name"]);
                Assert.Equal(0.95m, (decimal)Call(client, HttpMethod.Get, Year + "currencies/bycode/EUR")["rate"]);
                Command(manager, TzCommand.CurrencyRateSave, Row(TzTable.CurrencyRate, TzCurrencyRateFilter.CurrencyFID, 2, TzCurrencyRateFilter.DateFrom, new DateTime(2026, 2, 1), TzCurrencyRateFilter.Rate, 0.93m, TzCurrencyRateFilter.ModDate, DateTime.Now)).Dispose();
                Command(manager, TzCommand.CurrencySave, Row(TzTable.Currency, TzCurrencyFilter.ID, 1, TzCurrencyFilter.Isocode, "CHW", TzCurrencyFilter.Name, "Swiss franc")).Dispose();
                JToken[] currencies = Call(client, HttpMethod.Get, Year + "currencies").ToArray();
                Assert.Equal(new[] { "CHW", "EUR" }, currencies.Select(c => (string)c["isoCode"]));
                Assert.Equal((new DateTime(2026, 2, 1), 0.93m), ((DateTime)currencies[1]["dailyRates"].Single()["dateFrom"], (decimal)currencies[1]["dailyRates"].Single()["rate"]));
                Assert.Equal(40m, (decimal)Call(client, HttpMethod.Get, Client + "partners").Single()["participation"]);
                JToken range = Call(client, HttpMethod.Get, Year + "numranges").Single();
                Assert.Equal((1, 1), ((int)range["fiscalYearFID"], (int)range["startNum"]));

                string[] fields = { "code", "name", "address", "zipCode", "postAddress", "city", "bankPC", "swift" };
                string kb = "KB|Kantonalbank|Bundesplatz 8|3011|Postfach|Bern|30-106-9|KBBECH22";
                JToken bank = Call(client, HttpMethod.Post, Client + "banks", new JObject(fields.Zip(kb.Split('|'), (f, v) => new JProperty(f, v))).ToString());
                Func<string[]> banks = () => new[] { Call(client, HttpMethod.Get, Client + "banks").Single(), Call(client, HttpMethod.Get, Client + "banks/" + bank["id"]), Call(client, HttpMethod.Get, Client + "banks/bycode/KB") }
                    .Select(b => string.Join("|", fields.Select(f => (string)b[f]))).ToArray();
                Assert.Equal(new[] { kb, kb, kb }, banks());
                JToken account = Call(client, HttpMethod.Post, Client + "bankaccounts", "{\"name\":\"Current account\",\"iban\":\"ch93 0076 2011 6238 5295 7\",\"bankFID\":" + bank["id"] + "}");
                Assert.Equal("Data Dependencies", (string)Call(client, HttpMethod.Delete, Client + "banks/" + bank["id"], status: HttpStatusCode.BadRequest)["message"]);
                Assert.Equal(new[] { kb, kb, kb }, banks());
                Assert.Equal(("CH9300762011623852957", (int)bank["id"]), ((string)Call(client, HttpMethod.Get, Client + "bankaccounts/" + account["id"])["iban"], (int)Call(client, HttpMethod.Get, Client + "bankaccounts/" + account["id"])["bankFID"]));
                Call(client, HttpMethod.Delete, Client + "bankaccounts/" + account["id"]);
                Assert.Empty(Call(client, HttpMethod.Get, Client + "bankaccounts"));
                Call(client, HttpMethod.Delete, Client + "banks/" + bank["id"]);
                Assert.Empty(Call(client, HttpMethod.Get, Client + "banks"));
                Call(client, HttpMethod.Post, Client + "costcenters", "{\"code\":\"100\",\"name\":\"Sales\"}");
                Assert.Equal("100", (string)Call(client, HttpMethod.Get, Client + "costcenters").Single()["code"]);
                JToken defaults = Call(client, HttpMethod.Get, Year + "defaults");
                Assert.Equal((1, 7, 1, 7), ((int)defaults["defSimpleNumRangeFID"], (int)defaults["defSimpleCurrNum"], (int)defaults["defSalesInvoiceNumRangeFID"], (int)defaults["defSalesInvoiceCurrNum"]));
            });
        }

        /// <summary>
        /// The ledger: a chart with Cash 1000 and Sales 3000 made by the chart's commands and a
        /// number range; its accounts, chart, tree and account areas (also one no account is in) are listed; a booking posted
        /// before the year has its number range is refused (the import's error) and not stored; one posted
        /// through the route gets document number 1, is read with its postings (also found by its number) and listed, books its amount on the
        /// accounts' balances, the chart's monthly statement and the account's statement (the opening
        /// balance, then the posting with its balance, number, date, text and contra account) and the preview of an
        /// account statement report (stored: no command stores a report) its postings on both accounts; the gl view lists its
        /// postings in document order, by a filter, in another order, the top one and a page; a booking dated before the fiscal
        /// year is refused with the server's message; the booking posted again as read, its amounts changed, keeps its
        /// number, is the one listed and gives the balances its new amounts, and keeps it (found by it) beside the next booking's (in June: the
        /// statement from May opens with the balance at its first day, then lists it), whose number a booking after its deletion does not take (numranges, which marks the range
        /// default, defaults and the database then give the range's current number one past it); the booking deleted is no more listed nor read,
        /// nor in the account's statement or the report's preview, and the gl view marks its postings (the replaced too) deleted.
        /// </summary>
        [Fact]
        public void LedgerRoutesPostAndListABooking()
        {
            HostedRestServer.WithChosenClient((client, manager, clientDB) =>
            {
                Command(manager, TzCommand.SaveCoa, Row(TzTable.COA, TzCOAFilter.Name, "Main", TzCOAFrnFilter.ParentID, -1)).Dispose();
                Receivables.Books.Run(clientDB, "UPDATE COA SET IsMaster = 1");
                Command(manager, TzCommand.SaveAccArea, Row(TzTable.AccountArea, TzAccountAreaFilter.Name, "Balance", TzAccountAreaFilter.BalanceOrNominal, true)).Dispose();
                Command(manager, TzCommand.SaveAccArea, Row(TzTable.AccountArea, TzAccountAreaFilter.Name, "Result", TzAccountAreaFilter.BalanceOrNominal, false)).Dispose();
                foreach (var account in new[] { Tuple.Create("1000", "Cash", 1), Tuple.Create("3000", "Sales", 3) })
                    Command(manager, TzCommand.NewAccount, Row(TzTable.Account, TzAccountFilter.Code, account.Item1, TzAccountFilter.Name, account.Item2, TzAccountFilter.AccTypeFID, account.Item3,
                        TzAccountFrnFilter.COACode, account.Item1, TzAccountFrnFilter.COAName, account.Item2), new TzDataRow(TzTable.COATreeView)).Dispose();
                string posting = "{{\"accountFID\":{0},\"contraAccountFID\":{4},\"isDebit\":{1},\"amount\":{2},\"fcAmount\":{2},\"exchangeRate\":1,\"text\":\"Sale\",\"postingIndex\":{3}}}";
                string sale = "{\"docDate\":\"2026-02-10T00:00:00\",\"postings\":[" + string.Format(posting, 1, "true", 100, 0, 2) + "," + string.Format(posting, 2, "false", 100, 1, 1) + "]}";
                Assert.Equal("Exists Import Errors", (string)Call(client, HttpMethod.Post, Year + "transactions", sale, HttpStatusCode.BadRequest)["message"]);
                Assert.Empty(Call(client, HttpMethod.Get, Year + "transactions"));
                Command(manager, TzCommand.NumRangeSave, Row(TzTable.NumRange, TzNumRangeFilter.StartNum, 1, TzNumRangeFilter.CurrNum, 1, TzNumRangeFilter.StopNum, 99999)).Dispose();

                Assert.Equal(new[] { "1000", "3000" }, Call(client, HttpMethod.Get, Year + "accounts").Select(a => (string)a["code"]));
                Assert.Equal("Sales", (string)Call(client, HttpMethod.Get, Year + "accounts/2")["name"]);
                Assert.Equal("Main", (string)Call(client, HttpMethod.Get, Client + "coas").Single()["name"]);
                Assert.Equal(new[] { "1000", "3000" }, Call(client, HttpMethod.Get, Year + "coatreeviews").Select(i => (string)i["code"]).OrderBy(c => c));
                Assert.Equal(new[] { "Balance", "Result" }, Call(client, HttpMethod.Get, Client + "accountareas").Select(a => (string)a["name"]));

                JToken booking = Call(client, HttpMethod.Post, Year + "transactions", sale);
                Assert.Equal(1, (int)booking["docNum"]);
                Assert.Equal(new[] { 1, 2 }, Call(client, HttpMethod.Get, Year + "transactions/" + booking["id"])["postings"].Select(p => (int)p["accountFID"]));
                Assert.Equal((string)booking["id"], (string)Call(client, HttpMethod.Get, Year + "transactions/bydocnum/1")["id"]);
                JToken listed = Call(client, HttpMethod.Get, Year + "transactions").Single();
                Assert.Equal((string)booking["id"], (string)listed["id"]);
                Assert.Equal(new[] { 100m, 100m }, listed["postings"].Select(p => (decimal)p["amount"]));
                Assert.Equal(new[] { 100m, 100m }, Call(client, HttpMethod.Get, Year + "accounts").Select(a => (decimal)a["balance"]));
                JToken statement = Call(client, HttpMethod.Get, Client + "charts/statement?code=1000&date=2026-03-01&periodName=month&periodsCount=2");
                Assert.Equal(new[] { 2, 3 }, statement["periodBalances"].Select(b => (int)b["period"]["number"]));
                Assert.All(statement["periodBalances"], b => Assert.Equal(100m, (decimal)b["amount"]));
                JToken lines = Call(client, HttpMethod.Get, Year + "accounts/1/statement?dateFrom=2026-01-01&dateUntil=2026-12-31");
                Assert.Equal(new[] { 0m, 100m }, lines.Select(l => (decimal)l["debitAmount"]));
                Assert.Equal(new[] { 0m, 100m }, lines.Select(l => (decimal)l["balance"]));
                Assert.Equal("1 2026-02-10 Sale 3000", string.Format("{0} {1:yyyy-MM-dd} {2} {3}", (int)lines[1]["docNum"], (DateTime)lines[1]["docDate"], lines[1]["text"], lines[1]["contraAccountCode"]));

                Guid report = JalraRex.ReportTests.CommonReport(clientDB, TzReportType.AccountStatement);
                Assert.Matches("<td>1000</td><td>Cash</td>(.|\\n)*<td>Sale</td>(.|\\n)*<td>3000</td><td>Sales</td>(.|\\n)*<td>Sale</td>", (string)Call(client, HttpMethod.Get, Year + "reports/" + report + "/preview"));
                JToken gl = Call(client, HttpMethod.Post, Year + "gl", "{}");
                Assert.Equal((2, "1000 3000 1 2026-02-10 Sale 100 True|3000 1000 1 2026-02-10 Sale 100 False"), ((int)gl["totalItemsCount"], GlRows(gl)));
                Assert.Equal("3000 1000 1 2026-02-10 Sale 100 False", GlRows(Call(client, HttpMethod.Post, Year + "gl", "{\"FilterFields\":[{\"name\":\"accountCode\",\"value\":\"3000\",\"operation\":\"=\"}]}")));
                Assert.Equal("3000 1000 1 2026-02-10 Sale 100 False", GlRows(Call(client, HttpMethod.Post, Year + "gl", "{\"OrderFields\":[{\"name\":\"accountCode\",\"isAsc\":false}],\"topValue\":1}")));
                gl = Call(client, HttpMethod.Post, Year + "gl", "{\"startIndex\":1,\"itemsCount\":1}");
                Assert.Equal((2, 1, "3000 1000 1 2026-02-10 Sale 100 False"), ((int)gl["totalItemsCount"], (int)gl["itemsCount"], GlRows(gl)));
                JToken refused = Call(client, HttpMethod.Post, Year + "transactions", "{\"docDate\":\"2025-02-10T00:00:00\",\"postings\":[" + string.Format(posting, 1, "true", 100, 0, 2) + "," + string.Format(posting, 2, "false", 100, 1, 1) + "]}", HttpStatusCode.BadRequest);
                Assert.Equal("Fiscal Year Not Found", (string)refused["message"]);
                JToken changed = Call(client, HttpMethod.Get, Year + "transactions/" + booking["id"]);
                foreach (JToken p in changed["postings"])
                    p["amount"] = p["fcAmount"] = 150m;
                booking = Call(client, HttpMethod.Post, Year + "transactions", changed.ToString());
                Assert.Equal(1, (int)booking["docNum"]);
                Assert.Equal(new[] { 150m, 150m }, Call(client, HttpMethod.Get, Year + "transactions").Single()["postings"].Select(p => (decimal)p["amount"]));
                Assert.Equal(new[] { 150m, 150m }, Call(client, HttpMethod.Get, Year + "accounts").Select(a => (decimal)a["balance"]));
                JToken next = Call(client, HttpMethod.Post, Year + "transactions", sale.Replace("02-10", "06-10"));
                Assert.Equal(new[] { 1, 2 }, Call(client, HttpMethod.Get, Year + "transactions").Select(t => (int)t["docNum"]).OrderBy(n => n));
                Assert.Equal((string)booking["id"], (string)Call(client, HttpMethod.Get, Year + "transactions/bydocnum/1")["id"]);
                Assert.Equal(new[] { "05-01 0 150", "06-10 100 250" }, Call(client, HttpMethod.Get, Year + "accounts/1/statement?dateFrom=2026-05-01&dateUntil=2026-12-31")
                    .Select(l => string.Format("{0:MM-dd} {1:0} {2:0}", (DateTime)l["docDate"], (decimal)l["debitAmount"], (decimal)l["balance"])));
                Call(client, HttpMethod.Delete, Year + "transactions/" + next["id"]);
                next = Call(client, HttpMethod.Post, Year + "transactions", sale);
                Assert.Equal(3, (int)next["docNum"]);
                JToken range = Call(client, HttpMethod.Get, Year + "numranges").Single();
                Assert.Equal((4, true, 4, 4), ((int)range["currNum"], (bool)range["isDefault"], (int)Call(client, HttpMethod.Get, Year + "defaults")["defSimpleCurrNum"], Convert.ToInt32(Receivables.Books.Scalar(clientDB, "SELECT CurrNum FROM NumRange"))));
                Call(client, HttpMethod.Delete, Year + "transactions/" + next["id"]);

                Call(client, HttpMethod.Delete, Year + "transactions/" + booking["id"]);
                Assert.Empty(Call(client, HttpMethod.Get, Year + "transactions"));
                Assert.Equal("No Data", (string)Call(client, HttpMethod.Get, Year + "transactions/" + booking["id"], status: HttpStatusCode.BadRequest)["message"]);
                Assert.Equal(new[] { 0m }, Call(client, HttpMethod.Get, Year + "accounts/1/statement?dateFrom=2026-01-01&dateUntil=2026-12-31").Select(l => (decimal)l["balance"]));
                Assert.Equal(Enumerable.Repeat(true, 8), Call(client, HttpMethod.Post, Year + "gl", "{}")["data"].Select(p => (bool)p["isDeleted"]));
                Assert.DoesNotContain("<td>Sale</td>", (string)Call(client, HttpMethod.Get, Year + "reports/" + report + "/preview"));
            });
        }

        /// <summary>The rows of a gl answer: account, contra account, number, date, text, amount, debit side.</summary>
        static string GlRows(JToken gl)
        {
            return string.Join("|", gl["data"].Select(p => string.Format("{0} {1} {2} {3:yyyy-MM-dd} {4} {5:0} {6}", p["accountCode"], p["contraAccount"], (int)p["docNum"], (DateTime)p["docDate"], p["text"], (decimal)p["amount"], (bool)p["isDebit"])));
        }

        /// <summary>
        /// The statement of an income account (the seeded books' Revenue 3200): 100 booked in
        /// February, then 100 net with VAT V77 in March; the running balance goes on through the
        /// year (100, then 200) and the line with VAT names its code.
        /// </summary>
        [Fact]
        public void IncomeAccountStatementRunsItsBalanceThroughTheYear()
        {
            HostedRestServer.WithChosenClient((client, manager, clientDB) =>
            {
                Receivables.Books.Seed(manager, clientDB);
                string posting = "{{\"accountFID\":{0},\"contraAccountFID\":{1},\"isDebit\":{2},\"amount\":{3},\"fcAmount\":{3},\"exchangeRate\":1,\"text\":\"Sale\",\"postingIndex\":{4}{5}}}";
                string vat = ",\"vatFID\":" + Receivables.Books.Vat.ID + ",\"vatAccountFID\":" + Receivables.Books.OutputVat + ",\"vatAmount\":7.7";
                foreach (var sale in new[] { Tuple.Create("2026-02-10", "100", ""), Tuple.Create("2026-03-10", "107.7", vat) })
                    Call(client, HttpMethod.Post, Year + "transactions", "{\"docDate\":\"" + sale.Item1 + "\",\"postings\":[" + string.Format(posting, Receivables.Books.Bank, Receivables.Books.Revenue, "true", sale.Item2, 0, "")
                        + "," + string.Format(posting, Receivables.Books.Revenue, Receivables.Books.Bank, "false", 100, 1, sale.Item3) + "]}");
                JToken[] lines = Call(client, HttpMethod.Get, Year + "accounts/" + Receivables.Books.Revenue + "/statement?dateFrom=2026-01-01&dateUntil=2026-12-31").ToArray();
                Assert.Equal(new[] { "0 ", "100 ", "200 V77" }, lines.Select(l => string.Format("{0:0} {1}", (decimal)l["balance"], l["vatCode"])));
            });
        }

        /// <summary>
        /// Parties: a party created with its contact person is listed and read; its debtor with a pay
        /// method alone, while the client has no payment term (as a client made by POST clients), is
        /// refused and not saved; with a payment term (as a new client from a template has it) the party
        /// is changed (name and person: company, address, zip code, city in a country, phone, e-mail) and found by its number and its free number; its debtor (with its payment
        /// term and currency) and its creditor, each with a person and a bank account, are read back
        /// with the party, the debtor's person and bank account changed (a new IBAN) and read back, its receivables and the payables
        /// (without the onlyOpen query) listed empty; the debtor's pay method posted with a bank is read back with it; a bank account and a bank the debtor's pay method uses are not deleted (400);
        /// the party is deleted with its roles, persons and pay methods and no more listed, and the bank account and bank then are; a
        /// party without a name is refused; a party posted with its debtor is read back with it. Beside it a party with a creditor, one with
        /// both and one with neither: GET parties lists each one's isHaveDebtor and isHaveCreditor as GET parties/{id} reads them. Without invoices
        /// the first one's debtor, the second's creditor and the third's creditor are deleted with their persons and pay methods, the parties kept.
        /// </summary>
        [Fact]
        public void PartyRoutesCreateReadAndDeleteAPartyWithItsRoles()
        {
            HostedRestServer.WithChosenClient((client, manager, clientDB) =>
            {
                Command(manager, TzCommand.SaveCountries, Row(TzTable.Country, TzCountryFilter.CountryIsoCode, "CH", TzCountryFilter.CountryName, "Switzerland")).Dispose();
                Command(manager, TzCommand.CurrencySave, Row(TzTable.Currency, TzCurrencyFilter.Isocode, "CHF", TzCurrencyFilter.Name, "Swiss franc")).Dispose();
                JToken party = Call(client, HttpMethod.Post, Client + "parties", "{\"name\":\"Muster AG\",\"shortName\":\"MUSTER\",\"person\":{\"lastName\":\"Muster\"}}");
                string route = Client + "parties/" + party["id"];
                Assert.Equal("Exists Import Errors", (string)Call(client, HttpMethod.Post, route + "/debtor", "{\"payMethods\":[{\"iban\":\"CH9300762011623852957\"}]}", HttpStatusCode.BadRequest)["message"]);
                Assert.Empty(Call(client, HttpMethod.Get, route)["debtor"]["payMethods"]);
                Receivables.Books.Run(clientDB, "INSERT INTO PayTerm (ClientFID, Code, description, dueDays) VALUES (1, '30', '30 days net', 30)");
                Assert.Equal("MUSTER", (string)Call(client, HttpMethod.Get, Client + "parties").Single()["shortName"]);
                Assert.Equal("Muster", (string)Call(client, HttpMethod.Get, route)["person"]["lastName"]);
                Call(client, HttpMethod.Post, Client + "parties", "{\"id\":" + party["id"] + ",\"partyNum\":" + party["partyNum"] + ",\"name\":\"Muster Holding AG\",\"shortName\":\"MUSTER\",\"freePartyNum\":\"M-1\",\"person\":{\"lastName\":\"Meier\",\"company\":\"Muster Holding AG\","
                    + "\"address\":\"Bahnhofstrasse 1\",\"zipCode\":\"3000\",\"city\":\"Bern\",\"countryFID\":1,\"phone\":\"031 123 45 67\",\"email\":\"info@muster.ch\"}}");
                JToken changed = Call(client, HttpMethod.Get, Client + "parties/bynumber/" + party["partyNum"]);
                Assert.Equal((1, "Muster Holding AG", "Meier"), ((int)changed["partyNum"], (string)changed["name"], (string)changed["person"]["lastName"]));
                Assert.Equal("Muster Holding AG|Bahnhofstrasse 1|3000|Bern|1|031 123 45 67|info@muster.ch", string.Join("|", new[] { "company", "address", "zipCode", "city", "countryFID", "phone", "email" }.Select(f => (string)changed["person"][f])));
                Assert.Equal((int)party["id"], (int)Call(client, HttpMethod.Get, Client + "parties/byfreenumber/M-1")["id"]);
                Assert.Equal("Muster Holding AG", (string)Call(client, HttpMethod.Get, Client + "parties").Single()["name"]);
                Call(client, HttpMethod.Post, route + "/debtor", "{\"payTermFID\":1,\"currencyFID\":1,\"person\":{\"lastName\":\"Keller\"},\"payMethods\":[{\"iban\":\"CH9300762011623852957\"}]}");
                Call(client, HttpMethod.Post, route + "/creditor", "{\"person\":{\"lastName\":\"Huber\"},\"payMethods\":[{\"iban\":\"CH5604835012345678009\"}]}");
                JToken read = Call(client, HttpMethod.Get, route);
                Assert.True((bool)read["isHaveDebtor"] && (bool)read["isHaveCreditor"]);
                Assert.Equal(("Keller", "CH9300762011623852957", 1, 1), ((string)read["debtor"]["person"]["lastName"], (string)read["debtor"]["payMethods"].Single()["iban"], (int)read["debtor"]["payTermFID"], (int)read["debtor"]["currencyFID"]));
                Assert.Equal(("Huber", "CH5604835012345678009"), ((string)read["creditor"]["person"]["lastName"], (string)read["creditor"]["payMethods"].Single()["iban"]));
                Call(client, HttpMethod.Post, route + "/debtor", "{\"person\":{\"lastName\":\"Keller-Frei\"},\"payMethods\":[{\"id\":" + read["debtor"]["payMethods"].Single()["id"] + ",\"iban\":\"CH4431999123000889012\"}]}");
                read = Call(client, HttpMethod.Get, route)["debtor"];
                Assert.Equal(("Keller-Frei", "CH4431999123000889012"), ((string)read["person"]["lastName"], (string)read["payMethods"].Single()["iban"]));
                Assert.Empty(Call(client, HttpMethod.Get, Year + "receivables/parties/" + party["id"] + "/invoices"));
                Assert.Empty(Call(client, HttpMethod.Get, Year + "payables/invoices"));
                JToken account = Call(client, HttpMethod.Post, Client + "bankaccounts", "{\"name\":\"Current account\"}");
                JToken bank = Call(client, HttpMethod.Post, Client + "banks", "{\"code\":\"KB\",\"name\":\"Kantonalbank\"}");
                Call(client, HttpMethod.Post, route + "/debtor", "{\"payMethods\":[{\"id\":" + read["payMethods"].Single()["id"] + ",\"iban\":\"CH4431999123000889012\",\"bankFID\":" + bank["id"] + "}]}");
                Assert.Equal((int)bank["id"], (int)Call(client, HttpMethod.Get, route)["debtor"]["payMethods"].Single()["bankFID"]);
                var roles = new FenvaVikAPI.Party { ID = (int)party["id"] };
                Assert.Equal(TzCommandError.OK, manager.LoadParty(roles));
                roles.Debtor.PayMethods.Single()[TzPayMethodFilter.bankAccountFID].Value = (int)account["id"];
                Assert.Equal(TzCommandError.OK, manager.SaveDebtor(roles.Debtor));
                foreach (string used in new[] { "bankaccounts/" + account["id"], "banks/" + bank["id"] })
                    Assert.Equal("Data Dependencies", (string)Call(client, HttpMethod.Delete, Client + used, status: HttpStatusCode.BadRequest)["message"]);
                Assert.Equal(("Current account", "KB"), ((string)Call(client, HttpMethod.Get, Client + "bankaccounts").Single()["name"], (string)Call(client, HttpMethod.Get, Client + "banks").Single()["code"]));

                Call(client, HttpMethod.Delete, route);
                Assert.Empty(Call(client, HttpMethod.Get, Client + "parties"));
                Assert.Equal(0, Convert.ToInt32(Receivables.Books.Scalar(clientDB, "SELECT (SELECT COUNT(*) FROM Debtor) + (SELECT COUNT(*) FROM Creditor) + (SELECT COUNT(*) FROM Person) + (SELECT COUNT(*) FROM PayMethod)")));
                Call(client, HttpMethod.Delete, Client + "bankaccounts/" + account["id"]);
                Call(client, HttpMethod.Delete, Client + "banks/" + bank["id"]);
                Assert.Empty(Call(client, HttpMethod.Get, Client + "bankaccounts").Concat(Call(client, HttpMethod.Get, Client + "banks")));
                Assert.Equal("Check Input Column String Symbols", (string)Call(client, HttpMethod.Post, Client + "parties", "{\"name\":\" \"}", HttpStatusCode.BadRequest)["message"]);
                JToken withDebtor = Call(client, HttpMethod.Post, Client + "parties", "{\"name\":\"Beispiel AG\",\"isHaveDebtor\":true,\"debtor\":{\"payTermFID\":1,\"currencyFID\":1,\"person\":{\"lastName\":\"Frei\"},\"payMethods\":[{\"iban\":\"CH4431999123000889012\"}]}}");
                read = Call(client, HttpMethod.Get, Client + "parties/" + withDebtor["id"]);
                Assert.Equal((true, false, 1, "Frei"), ((bool)read["isHaveDebtor"], (bool)read["isHaveCreditor"], (int)read["debtor"]["payTermFID"], (string)read["debtor"]["person"]["lastName"]));
                Call(client, HttpMethod.Post, Client + "parties", "{\"name\":\"Lieferant GmbH\",\"isHaveCreditor\":true,\"creditor\":{\"payMethods\":[{\"iban\":\"CH5604835012345678009\"}]}}");
                Call(client, HttpMethod.Post, Client + "parties", "{\"name\":\"Beide AG\",\"isHaveDebtor\":true,\"debtor\":{\"payTermFID\":1,\"currencyFID\":1,\"payMethods\":[{\"iban\":\"CH4431999123000889012\"}]},\"isHaveCreditor\":true,\"creditor\":{\"payMethods\":[{\"iban\":\"CH5604835012345678009\"}]}}");
                Call(client, HttpMethod.Post, Client + "parties", "{\"name\":\"Ohne AG\"}");
                Func<JToken, string> flags = p => p["name"] + ":" + p["isHaveDebtor"] + ":" + p["isHaveCreditor"];
                JToken[] listed = Call(client, HttpMethod.Get, Client + "parties").ToArray();
                Assert.Equal("Beispiel AG:True:False|Lieferant GmbH:False:True|Beide AG:True:True|Ohne AG:False:False", string.Join("|", listed.Select(flags)));
                Assert.Equal(listed.Select(flags), listed.Select(p => flags(Call(client, HttpMethod.Get, Client + "parties/" + p["id"]))));
                foreach (string role in new[] { listed[0]["id"] + "/debtor", listed[1]["id"] + "/creditor", listed[2]["id"] + "/creditor" })
                    Call(client, HttpMethod.Delete, Client + "parties/" + role);
                Assert.Equal("Beispiel AG:False:False|Lieferant GmbH:False:False|Beide AG:True:False|Ohne AG:False:False", string.Join("|", listed.Select(p => flags(Call(client, HttpMethod.Get, Client + "parties/" + p["id"])))));
                Assert.Equal(0, Convert.ToInt32(Receivables.Books.Scalar(clientDB, "SELECT (SELECT COUNT(*) FROM Person WHERE PersonRole IN (2, 3) AND NOT (PartyFID = " + listed[2]["id"] + " AND PersonRole = 2))"
                    + " + (SELECT COUNT(*) FROM PayMethod WHERE NOT (PartyFID = " + listed[2]["id"] + " AND PersonRoleFID = 2))")));
            });
        }

        /// <summary>
        /// Parties of a client made by POST clients (the second, beside another): its defaults name its own country CH and
        /// language; a party posted without a country or language gets them, one posted with another country (DE) keeps it.
        /// </summary>
        [Fact]
        public void PartiesOfANewClientGetItsDefaultCountryAndLanguage()
        {
            HostedRestServer.WithSession(null, (client, manager, server, clientDB) =>
            {
                PostClients(client, "Muster AG", "Other AG");
                HostedRestServer.Choose(server, manager, "Other AG");
                string chosen = "clients/" + manager.Client.ID + "/";
                object language = Receivables.Books.Scalar(clientDB, "SELECT LanguageID FROM Language WHERE ClientFID = " + manager.Client.ID);
                int germany;
                using (TzQuery saved = Command(manager, TzCommand.SaveCountries, Row(TzTable.Country, TzCountryFilter.CountryIsoCode, "DE", TzCountryFilter.CountryName, "Germany")))
                    germany = (int)saved.DS.Tables["Country"].Rows[0]["CountryID"];
                Func<string, JToken> person = json => Call(client, HttpMethod.Get, chosen + "parties/" + Call(client, HttpMethod.Post, chosen + "parties", json)["id"])["person"];
                JToken without = person("{\"name\":\"Kunde Ohne Land\"}");
                Assert.Equal(("CH", language), ((string)Call(client, HttpMethod.Get, chosen + "countries/" + without["countryFID"])["code"], (object)(int)without["languageFID"]));
                Assert.Equal(germany, (int)person("{\"name\":\"Kunde AG\",\"person\":{\"countryFID\":" + germany + "}}")["countryFID"]);
                Assert.Equal(1, Receivables.Books.Scalar(clientDB, "SELECT COUNT(*) FROM IsDefault WHERE IsDefaultPartyCountryFID = " + without["countryFID"] + " AND IsDefaultCountryFID = " + without["countryFID"]
                    + " AND IsDefaultPartyLanguageFID = " + language + " AND IsDefaultLanguageFID = " + language + " AND ClientFID = " + manager.Client.ID));
            });
        }

        /// <summary>
        /// The languages of a client made by POST clients (the second, beside another, each with its own German DE) and a French
        /// saved by its screen's command are listed with their IDs, codes and names (a party's language among them) and found by
        /// ID and code; the other client's German and an unknown code are 404.
        /// </summary>
        [Fact]
        public void LanguagesAreTheChosenClientsOwn()
        {
            HostedRestServer.WithSession(null, (client, manager, server, clientDB) =>
            {
                PostClients(client, "Probe AG", "Zweite GmbH");
                HostedRestServer.Choose(server, manager, "Probe AG");
                JToken other = Call(client, HttpMethod.Get, "clients/" + manager.Client.ID + "/languages").Single();
                HostedRestServer.Choose(server, manager, "Zweite GmbH");
                string chosen = "clients/" + manager.Client.ID + "/";
                Command(manager, TzCommand.LanguageSave, Row(TzTable.Language, TzLanguageFilter.ISOCode, "FR", TzLanguageFilter.Language, "French")).Dispose();
                JToken party = Call(client, HttpMethod.Get, chosen + "parties/" + Call(client, HttpMethod.Post, chosen + "parties", "{\"name\":\"Kunde AG\"}")["id"])["person"];
                JToken[] languages = Call(client, HttpMethod.Get, chosen + "languages").ToArray();
                Assert.Equal(new[] { "DE German", "FR French" }, languages.Select(l => l["code"] + " " + l["name"]));
                Assert.Equal(("DE German", "DE"), ((string)other["code"] + " " + other["name"], (string)Call(client, HttpMethod.Get, chosen + "languages/" + party["languageFID"])["code"]));
                Assert.Equal((int)languages[1]["id"], (int)Call(client, HttpMethod.Get, chosen + "languages/bycode/FR")["id"]);
                Call(client, HttpMethod.Get, chosen + "languages/" + other["id"], status: HttpStatusCode.NotFound);
                Call(client, HttpMethod.Get, chosen + "languages/bycode/IT", status: HttpStatusCode.NotFound);
            });
        }

        /// <summary>
        /// Debtor invoices (the seeded books, a party whose debtor pays to the bank 1020) posted
        /// through the route, their transactions without a document number, are listed open with
        /// their own numbers, balances and the party's name; one posted again as read, its text changed, keeps its
        /// number (also when the next invoice is posted) and is the one open item of it, the debtors' account not doubled; one paid through its pay route is
        /// closed, booked on the bank against the debtors' account 1100 (confirmed: in the bank's
        /// balance of accounts and charts/statement), the other stays open; the new invoice's template of invoices/new/2
        /// is the debtors'; the party with invoices is not deleted, nor is its debtor (400, its debtor kept); a creditor it gets then, without invoices, is deleted
        /// (the debtor kept), one with a creditor invoice is not (400). A manual payment of 20 on an open debtor invoice and on a creditor invoice (posted with its
        /// expense line first), each posted on its side's route, is listed and read by the id its POST answers with its
        /// account, amount, party and detail, lowers the invoice's balance, and its DELETE takes the booking back (balances
        /// and the invoice's balance as before; no more listed); the creditor invoice paid through its pay route is closed on 2000.
        /// </summary>
        [Fact]
        public void InvoicesPostedAreListedOpenAndOnePaidIsClosed()
        {
            HostedRestServer.WithChosenClient((client, manager, clientDB) =>
            {
                Receivables.Books.Seed(manager, clientDB);
                JToken party = Call(client, HttpMethod.Post, Client + "parties", "{\"name\":\"Muster AG\"}");
                JToken payMethod = Call(client, HttpMethod.Post, Client + "parties/" + party["id"] + "/debtor", "{\"payMethods\":[{\"accountFID\":" + Receivables.Books.Bank + "}]}")["payMethods"].Single();
                string posting = "{{\"accountFID\":{0},\"isDebit\":{1},\"amount\":{3},\"fcAmount\":{3},\"exchangeRate\":1,\"text\":\"Consulting\",\"postingIndex\":{2}}}";
                Action<string> invoice = amount => Call(client, HttpMethod.Post, Year + "receivables/invoices", "{\"partyFID\":" + party["id"] + ",\"payMethodFID\":" + payMethod["id"] + ",\"payTermFID\":1,\"invoiceDate\":\"2026-03-02\",\"dueDate\":\"2026-04-01\",\"totalAmount\":" + amount + ",\"text\":\"Consulting\",\"transaction\":{\"docDate\":\"2026-03-02\",\"transactionTypeFID\":" + (int)TzTransactionType.InvoicePayment + ",\"postings\":["
                    + string.Format(posting, Receivables.Books.Debtors, "true", 0, amount) + "," + string.Format(posting, Receivables.Books.Revenue, "false", 1, amount) + "]}}");
                invoice("107.7");
                invoice("53.85");
                JToken[] open = Call(client, HttpMethod.Get, Year + "receivables/invoices?onlyOpen=true").ToArray();
                JToken changed = Call(client, HttpMethod.Get, Year + "receivables/invoices/" + open[1]["id"]);
                changed["text"] = "Consulting, March";
                changed = Call(client, HttpMethod.Post, Year + "receivables/invoices", changed.ToString());
                Assert.Equal(2, (int)changed["invoiceNum"]);
                open = Call(client, HttpMethod.Get, Year + "receivables/invoices?onlyOpen=true").ToArray();
                Assert.Equal(new[] { "1 Consulting", "2 Consulting, March" }, open.Select(i => i["invoiceNum"] + " " + i["text"]));
                Assert.Equal(161.55m, (decimal)Call(client, HttpMethod.Get, Year + "accounts/" + Receivables.Books.Debtors)["balance"]);
                Assert.Equal(new[] { "1 Muster AG 107.7", "2 Muster AG 53.85" }, open.Select(i => i["invoiceNum"] + " " + i["partyName"] + " " + (decimal)i["balance"]));
                Call(client, HttpMethod.Post, Year + "receivables/invoices/" + open[0]["id"] + "/pay?date=2026-04-01");
                Assert.Equal(2, (int)Call(client, HttpMethod.Get, Year + "receivables/invoices?onlyOpen=true").Single()["invoiceNum"]);
                JToken paid = Call(client, HttpMethod.Get, Year + "accounts/" + Receivables.Books.Bank + "/statement?dateFrom=2026-01-01&dateUntil=2026-12-31").Last;
                Assert.Equal((107.7m, "1100", new DateTime(2026, 4, 1)), ((decimal)paid["debitAmount"], (string)paid["contraAccountCode"], (DateTime)paid["docDate"]));
                Assert.Equal(107.7m, (decimal)Call(client, HttpMethod.Get, Year + "accounts").Single(a => (int)a["id"] == Receivables.Books.Bank)["balance"]);
                Assert.Equal(107.7m, (decimal)Call(client, HttpMethod.Get, Client + "charts/statement?code=1020&date=2026-04-01&periodName=month&periodsCount=1")["periodBalances"].Single()["amount"]);
                invoice("20");
                Assert.Equal(new[] { 2, 3 }, Call(client, HttpMethod.Get, Year + "receivables/invoices?onlyOpen=true").Select(i => (int)i["invoiceNum"]));
                Assert.Equal(2, (int)Call(client, HttpMethod.Get, Year + "invoices/new/2")["personRoleFID"]);
                Assert.Equal("Data Dependencies", (string)Call(client, HttpMethod.Delete, Client + "parties/" + party["id"], status: HttpStatusCode.BadRequest)["message"]);
                Assert.Equal("Party Has Invoices", (string)Call(client, HttpMethod.Delete, Client + "parties/" + party["id"] + "/debtor", status: HttpStatusCode.BadRequest)["message"]);
                Assert.Equal((string)payMethod["id"], (string)Call(client, HttpMethod.Get, Client + "parties/" + party["id"])["debtor"]["payMethods"].Single()["id"]);

                Func<JToken> roles = () => Call(client, HttpMethod.Post, Client + "parties/" + party["id"] + "/creditor", "{\"payMethods\":[{\"accountFID\":" + Receivables.Books.Bank + "}]}");
                roles();
                Call(client, HttpMethod.Delete, Client + "parties/" + party["id"] + "/creditor");
                JToken kept = Call(client, HttpMethod.Get, Client + "parties/" + party["id"]);
                Assert.Equal((true, false), ((bool)kept["isHaveDebtor"], (bool)kept["isHaveCreditor"]));
                JToken creditor = roles()["payMethods"].Single();
                Call(client, HttpMethod.Post, Year + "payables/invoices", "{\"partyFID\":" + party["id"] + ",\"payMethodFID\":" + creditor["id"] + ",\"payTermFID\":1,\"invoiceDate\":\"2026-03-05\",\"dueDate\":\"2026-04-05\",\"totalAmount\":80,\"text\":\"Rent\",\"transaction\":{\"docDate\":\"2026-03-05\",\"transactionTypeFID\":"
                    + (int)TzTransactionType.InvoicePayment + ",\"postings\":[" + string.Format(posting, Receivables.Books.Expense, "true", 0, 80) + "," + string.Format(posting, Receivables.Books.Creditors, "false", 1, 80) + "]}}");
                Assert.Equal("Party Has Invoices", (string)Call(client, HttpMethod.Delete, Client + "parties/" + party["id"] + "/creditor", status: HttpStatusCode.BadRequest)["message"]);
                Assert.True((bool)Call(client, HttpMethod.Get, Client + "parties/" + party["id"])["isHaveCreditor"]);
                Func<decimal[]> balances = () => Call(client, HttpMethod.Get, Year + "accounts").Select(a => (decimal)a["balance"]).ToArray();
                decimal[] before = balances();
                foreach (var side in new[] { Tuple.Create("receivables/", open[1]["id"], 53.85m), Tuple.Create("payables/", Call(client, HttpMethod.Get, Year + "payables/invoices?onlyOpen=true").Single()["id"], 80m) })
                {
                    JToken payment = Call(client, HttpMethod.Post, Year + side.Item1 + "manualpayments", "{\"partyFID\":" + party["id"] + ",\"accountFID\":" + Receivables.Books.Bank + ",\"amount\":20,\"text\":\"Part\",\"transaction\":{\"docDate\":\"2026-04-02\"},\"paymentDetails\":[{\"invoiceFID\":\"" + side.Item2 + "\",\"amount\":20}]}");
                    foreach (JToken read in new[] { Call(client, HttpMethod.Get, Year + side.Item1 + "manualpayments").Single(p => (string)p["text"] == "Part"), Call(client, HttpMethod.Get, Year + side.Item1 + "manualpayments/" + payment["id"]) })
                        Assert.Equal(string.Format("{0} {1} 20 {2} {3} 20", payment["id"], Receivables.Books.Bank, party["id"], side.Item2), string.Format("{0} {1} {2:0} {3} {4} {5:0}", read["id"], read["accountFID"], (decimal)read["amount"], read["partyFID"], read["paymentDetails"].Single()["invoiceFID"], (decimal)read["paymentDetails"].Single()["amount"]));
                    Assert.Equal(side.Item3 - 20, (decimal)Call(client, HttpMethod.Get, Year + side.Item1 + "invoices/" + side.Item2)["balance"]);
                    Call(client, HttpMethod.Delete, Year + side.Item1 + "manualpayments/" + payment["id"]);
                    Assert.Equal(before.Concat(new[] { side.Item3 }), balances().Concat(new[] { (decimal)Call(client, HttpMethod.Get, Year + side.Item1 + "invoices/" + side.Item2)["balance"] }));
                    Assert.DoesNotContain("Part", Call(client, HttpMethod.Get, Year + "manualpayments").Select(p => (string)p["text"]));
                }
                Call(client, HttpMethod.Post, Year + "payables/invoices/" + Call(client, HttpMethod.Get, Year + "payables/invoices?onlyOpen=true").Single()["id"] + "/pay?date=2026-04-03");
                Assert.Empty(Call(client, HttpMethod.Get, Year + "payables/invoices?onlyOpen=true"));
                Assert.Equal((0m, 80m), ((decimal)Call(client, HttpMethod.Get, Year + "accounts/" + Receivables.Books.Creditors)["balance"], (decimal)Call(client, HttpMethod.Get, Year + "accounts/" + Receivables.Books.Expense)["balance"]));
            });
        }

        /// <summary>
        /// The chart, the accounts' figures and the users (the seeded books, Bank 1020 booked 300 in, 120 and 500
        /// out): the accounts give their debit and credit amounts and postings counts; Bank's tree item and a group
        /// item (made by the chart's command) saved through POST coatreeviews with a new name, name2, code and
        /// remarks are stored (the answer, the database, the tree and the accounts give them); a code another item
        /// has is refused and the session then shows the item as stored; the users are listed once each, with the
        /// profile's id and isAdmin, while the user has three sessions.
        /// </summary>
        [Fact]
        public void ChartItemsAreSavedAccountsGiveTheirFiguresAndUsersAreListedOnce()
        {
            HostedRestServer.WithChosenClient((client, manager, clientDB) =>
            {
                Receivables.Books.Seed(manager, clientDB);
                string posting = "{{\"accountFID\":{0},\"isDebit\":{1},\"amount\":{2},\"fcAmount\":{2},\"exchangeRate\":1,\"text\":\"Booking\",\"postingIndex\":{3}}}";
                foreach (var booking in new[] { Tuple.Create(Receivables.Books.Bank, Receivables.Books.Revenue, 300), Tuple.Create(Receivables.Books.Expense, Receivables.Books.Bank, 120), Tuple.Create(Receivables.Books.Expense, Receivables.Books.Bank, 500) })
                    Call(client, HttpMethod.Post, Year + "transactions", "{\"docDate\":\"2026-02-10\",\"postings\":[" + string.Format(posting, booking.Item1, "true", booking.Item3, 0) + "," + string.Format(posting, booking.Item2, "false", booking.Item3, 1) + "]}");
                JToken bank = Call(client, HttpMethod.Get, Year + "accounts").Single(a => (string)a["code"] == "1020");
                Assert.Equal((300m, 1, 620m, 2), ((decimal)bank["debitAmount"], (int)bank["debitPostingsCount"], (decimal)bank["creditAmount"], (int)bank["creditPostingsCount"]));

                Receivables.Books.Send(manager, TzCommand.SaveCOATreeItem, JalraRex.LedgerTests.Input("COATreeView", "coaTreeViewID", -1, "coaTreeViewID_Src", -1, "coaTreeViewID_Dst", -1, "action", false, "coaFID", 1, "accAreaFID", 1,
                    "accountFID", -1, "name", "Liquid assets", "name2", "", "name2usage", false, "code", "10", "remarks", "", "type", (byte)TzTreeItemType.Group, "linesBefore", 0, "isInvisible", false, "pageBefore", false,
                    "isCredit", false, "compareFID", -1, "noAccBalance", false), JalraRex.LedgerTests.Input("Assignment", "capitalPartnerFID", -1, "interestFID", -1, "liquidityGroupFID", -1, "privatePartnerFID", -1, "depreciationFID", -1));
                foreach (var change in new[] { Tuple.Create("1020", "1021", "Bank CHF"), Tuple.Create("10", "100", "Cash and banks") })
                {
                    JToken item = Call(client, HttpMethod.Get, Year + "coatreeviews").Single(i => (string)i["code"] == change.Item1);
                    item["code"] = change.Item2;
                    item["name"] = change.Item3;
                    item["name2"] = change.Item3 + " 2";
                    item["remarks"] = "Changed";
                    Assert.Equal(change.Item3, (string)Call(client, HttpMethod.Post, Year + "coatreeviews", item.ToString())["name"]);
                    Assert.Equal(change.Item2 + " " + change.Item3 + " " + change.Item3 + " 2 Changed", string.Join(" ", new[] { "Code", "Name", "Name2", "remarks" }.Select(c => Receivables.Books.Scalar(clientDB, "SELECT " + c + " FROM COATreeView WHERE COATreeViewID = " + item["id"]))));
                    Assert.Equal(change.Item3, (string)Call(client, HttpMethod.Get, Year + "coatreeviews").Single(i => (string)i["code"] == change.Item2)["name"]);
                }
                Assert.Equal("Bank CHF", (string)Call(client, HttpMethod.Get, Year + "accounts/" + Receivables.Books.Bank)["name"]);
                JToken refused = Call(client, HttpMethod.Get, Year + "coatreeviews").Single(i => (string)i["code"] == "1021");
                refused["code"] = "3200";
                refused["name"] = "Bank EUR";
                Call(client, HttpMethod.Post, Year + "coatreeviews", refused.ToString(), HttpStatusCode.BadRequest);
                Assert.Equal("Bank CHF", (string)Call(client, HttpMethod.Get, Year + "coatreeviews").Single(i => (int)i["id"] == (int)refused["id"])["name"]);
                Assert.Equal("Bank CHF", (string)Call(client, HttpMethod.Get, Year + "accounts/" + Receivables.Books.Bank)["name"]);

                Func<SqlServerStandIn.StandInDatabase.RestClient> session = () =>
                {
                    var other = new SqlServerStandIn.StandInDatabase.RestClient { ServerAddress = "127.0.0.1:" + global::JalraRex.TzServer.Settings.Current.ServerPort, LoginName = "chosen" };
                    other.Settings.Password = "pw";
                    Assert.True(other.Login(null, true), other.LoginMsg);
                    return other;
                };
                using (session())
                using (session())
                {
                    JToken user = Call(client, HttpMethod.Get, "useraccounts").Single();
                    Assert.Equal(("chosen", 1, true), ((string)user["login"], (int)user["id"], (bool)user["isAdmin"]));
                }
            });
        }

        /// <summary>
        /// Settings and formulas of a client made by POST clients (another one beside it), its chart made by the chart
        /// commands, booked Bank 1020 from Revenue 3200 500 on 02-10, Expense 4000 from Bank 200 on 03-15 and Bank from
        /// Revenue 50 on 03-20: named client settings posted are listed and read back, the other client has none; the user's
        /// custom settings (none at first: an empty answer) are read back; both are kept when the client is chosen again (the
        /// user's sync into its database); a formula of Bank's balance by month gives 0, 500 and 350, one of Bank less Expense
        /// 0, 500 and 150; the validation answers nothing for a good formula and an empty one, and the evaluator's message for a missing
        /// parenthesis and an unknown account.
        /// </summary>
        [Fact]
        public void SettingsAndFormulasOfAClient()
        {
            HostedRestServer.WithSession(null, (client, manager, server, clientDB) =>
            {
                PostClients(client, "Muster AG", "Other AG");
                HostedRestServer.Choose(server, manager, "Muster AG");
                var coa = new FenvaVikAPI.COA { Name = "Main", IsMaster = true };
                coa[TzCOAFrnFilter.ParentID].Value = -1;
                Command(manager, TzCommand.SaveCoa, coa).Dispose();
                Command(manager, TzCommand.SaveAccArea, Row(TzTable.AccountArea, TzAccountAreaFilter.Name, "Balance", TzAccountAreaFilter.BalanceOrNominal, true)).Dispose();
                int bank = Receivables.Books.Account(manager, "1020", "Bank", 1), revenue = Receivables.Books.Account(manager, "3200", "Revenue", 3), expense = Receivables.Books.Account(manager, "4000", "Expense", 4);
                string year = DateTime.Today.Year.ToString(), posting = "{{\"accountFID\":{0},\"isDebit\":{1},\"amount\":{2},\"fcAmount\":{2},\"exchangeRate\":1,\"text\":\"Booking\",\"postingIndex\":{3}}}";
                foreach (var booking in new[] { Tuple.Create(bank, revenue, 500, "-02-10"), Tuple.Create(expense, bank, 200, "-03-15"), Tuple.Create(bank, revenue, 50, "-03-20") })
                    Call(client, HttpMethod.Post, Year + "transactions", "{\"docDate\":\"" + year + booking.Item4 + "\",\"postings\":[" + string.Format(posting, booking.Item1, "true", booking.Item3, 0) + "," + string.Format(posting, booking.Item2, "false", booking.Item3, 1) + "]}");

                Call(client, HttpMethod.Post, Client + "settings/layout", "{\"columns\":[\"code\",\"name\"]}");
                Call(client, HttpMethod.Post, Client + "settings/theme", "{\"dark\":true}");
                Assert.Equal(new[] { "layout", "theme" }, Call(client, HttpMethod.Get, Client + "settings").Select(n => (string)n));
                Assert.Equal("name", (string)Call(client, HttpMethod.Get, Client + "settings/layout")["columns"][1]);
                Assert.Null(Call(client, HttpMethod.Get, Client + "customsettings/grid"));
                Call(client, HttpMethod.Post, Client + "customsettings/grid", "\"{\\\"zoom\\\":2}\"");
                Assert.Equal(2, (int)Call(client, HttpMethod.Get, Client + "customsettings/grid")["zoom"]);

                Func<string, JToken> formula = text => Call(client, HttpMethod.Get, Client + "charts/formula?formula=" + Uri.EscapeDataString(text) + "&date=" + year + "-03-31&periodName=month&periodsCount=3");
                Assert.Equal(new[] { 0m, 500m, 350m }, formula("balance(\"1020\")")["periods"].Select(p => (decimal)p["amount"]));
                Assert.Equal(new[] { 0m, 500m, 150m }, formula("balance(\"1020\") - balance(\"4000\")")["periods"].Select(p => (decimal)p["amount"]));
                Func<string, HttpStatusCode, JToken> validate = (text, status) => Call(client, HttpMethod.Get, Client + "charts/formula/validate?formula=" + Uri.EscapeDataString(text), status: status);
                Assert.Null(validate("balance(\"1020\") * 2", HttpStatusCode.OK));
                Assert.Null(validate("", HttpStatusCode.OK));
                Assert.Equal("Missing )", (string)validate("balance(\"1020\"", HttpStatusCode.BadRequest)["Message"]);
                Assert.Equal("Unknown account code 9999", (string)validate("balance(\"9999\")", HttpStatusCode.BadRequest)["Message"]);

                HostedRestServer.Choose(server, manager, "Other AG");
                Assert.Empty(Call(client, HttpMethod.Get, "clients/2/settings"));
                HostedRestServer.Choose(server, manager, "Muster AG");
                Assert.Equal(new[] { "layout", "theme" }, Call(client, HttpMethod.Get, Client + "settings").Select(n => (string)n));
                Assert.Equal(2, (int)Call(client, HttpMethod.Get, Client + "customsettings/grid")["zoom"]);
            });
        }

        /// <summary>
        /// Reports of a client made by POST clients in a new database, with its chart (as the seeded books
        /// make it, the bank a liquid account) and a sale posted: the database's common reports are
        /// listed, its liquidity planning and balance sheet previewed as HTML with the client's bank
        /// figures, its common report collection listed as a report job; the PDF download is refused as
        /// List &amp; Label's stand-in refuses PDF; an unknown report is a bad request.
        /// </summary>
        [Fact]
        public void ReportRoutesListPreviewAndRefuseThePdf()
        {
            HostedRestServer.WithSession(null, (client, manager, server, clientDB) =>
            {
                Call(client, HttpMethod.Post, "clients", "{\"name\":\"Acme AG\",\"code\":\"ACME\"}");
                HostedRestServer.Choose(server, manager, "Acme AG");
                Receivables.Books.Seed(manager, clientDB);
                string posting = "{{\"accountFID\":{0},\"isDebit\":{1},\"amount\":1634.5,\"fcAmount\":1634.5,\"exchangeRate\":1,\"text\":\"Sale\",\"postingIndex\":{2}}}";
                Call(client, HttpMethod.Post, Year + "transactions", "{\"docDate\":\"" + DateTime.Today.Year + "-03-05T00:00:00\",\"postings\":["
                    + string.Format(posting, Receivables.Books.Bank, "true", 0) + "," + string.Format(posting, Receivables.Books.Revenue, "false", 1) + "]}");
                JToken reports = Call(client, HttpMethod.Get, Year + "reports");
                Func<TzReportType, string> report = type => (string)reports.Single(r => (int)r["type"] == (int)type)["id"];
                Assert.Equal("RptFinanceCOABSType", (string)Call(client, HttpMethod.Get, Year + "reports/" + report(TzReportType.RptFinanceCOABSType))["name"]);
                Assert.Matches("<html(.|\\n)*Bank(.|\\n)*1634", (string)Call(client, HttpMethod.Get, Year + "reports/" + report(TzReportType.LiquidityPlaning) + "/preview"));
                string page = (string)Call(client, HttpMethod.Get, Year + "reports/" + report(TzReportType.RptFinanceCOABSType) + "/preview");
                Assert.Matches("1020(.|\\n)*Bank(.|\\n)*1634", page);
                Assert.Equal(("Month end", "Balance sheet and liquidity planning"), ((string)Call(client, HttpMethod.Get, Client + "reportjobs").Single()["name"], (string)Call(client, HttpMethod.Get, Client + "reportjobs/1")["description"]));
                Assert.Equal("Report Creation Command Failed", (string)Call(client, HttpMethod.Get, Year + "reports/" + report(TzReportType.LiquidityPlaning) + "/download", status: HttpStatusCode.BadRequest)["message"]);
                Call(client, HttpMethod.Get, Year + "reports/" + Guid.NewGuid(), status: HttpStatusCode.BadRequest);
            });
        }

        /// <summary>
        /// The client and the user: the user's clients list the chosen one as current with its
        /// fiscal year, and with its city once that is changed (POST clients); the fiscal year is
        /// renamed (a year without a name is refused, the only year is not deleted); the user's profile is changed (name, e-mail, phone) and read back with the
        /// user's own ID in the client's database and its administrators' group, and the session's language (French is LCID 0x40C).
        /// </summary>
        [Fact]
        public void ClientAndUserRoutesAnswerTheChosenClientAndTheProfile()
        {
            HostedRestServer.WithChosenClient((client, manager, clientDB) =>
            {
                JToken demo = Call(client, HttpMethod.Get, "clients").Single();
                Assert.Equal(("Demo", true, 1), ((string)demo["name"], (bool)demo["isCurrent"], (int)demo["fiscalYearFID"]));
                Assert.Equal("2026", (string)Call(client, HttpMethod.Get, "clients/1")["fiscalYears"].Single()["name"]);
                demo["city"] = "Bern";
                Call(client, HttpMethod.Post, "clients", demo.ToString());
                Assert.Equal(("Bern", "Bern"), ((string)Call(client, HttpMethod.Get, "clients").Single()["city"], (string)Call(client, HttpMethod.Get, "clients/1")["city"]));
                string year = "{{\"id\":1,\"name\":\"{0}\",\"dateFrom\":\"2026-01-01\",\"dateUntil\":\"2026-12-31\",\"docDateFrom\":\"2026-01-01\",\"docDateUntil\":\"2026-12-31\"}}";
                Assert.Equal("FY 2026", (string)Call(client, HttpMethod.Post, Client + "fiscalyears", string.Format(year, "FY 2026"))["name"]);
                Call(client, HttpMethod.Post, Client + "fiscalyears", string.Format(year, ""), HttpStatusCode.BadRequest);
                Call(client, HttpMethod.Delete, Client + "fiscalyears/1", status: HttpStatusCode.BadRequest);

                Call(client, HttpMethod.Post, "useraccount/profile", "{\"login\":\"chosen\",\"name\":\"Chosen User\",\"email\":\"chosen@example.com\",\"phone\":\"079 123 45 67\"}");
                JToken profile = Call(client, HttpMethod.Get, "useraccount/profile");
                Assert.Equal(("Chosen User", "chosen@example.com", "079 123 45 67"), ((string)profile["name"], (string)profile["email"], (string)profile["phone"]));
                Assert.Equal((1, true), ((int)profile["id"], (bool)profile["isAdmin"]));
                Assert.Equal("chosen", (string)Call(client, HttpMethod.Get, "useraccounts").Single()["login"]);
                Call(client, HttpMethod.Post, "useraccount/localization/de");
                Assert.Equal("de", (string)Call(client, HttpMethod.Get, "useraccount/localization"));
                Call(client, HttpMethod.Post, "useraccount/localization/fr");
                Assert.Equal(("fr", 0x40C), ((string)Call(client, HttpMethod.Get, "useraccount/localization"), manager.LocalizationID));
            });
        }

        /// <summary>
        /// A first client from nothing (a database with no client, a session with none): POST clients
        /// makes it in the session's database with its fiscal year (the calendar year) and VAT period;
        /// the same session lists it and its choice stops at the licence check. Behind it, a chart saved
        /// as the client class's COA carries it (master) takes the accounts NewAccount makes, and the
        /// chart routes answer it; the next year made by POST fiscalyears has its number range, a
        /// booking into it is stored with document number 1. First-year bookings made then: Bank from
        /// Loan (a liability), and one on revenue and expense, also posted again as read, change the
        /// first year's balances and the next year's balance-sheet accounts (carried forward) only; the
        /// latter's deletion takes them back from there. The next year's statements of Bank and Loan
        /// (credit-positive) open with the balance carried forward and end at their balances in that year.
        /// Bank2 and Loan2, given a starting balance by NewAccount and a first-year booking, have it in their
        /// statements: the year's opens with it, one from May with the balance then, the next year's with it once.
        /// </summary>
        [Fact]
        public void FirstClientIsMadeListedAndGetsItsMasterChart()
        {
            HostedRestServer.WithSession(null, (client, manager, server, clientDB) =>
            {
                Assert.Empty(Call(client, HttpMethod.Get, "clients"));
                Call(client, HttpMethod.Post, "clients", "{\"name\":\"Muster AG\",\"code\":\"MUSTER\"}");
                JToken made = Call(client, HttpMethod.Get, "clients").Single();
                Assert.Equal(("Muster AG", "MUSTER", DateTime.Today.Year.ToString()), ((string)made["name"], (string)made["code"], (string)made["fiscalYears"].Single()["name"]));
                Assert.Equal(new DateTime(DateTime.Today.Year, 1, 1), (DateTime)made["vatPeriods"].Single()["dateFrom"]);
                Assert.Equal("Muster AG", Receivables.Books.Scalar(clientDB, "SELECT Name FROM Client"));
                Assert.Equal("LICENSE NO LICENSE", (string)Call(client, HttpMethod.Get, "clients/" + made["id"], status: HttpStatusCode.BadRequest)["message"]);

                HostedRestServer.Choose(server, manager, "Muster AG");
                var coa = new FenvaVikAPI.COA { Name = "Main", IsMaster = true };
                coa[TzCOAFrnFilter.ParentID].Value = -1;
                Command(manager, TzCommand.SaveCoa, coa).Dispose();
                Command(manager, TzCommand.SaveAccArea, Row(TzTable.AccountArea, TzAccountAreaFilter.Name, "Balance", TzAccountAreaFilter.BalanceOrNominal, true)).Dispose();
                foreach (var account in new[] { Tuple.Create("1000", "Cash", 1, 0m), Tuple.Create("1020", "Bank", 1, 0m), Tuple.Create("2000", "Loan", 2, 0m), Tuple.Create("3000", "Revenue", 3, 0m), Tuple.Create("4000", "Expense", 4, 0m),
                    Tuple.Create("1030", "Bank2", 1, 1000m), Tuple.Create("2010", "Loan2", 2, 1000m) })
                    Command(manager, TzCommand.NewAccount, Row(TzTable.Account, TzAccountFilter.Code, account.Item1, TzAccountFilter.Name, account.Item2, TzAccountFilter.AccTypeFID, account.Item3,
                        TzAccountFilter.StartingBalance, account.Item4, TzAccountFilter.StartingBalanceFC, account.Item4, TzAccountFrnFilter.COACode, account.Item1, TzAccountFrnFilter.COAName, account.Item2), new TzDataRow(TzTable.COATreeView)).Dispose();
                string chart = "clients/" + made["id"] + "/", year = chart + "fiscalYears/" + made["fiscalYears"].Single()["id"] + "/";
                JToken master = Call(client, HttpMethod.Get, chart + "coas").Single();
                Assert.Equal(("Main", true), ((string)master["name"], (bool)master["isMaster"]));
                Call(client, HttpMethod.Get, chart + "coaviews");
                Assert.Equal(new[] { "1000", "1020", "1030", "2000", "2010", "3000", "4000" }, Call(client, HttpMethod.Get, year + "coatreeviews").Select(i => (string)i["code"]).OrderBy(c => c));
                Assert.Equal("Balance", (string)Call(client, HttpMethod.Get, chart + "accountareas").Single()["name"]);

                int next = DateTime.Today.Year + 1;
                JToken nextYear = Call(client, HttpMethod.Post, chart + "fiscalyears", string.Format("{{\"id\":-1,\"name\":\"{0}\",\"dateFrom\":\"{0}-01-01\",\"dateUntil\":\"{0}-12-31\",\"docDateFrom\":\"{0}-01-01\",\"docDateUntil\":\"{0}-12-31\"}}", next));
                string first = year;
                year = chart + "fiscalYears/" + nextYear["id"] + "/";
                string posting = "{{\"accountFID\":{0},\"isDebit\":{1},\"amount\":50,\"fcAmount\":50,\"exchangeRate\":1,\"text\":\"Deposit\",\"postingIndex\":{2}}}";
                JToken booking = Call(client, HttpMethod.Post, year + "transactions", "{\"docDate\":\"" + next + "-02-10\",\"postings\":[" + string.Format(posting, 2, "true", 0) + "," + string.Format(posting, 1, "false", 1) + "]}");
                Assert.Equal((1, (int)nextYear["id"]), ((int)booking["docNum"], (int)booking["fiscalYearFID"]));
                Assert.Equal((string)booking["id"], (string)Call(client, HttpMethod.Get, year + "transactions").Single()["id"]);
                Func<string, decimal[]> balances = y => Call(client, HttpMethod.Get, y + "accounts").Select(a => (decimal)a["balance"]).ToArray();
                Call(client, HttpMethod.Post, first + "transactions", "{\"docDate\":\"" + (next - 1) + "-03-10\",\"postings\":[" + string.Format(posting, 2, "true", 0) + "," + string.Format(posting, 3, "false", 1) + "]}");
                booking = Call(client, HttpMethod.Post, first + "transactions", "{\"docDate\":\"" + (next - 1) + "-03-10\",\"postings\":[" + string.Format(posting, 2, "true", 0).Replace("50", "70") + ","
                    + string.Format(posting, 5, "true", 1).Replace("50", "20") + "," + string.Format(posting, 4, "false", 2).Replace("50", "90") + "]}");
                booking = Call(client, HttpMethod.Post, first + "transactions", Call(client, HttpMethod.Get, first + "transactions/" + booking["id"]).ToString());
                Assert.Equal(new[] { 0m, 120m, 1000m, 50m, 1000m, 90m, 20m, -50m, 170m, 1000m, 50m, 1000m, 0m, 0m }, balances(first).Concat(balances(year)));
                Call(client, HttpMethod.Delete, first + "transactions/" + booking["id"]);
                Assert.Equal(new[] { 0m, 50m, 1000m, 50m, 1000m, 0m, 0m, -50m, 100m, 1000m, 50m, 1000m, 0m, 0m }, balances(first).Concat(balances(year)));
                Call(client, HttpMethod.Post, first + "transactions", "{\"docDate\":\"" + (next - 1) + "-03-10\",\"postings\":[" + string.Format(posting, 6, "true", 0) + "," + string.Format(posting, 7, "false", 1) + "]}");
                Func<string, int, string, decimal[]> statement = (y, account, from) => Call(client, HttpMethod.Get, y + "accounts/" + account + "/statement?dateFrom=" + from + "&dateUntil=" + from.Substring(0, 4) + "-12-31")
                    .Select(l => (decimal)l["balance"]).ToArray();
                foreach (var account in new[] { Tuple.Create(6, 2), Tuple.Create(7, 4) })
                    Assert.Equal(new[] { 1000m, 1050m, 1050m, 1050m, 1050m, 1050m }, statement(first, account.Item1, (next - 1) + "-01-01").Concat(new[] { balances(first)[account.Item2] })
                        .Concat(statement(first, account.Item1, (next - 1) + "-05-01")).Concat(statement(year, account.Item1, next + "-01-01")).Concat(new[] { balances(year)[account.Item2] }));
                foreach (var account in new[] { Tuple.Create(2, 100m), Tuple.Create(3, 50m) })
                {
                    decimal[] lines = statement(year, account.Item1, next + "-01-01");
                    Assert.Equal((50m, account.Item2), (lines.First(), lines.Last()));
                }
                // Year periods over both years: each is its own calendar year.
                Assert.Equal(new[] { (next - 1) + "-01-01 " + (next - 1) + "-12-31", next + "-01-01 " + next + "-06-30" }, Call(client, HttpMethod.Get, chart + "charts/statement?code=1020&date=" + next + "-06-30&periodName=year&periodsCount=2")["periodBalances"]
                    .Select(b => string.Format("{0:yyyy-MM-dd} {1:yyyy-MM-dd}", (DateTime)b["period"]["dateFrom"], (DateTime)b["period"]["dateUntil"])));
            });
        }
    }
}
