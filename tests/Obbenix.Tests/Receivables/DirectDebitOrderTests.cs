using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Xml.Linq;
using FenvaVikAPI;
using IxtaVik;
using IxtaVik.PaymentOrder;
using Obbenix.Tests.SqlServerStandIn;
using Xunit;

namespace Obbenix.Tests.Receivables
{
    /// <summary>A debtor payment run's direct-debit order into its pain.008 file, through the dispatcher behind a chosen client (no client class sends them).</summary>
    public class DirectDebitOrderTests
    {
        /// <summary>
        /// On a client made from the template (NewClient), a payment run collects the open debtor
        /// invoice of 1,077.00 to the client's bank account (SavePayment), from the debtor's account
        /// under its mandate (its pay method's mandate, signing date, bank and account; the
        /// invoice's slip reference): CreatePaymentOrder saves the payment's order and answers its
        /// file, which ZALVILIX's reader takes as a pain.008.001.02.ch.03 order.
        /// </summary>
        [Fact]
        public void Pain008OfADebtorPaymentRunIsReadBack()
        {
            StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
            {
                Books.Seed(manager, clientDB);
                Books.NewClient(server, manager, clientDB);
                Party party = Books.Party(manager, "Muster AG");
                Invoice sales = Books.Invoice(manager, party, true, 1077m, new DateTime(2027, 3, 2), "210000000003139471430009017");
                Books.Run(clientDB, "UPDATE Currency SET Isocode = 'CHF'; UPDATE Party SET address1 = 'Bahnhofstrasse 1', Zip = '8001', City = 'Zurich';"
                    + " INSERT INTO Country (code) VALUES ('CH');"
                    + " INSERT INTO Bank (Name, BCNumber, DirectoryEntry) VALUES ('UBS', '230', 'UBSWCHZH80A');"
                    + " INSERT INTO Bank (Name, code, DirectoryEntry, zipCode, city, bnkInvCountryFID) VALUES ('ZKB', '700', 'ZKBKCHZZ80A', '8001', 'Zurich', 1);"
                    + " INSERT INTO BankAccount (ClientFID, name, iban, BankFID, AccountFID, CreditorIdentification, GiroParticipantNumber) VALUES (@client, 'Bank', 'CH1000230000123456789', 1, @bank, 'CH12ZZZ00000000001', 'ABC1W');"
                    + " UPDATE PayMethod SET payTypeFID = @type5, accountNum = IBAN, mandanteID = 9, dateOfSigning = '2020-01-02', bankFID = 2 WHERE AccountFID = @debtors;",
                    new SqlParameter("@debtors", Books.Debtors), new SqlParameter("@bank", Books.Bank), new SqlParameter("@client", manager.Client.ID), new SqlParameter("@type5", (int)TzPaymentType.Type5));

                Guid payment = Books.PaymentRun(manager, TzPersonRole.Debtor, new DateTime(2027, 4, 1), 1, sales);
                string file = Books.PaymentOrder(manager, payment, "Debtors April", new ReceivablesOrderSettings_Pain008());

                var read = Assert.IsType<global::ZALVILIX.pain_008_001_02_ch_03Manager>(global::ZALVILIX.XmlDocumentManager.CreateXmlDocumentManger(file));
                Assert.Equal(TzPaymentOrderHelper.GetOrderID(1, (DateTime)Books.Scalar(clientDB, "SELECT Date FROM PaymentOrder")), read.MessageID);
                XDocument xml = XDocument.Parse(file);
                XElement block = xml.Descendants().Single(e => e.Name.LocalName == "PmtInf");
                Assert.Equal(new[] { "1", "1077.00", "2027-04-01", "Neu AG", "CH1000230000123456789", "UBSWCHZH80A", "CH12ZZZ00000000001" },
                    new[] { Books.Path(xml.Root, "CstmrDrctDbtInitn", "GrpHdr", "NbOfTxs"), Books.Path(xml.Root, "CstmrDrctDbtInitn", "GrpHdr", "CtrlSum"), Books.Path(block, "ReqdColltnDt"), Books.Path(block, "Cdtr", "Nm"),
                        Books.Path(block, "CdtrAcct", "Id", "IBAN"), Books.Path(block, "CdtrAgt", "FinInstnId", "BIC"), Books.Path(block, "CdtrAgt", "FinInstnId", "Othr", "Id") });
                XElement debit = block.Elements().Single(e => e.Name.LocalName == "DrctDbtTxInf");
                Assert.Equal(new[] { "1077.00", "9", "2020-01-02", "Muster AG", "CH9300762011623852957", "700", "ZKBKCHZZ80A", "210000000003139471430009017" },
                    new[] { Books.Path(debit, "InstdAmt"), Books.Path(debit, "DrctDbtTx", "MndtRltdInf", "MndtId"), Books.Path(debit, "DrctDbtTx", "MndtRltdInf", "DtOfSgntr"), Books.Path(debit, "Dbtr", "Nm"),
                        Books.Path(debit, "DbtrAcct", "Id", "IBAN"), Books.Path(debit, "DbtrAgt", "FinInstnId", "ClrSysMmbId", "MmbId"), Books.Path(debit, "DbtrAgt", "FinInstnId", "BIC"), Books.Path(debit, "RmtInf", "Strd", "CdtrRefInf", "Ref") });
            });
        }
    }
}
