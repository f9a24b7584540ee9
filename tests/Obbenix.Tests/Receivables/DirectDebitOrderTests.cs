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
    /// <summary>A saved direct-debit order generated into its pain.008 file, through the dispatcher behind a chosen client (no client class sends it).</summary>
    public class DirectDebitOrderTests
    {

        /// <summary>
        /// A pain.008 order (as SavePaymentOrder writes it) of a debtor payment that collects the
        /// open debtor invoice of 1,077.00 (the payment's posting on the invoice) to the client's
        /// bank account, from the debtor's account under its mandate (its pay method's mandate,
        /// signing date, bank and account; the invoice's slip reference): GeneratePaymentOrder
        /// answers the file, which 009's reader takes as a pain.008.001.02.ch.03 order.
        /// </summary>
        [Fact]
        public void Pain008OfADebtorPaymentIsReadBack()
        {
            StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
            {
                Books.Seed(manager, clientDB);
                Party party = Books.Party(manager, "Muster AG");
                Invoice sales = Books.Invoice(manager, party, true, 1077m, new DateTime(2026, 3, 2), "210000000003139471430009017");
                Guid payment = Guid.NewGuid(), order = Guid.NewGuid(), transaction = Guid.NewGuid();
                Books.Run(clientDB, "UPDATE Currency SET Isocode = 'CHF'; UPDATE Party SET address1 = 'Bahnhofstrasse 1', Zip = '8001', City = 'Zurich';"
                    + " INSERT INTO Country (code) VALUES ('CH');"
                    + " INSERT INTO Bank (Name, BCNumber, DirectoryEntry) VALUES ('UBS', '230', 'UBSWCHZH80A');"
                    + " INSERT INTO Bank (Name, code, DirectoryEntry, zipCode, city, bnkInvCountryFID) VALUES ('ZKB', '700', 'ZKBKCHZZ80A', '8001', 'Zurich', 1);"
                    + " INSERT INTO BankAccount (ClientFID, name, iban, BankFID, AccountFID, CreditorIdentification, GiroParticipantNumber) VALUES (1, 'Bank', 'CH1000230000123456789', 1, @bank, 'CH12ZZZ00000000001', 'ABC1W');"
                    + " UPDATE PayMethod SET payTypeFID = @type5, accountNum = IBAN, mandanteID = 9, dateOfSigning = '2020-01-02', bankFID = 2 WHERE AccountFID = @debtors;"
                    + " INSERT INTO Payment (PaymentID, PersonRoleFID) VALUES (@payment, 2);"
                    + " INSERT INTO PaymentRun (PaymentRunID, BankAccountFID, PaymentRunDate) VALUES (@payment, 1, '2026-04-01');"
                    + " INSERT INTO Posting (TransactionFID, InvoiceFID, AccountFID, PostingTypeFID, IsDebit, Amount, FCAmount, ExchangeRate, VATAmount) VALUES (@payment, @invoice, @debtors, @credit, 0, 1077, 1077, 1, 0);"
                    + " INSERT INTO PaymentOrder (PaymentOrderID, Date, OrderType, Number, Text, OrderSettings, FiscalYearFID) VALUES (@order, '2026-04-01 10:00:00', @type, 1, 'Debtors April', @settings, 1);"
                    + " INSERT INTO PaymentOrderDetail (PaymentOrderDetailID, PaymentOrderID, PaymentID, DispatchNumber) VALUES (@payment, @order, @payment, 1);"
                    + " INSERT INTO PaymentOrderTransaction (PaymentOrderTransactionID, PaymentOrderDetailID, Number) VALUES (@transaction, @payment, 1);"
                    + " INSERT INTO PaymentOrderInvoice (InvoiceID, PaymentOrderTransactionID) VALUES (@invoice, @transaction)",
                    new SqlParameter("@payment", payment), new SqlParameter("@order", order), new SqlParameter("@transaction", transaction), new SqlParameter("@invoice", sales.ID),
                    new SqlParameter("@debtors", Books.Debtors), new SqlParameter("@bank", Books.Bank), new SqlParameter("@credit", (int)TzPostingType.Credit),
                    new SqlParameter("@type5", (int)TzPaymentType.Type5), new SqlParameter("@type", (int)TzPaymentOrderType.pmoXML_DD),
                    new SqlParameter("@settings", PaymentOrderSettingsManager.SettingsToString(new ReceivablesOrderSettings_Pain008())));

                var generate = new DataTable("PaymentOrder");
                generate.Columns.Add("paymentOrderID", typeof(Guid));
                generate.Rows.Add(order);
                string file;
                using (var query = new TzQuery(TzCommand.GeneratePaymentOrder))
                {
                    query.DS.Tables.Add(generate);
                    using (TzQuery reply = manager.ProcessQuery(query, false))
                    {
                        Assert.Equal(TzCommandError.OK, reply.Result);
                        file = (string)reply.DS.Tables["PaymentOrder"].Rows[0]["orderString"];
                    }
                }

                var read = Assert.IsType<global::ZALVILIX.pain_008_001_02_ch_03Manager>(global::ZALVILIX.XmlDocumentManager.CreateXmlDocumentManger(file));
                Assert.Equal(TzPaymentOrderHelper.GetOrderID(1, new DateTime(2026, 4, 1, 10, 0, 0)), read.MessageID);
                XDocument xml = XDocument.Parse(file);
                XElement block = xml.Descendants().Single(e => e.Name.LocalName == "PmtInf");
                Assert.Equal(new[] { "1", "1077.00", "2026-04-01", "Demo", "CH1000230000123456789", "UBSWCHZH80A", "CH12ZZZ00000000001" },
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
