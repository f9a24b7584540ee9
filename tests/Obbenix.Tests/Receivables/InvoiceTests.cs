using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Net.Http;
using FenvaVikAPI;
using IxtaVik;
using Newtonsoft.Json.Linq;
using Obbenix.Tests.IxvaLia;
using Obbenix.Tests.SqlServerStandIn;
using Xunit;

namespace Obbenix.Tests.Receivables
{
    /// <summary>Invoices of debtors and creditors, through the REST sessions' client class behind a chosen client.</summary>
    public class InvoiceTests
    {
        /// <summary>
        /// On a client made from the template (NewClient, its own copy of the template's payment
        /// term, accounts and VAT code), a debtor invoice of 1,077.00 and a creditor invoice of
        /// 538.50, both with VAT 7.7 % included, are booked and listed as open items of their
        /// side with their full balance.
        /// </summary>
        [Fact]
        public void DebtorAndCreditorInvoiceWithVatAreOpenItems()
        {
            StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
            {
                Books.Seed(manager, clientDB);
                Books.NewClient(server, manager, clientDB);
                Party party = Books.Party(manager, "Muster AG");
                Invoice sales = Books.Invoice(manager, party, true, 1077m, new DateTime(2027, 3, 2));
                Invoice purchase = Books.Invoice(manager, party, false, 538.5m, new DateTime(2027, 3, 3));

                Assert.Equal(TzCommandError.OK, manager.LoadInvoicesByValueDate(new DateTime(2027, 12, 31), true, true));
                Invoice open = manager.Invoices.Single();
                Assert.Equal(sales.ID, open.ID);
                Assert.Equal(1077m, open.Balance);
                Assert.Equal(TzCommandError.OK, manager.LoadInvoicesByValueDate(new DateTime(2027, 12, 31), false, true));
                Assert.Equal(538.5m, manager.Invoices.Single().Balance);

                var read = new Invoice { ID = sales.ID };
                Assert.Equal(TzCommandError.OK, manager.LoadInvoice(read));
                Assert.Equal(1077m, read.TotalAmount);
                Assert.Equal(77m, read.Transaction.Postings.Sum(p => p.VatAmount));
            });
        }

        /// <summary>
        /// The REST lists of payables' and receivables' invoices without their optional onlyOpen
        /// filter reach their action (here refused 401 without a token; before, no action took the
        /// request: 405).
        /// </summary>
        [Fact]
        public void InvoiceListsWithoutTheirFilterReachTheirAction()
        {
            using (var rest = new RestServer())
            using (var client = new HttpClient())
                foreach (string side in new[] { "payables", "receivables" })
                    using (var response = client.GetAsync(new Uri(rest.BaseUri, "api/v1/clients/1/fiscalYears/1/" + side + "/invoices")).Result)
                        Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
        }

        /// <summary>
        /// The invoice data views of receivables and payables through the REST server's data view
        /// routes: a debtor invoice of 1,077.00 and a creditor invoice of 538.50 with VAT 7.7 %,
        /// each listed on its own side alone with its party, amounts and open balance.
        /// </summary>
        [Fact]
        public void InvoiceDataViewsListEachSidesInvoices()
        {
            HostedRestServer.WithChosenClient((client, manager, clientDB) =>
            {
                Books.Seed(manager, clientDB);
                Party party = Books.Party(manager, "Muster AG");
                Invoice sales = Books.Invoice(manager, party, true, 1077m, new DateTime(2026, 3, 2));
                Invoice purchase = Books.Invoice(manager, party, false, 538.5m, new DateTime(2026, 3, 3));
                foreach (var side in new[] { Tuple.Create("receivables", sales, "Consulting"), Tuple.Create("payables", purchase, "Office supplies") })
                {
                    var answer = client.Send(HttpMethod.Post, "clients/1/fiscalYears/1/" + side.Item1 + "/invoices/dataview", "{}");
                    Assert.True(answer.Key == HttpStatusCode.OK, side.Item1 + ": " + answer.Value);
                    JObject view = JObject.Parse(answer.Value);
                    Assert.Equal(1, (int)view["totalItemsCount"]);
                    JToken row = view["data"].Single();
                    Assert.Equal((side.Item2.ID, side.Item3, "Muster AG", true), ((Guid)row["invoiceID"], (string)row["text"], (string)row["partyName"], (bool)row["isOpen"]));
                    Assert.Equal((side.Item2.TotalAmount, side.Item2.TotalAmount, side.Item2.DueDate), ((decimal)row["totalAmount"], (decimal)row["balance"], (DateTime)row["dueDate"]));
                    Assert.Equal((side.Item1 == "receivables" ? "1100" : "2000", "CHF"), ((string)row["accountCode"], (string)row["currencyCode"]));
                }
            });
        }

        /// <summary>
        /// The debtors' invoice data view as its route is asked: of three invoices (100, 200, 300,
        /// dated one a day) those of at least 150, by number descending, with the number and amount
        /// columns alone; then, asked without a filter and an order, all three in the view's own
        /// order (by date), and asked without columns, with the view's own columns; each answer
        /// counts its items.
        /// </summary>
        [Fact]
        public void InvoiceDataViewIsFilteredOrderedAndSelectedAsAsked()
        {
            HostedRestServer.WithChosenClient((client, manager, clientDB) =>
            {
                Books.Seed(manager, clientDB);
                Party party = Books.Party(manager, "Muster AG");
                foreach (decimal amount in new[] { 100m, 200m, 300m })
                    Books.Invoice(manager, party, true, amount, new DateTime(2026, 3, (int)amount / 100));
                Func<string, JObject> view = json =>
                {
                    var answer = client.Send(HttpMethod.Post, "clients/1/fiscalYears/1/receivables/invoices/dataview", json);
                    Assert.True(answer.Key == HttpStatusCode.OK, answer.Value);
                    return JObject.Parse(answer.Value);
                };
                Func<JObject, string[]> rows = answer => answer["data"].Select(r => (int)answer["itemsCount"] + ": " + (int)r["invoiceNum"] + " " + (decimal)r["totalAmount"] + " " + r["text"]).ToArray();
                Assert.Equal(new[] { "2: 3 300 ", "2: 2 200 " }, rows(view("{\"FilterFields\":[{\"name\":\"totalAmount\",\"value\":150,\"operation\":\">=\"}],"
                    + "\"OrderFields\":[{\"name\":\"invoiceNum\",\"isAsc\":false}],\"SelectFields\":[{\"name\":\"invoiceNum\"},{\"name\":\"totalAmount\"}]}")));
                Assert.Equal(new[] { "3: 1 100 ", "3: 2 200 ", "3: 3 300 " }, rows(view("{\"SelectFields\":[{\"name\":\"invoiceNum\"},{\"name\":\"totalAmount\"}]}")));
                Assert.Equal(new[] { "3: 1 100 Consulting", "3: 2 200 Consulting", "3: 3 300 Consulting" }, rows(view("{}")));
            });
        }

        /// <summary>
        /// A received e-invoice of 538.50 read with its postings (GetInvoice of an invoice related to
        /// the e-invoice, through the client class's query): the postings of a financial discount
        /// article and of no amount are left out, and the pay method's posting made for the invoice
        /// (the one the invoice text is set on) comes first.
        /// </summary>
        [Fact]
        public void EInvoicePostingsLeaveOutDiscountArticlesAndNoAmounts()
        {
            StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
            {
                Books.Seed(manager, clientDB);
                Party party = Books.Party(manager, "Muster AG");
                Books.Run(clientDB, "UPDATE Creditor SET PayMethodFID = @payMethod", new SqlParameter("@payMethod", party.Creditor.PayMethods.Single().ID));
                var invoice = new TzDataRow(TzTable.Invoice);
                invoice[TzInvoiceFilter.PersonRoleFID].Value = (int)TzPersonRole.Creditor;
                invoice[TzInvoiceFilter.PartyFID].Value = party.ID;
                invoice[TzInvoiceFilter.TotalAmount].Value = 538.5m;
                invoice[TzInvoiceFrnFilter.RelatedInvoiceFID].Value = "E-2026-17";
                using (var query = new TzQuery(TzCommand.GetInvoice))
                {
                    query.DS.Tables.Add(new TzDataRow(TzTable.Transaction).ExportToDataTable());
                    query.DS.Tables.Add(invoice.ExportToDataTable());
                    DataTable postings = null;
                    foreach (var kind in new[] { Tuple.Create(0, 538.5m, "Paper"), Tuple.Create(1, 10.77m, "Discount article"), Tuple.Create(0, 0m, "Note") })
                    {
                        var posting = new TzDataRow(TzTable.Posting);
                        posting[TzPostingFrnFilter.InvoicePostingTypeFID].Value = kind.Item1;
                        posting[TzPostingFilter.Amount].Value = kind.Item2;
                        posting[TzPostingFilter.TransactionTextDefault].Value = kind.Item3;
                        if (postings == null)
                            query.DS.Tables.Add(postings = posting.ExportToDataTable());
                        else
                            postings.ImportRow(posting.Row);
                    }
                    using (TzQuery reply = manager.ProcessQuery(query, false))
                    {
                        Assert.Equal(TzCommandError.OK, reply.Result);
                        DataRow[] answered = reply.DS.Tables["Posting"].Rows.Cast<DataRow>().ToArray();
                        Assert.Equal(new[] { 538.5m, 538.5m }, answered.Select(r => (decimal)r["amount"]));
                        Assert.Equal(Books.Creditors, (int)answered[0]["accountFID"]);
                        Assert.Equal("Paper", answered[1]["transactionTextDefault"]);
                    }
                }
            });
        }

        /// <summary>
        /// On the client of Books.Ledger: its debtor invoices are listed with their open state (GetInvoiceList: 1 paid,
        /// 2 open) and for a payment (GetPaymentInvoiceList); the course of business gives Muster AG's debtor turnover of the
        /// year, 1615.50 of two invoices (GetCourseOfBusiness); the paid invoice's last payment is the manual payment's
        /// booking (GetLastPayment), the open one has none (cINVOICE_NO_PAYMENT_FOUND); no invoice's amounts need a
        /// recalculation (SelectRecalculationInvoices, SelectDuplicateRecalculationInvoices). With an open creditor invoice of
        /// 80.00 the creditors' custom export (GetInvoicesForCustomExport of cDV_INVOICECREDITOR) lists the two creditor invoices and
        /// the party's open 80.00; the open debtor invoice stored with a total of 500.00 is selected for a recalculation and
        /// recalculated (RecalculateInvoiceAmounts) to its posting's 538.50 (-538.50 once that posting is a credit). Without the year's
        /// row the duplicates' recalculation (RecalculateDuplicateInvoiceAmounts) answers its dates' TopDB_RecordNotFound.
        /// </summary>
        [Fact]
        public void InvoiceListsCourseOfBusinessAndLastPayment()
        {
            StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
            {
                Books.Seed(manager, clientDB);
                Books.Ledger(manager, clientDB, 2026);
                DataTable debtors = Books.Table("InvoiceFilter", new object[] { "personRoleFID", typeof(int) }, new object[] { (int)TzPersonRole.Debtor });
                Assert.Equal(new[] { "1 False", "2 True" }, Books.Send(manager, TzCommand.GetInvoiceList, debtors.Copy()).Tables["Invoice"].Rows.Cast<DataRow>()
                    .Select(r => r["InvoiceNum"] + " " + r["IsOpen"]).OrderBy(r => r));
                Assert.Equal(2, Books.Send(manager, TzCommand.GetPaymentInvoiceList, debtors.Copy()).Tables["Invoice"].Rows.Count);
                DataRow party = Books.Send(manager, TzCommand.GetCourseOfBusiness, Books.Table("Invoice", new object[] { "personRoleFID", typeof(int) }, new object[] { (int)TzPersonRole.Debtor }))
                    .Tables["Party"].Rows.Cast<DataRow>().Single();
                Assert.Equal((1615.5m, 2), ((decimal)party["turnoverCY"], (int)party["invoiceCountCY"]));
                Assert.Equal(TzCommandError.OK, manager.LoadInvoices());
                Assert.Equal(TzCommandError.OK, manager.LoadManualPayments(true));
                Func<decimal, DataTable> invoice = amount => Books.Table("Invoice", new object[] { "InvoiceID", typeof(Guid) }, new object[] { manager.Invoices.Single(i => i.TotalAmount == amount).ID });
                Assert.Equal(manager.ManualPayments.Single().ID, Books.Send(manager, TzCommand.GetLastPayment, invoice(1077m)).Tables["Transaction"].Rows[0]["TransactionID"]);
                using (var query = new TzQuery(TzCommand.GetLastPayment))
                {
                    query.DS.Tables.Add(invoice(538.5m));
                    using (TzQuery reply = manager.ProcessQuery(query, false))
                        Assert.Equal(TzCommandError.cINVOICE_NO_PAYMENT_FOUND, reply.Result);
                }
                Assert.Empty(Books.Send(manager, TzCommand.SelectRecalculationInvoices, new DataTable[0]).Tables["Invoice"].Rows);
                Assert.Empty(Books.Send(manager, TzCommand.SelectDuplicateRecalculationInvoices, new DataTable[0]).Tables["Invoice"].Rows);

                Assert.Equal(TzCommandError.OK, manager.LoadParties());
                Party muster = manager.Parties.Single();
                Assert.Equal(TzCommandError.OK, manager.LoadParty(muster));
                Books.Invoice(manager, muster, false, 80m, new DateTime(2026, 5, 4));
                DataSet export = Books.Send(manager, TzCommand.GetInvoicesForCustomExport, Books.Table("DataView", new object[] { "dataViewEnumFID", typeof(int) }, new object[] { (int)TzDataViewEnum.cDV_INVOICECREDITOR }));
                Assert.Equal(new[] { 80m, 215.4m }, export.Tables["Invoice"].Rows.Cast<DataRow>().Select(r => (decimal)r["TotalAmount"]).OrderBy(a => a));
                Assert.Equal(80m, export.Tables["Party"].Rows[0]["invoicesBalance"]);
                Guid open = manager.Invoices.Single(i => i.TotalAmount == 538.5m).ID;
                Books.Run(clientDB, "UPDATE Invoice SET TotalAmount = 500, TotalAmountFC = 500 WHERE InvoiceID = @id", new SqlParameter("@id", open));
                DataRow recalculated = Books.Send(manager, TzCommand.SelectRecalculationInvoices, new DataTable[0]).Tables["Invoice"].Rows.Cast<DataRow>().Single();
                Assert.Equal((open, 538.5m), ((Guid)recalculated["InvoiceID"], (decimal)recalculated["newTotalAmount"]));
                Books.Send(manager, TzCommand.RecalculateInvoiceAmounts, Books.Table("Invoice", new object[] { "invoiceID", typeof(Guid) }, new object[] { open }));
                Assert.Equal(538.5m, Books.Scalar(clientDB, "SELECT TotalAmount FROM Invoice WHERE InvoiceID = '" + open + "'"));
                // Its booking's sides swapped (the party's posting a credit: a credit note), the total is recalculated negative.
                Books.Run(clientDB, "UPDATE Posting SET IsDebit = 1 - IsDebit WHERE TransactionFID = @id", new SqlParameter("@id", open));
                Books.Send(manager, TzCommand.RecalculateInvoiceAmounts, Books.Table("Invoice", new object[] { "invoiceID", typeof(Guid) }, new object[] { open }));
                Assert.Equal(-538.5m, Books.Scalar(clientDB, "SELECT TotalAmount FROM Invoice WHERE InvoiceID = '" + open + "'"));
                // The list of a date range (dateFrom, dateUntil) gives the debtor invoice of 3 March only.
                Assert.Equal(new[] { 2 }, Books.Send(manager, TzCommand.GetInvoiceList, Books.Table("InvoiceFilter", new object[] { "personRoleFID", typeof(int), "dateFrom", typeof(DateTime), "dateUntil", typeof(DateTime) },
                    new object[] { (int)TzPersonRole.Debtor, new DateTime(2026, 3, 3), new DateTime(2026, 3, 3) })).Tables["Invoice"].Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["InvoiceNum"])));
                // Without the year's row its dates are not found, and the duplicates' recalculation answers so.
                Books.Run(clientDB, "DELETE FROM FiscalYear");
                using (var query = new TzQuery(TzCommand.RecalculateDuplicateInvoiceAmounts))
                using (TzQuery reply = manager.ProcessQuery(query, false))
                    Assert.Equal(TzCommandError.TopDB_RecordNotFound, reply.Result);
            });
        }
    }
}
