using System;
using System.Data;
using System.Linq;
using FenvaVikAPI;
using IxtaVik;
using Obbenix.Tests.SqlServerStandIn;
using Xunit;

namespace Obbenix.Tests.Receivables
{
    /// <summary>Payments of open items, through the REST sessions' client class behind a chosen client.</summary>
    public class PaymentTests
    {
        /// <summary>The client's slip settings (ESRDetail): by reference, party number at 10, invoice number at 16 of it.</summary>
        private static DataTable SlipSettings(int partyLength, int invoiceLength) => Books.Table("ESRDetail", new object[] { "partyNumIndex", typeof(int), "partyNumLength", typeof(int), "invoiceNumIndex", typeof(int),
            "invoiceNumLength", typeof(int), "useReferenceNumber", typeof(bool), "useInvoiceFreeNumber", typeof(bool), "usePartyFreeNumber", typeof(bool), "discountToleranceAmount", typeof(decimal),
            "writeOffToleranceAmount", typeof(decimal), "trimPartyFreeNumber", typeof(bool), "trimInvoiceFreeNumber", typeof(bool) },
            new object[] { 10, partyLength, 16, invoiceLength, true, false, false, 0m, 0m, false, false });

        /// <summary>
        /// A manual payment of the debtor invoice (its booking: the bank 1020 debited, the debtor
        /// account 1100 credited on the invoice) closes it; the creditor invoice stays open, and
        /// the payment is listed among the debtors' manual payments. A manual payment of the creditor
        /// invoice, given by its detail, reads back as saved (LoadManualPayment of the saved payment: its booking
        /// read with the payment's row).
        /// </summary>
        [Fact]
        public void PaymentClosesTheInvoice()
        {
            StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
            {
                Books.Seed(manager, clientDB);
                Party party = Books.Party(manager, "Muster AG");
                Invoice sales = Books.Invoice(manager, party, true, 1077m, new DateTime(2026, 3, 2));
                Books.Invoice(manager, party, false, 538.5m, new DateTime(2026, 3, 3));

                var payment = new Payment { PartyFID = party.ID, PersonRoleFID = (int)TzPersonRole.Debtor, AccountFID = Books.Bank, Text = "Payment Muster AG" };
                payment.PayInvoice(sales);
                payment.Transaction.DocDate = new DateTime(2026, 4, 1);
                payment.Transaction.Postings.Add(new Posting { AccountFID = Books.Bank, Amount = 1077m, FcAmount = 1077m, ExchangeRate = 1, IsDebit = true, Text = payment.Text });
                payment.Transaction.Postings.Add(new Posting { AccountFID = Books.Debtors, InvoiceFID = sales.ID, Amount = 1077m, FcAmount = 1077m, ExchangeRate = 1, IsDebit = false, Text = payment.Text });
                Assert.Equal(TzCommandError.OK, manager.SaveManualPayment(payment));

                Assert.Equal(TzCommandError.OK, manager.LoadInvoicesByValueDate(DateTime.MinValue, true, true));
                Assert.Empty(manager.Invoices);
                Assert.Equal(TzCommandError.OK, manager.LoadInvoicesByValueDate(DateTime.MinValue, false, true));
                Assert.Equal(538.5m, manager.Invoices.Single().Balance);
                Assert.Equal(TzCommandError.OK, manager.LoadManualPayments(true));
                Assert.Equal(1077m, manager.ManualPayments.Single().Amount);

                var purchase = new Payment { PartyFID = party.ID, PersonRoleFID = (int)TzPersonRole.Creditor, AccountFID = Books.Bank, Text = "Payment to Muster AG" };
                purchase.PayInvoice(manager.Invoices.Single());
                purchase.Transaction.DocDate = new DateTime(2026, 4, 2);
                Assert.Equal(TzCommandError.OK, manager.SaveManualPayment(purchase));
                Assert.Equal(TzCommandError.OK, manager.LoadManualPayment(purchase));
                Assert.Equal((party.ID, (int)TzPersonRole.Creditor, 538.5m, manager.Invoices.Single().ID, 538.5m),
                    (purchase.PartyFID, purchase.PersonRoleFID, purchase.Amount, purchase.PaymentDetails.Single().InvoiceFID, purchase.PaymentDetails.Single().Amount));
            });
        }

        /// <summary>
        /// A standing order made from the empty row StandingOrderGet answers for ID -1 (the client's rent of 1500.00 a
        /// month from May, twelve times) is saved, listed with its ID (the standing orders' data view), read back and
        /// deleted; one the client has not is refused (NoDataFound).
        /// </summary>
        [Fact]
        public void StandingOrderSavedListedReadAndDeleted()
        {
            StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
            {
                Books.Seed(manager, clientDB);
                Books.Ledger(manager, clientDB, 2026);
                Func<int, DataTable> byID = id => Books.Table("StandingOrder", new object[] { "ID", typeof(int) }, new object[] { id });
                DataTable order = Books.Send(manager, TzCommand.StandingOrderGet, byID(-1)).Tables["StandingOrder"].Copy();
                order.Rows[0].ItemArray = new object[] { -1, -1, false, new DateTime(2026, 5, 1), "Rent", 1500m, (int)TzStandingOrderPeriod.Monthly, 12 };
                Books.Send(manager, TzCommand.StandingOrderSave, order);
                DataRow listed = Books.Send(manager, TzCommand.StandingOrderGetList, new DataTable[0]).Tables["StandingOrder"].Rows.Cast<DataRow>().Single();
                Assert.Equal(("Rent", 1500m), ((string)listed["Name"], (decimal)listed["Amount"]));
                DataRow read = Books.Send(manager, TzCommand.StandingOrderGet, byID((int)listed["ID"])).Tables["StandingOrder"].Rows[0];
                Assert.Equal(new object[] { manager.Client.ID, false, new DateTime(2026, 5, 1), "Rent", 1500m, (int)TzStandingOrderPeriod.Monthly, 12 }, read.ItemArray.Skip(1));
                Books.Send(manager, TzCommand.StandingOrderDelete, byID((int)listed["ID"]));
                Assert.Empty(Books.Send(manager, TzCommand.StandingOrderGetList, new DataTable[0]).Tables["StandingOrder"].Rows);
                Assert.Equal(TzCommandError.NoDataFound, Books.Send(manager, TzCommand.StandingOrderGet, (Action<DataSet>)null, new TzDataRow(TzTable.StandingOrder) { ID = (int)listed["ID"] }));
            });
        }

        /// <summary>
        /// On the client of Books.Ledger (its bank 1020 made a money account by NewAccount): its creditors' payment run, not confirmed, is listed (PaymentGetList); the confirmed payments
        /// list the debtor's manual payment of 1077.00. With the client's slip settings (SaveESRDetail: party number at 10,
        /// invoice number at 16 of the reference) a slip file's credit of 538.50 on the open invoice's reference is read as
        /// its payment (ParseESR). Settings with neither number are refused (FAILESRINV08). A debtors' payment run of the open
        /// invoice is saved (SavePayment); both runs are marked printed, their files created and sent on 2026-04-03 (SetIsPrinted,
        /// SetIsFileCreated, SetIsSent), a run the client has not beside them is passed over as the handlers pass it (OK, no row).
        /// </summary>
        [Fact]
        public void PaymentRunFlagsAndSlipFile()
        {
            StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
            {
                Books.Seed(manager, clientDB);
                Books.Ledger(manager, clientDB, 2026);
                Func<TzPaymentTransactionType, TzPersonRole, bool, DataRow[]> list = (type, role, confirmed) => Books.Send(manager, TzCommand.PaymentGetList, Books.Table("Payment",
                    new object[] { "paymentTransactionTypeFID", typeof(int), "personRoleFID", typeof(int), "isConfirmed", typeof(bool) }, new object[] { (int)type, (int)role, confirmed }))
                    .Tables["Payment"].Rows.Cast<DataRow>().ToArray();
                Guid run = (Guid)list(TzPaymentTransactionType.PaymentRun, TzPersonRole.Creditor, false).Single()["PaymentID"];
                Assert.Equal(1077m, list(TzPaymentTransactionType.All, TzPersonRole.All, true).Single()["Amount"]);

                Books.Send(manager, TzCommand.SaveESRDetail, SlipSettings(6, 10));
                Assert.Equal(TzCommandError.OK, manager.LoadInvoicesByValueDate(DateTime.MinValue, true, true));
                string credit = "002" + "010000456" + "210000000003139471430009017" + "0000053850" + new string('0', 22) + "260405" + new string('0', 23);
                DataRow detail = Books.Send(manager, TzCommand.ParseESR, Books.Table("PaymentOrder", new object[] { "orderString", typeof(string), "bankAccountFID", typeof(int) }, new object[] { credit, 1 }))
                    .Tables["PaymentDetail"].Rows.Cast<DataRow>().Single();
                Assert.Equal((manager.Invoices.Single().ID, 538.5m), ((Guid)detail["invoiceFID"], (decimal)detail["toPay"]));

                using (var query = new TzQuery(TzCommand.SaveESRDetail))
                {
                    query.DS.Tables.Add(SlipSettings(0, 0));
                    using (TzQuery reply = manager.ProcessQuery(query, false))
                        Assert.Equal(TzCommandError.FAILESRINV08, reply.Result);
                }

                Guid debtorRun = Books.PaymentRun(manager, TzPersonRole.Debtor, new DateTime(2026, 4, 6), 1, manager.Invoices.Single());
                DataTable runs = Books.Table("PaymentRun", new object[] { "paymentID", typeof(Guid), "sentDate", typeof(DateTime) },
                    new object[] { run, new DateTime(2026, 4, 3) }, new object[] { debtorRun, new DateTime(2026, 4, 3) }, new object[] { Guid.NewGuid(), new DateTime(2026, 4, 3) });
                foreach (TzCommand flag in new[] { TzCommand.SetIsPrinted, TzCommand.SetIsFileCreated, TzCommand.SetIsSent })
                    Books.Send(manager, flag, runs.Copy());
                Assert.Equal(new object[] { 2, 2, new DateTime(2026, 4, 3) }, new[] { "COUNT(*) FROM PaymentRun", "COUNT(*) FROM PaymentRun WHERE IsPrinted = 1 AND IsFileCreated = 1 AND IsSent = 1", "MIN(SentDate) FROM PaymentRun" }
                    .Select(select => Books.Scalar(clientDB, "SELECT " + select)));
            });
        }

        /// <summary>
        /// On the client of Books.Ledger with a second debtor's open invoice of 107.70 (its own slip reference) and its creditor's of 120.00:
        /// GeneratePayment of the two open debtor invoices answers them with their open amounts and the payment to make (a payment order of
        /// debtors: two parties), of the first alone, and of the creditor's, a deposit or check of its party and role through its invoice's
        /// pay method, with the parties of the role that have not the other (Kunde AG, a debtor alone; Lieferant AG, a creditor alone), each with
        /// its role's account and pay method; an unknown invoice, and a debtor's with a creditor's invoice, are refused (InvoiceInvalidPaymentSelection); PreparePaymentRunData finds both by their slips' references and leaves
        /// an unknown slip without invoice; ParseESR of a slip file of both credits and its total record (999, 646.20) proposes both
        /// payments and the total; with a debtors' run of the second invoice, GetPaymentList lists each side's run by its payment-run view
        /// (215.40, 107.70) and the debtor's manual payment (its ID, 2026-04-01, 1077.00), not the run, by the manual-payment view,
        /// no ESR payment by the debtors' ESR view and, with a manual payment of the creditor's invoice, that one alone by the creditors'
        /// manual-payment view, each view asked for by the name the server answers it by.
        /// </summary>
        [Fact]
        public void PaymentsGeneratedFromInvoicesAndSlipsAndListedByViews()
        {
            StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
            {
                Books.Seed(manager, clientDB);
                Books.Ledger(manager, clientDB, 2026);
                string[] slips = { "210000000003139471430009017", "210000000003139471430009025", "210000000003139471430009991" };
                Party beispiel = Books.Party(manager, "Beispiel GmbH");
                Guid second = Books.Invoice(manager, beispiel, true, 107.7m, new DateTime(2026, 3, 7), slips[1]).ID;
                Guid purchase = Books.Invoice(manager, beispiel, false, 120m, new DateTime(2026, 3, 8)).ID;
                Party kunde = Books.Party(manager, "Kunde AG", withCreditor: false), lieferant = Books.Party(manager, "Lieferant AG", withDebtor: false);
                Func<DataSet, string> parties = ds => string.Join(" ", ds.Tables["Party"].Rows.Cast<DataRow>().Select(r => r["Name"] + " " + r["accountFID"] + " " + r["payMethodFID"]));
                Assert.Equal(TzCommandError.OK, manager.LoadInvoicesByValueDate(DateTime.MinValue, true, true));
                Guid first = manager.Invoices.Single(i => i.ID != second).ID;
                Func<Guid[], DataTable> invoices = ids => Books.Table("Invoice", new object[] { "invoiceID", typeof(Guid) }, ids.Select(id => new object[] { id }).ToArray());
                DataSet generated = Books.Send(manager, TzCommand.GeneratePayment, invoices(new[] { first, second }));
                Assert.Equal(new[] { (first, 538.5m), (second, 107.7m) }, generated.Tables["Invoice"].Rows.Cast<DataRow>().Select(r => ((Guid)r["invoiceID"], (decimal)r["balance"])).OrderByDescending(i => i.Item2));
                Func<DataSet, object[]> payment = ds => new[] { "partyFID", "personRoleFID", "paymentTransactionTypeFID", "payMethodFID" }.Select(c => ds.Tables["Payment"].Rows[0][c]).ToArray();
                Assert.Equal(new object[] { -1, (int)TzPersonRole.Debtor, (int)TzPaymentTransactionType.PaymentOrder, -1 }, payment(generated));
                Invoice sale = manager.Invoices.Single(i => i.ID == first);
                generated = Books.Send(manager, TzCommand.GeneratePayment, invoices(new[] { first }));
                Assert.Equal(new object[] { sale.PartyFID, (int)TzPersonRole.Debtor, (int)TzPaymentTransactionType.DepositOrCheck, sale.PayMethodFID }, payment(generated));
                Assert.Equal("Kunde AG " + Books.Debtors + " " + kunde.Debtor.PayMethods.Single().ID, parties(generated));
                generated = Books.Send(manager, TzCommand.GeneratePayment, invoices(new[] { purchase }));
                Assert.Equal(new object[] { beispiel.ID, (int)TzPersonRole.Creditor, (int)TzPaymentTransactionType.DepositOrCheck, beispiel.Creditor.PayMethods.Single().ID }, payment(generated));
                Assert.Equal("Lieferant AG " + Books.Creditors + " " + lieferant.Creditor.PayMethods.Single().ID, parties(generated));
                foreach (Guid[] selection in new[] { new[] { Guid.NewGuid() }, new[] { first, purchase } })
                    using (var query = new TzQuery(TzCommand.GeneratePayment))
                    {
                        query.DS.Tables.Add(invoices(selection));
                        using (TzQuery reply = manager.ProcessQuery(query, false))
                            Assert.Equal(TzCommandError.InvoiceInvalidPaymentSelection, reply.Result);
                    }

                DataSet prepared = Books.Send(manager, TzCommand.PreparePaymentRunData, Books.Table("Settings", new object[] { "personRole", typeof(int) }, new object[] { (int)TzPersonRole.Debtor }), SlipSettings(6, 10),
                    Books.Table("PaymentDetail", new object[] { "payslip", typeof(string), "partyName", typeof(string), "toPay", typeof(decimal) }, slips.Select(slip => new object[] { slip, "", 1m }).ToArray()));
                Assert.Equal(new[] { first, second, Guid.Empty }, prepared.Tables["PaymentDetail"].Rows.Cast<DataRow>().Select(r => Guid.Parse(r["invoiceFID"].ToString())));

                Books.Send(manager, TzCommand.SaveESRDetail, SlipSettings(6, 10));
                Func<string, string, string> credit = (reference, amount) => "002" + "010000456" + reference + amount + new string('0', 22) + "260405" + new string('0', 23);
                string file = credit(slips[0], "0000053850") + "\r\n" + credit(slips[1], "0000010770") + "\r\n" + "999" + "010000456" + new string('9', 27) + "000000064620" + "000000000002" + "260405" + new string('0', 18);
                DataSet read = Books.Send(manager, TzCommand.ParseESR, Books.Table("PaymentOrder", new object[] { "orderString", typeof(string), "bankAccountFID", typeof(int) }, new object[] { file, 1 }));
                Assert.Equal(new[] { (first, 538.5m), (second, 107.7m) }, read.Tables["PaymentDetail"].Rows.Cast<DataRow>().Select(r => ((Guid)r["invoiceFID"], (decimal)r["toPay"])));
                Assert.Equal(646.2m, read.Tables["Payment"].Rows[0]["amount"]);

                Guid debtorRun = Books.PaymentRun(manager, TzPersonRole.Debtor, new DateTime(2026, 4, 6), 1, manager.Invoices.Single(i => i.ID == second));
                Func<TzDataViewEnum, DataRow[]> list = view => Books.Send(manager, TzCommand.GetPaymentList, Books.Table("DataView", new object[] { "dataViewEnumFID", typeof(int) }, new object[] { (int)view }))
                    .Tables["Payment"].Rows.Cast<DataRow>().ToArray();
                Func<TzDataViewEnum, DataRow> listed = view => list(view).Single();
                Assert.Equal(215.4m, listed(TzDataViewEnum.DATAVIEW_PAYABLES_PAYMENT_RUNS)["Amount"]);
                DataRow run = listed(TzDataViewEnum.DATAVIEW_RECEIVABLES_PAYMENT_RUNS);
                Assert.Equal((debtorRun, 107.7m), ((Guid)run["PaymentID"], (decimal)run["Amount"]));
                Assert.Equal(TzCommandError.OK, manager.LoadManualPayments(true));
                DataRow manual = listed(TzDataViewEnum.DATAVIEW_RECEIVABLES_MANUAL_PAYMENTS);
                Assert.Equal((manager.ManualPayments.Single().ID, new DateTime(2026, 4, 1), 1077m), ((Guid)manual["PaymentID"], (DateTime)manual["docDate"], (decimal)manual["Amount"]));
                Assert.Empty(list(TzDataViewEnum.DATAVIEW_RECEIVABLES_ESR_PAYMENTS));

                Assert.Equal(TzCommandError.OK, manager.LoadInvoicesByValueDate(DateTime.MinValue, false, true));
                var paid = new Payment { PartyFID = beispiel.ID, PersonRoleFID = (int)TzPersonRole.Creditor, AccountFID = Books.Bank, Text = "Payment to Beispiel GmbH" };
                paid.PayInvoice(manager.Invoices.Single(i => i.ID == purchase));
                paid.Transaction.DocDate = new DateTime(2026, 4, 7);
                Assert.Equal(TzCommandError.OK, manager.SaveManualPayment(paid));
                DataRow creditorManual = listed(TzDataViewEnum.DATAVIEW_PAYABLES_MANUAL_PAYMENTS);
                Assert.Equal((paid.ID, new DateTime(2026, 4, 7), 120m), ((Guid)creditorManual["PaymentID"], (DateTime)creditorManual["docDate"], (decimal)creditorManual["Amount"]));
            });
        }

        /// <summary>
        /// A party Alpha AG (party 2 after Beta AG, which has neither role; debtor 1, creditor 1, while Gamma AG's are 2) whose debtor and
        /// creditor have two pay methods each, with debtor invoices of 430.80 and 107.70 and creditor invoices of 300.00 and 80.00, one on
        /// each pay method: GeneratePayment of each role's two invoices answers a deposit or check of the party and role through the
        /// party's own pay method (its debtor's, its creditor's: the first it was saved with), not Gamma AG's.
        /// </summary>
        [Fact]
        public void PaymentGeneratedFromOnePartysInvoicesOnTwoPayMethods()
        {
            StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
            {
                Books.Seed(manager, clientDB);
                Assert.Equal(TzCommandError.OK, manager.SaveParty(new Party { Name = "Beta AG" }));
                Party alpha = Books.Party(manager, "Alpha AG");
                Books.Party(manager, "Gamma AG");
                alpha.Debtor.PayMethods.Add(new PayMethod { AccountFID = Books.Debtors, Iban = "CH3908704016075473007" });
                Assert.Equal(TzCommandError.OK, manager.SaveDebtor(alpha.Debtor));
                alpha.Creditor.PayMethods.Add(new PayMethod { AccountFID = Books.Creditors, Iban = "CH9609000000800000001" });
                Assert.Equal(TzCommandError.OK, manager.SaveCreditor(alpha.Creditor));
                Assert.Equal(TzCommandError.OK, manager.LoadParty(alpha));
                foreach (bool debtor in new[] { true, false })
                {
                    var methods = (debtor ? alpha.Debtor.PayMethods : alpha.Creditor.PayMethods).ToArray();
                    DataTable invoices = Books.Table("Invoice", new object[] { "invoiceID", typeof(Guid) }, (debtor ? new[] { 430.8m, 107.7m } : new[] { 300m, 80m })
                        .Select((gross, i) => new object[] { Books.Invoice(manager, alpha, debtor, gross, new DateTime(2026, 3, 2 + i), payMethod: methods[i]).ID }).ToArray());
                    DataRow payment = Books.Send(manager, TzCommand.GeneratePayment, invoices).Tables["Payment"].Rows[0];
                    Assert.Equal(new object[] { alpha.ID, (int)(debtor ? TzPersonRole.Debtor : TzPersonRole.Creditor), (int)TzPaymentTransactionType.DepositOrCheck, methods[0].ID },
                        new[] { "partyFID", "personRoleFID", "paymentTransactionTypeFID", "payMethodFID" }.Select(c => payment[c]).ToArray());
                }
            });
        }

        /// <summary>
        /// A debtor's and a creditor's invoice of 430.80 each paid in part by two manual payments (200.00, 50.00), the one of 50.00
        /// deleted as the user deletes it (DeleteManualPayment: its booking marked deleted): each side's manual-payment view
        /// (GetPaymentList) lists the payment of 200.00 alone.
        /// </summary>
        [Fact]
        public void ManualPaymentViewsLeaveADeletedPaymentOut()
        {
            StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
            {
                Books.Seed(manager, clientDB);
                Party party = Books.Party(manager, "Muster AG");
                foreach (var (role, view) in new[] { (TzPersonRole.Debtor, TzDataViewEnum.DATAVIEW_RECEIVABLES_MANUAL_PAYMENTS), (TzPersonRole.Creditor, TzDataViewEnum.DATAVIEW_PAYABLES_MANUAL_PAYMENTS) })
                {
                    Invoice invoice = Books.Invoice(manager, party, role == TzPersonRole.Debtor, 430.8m, new DateTime(2026, 3, 2));
                    Payment[] payments = new[] { 200m, 50m }.Select(amount => new Payment { PartyFID = party.ID, PersonRoleFID = (int)role, AccountFID = Books.Bank, Amount = amount, Text = "Payment" }).ToArray();
                    foreach (Payment payment in payments)
                    {
                        payment.PaymentDetails.Add(new PaymentDetail { InvoiceFID = invoice.ID, Amount = payment.Amount });
                        payment.Transaction.DocDate = new DateTime(2026, 4, 1);
                        Assert.Equal(TzCommandError.OK, manager.SaveManualPayment(payment));
                    }
                    Assert.Equal(TzCommandError.OK, manager.DeleteManualPayment(payments[1]));
                    DataRow listed = Books.Send(manager, TzCommand.GetPaymentList, Books.Table("DataView", new object[] { "dataViewEnumFID", typeof(int) }, new object[] { (int)view }))
                        .Tables["Payment"].Rows.Cast<DataRow>().Single();
                    Assert.Equal((payments[0].ID, 200m), ((Guid)listed["PaymentID"], (decimal)listed["Amount"]));
                }
            });
        }
    }
}
