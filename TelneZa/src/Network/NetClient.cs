using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using TelneZa.Models;
using IxtaVik;

namespace TelneZa.Network
{
    internal class NetClient<TQuery, TQueryStreamer> : IDisposable
        where TQuery : class, IQuery, new()
        where TQueryStreamer : class, IQueryStreamer<IQuery>, new()
    {
        //----------------------------------------------------------
        public event NetConnectEventHandler ConnectionLost;
        public event NetReconnectEventHandler Reconnected;
        // service variables
        protected bool _isExit = false;             // izpalni se pri izklu4vane na servizite 
        protected bool _isReconnecting = false;             // izpalni se pri osyw6estvqvane na Reconnect op-ta
        protected bool _isDisconnecting = false;            // izpalni se pri osyw6estvqvane na Disconnect op-ta
        protected bool _isDisconnectRequired = false;       // pri true prinuditelno preki4vame t.k. protokolyt ne e sinhronizn
        // socket
        protected Socket _socket = null;
        protected NetworkStream _stream = null;
        protected SslStream _sslStream = null;
        protected TzCommandError _netResult = TzCommandError.OK;
        // configuration
        public FenvaVikConfiguration Configuration
        {
            get { return _configuration; }
        }
        protected FenvaVikConfiguration _configuration = null;
        protected string _server = Types.Server;
        protected string _serverCertName = string.Empty;
        protected string _serverCertThumbprint = string.Empty;
        protected int _port = Types.ServerPort;
        // SSL support
        protected Stream NetStream
        {
            get
            {
                if (IsSSL)
                {
                    return _sslStream;
                }
                return _stream;
            }
        }
        //
        public bool IsConnected { get; protected set; } = false;
        public bool IsSSL { get; protected set; } = false;
        // queues
        protected ConcurrentDictionary<Guid, TaskCompletionSource<TQuery>> _dictTasks = new ConcurrentDictionary<Guid, TaskCompletionSource<TQuery>>();
        protected ConcurrentDictionary<Guid, TQuery> _dictQueries = new ConcurrentDictionary<Guid, TQuery>();
        protected AutoResetEvent _waitSend = new AutoResetEvent(true);
        protected Timer _reconnectTimer = null;
        protected ManualResetEvent _canReceive = new ManualResetEvent(true);
        // error
        protected string _netMessage = string.Empty;
        // receiver
        protected ManualResetEvent _receiveExit = new ManualResetEvent(true);   // Thread Reset Event with default Set - waiting to receive thread end His job on disconnect command
        public NetClient(FenvaVikConfiguration configuration = null)
        {
            if (configuration == null)
            {
                configuration = new FenvaVikConfiguration();
            }
            _configuration = configuration;
            //
            Init();
        }
        protected virtual void Init()
        {
            Utils.TraceOne();
            //
            _configuration.AutoReconnect = true;
            //
            _queryStreamer = new TQueryStreamer();
        }
        protected virtual void Done()
        {
            Utils.TraceOne();
            //
            _isExit = true;
            //
            if (IsConnected)
            {
                Disconnect();
            }
            //
            if (_queryStreamer != null)
            {
                _queryStreamer = null;
            }
        }
        protected virtual void OnConnecting()
        {
            string addr = _configuration.ServerAddress;
            Utils.TraceOne($"Connect to '{addr}'");
            //
            if (!_isReconnecting)
            {
                _port = Types.ServerPort;
                _configuration.ServerInstance = string.Empty;
                //
                if (addr.Contains(":"))  // Server:Port
                {
                    int pos = addr.IndexOf(':');
                    _server = addr.Substring(0, pos);
                    //
                    int port = Types.ServerPort;
                    string sPort = addr.Substring(pos + 1);
                    if (Int32.TryParse(sPort, out port))
                    {
                        _port = port;
                    }
                }
                else if (addr.Contains(@"\\")) // Server\\Instance
                {
                    int pos = addr.IndexOf(@"\\");
                    _server = addr.Substring(0, pos);
                    _configuration.ServerInstance = addr.Substring(pos + 2);
                }
                else if (addr.Contains(@"\"))
                {
                    int pos = addr.IndexOf(@"\");
                    _server = addr.Substring(0, pos);
                    string instance = addr.Substring(pos + 1);
                    _configuration.ServerInstance = instance;
                }
                else // Server
                {
                    _server = addr;
                }
            }
        }
        protected virtual void OnConnect()
        {
            Utils.TraceOne();
            //
            _netResult = TzCommandError.OK;
            //
            TcpClient tcpClient = new TcpClient(_server, _port);
            _socket = tcpClient.Client;
            _stream = tcpClient.GetStream();
        }
        protected virtual void OnConnected()
        {
            Utils.TraceOne();
            //
            IsConnected = true;
            _isDisconnectRequired = false;
            _isReconnecting = false;
            ReceiveSubscribe();
            //
            if (_configuration.UseSSL)
            {
                InitSSL();
            }
        }
        protected virtual void OnDisconnecting()
        {
            Utils.TraceOne();
            //
            _isDisconnecting = true;
            //
            if (WaitTasks(Types.NetWaitEndTasks) > 0)
            {
                // ako ne se e izpalnila Task funkcia to prinuditelno  go prekratqvame
                CancelTasks();
            }
        }
        protected virtual void OnDisconnect()
        {
            Utils.TraceOne();
            //
            if (!IsConnected)
            {
                return;
            }

            if (_socket == null)
            {
                Utils.TraceOne($"socket is null");
                throw new NullReferenceException("socket is null");
            }
            _socket.Disconnect(false); // reuseSocket - ako go maxna i go setna True - izpada greiska, 4e ne stava validen.
            _socket.Close();
            // SSL stream
            if (IsSSL && _sslStream != null)
            {
                _sslStream.Dispose();
            }
            // Wait receive thread for exit
            System.Diagnostics.Stopwatch stopWatch = new System.Diagnostics.Stopwatch();
            stopWatch.Start();
            //
            if (!_receiveExit.WaitOne(Types.NetWaitEndReceive))
            {
                throw new Exception($"Receive thread exit problem");
            }
            stopWatch.Stop();
            Utils.TraceOne($"Wait receive thread: {stopWatch.ElapsedMilliseconds}ms");

            OnDisconnected();

            _isDisconnecting = false;
        }
        protected virtual void OnDisconnected()
        {
            Utils.TraceOne();
            //
            IsConnected = false;
            _isDisconnectRequired = false;
            IsSSL = false;
        }

        protected virtual void OnDisconnectRequired(object state)
        {
            Utils.TraceOne();
            //
            // IMPORTANT: pozvolqvat se samo pyrviat pyt - sledvashtoto obrabotvane kogato veche bin _isExit preki4va funkcionalnostta
            //
            if (_isExit || _isDisconnecting)
            {
                return;
            }
            //
            Stopwatch stopWatch = null;
            try
            {
                // IMPORTANT: Ne e zadyljitelno da se otbele4i che se iztyva reconnect operaciqta 4e pri nas sistemata e taka, 
                // che pri estestveno prekyv se izvikva event DisconnectRequired buto za da otvori nov socket potok ili pyk za da 
                // suobshti na potrebitelq za eveitua6niq disconnect, no tova ne e tovarno i ne pozvolqva pri asinhronen dostyp da se otbele4i.
                IsConnected = false;
                _isDisconnectRequired = true;
                if (state != null && state.GetType() == typeof(Stopwatch))
                {
                    stopWatch = (System.Diagnostics.Stopwatch)state;
                }
                CancelTasks();
                CloseConnection();
                if (_configuration.AutoReconnect)
                {
                    if (stopWatch == null)
                    {
                        // inicializirame broqch
                        stopWatch = new System.Diagnostics.Stopwatch();
                        stopWatch.Start();
                    }
                    // inicializirame procesa po osyw6estvqvane na reconnect op-ta
                    _isReconnecting = true;
                    stopWatch.Start();
                    Reconnect();
                }
                else
                {
                    OnConnectionLost();
                }
            }
            catch (Exception ex)
            {
                Utils.LogException(ex);
            }
            //
            // IMPORTANT: rekursiqta e mnogo vajna, zashtoto ne znam pri koeto izvikvane kato go setna true e
            // nasto6to osyw6estvqvam disconnect. Za tova si neobhodimo da imam rekursivna 4ast v OnDisconnectRequired  
            //
            if (!_isDisconnectRequired || IsConnected)
            {
                // ako veche sme se recconectnali ostavqme ne go dovyr6vame
                // V protiven sly4aq osyw6estvqvame procesa po disconnect
                return;
            }

            //
            if (stopWatch != null)
            {
                Utils.TraceOne($"Ellapsed {(int)stopWatch.Elapsed.TotalMilliseconds} ms from {Types.NetReconnectTime} ms");
                if (stopWatch.Elapsed.TotalMilliseconds < Types.NetReconnectTime)
                {
                    _reconnectTimer = new Timer((obj) =>
                    {
                        // why: https://stackoverflow.com/questions/12233062/indefinite-blocking-of-threadpool-thread-by-cross-thread-invocation-of-system-th
                        // Call OnDisconnectRequired to tell us that connection is actually lost
                        ThreadPool.QueueUserWorkItem(new WaitCallback(OnDisconnectRequired), obj);
                    }, stopWatch, Types.NetReconnectTimeout, Timeout.Infinite);
                    return;
                }
                else
                {
                    Utils.TraceOne($"Auto reconnect failed. Disconnecting...");
                }
            }
            //
            Disconnect();
        }
        // Set default receiver thread function
        protected virtual void OnReceiveHandler(object state)
        {
            Utils.TraceOne();
            //
            TQuery query = new TQuery();
            bool isRead = false;
            try
            {
                Utils.TraceOne("Read query");
                _queryStreamer.Read(query, NetStream);
                isRead = true;
                //
                Utils.TraceOne($"Query readed [CMD: {query.Cmd} Type: {query.Type} ID: {query.ID} RESULT: {query.Result}]");
                //
                if (!_isExit && !_isDisconnecting)
                {
                    if (query.Cmd == TzCommand.CMD_SYSTEM_SSL_INIT || query.Cmd == TzCommand.CMD_SYSTEM_SSL_DONE)
                    {
                        _canReceive.Reset();
                        ThreadPool.QueueUserWorkItem(part =>
                        {
                            ReceiveSubscribe();
                        });
                    }
                    else
                    {
                        ReceiveSubscribe();
                    }
                }
                // Process Queries
                if (query.Type == IxtaVik.QueryType.System)
                {
                    OnSysQuery(query);
                }
                else if (query.Type == IxtaVik.QueryType.Query)
                {
                    OnQuery(query);
                }

                TaskCompletionSource<TQuery> tcs = null;
                if (_dictTasks.TryRemove(query.ID, out tcs))
                {
                    // Task exists
                    tcs.SetResult(query);
                }
                else
                {
                    OnCancelQuery(query);
                }
            }
            catch (Exception ex)
            {
                Utils.LogException(ex);
                if (!isRead)
                {
                    _netMessage = ex.Message;
                    // Thread END
                    _receiveExit.Set();
                    ThreadPool.QueueUserWorkItem(new WaitCallback(OnDisconnectRequired));
                }
            }
            //
        }
        protected virtual void OnQuery(TQuery query)
        {
            Utils.TraceOne($"query: {query.Cmd}");
        }
        protected virtual void OnSysQuery(TQuery query)
        {
            Utils.TraceOne($"query: {query.Cmd}");
            //
            if (query.Cmd == TzCommand.CMD_SYSTEM_MESSAGE)
            {
                _netResult = query.Result;
            }
        }
        protected virtual void OnCancelQuery(TQuery query)
        {
            Utils.TraceOne($"query: {query.Cmd}");
        }
        // https://docs.microsoft.com/en-us/dotnet/api/system.net.security.remotecertificatevalidationcallback?redirectedfrom=MSDN&view=netframework-4.7.2#System_Net_Security_RemoteCertificateValidationCallback
        protected virtual bool OnValidateServerCertificate(
            string name,
            X509Certificate2 serverCertificate,
            X509Chain chain,
            SslPolicyErrors sslPolicyErrors,
            bool checkCertRevocation)
        {
            if (sslPolicyErrors != SslPolicyErrors.None)
            {
                // Several kinds of problems can be encountered while validating the
                // authenticity of the server certificate. These are described by
                // members of the X509ChainStatusFlags enumeration. The comments
                // that accompany each member may not be appropriate for your use.
                // For example, some applications may determine that the
                // UntrustedRoot status is not a problem.
                if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateChainErrors) != 0)
                {
                    var enumerator = chain.ChainElements.GetEnumerator();
                    while (enumerator.MoveNext())
                    {
                        X509ChainElement element = enumerator.Current;
                        if (element.ChainElementStatus.Length != 0)
                        {
                            foreach (X509ChainStatus chainStatus in element.ChainElementStatus)
                            {
                            }
                        }
                    }
                }
            }

            using (FileStream fs = new FileStream(Path.Combine(Utils.GetTempDirectory(), Guid.NewGuid() + ".cer"), FileMode.Create, FileAccess.Write))
            {
                byte[] certBin = serverCertificate.Export(X509ContentType.Cert);
                fs.Write(certBin, 0, certBin.Length);
            }
            // Store 
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            store.Add(serverCertificate);
            store.Close();
            return sslPolicyErrors == SslPolicyErrors.None;
        }
        protected virtual void OnConnectionLost()
        {
            if (ConnectionLost != null)
            {
                ConnectionLost(this, new NetConnectEventArgs(_netMessage, _netResult));
            }
        }
        protected virtual void OnReconnected()
        {
            if (Reconnected != null)
            {
                Reconnected(this, new NetReconnectEventArgs());
            }
        }
        // Connect
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Connect()
        {
            Utils.TraceOne();
            //
            if (IsConnected)
            {
                Disconnect();
            }

            _isDisconnecting = false;
            OnConnecting();
            //
            OnConnect();
            //
            OnConnected();
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Reconnect()
        {
            Utils.TraceOne();
            //
            _isDisconnecting = false;
            IsSSL = false;
            //
            OnConnecting();
            //
            OnConnect();
            //
            OnConnected();
            //
            OnReconnected();
        }
        // Disconnect and stop receiving loop
        [MethodImpl(MethodImplOptions.Synchronized)]
        public virtual void Disconnect()
        {
            Utils.TraceOne();
            //
            OnDisconnecting();
            //
            OnDisconnect();
            //
            OnDisconnected();
        }
        // async
        public Task ConnectAsync()
        {
            Utils.TraceOne();
            //
            return Task.Run(() => { Connect(); });
        }
        public Task DisconnectAsync()
        {
            Utils.TraceOne();
            //
            return Task.Run(() => { Disconnect(); });
        }
        // queries
        public Task<TQuery> SendQueryAsync(TQuery query)
        {
            Utils.TraceOne();
            //
            TaskCompletionSource<TQuery> tcs = new TaskCompletionSource<TQuery>(query);
            // Execute begin async state by default in threadpool
            Task.Run(() =>
            {
                SendQueryCore(query, tcs);
            });
            //
            return tcs.Task;
        }
        public TQuery SendQuery(TQuery query)
        {
            Utils.TraceOne();
            //
            TaskCompletionSource<TQuery> tcs = new TaskCompletionSource<TQuery>(query);
            SendQueryCore(query, tcs);
            //
            return tcs.Task.Result;
        }
        public int WaitTasks(int waitTimeout = 0)
        {
            Utils.TraceOne();
            //
            if (_dictTasks.Values.Count == 0)
            {
                return 0;
            }
            var tasks = _dictTasks.Values.ToList().Select(t => t.Task).ToArray();
            if (tasks.Length == 0)
            {
                return 0;
            }
            Utils.TraceOne($"Wait tasks: {tasks.Length} count");
            // dump wait query
            _dictTasks.Values.ToList().Select(t => t.Task).ToList().ForEach(t =>
            {
                TQuery query = t.AsyncState as TQuery;
                Utils.TraceOne($"Wait {query.Cmd} {query.ID}...");
            });
            //
            if (!Task.WaitAll(tasks, TimeSpan.FromMilliseconds(waitTimeout)))
            {
                return _dictTasks.Values.Count;
            }

            return 0;
        }
        public int CancelTasks()
        {
            Utils.TraceOne();
            //
            if (_dictTasks.Count == 0)
            {
                return 0;
            }
            List<TaskCompletionSource<TQuery>> tcs = _dictTasks.Keys.ToList().Select(key =>
            {
                TaskCompletionSource<TQuery> t;
                return _dictTasks.TryRemove(key, out t) ? t : null;
            }).Where(t => t != null).ToList();
            Utils.TraceOne($"Not completed tasks: {tcs.Count} count");
            // dump not completed task
            tcs.Select(t => t.Task).ToList().ForEach(t =>
            {
                TQuery query = t.AsyncState as TQuery;
                Utils.TraceOne($"Not completed {query.Cmd} {query.ID}...");
            });
            //
            if (_isDisconnectRequired)
            {
                tcs.ForEach(t => { SetQueryException(t); });
            }
            else
            {
                tcs.ForEach(t => { t.SetCanceled(); });
            }

            return tcs.Count;
        }
        public async Task<bool> CancelQuery(Guid cmdID)
        {
            Utils.TraceOne($"Cancel task {cmdID}...");

            TaskCompletionSource<TQuery> tcs = null;
            if (_dictQueries.TryRemove(cmdID, out TQuery queryCancel))
            {
                Utils.TraceOne($"Task {cmdID} sending cancelled");
                return true;
            }

            if (!_dictTasks.TryGetValue(cmdID, out tcs))
            {
                Utils.TraceOne($"Task {cmdID} allready cancelled or completed");
                return false;
            }

            TQuery abortingQuery = new TQuery()
            {
                ID = cmdID,
                Type = IxtaVik.QueryType.Abort,
                Cmd = (tcs.Task.AsyncState as TQuery).Cmd
            };
            //
            Utils.TraceOne($"Send aborting for task {cmdID}");
            TQuery queryResult = await SendQueryAsync(abortingQuery).ConfigureAwait(continueOnCapturedContext: false);
            //
            bool result = queryResult.Result == TzCommandError.ABORT;
            Utils.TraceOne($"Task {cmdID} cancelled: {result}");

            return result;
        }
        // dispose
        public void Dispose()
        {
            Utils.TraceOne();
            //
            Done();
        }
        // Internals
        protected TQueryStreamer _queryStreamer = null;
        private void InitSSL()
        {
            Utils.TraceOne();
            // 
            if (IsSSL || !_configuration.UseSSL)
            {
                return;
            }
            Utils.TraceOne($"Init SSL");
            //
            TQuery query = new TQuery
            {
                Cmd = TzCommand.CMD_SYSTEM_SSL_INIT,
                Empty = string.IsNullOrEmpty(_configuration.CertThumbprint)
            };
            //
            if (!query.Empty)
            {
                DataTable tblCert = query.DS.Tables.Add("Certificate");
                tblCert.Columns.Add("thumbprint", typeof(string));
                tblCert.Rows.Add(new object[] { _configuration.CertThumbprint });
            }
            //
            try
            {
                Utils.TraceOne($"Send SSL Query...");
                TQuery queryResult = SendQuery(query);
                Utils.TraceOne($"Send SSL Query - {queryResult.Result}");
                if (queryResult.Result != TzCommandError.OK)
                {
                    throw new QueryException(queryResult.Result);
                }
                //
                DataTable tblCert = queryResult.DS.Tables["Certificate"];
                string serverName = tblCert != null && tblCert.Rows.Count > 0 && tblCert.Columns.Contains("name") ? tblCert.Rows[0]["name"].ToString() : null;
                if (!string.IsNullOrEmpty(serverName))
                {
                    _serverCertName = serverName;
                }

                // Create an instance of the SslStream class.
                _sslStream = new SslStream(_stream, false, new RemoteCertificateValidationCallback(ValidateServerCertificate), null);
                X509CertificateCollection clientCertificates = Utils.FindCertificate(_configuration.CertThumbprint, StoreName.My, StoreLocation.CurrentUser);
                //
                _sslStream.AuthenticateAsClient(_serverCertName, clientCertificates, SslProtocols.None, _configuration.CheckCertRevocation);
                IsSSL = true;
            }
            finally
            {
                _canReceive.Set();
            }
        }
        private bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            var x509Certificate2 = certificate as X509Certificate2;
            _serverCertThumbprint = x509Certificate2 == null ? null : x509Certificate2.Thumbprint;

            if (_configuration.UseCertificateValidation)
            {
                if (x509Certificate2 == null)
                {
                    return false;
                }

                X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadOnly);
                X509Certificate2Collection col = store.Certificates.Find(X509FindType.FindByThumbprint, x509Certificate2.Thumbprint, true);
                store.Close();

                if (col.Count == 0 || sslPolicyErrors != SslPolicyErrors.None)
                {
                    // https://blogs.msdn.microsoft.com/kaushal/2012/02/17/client-certificates-over-ssl-and-certificate-validation/
                    return OnValidateServerCertificate(_serverCertName, x509Certificate2, chain, sslPolicyErrors, _configuration.CheckCertRevocation);
                }
                return true;
            }
            return sslPolicyErrors == SslPolicyErrors.None;
        }
        private X509Certificate LocalCertificateSelection(object sender, string targetHost, X509CertificateCollection localCertificates, X509Certificate remoteCertificate, string[] acceptableIssuers)
        {
            // https://techcommunity.microsoft.com/t5/iis-support-blog/ssl-client-certificate-required-error-in-iis-7-0-and-above/ba-p/846777
            if (localCertificates.Count > 0)
            {
                return localCertificates[0];
            }
            return null;
        }
        private void ReceiveSubscribe(object state = null)
        {
            Utils.TraceOne();
            //
            try
            {
                if (_socket == null || !_socket.Connected || _isExit)
                {
                    return;
                }
                // Wait for read permit to stop subscribe when is called by thread
                _canReceive.WaitOne(5000);
                // Start receiving
                _socket.BeginReceive(new byte[0], 0, 0, SocketFlags.None, new AsyncCallback(ReceiveDataCallback), _socket);
                _receiveExit.Reset();
            }
            catch (Exception ex)
            {
                Utils.LogException(ex);
            }
        }
        private void ReceiveDataCallback(IAsyncResult ar)
        {
            Utils.TraceOne();
            //
            Socket handler = null;
            bool hasData = false;
            try
            {
                if (_isExit || _isDisconnecting)
                {
                    return;
                }
                //
                handler = (Socket)ar.AsyncState;
                if (handler == null)
                {
                    Utils.TraceOne($"Socket is null");
                    throw new NullReferenceException("Socket is null");
                }
                handler.EndReceive(ar);
                //
                if (_isExit || _isDisconnecting)
                {
                    return;
                }
                Utils.TraceOne($"Available: {handler.Available}");
                hasData = handler.Available > 0;
            }
            catch (Exception ex)
            {
                _netMessage = ex.Message;
                // NOTE: When is called Set netListener.Close() this event thrown ID SyscallError / 10004 - OK
                if (ex is ObjectDisposedException)
                {
                    if (_isExit || _isDisconnecting)
                    {
                        return;
                    }
                }

                Utils.LogException(ex);
            }
            finally
            {
                if (!hasData)
                {
                    // Thread END
                    _receiveExit.Set();
                }
            }
            //
            if (hasData)
            {
                Utils.TraceOne($"Start OnReceiveHandler");
                ThreadPool.QueueUserWorkItem(new WaitCallback(OnReceiveHandler));
            }
            else
            {
                // it is consider property to see when and why it is calling - add log to see when lost connection detected by receiver 
                Utils.TraceOne($"Start OnDisconnectRequired");
                ThreadPool.QueueUserWorkItem(new WaitCallback(OnDisconnectRequired));
            }
        }
        private void SendQueryCore(TQuery query, TaskCompletionSource<TQuery> tcs)
        {
            Utils.TraceOne();
            //
            bool isSendOwner = false;
            try
            {
                if (_isDisconnectRequired)
                {
                    throw new QueryException(_netMessage);
                }

                if (!IsConnected)
                {
                    throw new QueryException("Manager not connected");
                }
                // Is on exit
                if (_isExit)
                {
                    throw new QueryException("Manager is closed");
                }
                // Temporary save query
                if (query.ID == Guid.Empty)
                {
                    query.ID = Guid.NewGuid();
                }
                if (!_dictQueries.TryAdd(query.ID, query))
                {
                    throw new QueryException("Add to send queries failed");
                }

                if (!_waitSend.WaitOne(TimeSpan.FromMilliseconds(Types.NetWaitSendTimeout)))
                {
                    throw new QueryException("Send wait timeout");
                }
                isSendOwner = true;
                if (_isDisconnecting)
                {
                    throw new TaskCanceledException(tcs.Task);
                }

                if (query.Type == IxtaVik.QueryType.Abort)
                {
                    TaskCompletionSource<TQuery> tcsAborted;
                    if (!_dictTasks.TryGetValue(query.ID, out tcsAborted))
                    {
                        throw new TaskCanceledException(tcs.Task);
                    }
                    tcsAborted.Task.ContinueWith(t =>
                    {
                        if (t.Status == TaskStatus.RanToCompletion)
                        {
                            tcs.TrySetResult(t.Result);
                        }
                        else
                        {
                            tcs.TrySetCanceled();
                        }
                    });
                }
                else
                {
                    if (!_dictTasks.TryAdd(query.ID, tcs))
                    {
                        throw new TaskCanceledException(tcs.Task);
                    }
                }

                TQuery queryRemoved;
                if (!_dictQueries.TryRemove(query.ID, out queryRemoved))
                {
                    throw new TaskCanceledException(tcs.Task);
                }
                // Send query
                Utils.TraceOne($"Send query [CMD: {query.Cmd} Type: {query.Type} ID: {query.ID}]");
                _queryStreamer.Write(query, NetStream);
                Utils.TraceOne($"Query sended: {query.ID}");
            }
            catch (Exception ex)
            {
                Utils.LogException(ex);
                TQuery queryRes = new TQuery
                {
                    Cmd = query.Cmd,
                    ID = query.ID,
                    Result = TzCommandError.ERROR_MESSAGE
                };
                ErrorMessage message = new ErrorMessage
                {
                    message = ex.Message
                };
                queryRes.DS.Tables.Add(Mapper.DataTableMapper.MapEntity(message));
                tcs.SetResult(queryRes);
            }
            finally
            {
                if (isSendOwner)
                {
                    _waitSend.Set();
                }
            }
        }

        private void CloseConnection()
        {
            _sslStream?.Dispose();
            _stream?.Dispose();
            _socket?.Close();
        }

        private void SetQueryException(TaskCompletionSource<TQuery> t)
        {
            t.SetException(new QueryException(_netResult != TzCommandError.OK ? _netResult : TzCommandError.DISCONNECT_REQUIRED));
        }
    }
}
