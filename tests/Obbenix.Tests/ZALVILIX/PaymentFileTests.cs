using System;
using System.Linq;
using System.Xml.Linq;
using Obbenix.EPC21708;
using ZALVILIX;
using Xunit;

namespace Obbenix.Tests.ZALVILIX
{
    public class PaymentFileTests
    {
        static IParty Client()
        {
            IParty client = new Party() { Nm = "Müller & Söhne AG" };
            client.PstlAdr.StrtNm = "Bahnhofstrasse";
            client.PstlAdr.PstCd = "3000";
            client.PstlAdr.TwnNm = "Bern";
            client.PstlAdr.Ctry = "CH";
            return client;
        }

        static XElement[] All(XDocument xml, string name) => xml.Descendants().Where(e => e.Name.LocalName == name).ToArray();

        static string Path(XElement element, params string[] path) =>
            path.Aggregate(element, (e, n) => e?.Elements().FirstOrDefault(c => c.Name.LocalName == n))?.Value;

        static CreditorPaymentDetail Transfer(string id, decimal amount, string iban)
        {
            var detail = new CreditorPaymentDetail() { InstrId = id, EndToEndId = id, Amount = amount, CurrencyCode = "EUR", SvcLvl = "SEPA", ChrgBr = ChargeBearerTypeCode.SLEV };
            detail.Cdtr.Nm = "Zoë Lefèvre";
            detail.CdtrAcct.IBAN = iban;
            detail.Bank.BICFI = "BANKDEFFXXX";
            detail.RmtInf.Ustrd.Add("Rechnung " + id);
            return detail;
        }

        [Fact]
        public void Pain001CarriesThePayments()
        {
            var payment = new CreditorPayment() { PmtInfId = "P-1", PmtMtd = PaymentMethodCode.CreditTransferNonESR, BtchBookg = true, ReqdExctnDt = new DateTime(2024, 5, 17), InstrPrty = PriorityCode.High, Tp = CashAccountType.CACC };
            payment.DbtrAcct.IBAN = "CH9300762011623852957";
            payment.Bank.BICFI = "POFICHBEXXX";
            payment.CdtTrfTxInf.Add(Transfer("T-1", 100.50m, "DE89370400440532013000"));
            payment.CdtTrfTxInf.Add(Transfer("T-2", 20m, "FR1420041010050500013M02606"));

            pain_001_001Manager manager = new pain_001_001_03_ch_02Manager(Client());
            manager.SoftwareName = "Buchhaltung";
            manager.MessageID = "ORDER-7";
            manager.AddPayment(payment);
            XDocument xml = XDocument.Parse(manager.Serialize());

            Assert.Equal("http://www.six-interbank-clearing.com/de/pain.001.001.03.ch.02.xsd", xml.Root.Name.NamespaceName);
            XElement header = All(xml, "GrpHdr").Single();
            Assert.Equal(new[] { "ORDER-7", "2", "120.50" }, new[] { Path(header, "MsgId"), Path(header, "NbOfTxs"), Path(header, "CtrlSum") });
            Assert.Equal("Buchhaltung", Path(header, "InitgPty", "CtctDtls", "Nm"));
            XElement block = All(xml, "PmtInf").Single();
            Assert.Equal("Muller + Sohne AG", Path(block, "Dbtr", "Nm"));
            Assert.Equal(new[] { "TRF", "true", "2024-05-17", "HIGH", "CACC", "POFICHBEXXX", "CH9300762011623852957" },
                new[] { Path(block, "PmtMtd"), Path(block, "BtchBookg"), Path(block, "ReqdExctnDt"), Path(block, "PmtTpInf", "InstrPrty"), Path(block, "DbtrAcct", "Tp", "Cd"), Path(block, "DbtrAgt", "FinInstnId", "BIC"), Path(block, "DbtrAcct", "Id", "IBAN") });
            // A service level and charge bearer shared by all transfers move up to the block.
            Assert.Equal(new[] { "SEPA", "SLEV" }, new[] { Path(block, "PmtTpInf", "SvcLvl", "Cd"), Path(block, "ChrgBr") });
            XElement[] transfers = All(xml, "CdtTrfTxInf");
            Assert.Equal(new[] { "T-1", "T-2" }, transfers.Select(t => Path(t, "PmtId", "EndToEndId")));
            Assert.All(transfers, t => Assert.Null(Path(t, "PmtTpInf")));
            Assert.All(transfers, t => Assert.Null(Path(t, "ChrgBr")));
            XElement amount = transfers[0].Descendants().Single(e => e.Name.LocalName == "InstdAmt");
            Assert.Equal(new[] { "100.50", "EUR" }, new[] { amount.Value, (string)amount.Attribute("Ccy") });
            Assert.Equal(new[] { "Zoe Lefevre", "DE89370400440532013000", "BANKDEFFXXX", "Rechnung T-1" },
                new[] { Path(transfers[0], "Cdtr", "Nm"), Path(transfers[0], "CdtrAcct", "Id", "IBAN"), Path(transfers[0], "CdtrAgt", "FinInstnId", "BIC"), Path(transfers[0], "RmtInf", "Ustrd") });
        }

        [Fact]
        public void Pain001KeepsDifferingServiceLevelsOnTheTransfers()
        {
            var payment = new CreditorPayment() { PmtInfId = "P-1" };
            payment.CdtTrfTxInf.Add(Transfer("T-1", 1m, "DE89370400440532013000"));
            var domestic = Transfer("T-2", 2m, null);
            domestic.SvcLvl = null;
            domestic.ChrgBr = ChargeBearerTypeCode.DEBT;
            domestic.CdtrAcct.Id = "01-12345-6";
            payment.CdtTrfTxInf.Add(domestic);

            var manager = new pain_001_001_03_ch_02Manager(Client());
            manager.AddPayment(payment);
            XDocument xml = XDocument.Parse(manager.Serialize());

            XElement block = All(xml, "PmtInf").Single();
            Assert.Null(Path(block, "PmtTpInf", "SvcLvl"));
            Assert.Null(Path(block, "ChrgBr"));
            XElement[] transfers = All(xml, "CdtTrfTxInf");
            Assert.Equal(new[] { "SEPA", "SLEV" }, new[] { Path(transfers[0], "PmtTpInf", "SvcLvl", "Cd"), Path(transfers[0], "ChrgBr") });
            Assert.Equal(new[] { null, "DEBT", "01-12345-6" }, new[] { Path(transfers[1], "PmtTpInf", "SvcLvl", "Cd"), Path(transfers[1], "ChrgBr"), Path(transfers[1], "CdtrAcct", "Id", "Othr", "Id") });
        }

        static DebtorPayment Collection(DebtorInstrument instrument)
        {
            var payment = new DebtorPayment() { PmtInfId = "D-1", ReqdColltnDt = new DateTime(2024, 6, 3), SenderId = "ABC1W" };
            payment.PmtTpInf.SvcLvl = DebtorServiceLevel.DirectDebit;
            payment.PmtTpInf.LclInstrm = instrument;
            payment.CdtrAgt.BICFI = "UBSWCHZH80A";
            payment.CdtrAgt.BC = "230";
            payment.CdtrAcct.IBAN = "CH1000230000123456789";
            var debit = new DebtorPaymentDetail() { InstrId = "X-1", EndToEndId = "E-1", Amount = 75.25m, CurrencyCode = "CHF", MndtId = "M-9", DtOfSgntr = new DateTime(2020, 1, 2) };
            debit.Dbtr.Nm = "Hans Gruber";
            debit.DbtrAgt.BC = "700";
            debit.DbtrAgt.BICFI = "ZKBKCHZZ80A";
            debit.DbtrAcct.IBAN = "CH3900700110000087544";
            debit.RmtInf.Ustrd.Add("Abo 2024");
            var reference = new StandartRemittanceInformation();
            reference.RfrdDocInf.Add(new DocumentInformation() { Ref = "210000000003139471430009017", Prtry = "ESR" });
            debit.RmtInf.Strd.Add(reference);
            payment.DrctDbtTxInf.Add(debit);
            return payment;
        }

        [Fact]
        public void Pain008CarriesTheDebits()
        {
            pain_008_001Manager manager = new pain_008_001_02_ch_03Manager(Client());
            manager.AddPayment(Collection(DebtorInstrument.DDMain));
            XDocument xml = XDocument.Parse(manager.Serialize());

            Assert.Equal("http://www.six-interbank-clearing.com/de/pain.008.001.02.ch.03.xsd", xml.Root.Name.NamespaceName);
            XElement header = All(xml, "GrpHdr").Single();
            Assert.Equal(new[] { "1", "75.25", "ABC1W" }, new[] { Path(header, "NbOfTxs"), Path(header, "CtrlSum"), Path(header, "InitgPty", "Id", "OrgId", "Othr", "Id") });
            XElement block = All(xml, "PmtInf").Single();
            Assert.Equal(new[] { "DD", "2024-06-03", "Muller + Sohne AG", "CH1000230000123456789", "UBSWCHZH80A", "ABC1W", "CHTA" },
                new[] { Path(block, "PmtMtd"), Path(block, "ReqdColltnDt"), Path(block, "Cdtr", "Nm"), Path(block, "CdtrAcct", "Id", "IBAN"), Path(block, "CdtrAgt", "FinInstnId", "BIC"), Path(block, "CdtrSchmeId", "Id", "PrvtId", "Othr", "Id"), Path(block, "PmtTpInf", "SvcLvl", "Prtry") });
            XElement debit = All(xml, "DrctDbtTxInf").Single();
            Assert.Equal(new[] { "E-1", "75.25", "M-9", "2020-01-02", "Hans Gruber", "CH3900700110000087544", "700", "210000000003139471430009017" },
                new[] { Path(debit, "PmtId", "EndToEndId"), Path(debit, "InstdAmt"), Path(debit, "DrctDbtTx", "MndtRltdInf", "MndtId"), Path(debit, "DrctDbtTx", "MndtRltdInf", "DtOfSgntr"), Path(debit, "Dbtr", "Nm"), Path(debit, "DbtrAcct", "Id", "IBAN"), Path(debit, "DbtrAgt", "FinInstnId", "ClrSysMmbId", "MmbId"), Path(debit, "RmtInf", "Strd", "CdtrRefInf", "Ref") });
            // ch.03 drops the free text when a structured reference is given.
            Assert.Null(Path(debit, "RmtInf", "Ustrd"));
        }

        [Fact]
        public void SepaDirectDebitWritesB2BOrCore()
        {
            var manager = new pain_008_001_02_chsdd_02Manager(Client());
            manager.AddPayment(Collection(DebtorInstrument.B2B));
            manager.AddPayment(Collection(DebtorInstrument.Mixed));
            XDocument xml = XDocument.Parse(manager.Serialize());

            Assert.Equal(new[] { "B2B", "CORE" }, All(xml, "PmtInf").Select(b => Path(b, "PmtTpInf", "LclInstrm", "Cd")));
            Assert.Equal(new[] { "2", "150.50" }, new[] { Path(All(xml, "GrpHdr")[0], "NbOfTxs"), Path(All(xml, "GrpHdr")[0], "CtrlSum") });
            XElement scheme = All(xml, "CdtrSchmeId")[0];
            Assert.Equal(new[] { "ABC1W", "SEPA" }, new[] { Path(scheme, "Id", "PrvtId", "Othr", "Id"), Path(scheme, "Id", "PrvtId", "Othr", "SchmeNm", "Prtry") });
            Assert.Equal("ZKBKCHZZ80A", Path(All(xml, "DrctDbtTxInf")[0], "DbtrAgt", "FinInstnId", "BIC"));
            Assert.Equal(new[] { "Bahnhofstrasse", "Bern 3000" }, All(xml, "Cdtr")[0].Descendants().Where(e => e.Name.LocalName == "AdrLine").Select(e => e.Value));
        }

        [Fact]
        public void SepaConversionKeepsOnlyTheSepaCharacterSet()
        {
            Assert.Equal("Zurich, Strasse 5 + Co. .10 (Ecole)", SepaTextConverter.SepaConvert("Zürich; Straße 5 & Co. €10 [École]"));
            Assert.Equal("a b", "a\tb".SepaConvert());
            Assert.Null(SepaTextConverter.SepaConvert(null));
        }
    }
}
