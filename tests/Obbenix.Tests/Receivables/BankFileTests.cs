using System;
using System.Data;
using System.Linq;
using FenvaVikAPI;
using IxtaVik;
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
    }
}
