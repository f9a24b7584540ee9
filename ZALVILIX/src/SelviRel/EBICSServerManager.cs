/*
 * Connects the banking-manager interface to an EBICS client. Connect wraps the given settings in
 * an EBICSClient. Each later request builds EBICS orders from the order types and file formats
 * held in EBICSServerSettings and sends them through that client. Downloads turn each requested
 * document type (camt.053, camt.054, pain.002) into an order and convert the returned bytes into
 * content files, either as XML text or by unpacking a zip. Uploads detect each file's document
 * type from its XML, choose the pain.001 or pain.008 settings, and send the content as UTF-8 order
 * data. The client field is the only state, so Connect must run before any request.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using LanviRa.EBICS;
using ZALVILIX;
using ICSharpCode.SharpZipLib.Zip;
using LanviRa;
using LanviRa.BCLogger;

namespace SelviRel
{
    public class EBICSServerManager : IBCManager
    {
        /// <summary>
        /// Also serves as the connection flag: IsConnected and both request methods test it for
        /// null, and Settings reads the server settings back from it.
        /// </summary>
        private EBICSClient _ebicClient;
        
        public EBICSServerManager()
        {
            
        }

        public bool IsConnected => _ebicClient != null;

        /// <summary>
        /// Makes no network call and only builds the client, so CommandOK is always true even when
        /// the bank is unreachable. A settings object of another type becomes null through the as
        /// cast rather than throwing here.
        /// </summary>
        public IBCResult Connect(IBCServerSettings settings)
        {
            _ebicClient = new EBICSClient(settings as EBICSServerSettings, null);
            return new BCResult() {CommandOK = true};
        }

        /// <summary>
        /// Drops the client reference; there is no session to close, and Dispose does nothing
        /// either.
        /// </summary>
        public IBCResult Disconnect()
        {
            _ebicClient = null;
            return new BCResult() {CommandOK = true};
        }

        public void Dispose()
        {
            
        }

        /// <summary>
        /// Dereferences the client, so it may only be read after Connect; before that it throws
        /// NullReferenceException.
        /// </summary>
        private EBICSServerSettings Settings => _ebicClient.ServerSettings as EBICSServerSettings;
        
        public IBCResponse GetFilesRequest(IBCRequest request)
        {
            return ProcessDownloadRequest(request);
        }
        
        /// <summary>
        /// Sends one order per entry in request.Managers, each with the same DateFrom/DateUntil
        /// range. It stops at the first order whose return code is not OK and returns CommandOK
        /// false together with any content that earlier managers already added. A type other than
        /// the three below throws ArgumentException.
        /// </summary>
        private IBCResponse ProcessDownloadRequest(IBCRequest request)
        {
            if(_ebicClient == null)throw new Exception("Not connected");
            var response = new BCResponse();
            
            foreach (var manager in request.Managers)
            {
                EbicsOrder order = null;
                // Uses exact Type equality, so a subclass of a supported manager is rejected here.
                if (manager.Equals(typeof(camt_053_001Manager)))
                {
                    order = GetDownloadOrder(Settings.camt53OrderType, request.DateFrom, request.DateUntil, Settings.camt53FileFormat);
                }
                else
                {
                    if (manager.Equals(typeof(camt_054_001Manager)))
                    {
                        order = GetDownloadOrder(Settings.camt54OrderType, request.DateFrom, request.DateUntil, Settings.camt54FileFormat);
                    }
                    else
                    {
                        if (manager.Equals(typeof(pain_002_001Manager)))
                        {
                            order = GetDownloadOrder(Settings.pain002OrderType, request.DateFrom, request.DateUntil, Settings.pain002FileFormat);
                        }
                        else throw new ArgumentException("Unsupported file format");
                    }
                }

                // Goes around CheckResult, so a bad return code is reported as CommandOK false
                // rather than thrown.
                var result = _ebicClient.SendOrder(order);
                if (result.ReturnCode.OK) response.CommandOK = true;
                else
                {
                    response.CommandOK = false;
                    return response;
                }

                // Only the first request item's ID is used, and only files unpacked from a zip
                // receive it; the plain-XML and fallback branches leave ID unset.
                string requestID = string.Empty;
                if (request.RequestContent != null && request.RequestContent.Count > 0) requestID = request.RequestContent[0].ID;
                
                // Response data is read only for download orders that were committed and returned
                // data.
                if (!order.IsUpload && result.Commited && result.ResponseData != null)
                {
                    // A payload whose first five characters are "<?xml" (compared
                    // case-insensitively) is taken as a single text document, and anything else is
                    // treated as a zip archive.
                    if(StringComparer.OrdinalIgnoreCase.Compare(result.ResponseData.GetString(0, 5), "<?xml") == 0)
                    {
                        response.ResponseContent.Add(new BCContentFile()
                        {
                            Content = result.ResponseData.GetString(0, -1)
                        });
                    }
                    else
                    {
                        try
                        {
                            using (var zipStream = new MemoryStream(result.ResponseData.Data))
                            {
                                using (var stream = new ZipInputStream(zipStream))
                                {
                                    // Each entry is copied in 65535-byte chunks until Read returns
                                    // 0, which marks the end of the current entry. GetNextEntry
                                    // then moves to the next entry.
                                    byte[] buffer = new byte[65535];
                                    ZipEntry zEntry = null;
                                    while ((zEntry = stream.GetNextEntry()) != null)
                                    {
                                        using (var msEntry = new MemoryStream())
                                        {
                                            while (true)
                                            {
                                                int len = stream.Read(buffer, 0, buffer.Length);
                                                if (len <= 0)
                                                {
                                                    break;
                                                }
                                                msEntry.Write(buffer, 0, len);
                                            }
                                            // Rewinds after writing; otherwise the reader would
                                            // start at the end and return an empty string.
                                            msEntry.Position = 0;
                                            using (var sr = new StreamReader(msEntry))
                                            {
                                                response.ResponseContent.Add(new BCContentFile()
                                                {
                                                    ID = requestID,
                                                    Content = sr.ReadToEnd()
                                                });
                                            }
                                        }
                                    }
                                }
                            }    
                        }
                        catch (Exception e)
                        {
                            // If unzipping fails at any point, the raw payload is added as text.
                            // Entries added before the failure stay in the list.
                            response.ResponseContent.Add(new BCContentFile()
                            {
                                Content = result.ResponseData.GetString(0, -1)
                            });
                        }
                        
                    }
                }
            }

            return response;
        }
        /// <summary>
        /// Sends one upload order per request item, with order type and file format chosen by the
        /// item's detected document type. It stops and returns CommandOK false at the first failed
        /// order, and earlier uploads are not undone.
        /// </summary>
        private IBCResponse ProcessUploadRequest(IBCRequest request)
        {
            if(_ebicClient == null)throw new Exception("Not connected");
            var response = new BCResponse();
            
            foreach (var file in request.RequestContent)
            {
                EbicsOrder order = null;
                // Throws ArgumentException when the content is not a recognised XML document.
                var manager = this.GetManager(file.Content);
                order = GetUploadOrder(
                    GetOrderType(manager),
                    GetFileFormat(manager), 
                    file.Content);

                var result = _ebicClient.SendOrder(order);
                if (result.ReturnCode.OK) response.CommandOK = true;
                else
                {
                    response.CommandOK = false;
                    return response;
                }
            }

            return response;
        }

        /// <summary>
        /// Only pain.001 and pain.008 (or their subclasses) can be uploaded; any other type, such
        /// as pain.002 or camt, throws. GetFileFormat uses the same branching and must be kept in
        /// step with it.
        /// </summary>
        private string GetOrderType(DocumentManager manager)
        {
            if (this.IsOfDocumentType<pain_001_001Manager>(manager))
            {
                return Settings.pain001OrderType;
            }
            else
            {
                if (this.IsOfDocumentType<pain_008_001Manager>(manager))
                {
                    return Settings.pain008OrderType;
                }
                else throw new ArgumentException("Unsupported file format");    
            }
        }

        private string GetFileFormat(DocumentManager manager)
        {
            if (this.IsOfDocumentType<pain_001_001Manager>(manager))
            {
                return Settings.pain001FileFormat;
            }
            else
            {
                if (this.IsOfDocumentType<pain_008_001Manager>(manager))
                {
                    return Settings.pain008FileFormat;
                }
                else throw new ArgumentException("Unsupported file format");    
            }
        }
        /// <summary>
        /// Has no null check, so calling it before Connect fails on the null client.
        /// </summary>
        public ebicsHEVResponse GetHEV()
        {
            return _ebicClient.SendHEV();
        }

        /// <summary>
        /// SendHPB, SendHIA and SendINI go through SendOrder and CheckResult, so they return true
        /// or throw and never return false.
        /// </summary>
        public bool SendHPB()
        {
            return SendOrder(new EbicsOrderHPB(_ebicClient.ServerSettings));
        }

        public bool SendHIA()
        {
            return SendOrder(new EbicsOrderHIA(_ebicClient.ServerSettings));
        }

        public bool SendINI()
        {
            return SendOrder(new EbicsOrderINI(_ebicClient.ServerSettings));
        }

        public IBCResponse SendFilesRequest(IBCRequest request)
        {
            return ProcessUploadRequest(request);
        }

        /// <summary>
        /// "FDL" is matched case-insensitively through ToUpper and is the only case that uses
        /// fileFormat. Any other type, such as the default "Z53", becomes a generic download order
        /// that carries just the date range.
        /// </summary>
        public EbicsOrder GetDownloadOrder(string orderType, DateTime dateFrom, DateTime dateUntil, string fileFormat)
        {
            EbicsOrder order;
            if (orderType.ToUpper() == "FDL") order = new EbicsOrderFDL(Settings, dateFrom, dateUntil, fileFormat);
            else order = new EbicsDownloadOrder(orderType, Settings, new EbicsStandartParameters(dateFrom, dateUntil));
            return order;
        }

        /// <summary>
        /// "FUL" is likewise the only case that uses fileFormat; the default types XE2/XE3 take the
        /// generic upload path. In both cases the data is attached as UTF-8.
        /// </summary>
        public EbicsOrder GetUploadOrder(string orderType, string fileFormat, string data)
        {
            EbicsOrder order;
            if (orderType.ToUpper() == "FUL") order = new EbicsOrderFUL(Settings, fileFormat);
            else order = new EbicsUploadOrder(orderType, Settings, new EbicsGenericParameters());
            order.OrderData = new EbicsData(data, Encoding.UTF8);
            return order;
        }

        public bool SendOrder(EbicsOrder order)
        {
            var response = _ebicClient.SendOrder(order);
            return CheckResult(response.ReturnCode);
        }

        /// <summary>
        /// Returns true or throws an exception whose message puts the EBICS code and text on
        /// separate lines.
        /// </summary>
        public bool CheckResult(EbicsReturnCode returnCode)
        {
            if (returnCode.OK)
            {
                return true;
            }
            throw new Exception(string.Format("EBICS Error\n{0}\n{1}", returnCode.Code, returnCode.Text));
        }

        private void LogInfo(string message, params object[] args)
        {
            Logger.LogInfo(message, args);
        }

        /// <summary>
        /// Forwards to the same Logger.LogInfo call as LogInfo.
        /// </summary>
        private void LogError(string message, params object[] args)
        {
            Logger.LogInfo(message, args);
        }
    }
}
