using System;
using System.Linq;
using ZALVILIX;
using ZALVILIX.camt;
using Xunit;

namespace Obbenix.Tests.ZALVILIX
{
    public class BankReportTests
    {
        static string Pain002(string groupStatus, string payments) =>
            "<Document xmlns='urn:iso:std:iso:20022:tech:xsd:pain.002.001.03'><CstmrPmtStsRpt>" +
            "<GrpHdr><MsgId>R1</MsgId><CreDtTm>2024-05-18T08:00:00</CreDtTm></GrpHdr>" +
            "<OrgnlGrpInfAndSts><OrgnlMsgId>ORDER-7</OrgnlMsgId><OrgnlMsgNmId>pain.001</OrgnlMsgNmId>" + groupStatus + "</OrgnlGrpInfAndSts>" +
            payments + "</CstmrPmtStsRpt></Document>";

        const string Rejected = "<OrgnlPmtInfAndSts><OrgnlPmtInfId>P-2</OrgnlPmtInfId><PmtInfSts>RJCT</PmtInfSts>" +
            "<StsRsnInf><Rsn><Cd>AC01</Cd></Rsn><AddtlInf>Wrong IBAN</AddtlInf></StsRsnInf></OrgnlPmtInfAndSts>";

        [Fact]
        public void Pain002GivesGroupPaymentAndTransactionStatuses()
        {
            var manager = XmlDocumentManager.CreateXmlDocumentManger(Pain002("",
                "<OrgnlPmtInfAndSts><OrgnlPmtInfId>P-1</OrgnlPmtInfId><TxInfAndSts><OrgnlEndToEndId>T-1</OrgnlEndToEndId><TxSts>ACCP</TxSts></TxInfAndSts>" +
                "<TxInfAndSts><OrgnlEndToEndId>T-2</OrgnlEndToEndId><TxSts>ACCP</TxSts></TxInfAndSts></OrgnlPmtInfAndSts>" + Rejected)) as pain_002_001Manager;

            Assert.IsType<pain_002_001_03Manager>(manager);
            Assert.Equal("ORDER-7", manager.GroupInformation.OrgnlMsgId);
            Assert.Null(manager.GroupInformation.GlobalGrpSts);
            Assert.Equal(TransactionStatusCode.PartiallyAccepted, manager.GroupInformation.GrpSts);
            Assert.Equal(new[] { TransactionStatusCode.AcceptedCustomerProfile, TransactionStatusCode.Rejected }, manager.PaymentsInformation.Select(p => p.PmtInfSts).ToArray());
            Assert.Equal("AC01 Wrong IBAN", manager.PaymentsInformation[1].StatusReason);
            Assert.Equal(new[] { "T-1", "T-2" }, manager.PaymentsInformation[0].TxInfAndSts.Select(t => t.OrgnlEndToEndId));

            // A later report stating the group status settles the whole message.
            var later = (pain_002_001Manager)XmlDocumentManager.CreateXmlDocumentManger(Pain002("<GrpSts>ACSC</GrpSts>", ""));
            manager.Merge(later);
            Assert.Equal(TransactionStatusCode.AcceptedSettlementCompleted, manager.GroupInformation.GrpSts);
            Assert.Equal(TransactionStatusCode.AcceptedSettlementCompleted, manager.GroupInformation.GlobalGrpSts);
            Assert.Equal(2, manager.PaymentsInformation.Count);
        }

        [Fact]
        public void Pain002MergeReplacesAPaymentReportedAgain()
        {
            var manager = (pain_002_001Manager)XmlDocumentManager.CreateXmlDocumentManger(Pain002("", Rejected.Replace("P-2", "P-1").Replace("RJCT", "PDNG")));
            manager.Merge((pain_002_001Manager)XmlDocumentManager.CreateXmlDocumentManger(Pain002("", Rejected)));
            manager.Merge((pain_002_001Manager)XmlDocumentManager.CreateXmlDocumentManger(Pain002("", Rejected.Replace("RJCT", "ACSC").Replace("<StsRsnInf><Rsn><Cd>AC01</Cd></Rsn><AddtlInf>Wrong IBAN</AddtlInf></StsRsnInf>", ""))));

            Assert.Equal(new[] { "P-1", "P-2" }, manager.PaymentsInformation.Select(p => p.OrgnlPmtInfId));
            Assert.Equal(TransactionStatusCode.AcceptedSettlementCompleted, manager.PaymentsInformation[1].PmtInfSts);
            Assert.Null(manager.PaymentsInformation[1].StatusReason);
            Assert.Equal(TransactionStatusCode.PartiallyAccepted, manager.GroupInformation.GrpSts);
        }

        [Fact]
        public void Camt054GivesTheEntriesAndTheirTransactions()
        {
            const string camt =
                "<Document xmlns='urn:iso:std:iso:20022:tech:xsd:camt.054.001.04'><BkToCstmrDbtCdtNtfctn>" +
                "<GrpHdr><MsgId>N/2024/1</MsgId><CreDtTm>2024-05-20T06:00:00</CreDtTm></GrpHdr>" +
                "<Ntfctn><Id>NT-1</Id><CreDtTm>2024-05-20T06:00:00</CreDtTm><Acct><Id><IBAN>CH9300762011623852957</IBAN></Id></Acct>" +
                "<Ntry><Amt Ccy='CHF'>300.00</Amt><CdtDbtInd>CRDT</CdtDbtInd><Sts>BOOK</Sts><BookgDt><Dt>2024-05-19</Dt></BookgDt><ValDt><Dt>2024-05-20</Dt></ValDt>" +
                "<NtryDtls><Btch><PmtInfId>B-1</PmtInfId></Btch>" +
                "<TxDtls><Refs><EndToEndId>E-1</EndToEndId></Refs><Amt Ccy='CHF'>100.00</Amt><CdtDbtInd>CRDT</CdtDbtInd>" +
                "<RltdPties><Dbtr><Nm>Hans Gruber</Nm></Dbtr></RltdPties><RmtInf><Strd><CdtrRefInf><Ref>210000000003139471430009017</Ref></CdtrRefInf></Strd></RmtInf></TxDtls>" +
                "<TxDtls><Amt Ccy='CHF'>200.00</Amt><CdtDbtInd>CRDT</CdtDbtInd></TxDtls>" +
                "</NtryDtls></Ntry></Ntfctn></BkToCstmrDbtCdtNtfctn></Document>";

            var manager = XmlDocumentManager.CreateXmlDocumentManger(camt) as camt_054_001Manager;

            Assert.Equal("camt.054_N_2024_1", manager.GetID);
            var notification = manager.Notifications.Single();
            Assert.Equal(new[] { "NT-1", "CH9300762011623852957" }, new[] { notification.Id, notification.AccountNumber });
            Entry entry = notification.Entries.Single();
            Assert.Equal(new object[] { 300.00m, "CHF", CreditDebitCode.CRDT, EntryStatus.BOOK, new DateTime(2024, 5, 19) },
                new object[] { entry.Amount, entry.Currency, entry.CreditDebitCode, entry.Status, entry.BookingDate });
            EntryDetails details = entry.EntryDetails.Single();
            Assert.True(details.IsBatch);
            Assert.Equal(new[] { 100.00m, 200.00m }, details.TransactionDetails.Select(t => t.Amount));
            TransactionDetails first = details.TransactionDetails[0];
            Assert.Equal(new[] { "E-1", "210000000003139471430009017", "Hans Gruber" }, new[] { first.EndToEndID, first.Ref, first.RltdPties.Dbtr.Nm });
        }

        /// <summary>
        /// A page marked last with the XML boolean "1", a pending entry without booking and value
        /// date, and a debtor with a non-IBAN account id under a scheme name and an address of
        /// lines only.
        /// </summary>
        [Fact]
        public void Camt054GivesAPendingEntryAndADebtorsOtherAccountAndAddressLines()
        {
            const string camt =
                "<Document xmlns='urn:iso:std:iso:20022:tech:xsd:camt.054.001.04'><BkToCstmrDbtCdtNtfctn>" +
                "<GrpHdr><MsgId>N2</MsgId><CreDtTm>2024-05-20T06:00:00</CreDtTm><MsgPgntn><PgNb>1</PgNb><LastPgInd>1</LastPgInd></MsgPgntn></GrpHdr>" +
                "<Ntfctn><Id>NT-2</Id><CreDtTm>2024-05-20T06:00:00</CreDtTm><Acct><Id><IBAN>CH9300762011623852957</IBAN></Id></Acct>" +
                "<Ntry><Amt Ccy='CHF'>50.00</Amt><CdtDbtInd>CRDT</CdtDbtInd><Sts>PDNG</Sts>" +
                "<NtryDtls><TxDtls><Amt Ccy='CHF'>50.00</Amt><CdtDbtInd>CRDT</CdtDbtInd>" +
                "<RltdPties><Dbtr><Nm>Hans Gruber</Nm><PstlAdr><AdrLine>Bahnhofstrasse 1</AdrLine><AdrLine>3000 Bern</AdrLine></PstlAdr></Dbtr>" +
                "<DbtrAcct><Id><Othr><Id>4711</Id><SchmeNm><Prtry>BBAN</Prtry></SchmeNm></Othr></Id></DbtrAcct></RltdPties></TxDtls>" +
                "</NtryDtls></Ntry></Ntfctn></BkToCstmrDbtCdtNtfctn></Document>";

            var manager = XmlDocumentManager.CreateXmlDocumentManger(camt) as camt_054_001Manager;

            Assert.True(manager.GrpHdr.IsLastPage);
            Entry entry = manager.Notifications.Single().Entries.Single();
            Assert.Equal(new object[] { 50.00m, EntryStatus.PDNG, DateTime.MinValue, DateTime.MinValue }, new object[] { entry.Amount, entry.Status, entry.BookingDate, entry.ValueDate });
            TransactionDetails detail = entry.EntryDetails.Single().TransactionDetails.Single();
            Assert.Equal("4711", detail.RltdPties.DbtrAcct.Id);
            Assert.Equal(new[] { "Bahnhofstrasse 1", "3000 Bern" }, detail.RltdPties.Dbtr.PstlAdr.AdrLine);
        }
    }
}
