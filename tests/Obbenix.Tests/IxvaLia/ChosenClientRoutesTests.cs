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
        /// currency with the current rate its save keeps;
        /// a bank and a cost centre created through their routes are listed, the bank found by its
        /// code and deleted; a bank account created with a spaced IBAN is read with it normalised
        /// and deleted; the defaults answer the client's default number ranges.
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
                Command(manager, TzCommand.NumRangeSave, Row(TzTable.NumRange, TzNumRangeFilter.StartNum, 1, TzNumRangeFilter.CurrNum, 1, TzNumRangeFilter.StopNum, 99999)).Dispose();

                Assert.Equal("Switzerland", (string)Call(client, HttpMethod.Get, Client + "countries").Single()["name"]);
                Assert.Equal("CH", (string)Call(client, HttpMethod.Get, Client + "countries/1")["code"]);
                Assert.Equal(1, (int)Call(client, HttpMethod.Get, Client + "countries/bycode/CH")["id"]);
                Call(client, HttpMethod.Get, Client + "countries/bycode/DE", status: HttpStatusCode.NotFound);
                Assert.Equal("Swiss franc", (string)Call(client, HttpMethod.Get, Year + "currencies/bycode/CHF")["name"]);
                Assert.Equal(0.95m, (decimal)Call(client, HttpMethod.Get, Year + "currencies/bycode/EUR")["rate"]);
                Assert.Equal(40m, (decimal)Call(client, HttpMethod.Get, Client + "partners").Single()["participation"]);
                JToken range = Call(client, HttpMethod.Get, Year + "numranges").Single();
                Assert.Equal((1, 1), ((int)range["fiscalYearFID"], (int)range["startNum"]));

                JToken bank = Call(client, HttpMethod.Post, Client + "banks", "{\"code\":\"KB\",\"name\":\"Kantonalbank\",\"swift\":\"KBBECH22\"}");
                Assert.Equal("KBBECH22", (string)Call(client, HttpMethod.Get, Client + "banks/bycode/KB")["swift"]);
                Call(client, HttpMethod.Delete, Client + "banks/" + bank["id"]);
                Assert.Empty(Call(client, HttpMethod.Get, Client + "banks"));
                JToken account = Call(client, HttpMethod.Post, Client + "bankaccounts", "{\"name\":\"Current account\",\"iban\":\"ch93 0076 2011 6238 5295 7\"}");
                Assert.Equal("CH9300762011623852957", (string)Call(client, HttpMethod.Get, Client + "bankaccounts/" + account["id"])["iban"]);
                Call(client, HttpMethod.Delete, Client + "bankaccounts/" + account["id"]);
                Assert.Empty(Call(client, HttpMethod.Get, Client + "bankaccounts"));
                Call(client, HttpMethod.Post, Client + "costcenters", "{\"code\":\"100\",\"name\":\"Sales\"}");
                Assert.Equal("100", (string)Call(client, HttpMethod.Get, Client + "costcenters").Single()["code"]);
                Assert.Equal(0, (int)Call(client, HttpMethod.Get, Year + "defaults")["defSimpleNumRangeFID"]);
            });
        }

        /// <summary>
        /// The ledger: a chart with Cash 1000 and Sales 3000 made by the chart's commands and a
        /// number range; its accounts, chart, tree and account area are listed; a booking posted
        /// through the route gets document number 1, is listed, books its amount on the
        /// accounts' balances, the chart's monthly statement and the account's statement (the opening
        /// balance, then the posting with its balance); a booking dated before the fiscal
        /// year is refused with the server's message.
        /// </summary>
        [Fact]
        public void LedgerRoutesPostAndListABooking()
        {
            HostedRestServer.WithChosenClient((client, manager, clientDB) =>
            {
                Command(manager, TzCommand.SaveCoa, Row(TzTable.COA, TzCOAFilter.Name, "Main", TzCOAFrnFilter.ParentID, -1)).Dispose();
                Receivables.Books.Run(clientDB, "UPDATE COA SET IsMaster = 1");
                Command(manager, TzCommand.SaveAccArea, Row(TzTable.AccountArea, TzAccountAreaFilter.Name, "Balance", TzAccountAreaFilter.BalanceOrNominal, true)).Dispose();
                foreach (var account in new[] { Tuple.Create("1000", "Cash", 1), Tuple.Create("3000", "Sales", 3) })
                    Command(manager, TzCommand.NewAccount, Row(TzTable.Account, TzAccountFilter.Code, account.Item1, TzAccountFilter.Name, account.Item2, TzAccountFilter.AccTypeFID, account.Item3,
                        TzAccountFrnFilter.COACode, account.Item1, TzAccountFrnFilter.COAName, account.Item2), new TzDataRow(TzTable.COATreeView)).Dispose();
                Command(manager, TzCommand.NumRangeSave, Row(TzTable.NumRange, TzNumRangeFilter.StartNum, 1, TzNumRangeFilter.CurrNum, 1, TzNumRangeFilter.StopNum, 99999)).Dispose();

                Assert.Equal(new[] { "1000", "3000" }, Call(client, HttpMethod.Get, Year + "accounts").Select(a => (string)a["code"]));
                Assert.Equal("Sales", (string)Call(client, HttpMethod.Get, Year + "accounts/2")["name"]);
                Assert.Equal("Main", (string)Call(client, HttpMethod.Get, Client + "coas").Single()["name"]);
                Assert.Equal(new[] { "1000", "3000" }, Call(client, HttpMethod.Get, Year + "coatreeviews").Select(i => (string)i["code"]).OrderBy(c => c));
                Assert.Equal("Balance", (string)Call(client, HttpMethod.Get, Client + "accountareas").Single()["name"]);

                string posting = "{{\"accountFID\":{0},\"isDebit\":{1},\"amount\":{2},\"fcAmount\":{2},\"exchangeRate\":1,\"text\":\"Sale\",\"postingIndex\":{3}}}";
                JToken booking = Call(client, HttpMethod.Post, Year + "transactions", "{\"docDate\":\"2026-02-10T00:00:00\",\"postings\":[" + string.Format(posting, 1, "true", 100, 0) + "," + string.Format(posting, 2, "false", 100, 1) + "]}");
                Assert.Equal(1, (int)booking["docNum"]);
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

                JToken refused = Call(client, HttpMethod.Post, Year + "transactions", "{\"docDate\":\"2025-02-10T00:00:00\",\"postings\":[" + string.Format(posting, 1, "true", 100, 0) + "," + string.Format(posting, 2, "false", 100, 1) + "]}", HttpStatusCode.BadRequest);
                Assert.Equal("Fiscal Year Not Found", (string)refused["message"]);
            });
        }

        /// <summary>
        /// Parties (the client with a payment term, as a new client has it): a party created with
        /// its contact person is listed and read, changed (name and person) and read back; its debtor and its creditor, each with a person
        /// and a bank account, are read back with the party, its receivables and the payables
        /// (without the onlyOpen query) listed empty; the party is deleted and no more listed; a
        /// party without a name is refused.
        /// </summary>
        [Fact]
        public void PartyRoutesCreateReadAndDeleteAPartyWithItsRoles()
        {
            HostedRestServer.WithChosenClient((client, manager, clientDB) =>
            {
                Receivables.Books.Run(clientDB, "INSERT INTO PayTerm (ClientFID, Code, description, dueDays) VALUES (1, '30', '30 days net', 30)");
                JToken party = Call(client, HttpMethod.Post, Client + "parties", "{\"name\":\"Muster AG\",\"shortName\":\"MUSTER\",\"person\":{\"lastName\":\"Muster\"}}");
                string route = Client + "parties/" + party["id"];
                Assert.Equal("MUSTER", (string)Call(client, HttpMethod.Get, Client + "parties").Single()["shortName"]);
                Assert.Equal("Muster", (string)Call(client, HttpMethod.Get, route)["person"]["lastName"]);
                Call(client, HttpMethod.Post, Client + "parties", "{\"id\":" + party["id"] + ",\"name\":\"Muster Holding AG\",\"shortName\":\"MUSTER\",\"person\":{\"lastName\":\"Meier\"}}");
                JToken changed = Call(client, HttpMethod.Get, route);
                Assert.Equal(("Muster Holding AG", "Meier"), ((string)changed["name"], (string)changed["person"]["lastName"]));
                Assert.Equal("Muster Holding AG", (string)Call(client, HttpMethod.Get, Client + "parties").Single()["name"]);
                Call(client, HttpMethod.Post, route + "/debtor", "{\"person\":{\"lastName\":\"Keller\"},\"payMethods\":[{\"iban\":\"CH9300762011623852957\"}]}");
                Call(client, HttpMethod.Post, route + "/creditor", "{\"person\":{\"lastName\":\"Huber\"},\"payMethods\":[{\"iban\":\"CH5604835012345678009\"}]}");
                JToken read = Call(client, HttpMethod.Get, route);
                Assert.True((bool)read["isHaveDebtor"] && (bool)read["isHaveCreditor"]);
                Assert.Equal(("Keller", "CH9300762011623852957"), ((string)read["debtor"]["person"]["lastName"], (string)read["debtor"]["payMethods"].Single()["iban"]));
                Assert.Equal(("Huber", "CH5604835012345678009"), ((string)read["creditor"]["person"]["lastName"], (string)read["creditor"]["payMethods"].Single()["iban"]));
                Assert.Empty(Call(client, HttpMethod.Get, Year + "receivables/parties/" + party["id"] + "/invoices"));
                Assert.Empty(Call(client, HttpMethod.Get, Year + "payables/invoices"));

                Call(client, HttpMethod.Delete, route);
                Assert.Empty(Call(client, HttpMethod.Get, Client + "parties"));
                Assert.Equal("Check Input Column String Symbols", (string)Call(client, HttpMethod.Post, Client + "parties", "{\"name\":\" \"}", HttpStatusCode.BadRequest)["message"]);
            });
        }

        /// <summary>
        /// A debtor invoice (the seeded books, a party with its debtor's pay method) posted through
        /// the route, its transaction without a document number, is listed open with its balance.
        /// </summary>
        [Fact]
        public void AnInvoicePostedIsListedOpen()
        {
            HostedRestServer.WithChosenClient((client, manager, clientDB) =>
            {
                Receivables.Books.Seed(manager, clientDB);
                var party = Receivables.Books.Party(manager, "Muster AG");
                string posting = "{{\"accountFID\":{0},\"isDebit\":{1},\"amount\":107.7,\"fcAmount\":107.7,\"exchangeRate\":1,\"text\":\"Consulting\",\"postingIndex\":{2}}}";
                Call(client, HttpMethod.Post, Year + "receivables/invoices", "{\"partyFID\":" + party.ID + ",\"payMethodFID\":" + party.Debtor.PayMethods.Single().ID + ",\"payTermFID\":1,\"invoiceDate\":\"2026-03-02\",\"dueDate\":\"2026-04-01\",\"totalAmount\":107.7,\"text\":\"Consulting\",\"transaction\":{\"docDate\":\"2026-03-02\",\"transactionTypeFID\":" + (int)TzTransactionType.InvoicePayment + ",\"postings\":["
                    + string.Format(posting, Receivables.Books.Debtors, "true", 0) + "," + string.Format(posting, Receivables.Books.Revenue, "false", 1) + "]}}");
                JToken open = Call(client, HttpMethod.Get, Year + "receivables/invoices?onlyOpen=true").Single();
                Assert.Equal(("Consulting", 107.7m), ((string)open["text"], (decimal)open["balance"]));
            });
        }

        /// <summary>
        /// Reports (the client's liquidity planning over its ledger, in a report collection of the
        /// session's report language): listed and found, previewed as HTML with the accounts'
        /// figures, its collection listed as a report job; the PDF download is refused as List &amp;
        /// Label's stand-in refuses PDF; an unknown report is a bad request.
        /// </summary>
        [Fact]
        public void ReportRoutesListPreviewAndRefuseThePdf()
        {
            HostedRestServer.WithChosenClient((client, manager, clientDB) =>
            {
                Guid report = JalraRex.ReportTests.SeedLedgerAndReport(clientDB);
                ((global::JalraRex.TzNetClient)global::JalraRex.TzServer.Instance.GetLoginedClients().Single()).RepLanguageID = 2;
                Assert.Equal("Liquidity", (string)Call(client, HttpMethod.Get, Year + "reports").Single()["name"]);
                Assert.Equal(44, (int)Call(client, HttpMethod.Get, Year + "reports/" + report)["type"]);
                string page = (string)Call(client, HttpMethod.Get, Year + "reports/" + report + "/preview");
                Assert.Matches("<html(.|\\n)*Bank(.|\\n)*1234", page);
                Assert.Equal(("Month end", "Month end reports"), ((string)Call(client, HttpMethod.Get, Client + "reportjobs").Single()["name"], (string)Call(client, HttpMethod.Get, Client + "reportjobs/1")["description"]));
                Assert.Equal("Report Creation Command Failed", (string)Call(client, HttpMethod.Get, Year + "reports/" + report + "/download", status: HttpStatusCode.BadRequest)["message"]);
                Call(client, HttpMethod.Get, Year + "reports/" + Guid.NewGuid(), status: HttpStatusCode.BadRequest);
            });
        }

        /// <summary>
        /// The client and the user: the user's clients list the chosen one as current with its
        /// fiscal year; the fiscal year is renamed (a year without a name is refused, the only year
        /// is not deleted); the user's profile is changed and read back, and the session's language.
        /// </summary>
        [Fact]
        public void ClientAndUserRoutesAnswerTheChosenClientAndTheProfile()
        {
            HostedRestServer.WithChosenClient((client, manager, clientDB) =>
            {
                JToken demo = Call(client, HttpMethod.Get, "clients").Single();
                Assert.Equal(("Demo", true, 1), ((string)demo["name"], (bool)demo["isCurrent"], (int)demo["fiscalYearFID"]));
                Assert.Equal("2026", (string)Call(client, HttpMethod.Get, "clients/1")["fiscalYears"].Single()["name"]);
                string year = "{{\"id\":1,\"name\":\"{0}\",\"dateFrom\":\"2026-01-01\",\"dateUntil\":\"2026-12-31\",\"docDateFrom\":\"2026-01-01\",\"docDateUntil\":\"2026-12-31\"}}";
                Assert.Equal("FY 2026", (string)Call(client, HttpMethod.Post, Client + "fiscalyears", string.Format(year, "FY 2026"))["name"]);
                Call(client, HttpMethod.Post, Client + "fiscalyears", string.Format(year, ""), HttpStatusCode.BadRequest);
                Call(client, HttpMethod.Delete, Client + "fiscalyears/1", status: HttpStatusCode.BadRequest);

                Call(client, HttpMethod.Post, "useraccount/profile", "{\"login\":\"chosen\",\"name\":\"Chosen User\",\"email\":\"chosen@example.com\"}");
                JToken profile = Call(client, HttpMethod.Get, "useraccount/profile");
                Assert.Equal(("Chosen User", "chosen@example.com"), ((string)profile["name"], (string)profile["email"]));
                Assert.Equal("chosen", (string)Call(client, HttpMethod.Get, "useraccounts").Single()["login"]);
                Call(client, HttpMethod.Post, "useraccount/localization/de");
                Assert.Equal("de", (string)Call(client, HttpMethod.Get, "useraccount/localization"));
            });
        }
    }
}
