/*
 * Sends EBICS messages through an IEbicsTransactionSender and turns the replies into objects. For
 * a HEV request, the XML is built by XmlSerializer and the reply is parsed back the same way. For
 * an order, SendOrder first plans a list of transactions with GenerateTrasactions and then hands
 * that list to SendTransactions. SendTransactions sends the transactions one at a time and adds
 * every reply to a single EbicsResponse. The transaction ID from the first reply is then required
 * on all later replies. For download orders, extra transfer transactions are made and sent while
 * sending runs. All settings come from the one EBICSBankSettings passed to the constructor.
 * Failures are logged together with the XML involved and thrown again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using LanviRa.BCLogger;

namespace LanviRa.EBICS
{
    # region EbicsClient

    public class EBICSClient
    {
        /// <summary>
        /// If no sender is given, a default EbicsTransactionSender is made from the same settings,
        /// so the sender and every transaction built here share one settings object.
        /// </summary>
        public EBICSClient(EBICSBankSettings serverSettings, IEbicsTransactionSender sender = null)
        {
            ServerSettings = serverSettings;
            _sender = sender;
            if (_sender == null) 
                _sender = new EbicsTransactionSender(ServerSettings);
        }
        private IEbicsTransactionSender _sender;
        public EBICSBankSettings ServerSettings { get; private set; }


        #region HEV

        public ebicsHEVResponse SendHEV()
        {
            string requestXml = null;
            string responseXml = null;
            try
            {
                requestXml = GetHEVXML();
                Logger.LogInfo("Sending HEV request");
                responseXml = _sender.Send(requestXml);
                Logger.LogInfo("Sent");
                var result = GetHEVResponse(responseXml);
                return result;
            }
            catch (Exception ex)
            {
                // Both XML strings are logged, and either one can still be null when the failure
                // came before it was assigned.
                Logger.LogException(ex, new LogMessage("request xml", requestXml), new LogMessage("responce xml", responseXml));
                throw ex;
            }
        }

        private string GetHEVXML()
        {
            ebicsHEVRequest request = new ebicsHEVRequest();
            request.HostID = ServerSettings.HostID;

            string requestTextXml;
            using (var ms = new MemoryStream())
            {
                using (var sw = new StreamWriter(ms, Encoding.UTF8))
                {
                    var serializer = new XmlSerializer(typeof(ebicsHEVRequest));
                    serializer.Serialize(sw, request);

                    StreamReader sr = new StreamReader(ms);
                    // Writing left the stream at its end, so the position is set back to 0 here;
                    // without that, ReadToEnd would start at the end and return nothing.
                    ms.Position = 0;

                    requestTextXml = sr.ReadToEnd();
                }
            }
            return requestTextXml;
        }

        private ebicsHEVResponse GetHEVResponse(string responseText)
        {
            ebicsHEVResponse response;
            var serializer = new XmlSerializer(typeof(ebicsHEVResponse));
            using (TextReader reader = new StringReader(responseText))
            {
                // Bad XML makes Deserialize throw, while `as` gives null if the result is some
                // other type.
                response = serializer.Deserialize(reader) as ebicsHEVResponse;
            }
            return response;
        }

        # endregion HEV

        # region Send order

        public EbicsResponse SendOrder(EbicsOrder ebicsOrder)
        {
            Logger.LogInfo("Sending ebics order of type: {0}",ebicsOrder.OrderTypeString);
            var transactions = GenerateTrasactions(ebicsOrder);
            var ebicsResponse = SendTransactions(ebicsOrder, transactions);
            return ebicsResponse;
        }

        /// <summary>
        /// Every reply is added to resposeEbics, and the checks after each send read ReturnCode,
        /// TechnicalReturnCode and TransactionID from that shared object. The first bad code in any
        /// reply stops the whole exchange with an exception.
        /// </summary>
        public EbicsResponse SendTransactions(EbicsOrder ebicsOrder, List<EbicsTransaction> transactions)
        {
            string transactionID = null;
            var resposeEbics = new EbicsResponse(ServerSettings);
            string responceXml = null;

            try
            {
                foreach (var transaction in transactions)
                {
                    // transactionID is null for the first transaction, so the first transaction
                    // goes out with no ID; every later one carries the ID from the first reply.
                    transaction.TransactionID = transactionID;
                    string transactionXml;
                    responceXml= SendTransaction(transaction, out transactionXml);

                    resposeEbics.Append(responceXml);
                    if (!resposeEbics.ReturnCode.OK)
                    {
                        Logger.LogError("Response returned error in return code. Transaction XML:\n{0}", transactionXml);
                        throw new Exception(resposeEbics.ReturnCode.ReportCodeType + "\n" + resposeEbics.ReturnCode.Text);
                    }
                    if (!resposeEbics.TechnicalReturnCode.OK)
                    {
                        Logger.LogError("Response returned error in techical return code. Transaction XML:\n{0}", transactionXml);
                        throw new Exception(resposeEbics.TechnicalReturnCode.ReportCodeType + "\n" + resposeEbics.TechnicalReturnCode.Text);
                    }


                    // The first successful reply fixes the ID, and any later reply with a
                    // different ID aborts the exchange.
                    if (transactionID == null)
                        transactionID = resposeEbics.TransactionID;
                    else if (resposeEbics.TransactionID != transactionID)
                        throw new Exception("TransactionID mismatch");

                    // When the technical code says there is no download data, the loop ends early
                    // and the remaining planned transactions, such as a receipt, are not sent;
                    // ParseResponseData still runs on what was collected.
                    if (resposeEbics.TechnicalReturnCode.ReportCodeType == EBICSReturnCodeType.EBICS_NO_DOWNLOAD_DATA_AVAILABLE)
                    {
                        Logger.LogError("Response returned error in techical code type.{0} ", EBICSReturnCodeType.EBICS_NO_DOWNLOAD_DATA_AVAILABLE);
                        break;
                    }

                    // Download transfers are not planned ahead, because the segment count is only
                    // known from the initialisation reply. For example, SegmentCount 3 sends
                    // transfer transactions for segments 2 and 3 right after the initialisation,
                    // before any planned receipt.
                    if (!ebicsOrder.IsUpload && transaction.TransactionPhase == TransactionPhaseType.Initialisation)
                    {
                        for (int j = resposeEbics.SegmentCount, i = 2; i <= j; i++) //starting from second transactions
                        {
                            EbicsTransaction transasctionTransaction = new EbicsTransaction(ServerSettings, ebicsOrder, TransactionPhaseType.Transfer, i);
                            transasctionTransaction.TransactionID = transactionID;
                            responceXml = SendTransaction(transasctionTransaction,out transactionXml);

                            resposeEbics.Append(responceXml);
                            if (!resposeEbics.ReturnCode.OK)
                                throw new Exception(resposeEbics.ReturnCode.ReportCodeType + "\n" + resposeEbics.ReturnCode.Text);
                            if (!resposeEbics.TechnicalReturnCode.OK)
                                throw new Exception(resposeEbics.TechnicalReturnCode.ReportCodeType + "\n" + resposeEbics.TechnicalReturnCode.Text);
                            if (resposeEbics.TransactionID != transactionID)
                                throw new Exception("TransactionID mismatch");
                        }
                    }
                }
                // The order parses the data only after all replies have been added, so it sees
                // every segment joined together.
                ebicsOrder.ParseResponseData(resposeEbics.ResponseData);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, new LogMessage("last reponse XML",responceXml));
                throw ex;
            }
            return resposeEbics;
        }
        
        /// <summary>
        /// The generated XML is returned through the out parameter so that the caller can log it
        /// when the reply has a bad return code; transport failures are logged here and thrown
        /// again.
        /// </summary>
        private string SendTransaction(EbicsTransaction transaction,out string transactionXml)
        {
            transactionXml = null;

            string responseXml=null;
            try
            {
                Logger.LogInfo("Generating transaction xml: {0}", transaction.TransactionPhase);
                transactionXml = transaction.GenerateXml(true);

                Logger.LogInfo("Sending transaction xml");
                responseXml = _sender.Send(transactionXml);
                Logger.LogInfo("Sent");
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, new LogMessage("transaction xml",transactionXml), new LogMessage("response xml", responseXml));
                throw ex;
            }
            return responseXml;
        }

        /// <summary>
        /// Plans the transactions ahead of time. An upload gets one initialisation transaction and
        /// then one transfer per segment, and a receipt is never added. A download gets an
        /// initialisation transaction, plus a receipt only when the order has both a transaction
        /// phase and a receipt.
        /// </summary>
        public List<EbicsTransaction> GenerateTrasactions(EbicsOrder ebicsOrder)
        {
            int segmentNumber = 1;
            int segmentCount = ebicsOrder.SegmentsCount;
            TransactionPhaseType transactionPhase = TransactionPhaseType.Initialisation;
            List<EbicsTransaction> transactions = new List<EbicsTransaction>();
            bool stop=false;
            do
            {
                EbicsTransaction trasnaction = new EbicsTransaction(ServerSettings, ebicsOrder, transactionPhase, segmentNumber);

                transactions.Add(trasnaction);
                // A receipt is always the last transaction, so the loop ends once one has been
                // added.
                if (transactionPhase == TransactionPhaseType.Receipt)
                    stop = true;
                else
                {
                    if (ebicsOrder.IsUpload)
                    {
                        // segmentNumber is not increased after the initialisation step, so the
                        // first transfer is segment 1. For example, 2 segments give
                        // Initialisation(1), Transfer(1), Transfer(2); after segment 2 the number
                        // becomes 3, which is more than 2, and the loop stops.
                        if (transactionPhase != TransactionPhaseType.Initialisation)
                            segmentNumber++;

                        transactionPhase = TransactionPhaseType.Transfer;
                        // An upload without segments, or with a segment count of 0, ends up with
                        // only the initialisation transaction.
                        if (segmentNumber > segmentCount || !ebicsOrder.HasSegments)
                        {
                            stop = true;
                        }
                    }
                    else
                    {
                        // Download transfer segments are added in SendTransactions, so here the
                        // only step after initialisation is an optional receipt.
                        if (ebicsOrder.HasTransactionPhase && ebicsOrder.HasReceipt)
                            transactionPhase = TransactionPhaseType.Receipt;
                        else stop = true;
                    }

                }
            } while (!stop);

            return transactions;
        }

# endregion
    }
    #endregion EbicsClient
}
