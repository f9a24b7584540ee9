using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Threading;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;

using IxtaVik;
using System.Net.Sockets;
using System.Data.SqlServerCe;
using ZenveRa;
using System.Security.Authentication;

namespace JalraRex
{
    public sealed partial class TzNetClient : INetClient, IDisposable, IQueryManager, IDBInfo, IObbenixInstanceManager, IDBInterface, IDBInfoProvider, IErrorManager
    {
        public event NullEventHandler Droped;

        public Guid ID { get { return id; } }
        public Guid PID { get { return pid; } set { pid = value; } }
        public int UserID { get { return userID; } internal set { userID = value; } }
        public int ClientID { get { return clientID; } }
        public int FiscalYearID { get { return fiscalYearID; } }
        public int VatPeriodID { get { return vatPeriodID; } }
        public int LocLanguageID { get { return locLanguageID; } }
        public int RepLanguageID { get { return repLanguageID; } set { repLanguageID = value; } }
        public int PrePreviousFiscalYearID { get { return prePreviousFiscalYearID; } }
        public int PreviousFiscalYearID { get { return previousFiscalYearID; } }
        public int NextFiscalYearID { get { return nextFiscalYearID; } }
        public bool IsAutoSetContraAccount { get { return isAutoSetContraAccount; } set { isAutoSetContraAccount = value; } }
        public bool AllowMultipleConnections { get; set; }
        public TzDataView CurrentView { get { return _currentView; } set { _currentView = value; } }
        public bool IsConnected
        {
            get
            {
                if (remoteInfo == null)
                    return true;
                if (tcpClient == null)
                    return false;
                return tcpClient.Connected;
            }
        }
        public bool IsLogined { get { return isLogined; } set { isLogined = value; } }
        public bool IsSysLogin { get { return isSysLogin; } }
        public bool IsProcessing { get { return !syncWork.WaitOne(100, false); } }
        public bool AllowKick { get { return allowKick; } set { allowKick = value; } }
        public string NetInfo
        {
            get
            {
                if (remoteInfo == null)
                    return "local";
                else
                    return remoteInfo.ToString();
            }
        }
        public string UserName { get { return userName; } }
        public DateTime LoginTime { get { return loginTime; } }
        public IServer Server { get { return server; } }
        public SaR SAR { get { return sar; } }
        public string ClientCode { get { return clientRow[TzClientFilter.Code].StringTrimValue; } }
        public string ClientName { get { return clientRow[TzClientFilter.Name].StringTrimValue; } }
        public DataSet ds_in
        {
            get
            {
                if (_readQuery != null)
                    return _readQuery.DS;
                else
                    return _dsIn;
            }
        }
        public DataSet ds_out
        {
            get
            {
                if (_sendQuery != null)
                    return _sendQuery.DS;
                else
                    return _dsOut;
            }
        }
        public bool isDiscountSwissRounded { get { return clientRow[TzClientFilter.DiscountSwissRounded].BooleanValue; } }
        public bool isKCSwissRounded { get { return clientRow[TzClientFilter.KCSwissRounded].BooleanValue; } }
        public bool ShowAllLastTransaction { get { return clientRow[TzClientFilter.ShowAllLastTransaction].BooleanValue; } }
        public bool isVATSwissRounded { get { return clientRow[TzClientFilter.VATSwissRounded].BooleanValue; } }
        public bool useDMSViewer { get { return clientRow[TzClientFrnFilter.UseDMSViewer].BooleanValue; } }
        public bool IsFirstFiscalYear { get { return fiscalYearID == previousFiscalYearID; } }
        public bool IsPrevFYExists { get { return !(fiscalYearID == previousFiscalYearID); } }

        public DataTableCollection InTables {
            get
            {
                if (ds_in != null)
                    return ds_in.Tables;
                else
                    return null;
            }
        }
        public TzDataViewEnum CurrentViewType
        {
            get
            {
                if (CurrentView == null)
                    return (TzDataViewEnum)(-1);
                else
                    return CurrentView.DataViewEnum;
            }
        }
        /// <summary>
        /// Текущий обрабатываемый запрос от клиента
        /// </summary>
        public TzQuery readQuery { get { return _readQuery; } }
        /// <summary>
        /// Текущий запрос на отправку клиенту
        /// </summary>
        public TzQuery sendQuery { get { return _sendQuery; } }
        /// <summary>
        /// Текущая информация о команде, введеная SetCmdInfo
        /// </summary>
        public CmdInfo CmdInfo { get { return cmdInfo; } }
        /// <summary>
        /// Код текущей команды содержащейся в CmdInfo
        /// </summary>
        public TzCommand Cmd { get { return cmdInfo == null ? 0 : cmdInfo.cmd; } }
        /// <summary>
        /// Код предыдущей команды, выполнявшейся ранее
        /// </summary>
        public TzCommand PrevCmd { get { return prevCmd; } }
        /// <summary>
        /// ID клиента в формате hex
        /// </summary>
        public string IDString { get { return ID.ToString("N"); } }
        public string CertThumbprint { get { return certThumbprint; } }

        private bool Query(TzQuery readQuery, out TzQuery sendQuery, NullEventHandler waitHandler, out TzQueryItem queryItem)
        {
            queryItem = null;
            sendQuery = null;
            try
            {
                queryVersion = readQuery.Version;
                queryUseCompression = readQuery.UseCompression;
                TzCommandError error = TzCommandError.tzNOR;
                switch (readQuery.QueryType)
                {
                    case TzQueryType.Break:
                        if (!Abort())
                        {
                            sendQuery = (TzQuery)readQuery.Clone();
                            sendQuery.QueryType = TzQueryType.Query;
                            sendQuery.Result = TzCommandError.tzAbort;
                            SendQuery(sendQuery);
                        }
                        DisposeQuery(readQuery);
                        return true;
                    case TzQueryType.Query:
                    case TzQueryType.SysQuery:
                        switch (readQuery.Cmd)
                        {
                            case TzCommand.ssl_initCommand:
                                try
                                {
                                    DataTable t = readQuery.DS.Tables["Certificate"];
                                    string oldCertThumbprint = (t != null && t.Columns.Contains("thumbprint") && t.Rows.Count > 0) ? t.Rows[0]["thumbprint"].ToString() : null;

                                    readQuery.DS.Tables.Clear();
                                    sendQuery = CreateQuery();
                                    sendQuery.Copy(readQuery, true);
                                    sendQuery.Empty = true;

                                    if (sslStream != null)
                                        error = TzCommandError.tzSSLAlreadyInitialized;
                                    else
                                    {
                                        certThumbprint = null;
                                        error = CheckCertificate(TzServer.Settings.Current.CertThumbprint, out sslCertificate);
                                    }
                                    sendQuery.Result = error;

                                    if (error == TzCommandError.tzNOR) {
                                        serverCertThumbprint = sslCertificate.Thumbprint;
                                        string certName = "localhost";
                                        string name = sslCertificate.GetNameInfo(X509NameType.SimpleName, false);
                                        if (string.IsNullOrEmpty(name))
                                        {
                                            name = sslCertificate.GetNameInfo(X509NameType.DnsName, false);
                                            if (string.IsNullOrEmpty(name))
                                            {
                                                name = sslCertificate.GetNameInfo(X509NameType.DnsFromAlternativeName, false);
                                                if (!string.IsNullOrEmpty(name))
                                                    certName = name;
                                            }
                                            else
                                                certName = name;
                                        }
                                        else
                                            certName = name;
                                        t = sendQuery.DS.Tables.Add("Certificate");
                                        t.Columns.Add("name", typeof(string));
                                        t.Rows.Add(new object[] { certName });
                                        
                                        sendQuery.Empty = false;
                                    }
                                    
                                    SendQuery(sendQuery);
                                    if (error == TzCommandError.tzNOR)
                                    {
                                        SslStream _sslStream = new SslStream(tcpClient.GetStream(), false, ValidateClientCertificate, null);
                                        _sslStream.AuthenticateAsServer(sslCertificate, true, SslProtocols.None, TzServer.Settings.Current.CheckCertRevocation);
                                        sslStream = _sslStream;
                                        isSSL = true;
                                        if (sslPolicyErrors == SslPolicyErrors.None && !string.IsNullOrEmpty(oldCertThumbprint) && oldCertThumbprint != certThumbprint)
                                            SendMessage(TzLocalization.GetEnumText(TzCommandError.tzSSLCertificateChanged), TzCommandError.tzNOR);
                                    }
                                }
                                catch (ThreadAbortException) { throw; }
                                catch (Exception e)
                                {
                                    TzServer.LogMessage("TzNetClient.CreateSSLStream", string.Format(@"SSL init failed. ID: {0}", IDString));
                                    TzServer.LogException("TzNetClient.CreateSSLStream", e, false);
                                    Close();
                                }
                                finally
                                {
                                    sslCertificate = null;
                                }
                                return true;
                            case TzCommand.ssl_finalCommand:
                                error = TzCommandError.tzNOR;
                                sendQuery = CreateQuery();
                                sendQuery.Copy(readQuery, true);
                                error = sslStream == null ? TzCommandError.tzSSLNotInitialized : TzCommandError.tzNOR;
                                sendQuery.Result = error;
                                SendQuery(sendQuery);
                                if(error == TzCommandError.tzNOR)
                                {
                                    sslStream = null;
                                    isSSL = false;
                                }
                                return true;
                            case TzCommand.RedirectCommand:
                                DataTable dtInstance = readQuery.DS.Tables["DATA"];
                                string instance = (dtInstance != null && dtInstance.Columns.Contains("instance") && dtInstance.Rows.Count > 0) ? dtInstance.Rows[0]["instance"].ToString() : null;
                                readQuery.DS.Tables.Clear();
                                sendQuery = CreateQuery();
                                sendQuery.Copy(readQuery, true);
                                if (instance != null && !TzServer.Settings.Current.NameIs(instance))
                                {
                                    sendQuery.Empty = false;
                                    sendQuery.Result = Redirect(sendQuery.DS, instance);
                                }
                                else
                                {
                                    sendQuery.Empty = true;
                                    sendQuery.Result = TzCommandError.tzNOR;
                                }
                                SendQuery(sendQuery);
                                return true;
                            case TzCommand.GetVerifyResultCommand:
                                {
                                    bool result = true;
                                    DataTable t = readQuery.DS.Tables["Data"];
                                    if (t != null && t.Rows.Count == 1 && t.Columns.Contains("result") && !t.Rows[0].IsNull("result"))
                                        result = (bool)t.Rows[0]["result"];
                                    verifyObject = result;
                                    verifyEvent.Set();
                                }
                                return true;
                            case TzCommand.GetReadVerifyPassKeyCommand:
                                {
                                    string result = string.Empty;
                                    DataTable t = readQuery.DS.Tables["Data"];
                                    if (t != null && t.Rows.Count == 1 && t.Columns.Contains("passKey") && !t.Rows[0].IsNull("passKey"))
                                        result = (string)t.Rows[0]["passKey"];
                                    verifyObject = result;
                                    verifyCancel = readQuery.Result == TzCommandError.tzAbort;
                                    verifyEvent.Set();
                                    sendQuery = (TzQuery)readQuery.Clone();
                                }
                                return true;
                            default:
                                if(isLogined && readQuery.isAsync)
                                {
                                    readQuery.isAsync = false;
                                    AsyncProcess(readQuery, null, this);
                                }
                                else
                                {
                                    queryItem = queryQueue.Enqueue(readQuery);
                                    if(waitHandler != null)
                                        queryItem.Wait(waitHandler);
                                    if (syncThread != null)
                                        syncThread.Set();
                                }
                                return true;
                        }
                    default:
                        Close();
                        return false;
                }
            }
            catch (ThreadAbortException) { throw; }
            catch (Exception e)
            {
                TzServer.LogException("TzNetClient.Query", e, true);
                if (readQuery != null)
                {
                    sendQuery = (TzQuery)readQuery.Clone();
                    sendQuery.Result = TzCommandError.tzServerSysError;
                }
            }
            return false;
        }

        private bool OnSendingData(TzQuery query)
        {
            if (tcpClient == null || tcpClient.Client == null || !tcpClient.Client.Connected)
                return false;
            bool yt = false;
            sendEvent.Reset();
            try
            {
                int ropt = isAborted ? (int)TimeSpan.FromSeconds(5).TotalMilliseconds : (int)TimeSpan.FromMinutes(60).TotalMilliseconds;
                Stream stream = Stream.Synchronized(NetStream);
                stream.WriteTimeout = ropt;
                yt = query.Send(NetStream);
                stream.WriteTimeout = ropt;
                if (!yt)
                {
                    if (TzTypesSettings.LogLevel > 0)
                        TzServer.LogMessage("TzNetClient.OnSendingData", string.Format("State: {0}", query.state));
                    if (!running) return false;
                }
                if (TzTypesSettings.LogLevel > 0)
                    TzServer.LogMessage("TzNetClient.OnSendingData", "Data sended");
                if (!running) return false;
            }
            catch (ThreadAbortException e)
            {
                if (TzTypesSettings.LogLevel > 0)
                {
                    TzServer.LogMessage("TzNetClient.OnSendingData", "Exception: " + e.Message);
                    TzServer.LogException("TzNetClient.OnSendingData", e, true);
                }
                throw;
            }
            catch (Exception e)
            {
                TzServer.LogMessage("TzNetClient.OnSendingData", "Exception: " + e.Message);
                TzServer.LogException("TzNetClient.OnSendingData", e, true);
            }
            finally
            {
                sendEvent.Set();
            }
            return yt;
        }
        private TzCommandError CheckCertificate(string certThumbprint, out X509Certificate2 sslCertificate)
        {
            sslCertificate = null;
            X509Store cert_store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            cert_store.Open(OpenFlags.ReadOnly);
            X509Certificate2Collection collect = cert_store.Certificates.Find(X509FindType.FindByThumbprint, certThumbprint, true);
            if(collect.Count == 0)
            {
                collect = cert_store.Certificates.Find(X509FindType.FindByThumbprint, certThumbprint, false);
                if(collect.Count > 0)
                {
                    cert_store.Close();
                    return TzCommandError.tzSSLCertificateExpired;
                }
            }
            cert_store.Close();
            if(collect.Count == 0)
                return TzCommandError.tzSSLNotCertificateFound;
            sslCertificate = collect[0];
            if(!sslCertificate.HasPrivateKey)
                return TzCommandError.tzSSLCertificateNotPrivateKey;
            return TzCommandError.tzNOR;
        }
        private TzCommandError Redirect(DataSet ds, string instance)
        {
            TzServer.LogMessage(null, string.Format("ID: {0} Redirect to: {1}", IDString, instance));

            //Поиск сервера
            ObbenixInstance _instance = null;
            foreach (ObbenixInstance ins in ObbenixInstanceHelper.GetInstances())
            {
                if (ins.NameIs(instance))
                {
                    _instance = ins;
                    break;
                }
            }
            //Проверка нашли ли инстанц
            if (_instance == null)
            {
                TzServer.LogMessage(null, string.Format("ID: {0} Redirect: Instance not exist", IDString));
                return TzCommandError.InstanceDoesNotExist;
            }
            //Проверка запущен ли инстанц
            if (_instance.FindProcess() == null)
            {
                TzServer.LogMessage(null, string.Format("ID: {0} Redirect: Instance not running", IDString));
                return TzCommandError.InstanceIsNotRunning;
            }

            DataTable redirectTable = ds.Tables.Add("Redirect");
            redirectTable.Columns.Add("address", typeof(string));
            DataRow row = redirectTable.NewRow();
            string address = TzTypesSettings.GetServerAddress(_instance.ServerIP, (int)_instance.ServerPort);
            row["address"] = address;
            redirectTable.Rows.Add(row);
            TzServer.LogMessage(null, string.Format("ID: {0} Redirect address: {1}", IDString, address));
            return TzCommandError.RedirectToInstance;
        }
        private void AbortQuery(TzQuery query)
        {
            query.Abort();
            SendQuery(query);
            DisposeQuery(query);
        }
        private TzCommandError CmdHandler()
        {
            if (dictHandlers.ContainsKey(cmdInfo.cmd))
                return dictHandlers[cmdInfo.cmd]();
            else
                return TzCommandError.tzCmdIsNotImplemented;
        }
        private TzCommandError CheckCommand()
        {
            TzCommandError error = TzCommandError.tzNOR;
            if (isSSL)
            {
                if((sslPolicyErrors & SslPolicyErrors.RemoteCertificateChainErrors) != 0)
                    return TzCommandError.tzSSLCertificateChainError;
                else if((sslPolicyErrors & SslPolicyErrors.RemoteCertificateNameMismatch) != 0)
                    return TzCommandError.tzSSLCertificateNameMismatch;
            }
            else if (!isInternal && tcpClient != null && TzServer.Settings.Current.OnlySSL)
            {
                if (string.IsNullOrEmpty(serverCertThumbprint) && commandInfo.Cmd != TzCommand.LoginCommand && commandInfo.Cmd != TzCommand.ExtLoginCommand && commandInfo.Cmd != TzCommand.ExtLoginCommand2)
                    return TzCommandError.tzSSLOnlyMode;
            }
            
            if(!isLogined)
            {
                if (commandInfo.Cmd == TzCommand.LoginCommand || commandInfo.Cmd == TzCommand.ExtLoginCommand2)
                    return TzCommandError.tzNOR;
            }
            if (isSysLogin)
            {
                if (!isLogined)
                    return TzCommandError.tzNotLogin;
            }
            else
            {
                if (!server2.IsRunning && !server2.IsInitServer)
                    return TzCommandError.tzServerStopping;

                if (!isLogined)
                    return TzCommandError.tzNotLogin;

                if (!Access())
                    return TzCommandError.tzNoAccessToClient;

                if (ClientID == -1 && commandInfo.Cmd != TzCommand.LogoutCommand && commandInfo.Cmd != TzCommand.PrRecalcCommand && commandInfo.Cmd != TzCommand.DefRecalcCommand)
                {
                    if ((int)commandInfo.AccessArea == -1 || commandInfo.SarInfo == null || commandInfo.SarInfo.kind == TzSarKind.Client)
                        return TzCommandError.tzNoClientForThisUser;
                }
            }
            return error;
        }
        private void DisposeQuery(TzQuery query)
        {
            if (query != null)
            {
                if (remoteInfo == null && running)
                    query.AutoDisposingDS = false;
                else
                    query.Dispose();
            }
        }
        private bool IsLongSqlCommand()
        {
            return Cmd == TzCommand.CompletedCommand || Cmd == TzCommand.LoadRepFormsCommand ||
                Cmd == TzCommand.FillTotalsCommand || Cmd == TzCommand.TaskCommand ||
                Cmd == TzCommand.ReEnterCommand || Cmd == TzCommand.PrRecalcCommand ||
                Cmd == TzCommand.DefRecalcCommand;
        }
        private void CopyFrom(TzNetClient TZ_CI)
        {
            isLogined = TZ_CI.isLogined;
            loginTime = TZ_CI.loginTime;
            isSysLogin = TZ_CI.isSysLogin;

            AppID = TZ_CI.AppID;

            login = TZ_CI.login;
            userName = TZ_CI.userName;
            userID = TZ_CI.userID;

            clientID = TZ_CI.clientID;
            clientGUID = TZ_CI.clientGUID;
            fiscalYearID = TZ_CI.fiscalYearID;
            vatPeriodID = TZ_CI.vatPeriodID;

            locLanguageID = TZ_CI.locLanguageID;
            nextFiscalYearID = TZ_CI.nextFiscalYearID;
            previousFiscalYearID = TZ_CI.previousFiscalYearID;
            prePreviousFiscalYearID = TZ_CI.prePreviousFiscalYearID;
            repLanguageID = TZ_CI.repLanguageID;

            sar = new SaR(TZ_CI.sar.SarToString());
            isAsync = true;
        }

        private void AbortSqlCommandMethod()
        {
            try
            {
                lock (syncSqlCmd)
                {
                    if (_sqlCmd != null)
                    {
                        _sqlCmd.ResetCommandTimeout();
                        _sqlCmd.CommandTimeout = 1;
                        _sqlCmd.Cancel();
                    }
                }
                Thread.Sleep(100);
            }
            catch (Exception e)
            {
                TzServer.LogException("TzNetClient.AbortSqlCommandMethod", e, true);
            }
        }

        public bool ValidateClientCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            this.sslPolicyErrors = sslPolicyErrors;

            X509Certificate2 cert = (X509Certificate2)certificate;
            if (sslPolicyErrors == SslPolicyErrors.RemoteCertificateNotAvailable || cert == null)
            {
                certThumbprint = sslCertificate.Thumbprint;
                return true;
            }
            else
                certThumbprint = cert.Thumbprint;

            if (sslPolicyErrors == SslPolicyErrors.RemoteCertificateChainErrors)
                return true;
            else if (sslPolicyErrors == SslPolicyErrors.RemoteCertificateNameMismatch)
                return true;
            else if (sslPolicyErrors == SslPolicyErrors.None)
            {
                X509Store cert_store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
                cert_store.Open(OpenFlags.ReadOnly);
                X509Certificate2Collection collect = cert_store.Certificates.Find(X509FindType.FindByThumbprint, cert.Thumbprint, true);
                cert_store.Close();
                if (collect.Count == 0)
                {
                    cert_store.Open(OpenFlags.ReadWrite);
                    cert_store.Add(cert);
                    cert_store.Close();
                }
                return true;
            }
            return true;
        }
        /// <summary>
        /// This method runs query asynchronous by additional connection.
        /// After wait for complete it kill additional connection and clears resources such as
        /// waiting data and disposes the query.
        /// </summary>
        /// <param name="asyncQuery"></param>
        /// <param name="callback">callback with additional <see cref="IxtaVik.TzQuery"/> that used for query.</param>
        internal void AsyncProcess(TzQuery asyncQuery, Action<TzQuery> callback = null, TzNetClient parent = null)
        {
            TzNetClient NetClient = GetAsyncClient();
            using (asyncQuery)
            {
                if (!IsRunning || isAborted)
                {
                    asyncQuery.Cancel();
                    if (callback == null)
                        SendQuery(asyncQuery);
                    else
                        callback.Invoke(asyncQuery);

                    NetClient.MarkToClose(this);
                    return;
                }
                NetClient.parent = parent;
                ((IQueryManager)NetClient).SendQueryAsync(null, asyncQuery, (TzQuery query) =>
                {
                    if (callback != null)
                        callback.Invoke(query);

                    NetClient.MarkToClose(this);
                }, true, true, true);
            }
        }

        #region Async methods
        /// <summary>
        /// Prepare netclient from pool. If pool is empty the create new and copy info to async client.
        /// </summary>
        /// <returns></returns>
        private TzNetClient GetAsyncClient()
        {
            TzNetClient NetClient = null;
            lock (syncClose)
            {
                NetClient = asyncNetClients.Find(x => x.isClosePending);
                if (NetClient == null)
                {
                    NetClient = server2.CreateNetClient(null, true);
                    asyncNetClients.Add(NetClient);
                }
                else
                    NetClient.UnmarkToClose();
            }
            NetClient.CopyFrom(this);
            return NetClient;
        }

        private void RemoveAsyncClient(TzNetClient asyncClient)
        {
            lock (syncClose)
            {
                asyncNetClients.Remove(asyncClient);
            }
        }

        /// <summary>
        /// Mark to close async netclient
        /// </summary>
        private void MarkToClose(TzNetClient parent)
        {
            lock (syncClose)
            {
                if (ds_in != null)
                    ds_in.Tables.Clear();
                if (ds_out != null)
                    ds_out.Tables.Clear();
                if (isClosePending)
                    return;

                isClosePending = true;
                closeTimer = new TimerEx(ClosePending, 1000, 0, parent, null, false);
            }
        }
        /// <summary>
        /// Unmark to close async netclient
        /// </summary>
        private void UnmarkToClose()
        {
            lock (syncClose)
            {
                isClosePending = false;
                if (closeTimer != null)
                {
                    closeTimer.Dispose();
                    closeTimer = null;
                }
            }
        }
        private void ClosePending(object state)
        {
            lock (((TzNetClient)state).syncClose)
            lock (syncClose)
            {
                if (closeTimer != null)
                {
                    closeTimer.Dispose();
                    closeTimer = null;
                }
                if (!isClosePending)
                    return;
                ((TzNetClient)state).RemoveAsyncClient(this);
            }
            Close();
        }
        #endregion

        public void RegisterCmd(TzCommand cmd, CmdEventHandler handler)
        {
            if (!dictHandlers.ContainsKey(cmd))
                dictHandlers.Add(cmd, handler);
            else
                dictHandlers[cmd] = handler;
        }

        public void Start()
        {
            if (processThread != null)
                throw new Exception("ProcessThreadMethod allready started");
            running = true;
            if (tcpClient == null)
                isAlive = true;
            else
                ReceiveDataSubscribe(true);
            processThread = new Thread(new ThreadStart(ProcessThreadMethod));
            processThread.Name = "TzNetClient.ProcessThreadMethod_" + id;
            processThread.IsBackground = true;
            processThread.SetApartmentState(ApartmentState.STA);
            processThread.Start();
            if (processThreadSync != null)
            {
                while (!processThreadSync.WaitOne(100, false))
                    System.Windows.Forms.Application.DoEvents();
            }
        }

        public void Close()
        {
            Done();
        }

        public bool Abort()
        {
            if (!IsProcessing)
                return false;
            if (!Monitor.TryEnter(allowAbortEvent, 1000))
            {
                TzServer.LogMessage("TzNetClient.Abort", "Thread abort allready started");
                return false;
            }
            try
            {
                string idInfo = "ID: " + IDString;
                TzServer.LogMessage("TzNetClient.Abort", idInfo);
                isAborted = true;
                syncAbort.Set();
                if (sqlCmd != null)
                {
                    if (Thread.CurrentThread == processThread)
                    {
                        if (TzTypesSettings.isDebugMode)
                            TzServer.LogMessage("TzNetClient.Abort", idInfo + " Abort SQL command in current thread");
                        Thread abortThread = new Thread(new ThreadStart(AbortSqlCommandMethod));
                        abortThread.Name = "TzNetClient.AbortSqlCommandThread";
                        abortThread.Start();
                        if (abortThread.IsAlive)
                            abortThread.Join();
                    }
                    else
                    {
                        if (TzTypesSettings.isDebugMode)
                            TzServer.LogMessage("TzNetClient.Abort", idInfo + " Abort SQL command");
                        AbortSqlCommandMethod();
                    }
                }
                if (IsProcessing && processThread != null && processThread.IsAlive)
                {
                    if (allowAbortEvent.WaitOne(100, false))
                    {
                        allowAbortEvent.Reset();
                        processThread.Abort();
                    }
                    if (TzTypesSettings.isDebugMode)
                        TzServer.LogMessage("TzNetClient.Abort", idInfo + " Abort processing thread");
                }
            }
            catch (Exception e)
            {
                TzServer.LogMessage("TzNetClient.Abort", id + " Abort exception: " + e.Message);
                TzServer.LogException("TzNetClient.Abort", e, true);
                return false;
            }
            finally
            {
                Monitor.Exit(allowAbortEvent);
                Thread.Sleep(1);
            }
            return true;
        }

        public bool WaitDone(int timeout)
        {
            return workEvent.WaitOne(timeout, false);
        }

        public TzQuery CreateQuery()
        {
            return CreateQuery(0);
        }

        public TzQuery CreateQuery(TzCommand cmd)
        {
            TzQuery query = new TzQuery(cmd);
            PrepareQuery(query);
            return query;
        }

        public void PrepareQuery(TzQuery query)
        {
            if (queryVersion < TzQuery.QUERY_VERSION)
                query.Version = queryVersion;
            query.UseCompression = queryUseCompression;
            if (remoteInfo == null)
                query.AutoDisposingDS = false;
        }

        public bool SendQuery(TzQuery query)
        {
            if (parent != null)
                return parent.SendQuery(query);
            if (!running || !isAlive)
                return false;
            if (remoteInfo == null)
            {
                if (!isInternal)
                {
                    if (query.QueryType == TzQueryType.SysQuery)
                        TzDelegateProvider.GenerateEvent(SystemQueryProcessed, query);
                    else
                        TzDelegateProvider.GenerateEvent(QueryProcessed, query);
                }
                return true;
            }
            bool sendingEntered = false;
            try
            {
                while (!sendingEvent.WaitOne(100, false))
                {
                    if (!running)
                        return false;
                }
                sendingEntered = true;
                return OnSendingData(query);
            }
            catch (ThreadAbortException e)
            {
                if (running || TzTypesSettings.LogLevel > 0)
                    TzServer.LogException("TzNetClient.SendQuery", e, false);
                throw;
            }
            catch (Exception e)
            {
                if (running || TzTypesSettings.LogLevel > 0)
                    TzServer.LogException("TzNetClient.SendQuery", e, false);
                return false;
            }
            finally
            {
                if (sendingEntered)
                    sendingEvent.Set();
            }
        }
    }
}
