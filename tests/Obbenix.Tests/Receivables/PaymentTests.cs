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
    }
}
