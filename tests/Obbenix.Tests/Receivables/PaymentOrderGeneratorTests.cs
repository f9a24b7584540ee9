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
    /// <summary>A saved payment order generated into its bank file, through the dispatcher behind a chosen client (no client class sends it).</summary>
    public class PaymentOrderGeneratorTests
    {
        static string Path(XElement element, params string[] path) =>
            path.Aggregate(element, (e, n) => e?.Elements().FirstOrDefault(c => c.Name.LocalName == n))?.Value;

        /// <summary>
        /// A pain.001 order (as SavePaymentOrder writes it) of a creditor payment that pays the open
        /// creditor invoice of 538.50 (the payment's posting on the invoice, as SavePayment writes it)
        /// from the client's bank account: GeneratePaymentOrder answers the file, which 009's reader
        /// takes as a pain.001.001.03.ch.02 order carrying the amount, the creditor and its account
        /// and the client's account.
        /// </summary>
        [Fact]
        public void Pain001OfACreditorPaymentIsReadBack()
        {
            StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
            {
                Books.Seed(manager, clientDB);
                Party party = Books.Party(manager, "Muster AG");
                Invoice purchase = Books.Invoice(manager, party, false, 538.5m, new DateTime(2026, 3, 3));
                Guid payment = Guid.NewGuid(), order = Guid.NewGuid(), transaction = Guid.NewGuid();
                Books.Run(clientDB, "UPDATE Party SET Address1 = 'Seestrasse 1', Zip = '8000', City = 'Zurich'; UPDATE PayMethod SET payTypeFID = @postCheque, accountNum = IBAN WHERE AccountFID = @creditors; UPDATE Currency SET Isocode = 'CHF';"
                    + " INSERT INTO Bank (Name, BCNumber, DirectoryEntry) VALUES ('PostFinance', '9000', 'POFICHBEXXX');"
                    + " INSERT INTO BankAccount (ClientFID, name, iban, BankFID, AccountFID) VALUES (1, 'Bank', 'CH93 0076 2011 6238 5295 7', 1, @bank);"
                    + " INSERT INTO Payment (PaymentID, PersonRoleFID) VALUES (@payment, 3);"
                    + " INSERT INTO PaymentRun (PaymentRunID, BankAccountFID, PaymentRunDate) VALUES (@payment, 1, '2026-04-01');"
                    + " INSERT INTO Posting (TransactionFID, InvoiceFID, AccountFID, PostingTypeFID, IsDebit, Amount, FCAmount, ExchangeRate, VATAmount) VALUES (@payment, @invoice, @creditors, @credit, 1, 538.5, 538.5, 1, 0);"
                    + " INSERT INTO PaymentOrder (PaymentOrderID, Date, OrderType, Number, Text, OrderSettings, FiscalYearFID) VALUES (@order, '2026-04-01 10:00:00', @type, 1, 'Creditors April', @settings, 1);"
                    + " INSERT INTO PaymentOrderDetail (PaymentOrderDetailID, PaymentOrderID, PaymentID, DispatchNumber) VALUES (@payment, @order, @payment, 1);"
                    + " INSERT INTO PaymentOrderTransaction (PaymentOrderTransactionID, PaymentOrderDetailID, Number) VALUES (@transaction, @payment, 1);"
                    + " INSERT INTO PaymentOrderInvoice (InvoiceID, PaymentOrderTransactionID) VALUES (@invoice, @transaction)",
                    new SqlParameter("@payment", payment), new SqlParameter("@order", order), new SqlParameter("@transaction", transaction), new SqlParameter("@invoice", purchase.ID),
                    new SqlParameter("@creditors", Books.Creditors), new SqlParameter("@bank", Books.Bank), new SqlParameter("@credit", (int)TzPostingType.Credit),
                    new SqlParameter("@postCheque", (int)TzPaymentType.PostCheque), new SqlParameter("@type", (int)TzPaymentOrderType.pmoXML_PAY),
                    new SqlParameter("@settings", PaymentOrderSettingsManager.SettingsToString(new PayblesOrderSettings_Pain001())));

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

                var read = Assert.IsType<global::ZALVILIX.pain_001_001_03_ch_02Manager>(global::ZALVILIX.XmlDocumentManager.CreateXmlDocumentManger(file));
                var date = new DateTime(2026, 4, 1, 10, 0, 0);
                Assert.Equal(TzPaymentOrderHelper.GetOrderID(1, date), read.MessageID);
                XDocument xml = XDocument.Parse(file);
                XElement block = xml.Descendants().Single(e => e.Name.LocalName == "PmtInf");
                Assert.Equal(new[] { "1", "538.50", "2026-04-01", "CH9300762011623852957", "POFICHBEXXX" },
                    new[] { Path(xml.Root, "CstmrCdtTrfInitn", "GrpHdr", "NbOfTxs"), Path(xml.Root, "CstmrCdtTrfInitn", "GrpHdr", "CtrlSum"), Path(block, "ReqdExctnDt"), Path(block, "DbtrAcct", "Id", "IBAN"), Path(block, "DbtrAgt", "FinInstnId", "BIC") });
                XElement transfer = block.Elements().Single(e => e.Name.LocalName == "CdtTrfTxInf");
                XElement amount = transfer.Descendants().Single(e => e.Name.LocalName == "InstdAmt");
                // The block and the transfer are named by the detail's dispatch number and the transaction's number.
                Assert.Equal(new[] { TzPaymentOrderHelper.GetOrderDetailID(1, date, 1), TzPaymentOrderHelper.GetOrderTransactionID(1, date, 1, 1), "538.50", "CHF", "Muster AG", "CH5604835012345678009" },
                    new[] { Path(block, "PmtInfId"), Path(transfer, "PmtId", "EndToEndId"), amount.Value, (string)amount.Attribute("Ccy"), Path(transfer, "Cdtr", "Nm"), Path(transfer, "CdtrAcct", "Id", "Othr", "Id") });
            });
        }
    }
}
