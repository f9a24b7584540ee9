using System;
using System.Data;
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
        /// <summary>A bank's camt.054 credit notification of 1,077.00 with the debtor invoice's reference.</summary>
        private const string Camt054 = @"<?xml version=""1.0"" encoding=""UTF-8""?>
<Document xmlns=""urn:iso:std:iso:20022:tech:xsd:camt.054.001.04""><BkToCstmrDbtCdtNtfctn>
<GrpHdr><MsgId>MSG-1</MsgId><CreDtTm>2026-04-02T08:00:00</CreDtTm></GrpHdr>
<Ntfctn><Id>NTF-1</Id><CreDtTm>2026-04-02T08:00:00</CreDtTm><Acct><Id><IBAN>CH4431999123000889012</IBAN></Id></Acct>
<Ntry><Amt Ccy=""CHF"">1077.00</Amt><CdtDbtInd>CRDT</CdtDbtInd><Sts>BOOK</Sts><BookgDt><Dt>2026-04-01</Dt></BookgDt><ValDt><Dt>2026-04-01</Dt></ValDt>
<NtryDtls><TxDtls><Amt Ccy=""CHF"">1077.00</Amt><CdtDbtInd>CRDT</CdtDbtInd><RmtInf><Strd><CdtrRefInf><Ref>210000000003139471430009017</Ref></CdtrRefInf></Strd></RmtInf></TxDtls></NtryDtls>
</Ntry></Ntfctn></BkToCstmrDbtCdtNtfctn></Document>";

        /// <summary>
        /// ParseBankPayment reads the camt.054 file into a debtor payment of the booking date whose
        /// detail pays 1,077.00 of the debtor invoice found by its reference.
        /// </summary>
        [Fact]
        public void Camt054ReadAgainstTheOpenInvoice()
        {
            StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
            {
                Books.Seed(manager, clientDB);
                Party party = Books.Party(manager, "Muster AG");
                Invoice sales = Books.Invoice(manager, party, true, 1077m, new DateTime(2026, 3, 2), "210000000003139471430009017");
                Books.Invoice(manager, party, false, 538.5m, new DateTime(2026, 3, 3));

                var file = new DataTable("PaymentOrder");
                file.Columns.Add("orderString", typeof(string));
                file.Columns.Add("bankAccountFID", typeof(int));
                file.Rows.Add(Camt054, -1);
                DataSet answer = null;
                using (var query = new TzQuery(TzCommand.ParseBankPayment))
                {
                    query.DS.Tables.Add(file);
                    using (TzQuery reply = manager.ProcessQuery(query, false))
                    {
                        Assert.Equal(TzCommandError.OK, reply.Result);
                        answer = reply.DS.Copy();
                    }
                }
                Assert.Equal((int)TzPersonRole.Debtor, (int)answer.Tables["Payment"].Rows.Cast<DataRow>().Single()["personRoleFID"]);
                DataRow detail = answer.Tables["PaymentDetail"].Rows.Cast<DataRow>().Single();
                Assert.Equal(sales.ID, (Guid)detail["invoiceFID"]);
                Assert.Equal(1077m, (decimal)detail["toPay"]);
                Assert.Equal(new DateTime(2026, 4, 1), (DateTime)answer.Tables["Transaction"].Rows[0]["docDate"]);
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
