using System;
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
                var bank = new Bank { Name = "PostFinance", Swift = "POFICHBEXXX" };
                Assert.Equal(TzCommandError.OK, manager.SaveBank(bank));
                var bankAccount = new BankAccount { Name = "Main bank", Iban = "CH4431999123000889012", AccountFID = Books.Bank, BankFID = bank.ID };
                Assert.Equal(TzCommandError.OK, manager.SaveBankAccount(bankAccount));
                Books.Run(clientDB, "UPDATE Account SET IsMoneyAcc = 1 WHERE AccountID = @bank", new SqlParameter("@bank", Books.Bank));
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
        /// The bank's pain.002 status report of a pain.001 payment order (SavePaymentOrder) is read
        /// back against it (SyncPaymentOrder): the order takes the report's group status.
        /// </summary>
        [Fact]
        public void Pain002ReadBackAgainstItsOrder()
        {
            StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
            {
                Books.Seed(manager, clientDB);
                var order = new DataTable("PaymentOrder");
                order.Columns.Add("paymentOrderID", typeof(Guid));
                order.Columns.Add("text", typeof(string));
                order.Columns.Add("orderSettings", typeof(string));
                order.Rows.Add(Guid.Empty, "Creditors April", PaymentOrderSettingsManager.SettingsToString(new PayblesOrderSettings_Pain001()));
                var payments = new DataTable("Payment");
                payments.Columns.Add("paymentID", typeof(Guid));
                Books.Send(manager, TzCommand.SavePaymentOrder, order, payments);

                string orderID = TzPaymentOrderHelper.GetOrderID((int)Books.Scalar(clientDB, "SELECT Number FROM PaymentOrder"), (DateTime)Books.Scalar(clientDB, "SELECT Date FROM PaymentOrder"));
                string report = @"<?xml version=""1.0"" encoding=""UTF-8""?><Document xmlns=""urn:iso:std:iso:20022:tech:xsd:pain.002.001.03""><CstmrPmtStsRpt>"
                    + @"<GrpHdr><MsgId>STS-1</MsgId><CreDtTm>2026-04-02T08:00:00</CreDtTm></GrpHdr>"
                    + "<OrgnlGrpInfAndSts><OrgnlMsgId>" + orderID + "</OrgnlMsgId><OrgnlMsgNmId>pain.001.001.03.ch.02</OrgnlMsgNmId><GrpSts>RJCT</GrpSts></OrgnlGrpInfAndSts></CstmrPmtStsRpt></Document>";
                var file = new DataTable("DocumentManager");
                file.Columns.Add("manager", typeof(string));
                file.Rows.Add(report);
                Books.Send(manager, TzCommand.SyncPaymentOrder, file);

                var read = (global::ZALVILIX.pain_002_001Manager)global::ZALVILIX.XmlDocumentManager.CreateXmlDocumentManger(report);
                TzPaymentOrderHelper.FixStates(read);
                Assert.Equal(1, Convert.ToInt32(Books.Scalar(clientDB, "SELECT COUNT(*) FROM PaymentOrder")));
                Assert.Equal((int)read.GroupInformation.GrpSts, Convert.ToInt32(Books.Scalar(clientDB, "SELECT OrderState FROM PaymentOrder")));
            });
        }
    }
}
