using System;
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
    }
}
