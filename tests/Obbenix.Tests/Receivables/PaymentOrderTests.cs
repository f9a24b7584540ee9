using System;
using System.Data;
using System.Data.SqlClient;
using FenvaVikAPI;
using IxtaVik;
using Obbenix.Tests.SqlServerStandIn;
using Xunit;

namespace Obbenix.Tests.Receivables
{
    /// <summary>A creditor payment run and its payment order, through the dispatcher behind a chosen client (no client class sends them).</summary>
    public class PaymentOrderTests
    {
        /// <summary>A command with the given tables through the client class's query; the answer's tables.</summary>
        private static DataSet Send(PelvaTor.TzClientManager manager, TzCommand cmd, params DataTable[] tables)
        {
            using (var query = new TzQuery(cmd))
            {
                foreach (DataTable table in tables)
                    query.DS.Tables.Add(table);
                using (TzQuery reply = manager.ProcessQuery(query, false))
                {
                    Assert.Equal(TzCommandError.OK, reply.Result);
                    return reply.DS.Copy();
                }
            }
        }

        /// <summary>A table of the given columns (name, type, ...) and one row of each values array.</summary>
        private static DataTable Table(string name, object[] columns, params object[][] rows)
        {
            var table = new DataTable(name);
            for (int i = 0; i < columns.Length; i += 2)
                table.Columns.Add((string)columns[i], (Type)columns[i + 1]);
            foreach (object[] row in rows)
                table.Rows.Add(row);
            return table;
        }

        /// <summary>
        /// A payment run pays two open creditor invoices of two creditors from the client's bank
        /// account (1020, a money account): SavePayment books the run's payment, each invoice's
        /// creditor account (2000) debited by its open amount and the bank credited by their
        /// total, and the invoices are no longer open.
        /// </summary>
        [Fact]
        public void PaymentRunOfOpenCreditorInvoices()
        {
            StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
            {
                Books.Seed(manager, clientDB);
                // The client's bank account and the defaults a payment reads (discount, write-off and fee accounts, currency).
                Books.Run(clientDB, "INSERT INTO BankAccount (ClientFID, AccountFID, iban, name) VALUES (1, @bank, 'CH4431999123000889012', 'Main bank');"
                    + " UPDATE Account SET IsMoneyAcc = 1 WHERE AccountID = @bank;"
                    + " UPDATE IsDefault SET DefCreditorDiscountAccountFID = @expense, DefCreditorWriteOffAccountFID = @expense, DefFeeAccountFID = @expense, DefCurrencyFID = 1",
                    new SqlParameter("@bank", Books.Bank), new SqlParameter("@expense", Books.Expense));
                Invoice first = Books.Invoice(manager, Books.Party(manager, "Muster AG"), false, 538.5m, new DateTime(2026, 3, 3));
                Invoice second = Books.Invoice(manager, Books.Party(manager, "Beispiel GmbH"), false, 215.4m, new DateTime(2026, 3, 5));

                DataSet saved = Send(manager, TzCommand.SavePayment,
                    Table("Payment", new object[] { "paymentID", typeof(Guid), "accountFID", typeof(int), "personRoleFID", typeof(int), "partyFID", typeof(int), "paymentTransactionTypeFID", typeof(int) },
                        new object[] { Guid.Empty, Books.Bank, (int)TzPersonRole.Creditor, -1, (int)TzPaymentTransactionType.PaymentRun }),
                    Table("PaymentDetail", new object[] { "invoiceFID", typeof(Guid), "text", typeof(string), "paymentRate", typeof(decimal), "toPayKC", typeof(decimal), "toPay", typeof(decimal), "writeOff", typeof(decimal), "discount", typeof(decimal) },
                        new object[] { first.ID, "Office supplies", 1m, 538.5m, 538.5m, 0m, 0m }, new object[] { second.ID, "Office supplies", 1m, 215.4m, 215.4m, 0m, 0m }),
                    Table("Transaction", new object[] { "transactionID", typeof(Guid), "docDate", typeof(DateTime), "docNum", typeof(int), "vatAutoDefault", typeof(bool), "transactionTypeFID", typeof(int) },
                        new object[] { Guid.Empty, new DateTime(2026, 4, 1), 1, false, (int)TzTransactionType.Payment }),
                    Table("PaymentRun", new object[] { "bankAccountFID", typeof(int), "valueDate", typeof(DateTime) }, new object[] { 1, new DateTime(2026, 4, 1) }));
                Guid paymentID = (Guid)saved.Tables["Payment"].Rows[0]["paymentID"];

                Assert.Equal(TzCommandError.OK, manager.LoadInvoicesByValueDate(DateTime.MinValue, false, true));
                Assert.Empty(manager.Invoices);
                Assert.Equal(753.9m, (decimal)Books.Scalar(clientDB, "SELECT SUM(Amount) FROM Posting WHERE TransactionFID = '" + paymentID + "' AND AccountFID = " + Books.Creditors + " AND IsDebit = 1 AND PostingTypeFID = " + (int)TzPostingType.Credit));
                Assert.Equal(753.9m, (decimal)Books.Scalar(clientDB, "SELECT Amount FROM Posting WHERE TransactionFID = '" + paymentID + "' AND AccountFID = " + Books.Bank + " AND IsDebit = 0"));
            });
        }
    }
}
