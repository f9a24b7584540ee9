using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using FenvaVikAPI;
using IxtaVik;
using IxtaVik.PaymentOrder;
using Obbenix.Tests.SqlServerStandIn;
using Xunit;

namespace Obbenix.Tests.Receivables
{
    /// <summary>Bank files read against the open items, through the dispatcher behind a chosen client (no client class sends them).</summary>
    public class BankFileTests
    {
        /// <summary>A bank's camt.054 credit notification of 1,077.00 and 200.00 with the debtor invoices' references.</summary>
        private const string Camt054 = @"<?xml version=""1.0"" encoding=""UTF-8""?>
<Document xmlns=""urn:iso:std:iso:20022:tech:xsd:camt.054.001.04""><BkToCstmrDbtCdtNtfctn>
<GrpHdr><MsgId>MSG-1</MsgId><CreDtTm>2026-04-02T08:00:00</CreDtTm></GrpHdr>
<Ntfctn><Id>NTF-1</Id><CreDtTm>2026-04-02T08:00:00</CreDtTm><Acct><Id><IBAN>CH4431999123000889012</IBAN></Id></Acct>
<Ntry><Amt Ccy=""CHF"">1077.00</Amt><CdtDbtInd>CRDT</CdtDbtInd><Sts>BOOK</Sts><BookgDt><Dt>2026-04-01</Dt></BookgDt><ValDt><Dt>2026-04-01</Dt></ValDt>
<NtryDtls><TxDtls><Amt Ccy=""CHF"">1077.00</Amt><CdtDbtInd>CRDT</CdtDbtInd><RmtInf><Strd><CdtrRefInf><Ref>210000000003139471430009017</Ref></CdtrRefInf></Strd></RmtInf></TxDtls></NtryDtls></Ntry>
<Ntry><Amt Ccy=""CHF"">200.00</Amt><CdtDbtInd>CRDT</CdtDbtInd><Sts>BOOK</Sts><BookgDt><Dt>2026-04-01</Dt></BookgDt><ValDt><Dt>2026-04-01</Dt></ValDt>
<NtryDtls><TxDtls><Amt Ccy=""CHF"">200.00</Amt><CdtDbtInd>CRDT</CdtDbtInd><RmtInf><Strd><CdtrRefInf><Ref>210000000003139471430009025</Ref></CdtrRefInf></Strd></RmtInf></TxDtls></NtryDtls></Ntry>
</Ntfctn></BkToCstmrDbtCdtNtfctn></Document>";

        /// <summary>The client's bank account at PostFinance on 1020, a money account.</summary>
        private static BankAccount MainBank(TelneZaClient.TzClientManager manager, ObbenixDB clientDB)
        {
            var bank = new Bank { Name = "PostFinance", Swift = "POFICHBEXXX" };
            Assert.Equal(TzCommandError.OK, manager.SaveBank(bank));
            var bankAccount = new BankAccount { Name = "Main bank", Iban = "CH4431999123000889012", AccountFID = Books.Bank, BankFID = bank.ID };
            Assert.Equal(TzCommandError.OK, manager.SaveBankAccount(bankAccount));
            return bankAccount;
        }

        /// <summary>
        /// ParseBankPayment reads the camt.054 file into debtor payments of the booking date whose
        /// details pay 1,077.00 and 200.00 of the debtor invoices found by their references; the
        /// proposal booked by SavePayment as an incoming payment (PostingIn) to the bank account
        /// pays them: the invoices' open amounts go down by the entries, the bank (1020) and the
        /// debtors' account (1100) change by their total.
        /// </summary>
        [Fact]
        public void Camt054ReadAgainstTheOpenInvoicesAndBooked()
        {
            StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
            {
                Books.Seed(manager, clientDB);
                BankAccount bankAccount = MainBank(manager, clientDB);
                Party party = Books.Party(manager, "Muster AG");
                Invoice sales = Books.Invoice(manager, party, true, 1077m, new DateTime(2026, 3, 2), "210000000003139471430009017");
                Invoice second = Books.Invoice(manager, party, true, 538.5m, new DateTime(2026, 3, 3), "210000000003139471430009025");

                DataSet answer = Books.Send(manager, TzCommand.ParseBankPayment, Books.Table("PaymentOrder", new object[] { "orderString", typeof(string), "bankAccountFID", typeof(int) }, new object[] { Camt054, -1 }));
                Assert.Equal((int)TzPersonRole.Debtor, (int)answer.Tables["Payment"].Rows[0]["personRoleFID"]);
                Assert.Equal(new[] { (sales.ID, 1077m), (second.ID, 200m) }, answer.Tables["PaymentDetail"].Rows.Cast<DataRow>().Select(d => ((Guid)d["invoiceFID"], (decimal)d["toPay"])));
                Assert.Equal(new DateTime(2026, 4, 1), (DateTime)answer.Tables["Transaction"].Rows[0]["docDate"]);

                Assert.Equal(TzCommandError.OK, manager.LoadAccounts(-1));
                decimal bankBalance = manager.Accounts.Single(a => a.ID == Books.Bank).Balance, debtors = manager.Accounts.Single(a => a.ID == Books.Debtors).Balance;
                manager.ResetBalancesCache();
                // The proposal booked as one incoming payment to the bank account, its amounts also in the client's currency (toPayKC, which the
                // proposal leaves 0), posted (isPosted, the transaction's IsConfirmed) as the bank has booked it (BOOK).
                DataTable details = answer.Tables["PaymentDetail"].Copy();
                foreach (DataRow detail in details.Rows)
                    detail["toPayKC"] = detail["toPay"];
                Books.Send(manager, TzCommand.SavePayment,
                    Books.Table("Payment", new object[] { "paymentID", typeof(Guid), "accountFID", typeof(int), "personRoleFID", typeof(int), "partyFID", typeof(int), "paymentTransactionTypeFID", typeof(int) },
                        new object[] { Guid.Empty, Books.Bank, (int)TzPersonRole.Debtor, -1, (int)TzPaymentTransactionType.PostingIn }),
                    details,
                    Books.Table("Transaction", new object[] { "transactionID", typeof(Guid), "docDate", typeof(DateTime), "docNum", typeof(int), "vatAutoDefault", typeof(bool), "transactionTypeFID", typeof(int), "isPosted", typeof(bool) },
                        new object[] { Guid.Empty, answer.Tables["Transaction"].Rows[0]["docDate"], 1, false, (int)TzTransactionType.Payment, true }),
                    Books.Table("PaymentRun", new object[] { "bankAccountFID", typeof(int) }, new object[] { bankAccount.ID }));
                Assert.Equal(TzCommandError.OK, manager.LoadInvoicesByValueDate(DateTime.MinValue, true, true));
                Assert.Equal(338.5m, manager.Invoices.Single().Balance);
                Assert.Equal(TzCommandError.OK, manager.LoadAccounts(-1));
                Assert.Equal((1277m, -1277m), (manager.Accounts.Single(a => a.ID == Books.Bank).Balance - bankBalance, manager.Accounts.Single(a => a.ID == Books.Debtors).Balance - debtors));
            });
        }

        /// <summary>
        /// A pain.002 status report of the order (as SyncPaymentOrder reads it) of a creditor payment run of
        /// 215.40 and 99.90 (one payment of two transfers: its detail 1, transactions 1-1 and 1-2).
        /// </summary>
        private static string Pain002(string orderID, string groupStatus, string payment) =>
            @"<?xml version=""1.0"" encoding=""UTF-8""?><Document xmlns=""urn:iso:std:iso:20022:tech:xsd:pain.002.001.03""><CstmrPmtStsRpt>"
            + "<GrpHdr><MsgId>STS-1</MsgId><CreDtTm>2026-04-02T08:00:00</CreDtTm></GrpHdr><OrgnlGrpInfAndSts><OrgnlMsgId>" + orderID + "</OrgnlMsgId><OrgnlMsgNmId>pain.001.001.03.ch.02</OrgnlMsgNmId>"
            + groupStatus + "</OrgnlGrpInfAndSts><OrgnlPmtInfAndSts><OrgnlPmtInfId>" + orderID + "-1</OrgnlPmtInfId>" + payment + "</OrgnlPmtInfAndSts></CstmrPmtStsRpt></Document>";

        private static string Transaction(string orderID, int number, string status, string reason = "") =>
            "<TxInfAndSts><OrgnlEndToEndId>" + orderID + "-1-" + number + "</OrgnlEndToEndId><TxSts>" + status + "</TxSts>" + reason + "</TxInfAndSts>";

        /// <summary>
        /// The bank's pain.002 status reports of a pain.001 payment order (a creditor payment run of two
        /// invoices, CreatePaymentOrder) read back against it (SyncPaymentOrder, as many reports as the
        /// screen sends at once): one transaction accepted and one rejected sets the order's group status,
        /// its detail's payment status and each transaction's status and reason, and the order keeps its one
        /// detail and two transactions, each still linked to its invoice, with no other rows; a later report of transaction 1-1 alone, settled, merged with the
        /// first leaves the payment partly accepted and 1-2 rejected; a report with an unknown status is
        /// passed over as a malformed file is, and changes nothing.
        /// </summary>
        [Fact]
        public void Pain002ReadBackAgainstItsOrder()
        {
            StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
            {
                Books.Seed(manager, clientDB);
                BankAccount bankAccount = MainBank(manager, clientDB);
                Invoice first = Books.Invoice(manager, Books.Party(manager, "Muster AG"), false, 215.4m, new DateTime(2026, 3, 3));
                Invoice second = Books.Invoice(manager, Books.Party(manager, "Beispiel GmbH"), false, 99.9m, new DateTime(2026, 3, 5));
                Books.Run(clientDB, "UPDATE Party SET Address1 = 'Seestrasse 1', Zip = '8000', City = 'Zurich'; UPDATE PayMethod SET payTypeFID = @postCheque, accountNum = IBAN WHERE AccountFID = @creditors",
                    new SqlParameter("@postCheque", (int)TzPaymentType.PostCheque), new SqlParameter("@creditors", Books.Creditors));
                Books.PaymentOrder(manager, Books.PaymentRun(manager, TzPersonRole.Creditor, new DateTime(2026, 4, 1), bankAccount.ID, first, second), "Creditors April", new PayblesOrderSettings_Pain001());
                string orderID = TzPaymentOrderHelper.GetOrderID((int)Books.Scalar(clientDB, "SELECT Number FROM PaymentOrder"), (DateTime)Books.Scalar(clientDB, "SELECT Date FROM PaymentOrder"));
                // The order's rows by their IDs: its detail's, each transaction's (by its detail's ID, none for a transaction left
                // without one) and invoice's (by its transaction's ID, In the invoice of transaction n as CreatePaymentOrder linked it).
                var names = new Dictionary<Guid, string> { { (Guid)Books.Scalar(clientDB, "SELECT PaymentOrderID FROM PaymentOrder"), "O" } };
                foreach (DataRow link in JalraRex.LedgerTests.Rows(clientDB, "SELECT i.InvoiceID, t.Number FROM PaymentOrderInvoice i JOIN PaymentOrderTransaction t ON t.PaymentOrderTransactionID = i.PaymentOrderTransactionID").Rows)
                    names.Add((Guid)link[0], "I" + link[1]);
                Func<string[], string> sync = reports =>
                {
                    Books.Send(manager, TzCommand.SyncPaymentOrder, Books.Table("DocumentManager", new object[] { "manager", typeof(string) }, reports.Select(r => new object[] { r }).ToArray()));
                    return string.Join(" ", new[] { "SELECT OrderState FROM PaymentOrder", "SELECT COUNT(*), MIN(State) FROM PaymentOrderDetail",
                        "SELECT t.Number, t.State, t.StateMessage, d.PaymentOrderID, i.InvoiceID FROM PaymentOrderTransaction t LEFT JOIN PaymentOrderDetail d ON d.PaymentOrderDetailID = t.PaymentOrderDetailID LEFT JOIN PaymentOrderInvoice i ON i.PaymentOrderTransactionID = t.PaymentOrderTransactionID ORDER BY t.Number",
                        "SELECT COUNT(*) FROM PaymentOrderInvoice" }
                        .SelectMany(q => JalraRex.LedgerTests.Rows(clientDB, q).Rows.Cast<DataRow>()).Select(r => string.Join(":", r.ItemArray.Select(v => v is Guid ? names[(Guid)v] : v))));
                };
                int part = (int)global::ZALVILIX.TransactionStatusCode.PartiallyAccepted, accepted = (int)global::ZALVILIX.TransactionStatusCode.AcceptedCustomerProfile, rejected = (int)global::ZALVILIX.TransactionStatusCode.Rejected,
                    settled = (int)global::ZALVILIX.TransactionStatusCode.AcceptedSettlementCompleted;

                string report = Pain002(orderID, "<GrpSts>PART</GrpSts>", "<PmtInfSts>PART</PmtInfSts>" + Transaction(orderID, 1, "ACCP")
                    + Transaction(orderID, 2, "RJCT", "<StsRsnInf><Rsn><Cd>AC01</Cd></Rsn></StsRsnInf>"));
                string rows = $"{part} 1:{part} 1:{accepted}::O:I1 2:{rejected}:AC01:O:I2 2";
                Assert.Equal(rows, sync(new[] { report }));
                Assert.Equal(rows.Replace($"1:{accepted}:", $"1:{settled}:"), sync(new[] { report, Pain002(orderID, "", Transaction(orderID, 1, "ACSC")) }));
                Assert.Equal(rows.Replace($"1:{accepted}:", $"1:{settled}:"), sync(new[] { Pain002(orderID, "", Transaction(orderID, 2, "XXXX")) }));
            });
        }
    }
}
