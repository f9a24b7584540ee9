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
    /// <summary>A creditor payment run and its payment order, through the dispatcher behind a chosen client (no client class sends them).</summary>
    public class PaymentOrderTests
    {

        /// <summary>
        /// On a client made from the template (NewClient: its defaults, the discount, write-off and
        /// fee accounts and currency the run reads, are its own copy of the template's), a payment
        /// run pays two open creditor invoices of two creditors from the client's bank
        /// account (1020, a money account), which a new order offers (GetPaymentOrder): SavePayment books the run's payment, each invoice's
        /// creditor account (2000) debited by its open amount and the bank credited by their
        /// total, and the invoices are no longer open. CreatePaymentOrder saves the payment's
        /// order and answers its pain.001 file, which ZALVILIX's reader takes: one transfer per
        /// invoice of its open amount to its creditor's account, from the client's account.
        /// </summary>
        [Fact]
        public void PaymentOrderOfOpenCreditorInvoicesIsAPain001File()
        {
            StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
            {
                Books.Seed(manager, clientDB);
                Books.NewClient(server, manager, clientDB);
                // The client's bank account.
                Books.Run(clientDB, "INSERT INTO Bank (Name, BCNumber, DirectoryEntry) VALUES ('PostFinance', '9000', 'POFICHBEXXX');"
                    + " INSERT INTO BankAccount (ClientFID, AccountFID, iban, name, BankFID) VALUES (@client, @bank, 'CH4431999123000889012', 'Main bank', 1);",
                    new SqlParameter("@bank", Books.Bank), new SqlParameter("@client", manager.Client.ID));
                Invoice first = Books.Invoice(manager, Books.Party(manager, "Muster AG"), false, 538.5m, new DateTime(2027, 3, 3));
                Invoice second = Books.Invoice(manager, Books.Party(manager, "Beispiel GmbH"), false, 215.4m, new DateTime(2027, 3, 5));
                // The creditors' addresses and pay methods (a postal cheque to their account) and the currency's ISO code the order's file names.
                Books.Run(clientDB, "UPDATE Party SET Address1 = 'Seestrasse 1', Zip = '8000', City = 'Zurich'; UPDATE PayMethod SET payTypeFID = @postCheque, accountNum = IBAN WHERE AccountFID = @creditors;"
                    + " UPDATE Currency SET Isocode = 'CHF'", new SqlParameter("@postCheque", (int)TzPaymentType.PostCheque), new SqlParameter("@creditors", Books.Creditors));

                Guid paymentID = Books.PaymentRun(manager, TzPersonRole.Creditor, new DateTime(2027, 4, 1), 1, first, second);
                // A new order (GetPaymentOrder without one) offers the client's bank account.
                Assert.Equal("Main bank", Books.Send(manager, TzCommand.GetPaymentOrder, Books.Table("PaymentOrder", new object[] { "orderType", typeof(int), "showAll", typeof(bool) },
                    new object[] { (int)TzPaymentOrderType.Pain001, true })).Tables["BankAccount"].Rows.Cast<DataRow>().Single()["name"]);

                Assert.Equal(TzCommandError.OK, manager.LoadInvoicesByValueDate(DateTime.MinValue, false, true));
                Assert.Empty(manager.Invoices);
                Assert.Equal(753.9m, (decimal)Books.Scalar(clientDB, "SELECT SUM(Amount) FROM Posting WHERE TransactionFID = '" + paymentID + "' AND AccountFID = " + Books.Creditors + " AND IsDebit = 1 AND PostingTypeFID = " + (int)TzPostingType.Credit));
                Assert.Equal(753.9m, (decimal)Books.Scalar(clientDB, "SELECT Amount FROM Posting WHERE TransactionFID = '" + paymentID + "' AND AccountFID = " + Books.Bank + " AND IsDebit = 0"));

                // The order of the run's payment (CreatePaymentOrder: SavePaymentOrder, then its pain.001 file).
                string file = Books.PaymentOrder(manager, paymentID, "Creditors April", new PayblesOrderSettings_Pain001());

                var read = Assert.IsType<global::ZALVILIX.pain_001_001_03_ch_02Manager>(global::ZALVILIX.XmlDocumentManager.CreateXmlDocumentManger(file));
                var date = (DateTime)Books.Scalar(clientDB, "SELECT Date FROM PaymentOrder");
                Assert.Equal(TzPaymentOrderHelper.GetOrderID(1, date), read.MessageID);
                XDocument xml = XDocument.Parse(file);
                Assert.Equal(new[] { "2", "753.90", "CH4431999123000889012" }, new[] { Books.Path(xml.Root, "CstmrCdtTrfInitn", "GrpHdr", "NbOfTxs"), Books.Path(xml.Root, "CstmrCdtTrfInitn", "GrpHdr", "CtrlSum"),
                    Books.Path(xml.Descendants().Single(e => e.Name.LocalName == "PmtInf"), "DbtrAcct", "Id", "IBAN") });
                Assert.Equal(new[] { "215.40 CHF Beispiel GmbH CH5604835012345678009", "538.50 CHF Muster AG CH5604835012345678009" },
                    xml.Descendants().Where(e => e.Name.LocalName == "CdtTrfTxInf").Select(t => string.Join(" ", Books.Path(t, "Amt", "InstdAmt"), (string)t.Descendants().Single(e => e.Name.LocalName == "InstdAmt").Attribute("Ccy"),
                        Books.Path(t, "Cdtr", "Nm"), Books.Path(t, "CdtrAcct", "Id", "Othr", "Id"))).OrderBy(x => x).ToArray());
                // Each transfer is named by its payment's dispatch number and its own number in the order.
                Assert.Equal(new[] { TzPaymentOrderHelper.GetOrderTransactionID(1, date, 1, 1), TzPaymentOrderHelper.GetOrderTransactionID(1, date, 1, 2) },
                    xml.Descendants().Where(e => e.Name.LocalName == "CdtTrfTxInf").Select(t => Books.Path(t, "PmtId", "EndToEndId")).OrderBy(x => x).ToArray());
            });
        }

        /// <summary>
        /// On the client of Books.Ledger a bank connection saved (SaveBankConnectionSettings) is listed and read by its GUID
        /// (GetBankConnectionSettings) and deleted (DeleteBankConnectionSettings); the client's machine key hash saved
        /// (EncryptionSettingsSaveHash) is read back (EncryptionSettingsGetHash); the encrypted settings tables are read
        /// (GetSettingsTables), and a settings row without its key is refused (SaveSettingsTables: RecordIDNotAssigned).
        /// </summary>
        [Fact]
        public void BankConnectionAndEncryptionSettings()
        {
            StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
            {
                Books.Seed(manager, clientDB);
                Books.Ledger(manager, clientDB, 2026);
                var connection = new TzDataRow(TzTable.BankConnectionSettings);
                connection[TzBankConnectionSettingsFilter.name].Value = "PostFinance SFTP";
                connection[TzBankConnectionSettingsFilter.Server].Value = "sftp.example";
                Books.Send(manager, TzCommand.SaveBankConnectionSettings, connection.ExportToDataTable());
                Guid id = (Guid)Books.Send(manager, TzCommand.GetBankConnectionSettings, new DataTable[0]).Tables["BankConnectionSettings"].Rows.Cast<DataRow>().Single()["BankConnectionSettingsID"];
                DataTable byID = Books.Table("BankConnectionSettings", new object[] { "BankConnectionSettingsID", typeof(Guid) }, new object[] { id });
                Assert.Equal("sftp.example", Books.Send(manager, TzCommand.GetBankConnectionSettings, byID.Copy()).Tables["BankConnectionSettings"].Rows[0]["Server"]);
                Books.Send(manager, TzCommand.DeleteBankConnectionSettings, byID.Copy());
                Assert.Empty(Books.Send(manager, TzCommand.GetBankConnectionSettings, new DataTable[0]).Tables["BankConnectionSettings"].Rows);

                Books.Send(manager, TzCommand.EncryptionSettingsSaveHash, Books.Table("Client", new object[] { "MachineKeyHash", typeof(string) }, new object[] { "abc123" }));
                Assert.Equal("abc123", Books.Send(manager, TzCommand.EncryptionSettingsGetHash, new DataTable[0]).Tables["Client"].Rows[0]["MachineKeyHash"]);
                Assert.True(Books.Send(manager, TzCommand.GetSettingsTables, new DataTable[0]).Tables.Contains("TemplateSettings"));
                using (var query = new TzQuery(TzCommand.SaveSettingsTables))
                {
                    query.DS.Tables.Add(Books.Table("TemplateSettings", new object[] { "ID", typeof(Guid), "SettingsValue", typeof(string) }, new object[] { Guid.Empty, "x" }));
                    using (TzQuery reply = manager.ProcessQuery(query, false))
                        Assert.Equal(TzCommandError.RecordIDNotAssigned, reply.Result);
                }
            });
        }
    }
}
