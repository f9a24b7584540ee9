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
        /// <summary>
        /// A manual payment of the debtor invoice (its booking: the bank 1020 debited, the debtor
        /// account 1100 credited on the invoice) closes it; the creditor invoice stays open, and
        /// the payment is listed among the debtors' manual payments.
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

                Func<int, int, DataTable> settings = (partyLength, invoiceLength) => Books.Table("ESRDetail", new object[] { "partyNumIndex", typeof(int), "partyNumLength", typeof(int), "invoiceNumIndex", typeof(int),
                    "invoiceNumLength", typeof(int), "useReferenceNumber", typeof(bool), "useInvoiceFreeNumber", typeof(bool), "usePartyFreeNumber", typeof(bool), "discountToleranceAmount", typeof(decimal),
                    "writeOffToleranceAmount", typeof(decimal), "trimPartyFreeNumber", typeof(bool), "trimInvoiceFreeNumber", typeof(bool) },
                    new object[] { 10, partyLength, 16, invoiceLength, true, false, false, 0m, 0m, false, false });
                Books.Send(manager, TzCommand.SaveESRDetail, settings(6, 10));
                Assert.Equal(TzCommandError.OK, manager.LoadInvoicesByValueDate(DateTime.MinValue, true, true));
                string credit = "002" + "010000456" + "210000000003139471430009017" + "0000053850" + new string('0', 22) + "260405" + new string('0', 23);
                DataRow detail = Books.Send(manager, TzCommand.ParseESR, Books.Table("PaymentOrder", new object[] { "orderString", typeof(string), "bankAccountFID", typeof(int) }, new object[] { credit, 1 }))
                    .Tables["PaymentDetail"].Rows.Cast<DataRow>().Single();
                Assert.Equal((manager.Invoices.Single().ID, 538.5m), ((Guid)detail["invoiceFID"], (decimal)detail["toPay"]));

                using (var query = new TzQuery(TzCommand.SaveESRDetail))
                {
                    query.DS.Tables.Add(settings(0, 0));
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
    }
}
