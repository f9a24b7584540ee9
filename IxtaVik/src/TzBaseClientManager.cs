using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace IxtaVik
{
	/// <summary>
	/// The client side of the protocol: connects to the server (TCP, TLS when UseSSL), logs in,
	/// sends queries and waits for their answers (ProcessQuery) or gets them in a callback
	/// (SendQueryAsync); answers are matched to their queries by ID. Queries the server sends on
	/// its own go to OnSystemQuery and the events.
	/// </summary>
	public class TzBaseClientManager : IQueryManager, IDisposable
	{
		private sealed class PendingQuery
		{
			public readonly ManualResetEvent Done = new ManualResetEvent(false);
			public TzQuery Reply;
			public object Owner;
			public ISynchronizeInvoke Context;
			public Action<TzQuery> Callback;
			public bool WithInvoke;
			/// <summary>The sent query's Sender, which its answer carries (the callbacks read their query data there).</summary>
			public object Sender;
		}

		private readonly ConcurrentDictionary<Guid, PendingQuery> pending = new ConcurrentDictionary<Guid, PendingQuery>();
		private readonly object sendSync = new object();
		private readonly List<Control> allowedControls = new List<Control>();
		private TcpClient tcpClient;
		private Stream netStream;
		private Thread receiveThread;
		private Guid processingID;
		private readonly ManualResetEvent sslDone = new ManualResetEvent(true);

		protected TzClientManagerSettings clientSettings;
		protected SynchronizationContext synchronizationContext;
		/// <summary>The application name the server sees.</summary>
		protected string appID = TzTypesSettings.PelvaTorAppID;
		protected bool isAPILogin;
		protected bool withMessages = true;
		protected bool useReconnecting;
		protected bool isDisposed;
		protected volatile bool isConnecting;
		/// <summary>The message of the last failed login.</summary>
		protected string loginMsg;
		/// <summary>The received messages (created by Init, released by Done).</summary>
		protected TzFormMessages formMessages;

		public event QueryEventHandler QueryProcessed;
		public event QueryEventHandler SystemQueryProcessed;

		public bool UseMessageFiltering { get; set; }
		public bool UseAppDoEvents { get; set; }
		public bool AllowNonCompatibleLogin { get; set; }
		public bool UseDefaults { get; set; }
		public bool IsConnected { get { return tcpClient != null && tcpClient.Connected; } }
		public bool IsConnecting { get { return isConnecting; } }
		public bool IsLogined { get; protected set; }
		public bool IsProcessing { get { return processingID != Guid.Empty; } }
		public Version ServerVersion { get; protected set; }
		public string ClientName { get; protected set; }
		public string LoginMsg { get { return loginMsg; } }
		public string BackupPath { get; set; }
		/// <summary>The form dialogs are shown over: the one set by the program, else the active one.</summary>
		public Form ActiveForm { get { return activeForm ?? Form.ActiveForm; } set { activeForm = value; } }
		private Form activeForm;
		/// <summary>The settings of the program (server address, login).</summary>
		public TzClientManagerSettings Settings { get { return clientSettings; } }
		/// <summary>The icon of the button that aborts the running query.</summary>
		public System.Drawing.Icon StopIcon { get { return System.Drawing.SystemIcons.Hand; } }
		/// <summary>The connection runs over TLS.</summary>
		public bool IsSSL { get { return netStream is SslStream; } }
		/// <summary>The thumbprint of the certificate the server showed (TLS only).</summary>
		public string ServerCertThumbprint
		{
			get
			{
				SslStream ssl = netStream as SslStream;
				return ssl == null || ssl.RemoteCertificate == null ? null : new X509Certificate2(ssl.RemoteCertificate).Thumbprint;
			}
		}
		/// <summary>The IP address of the connected server.</summary>
		public string ServerIP { get { System.Net.IPEndPoint ep = RemoteEndPoint; return ep == null ? TzTypesSettings.ServerIP : ep.Address.ToString(); } }
		/// <summary>The address ("ip:port") of the connected server, else the address of the settings.</summary>
		public string ServerAddress2 { get { System.Net.IPEndPoint ep = RemoteEndPoint; return ep == null ? ServerAddress : ep.ToString(); } }
		private System.Net.IPEndPoint RemoteEndPoint
		{
			get
			{
				TcpClient client = tcpClient;
				return client == null || !client.Connected ? null : client.Client.RemoteEndPoint as System.Net.IPEndPoint;
			}
		}
		/// <summary>The login dialog while it is open.</summary>
		public TzFormLogin LoginForm { get; private set; }

		public string ServerAddress { get { return clientSettings.ServerAddress; } set { clientSettings.ServerAddress = value; } }
		public string LoginName { get { return clientSettings.LoginName; } set { clientSettings.LoginName = value; } }
		public string PassKey { get { return clientSettings.PassKey; } set { clientSettings.PassKey = value; } }
		public string CertThumbprint { get { return clientSettings.CertThumbprint; } set { clientSettings.CertThumbprint = value; } }
		public bool UseSSL { get { return clientSettings.UseSSL; } set { clientSettings.UseSSL = value; } }
		public bool IsSysLogin { get { return clientSettings.IsSysLogin; } set { clientSettings.IsSysLogin = value; } }

		/// <summary>The instance part of "server\instance" (empty without one).</summary>
		public string ServerInstance
		{
			get
			{
				string address = ServerAddress ?? string.Empty;
				int pos = address.IndexOf('\\');
				return pos < 0 ? string.Empty : address.Substring(pos + 1).TrimStart('\\');
			}
		}

		/// <summary>A program runs its message loop with its client manager (Application.Run(manager)).</summary>
		public static implicit operator ApplicationContext(TzBaseClientManager manager)
		{
			return manager.applicationContext ?? (manager.applicationContext = new ApplicationContext());
		}
		private ApplicationContext applicationContext;

		public TzBaseClientManager()
		{
			synchronizationContext = SynchronizationContext.Current;
			Init();
		}

		protected virtual void Init()
		{
			clientSettings = OnCreateSettings();
			formMessages = new TzFormMessages();
		}

		/// <summary>The program's settings (loaded from its settings file).</summary>
		protected virtual TzClientManagerSettings OnCreateSettings()
		{
			return null;
		}

		protected virtual bool Done()
		{
			if (IsConnected && IsLogined)
				Logout();
			Disconnect(false);
			if (formMessages != null)
			{
				formMessages.Dispose();
				formMessages = null;
			}
			return true;
		}

		public void Dispose()
		{
			if (isDisposed)
				return;
			isDisposed = true;
			Done();
		}

		public virtual void OnLogMessage(string source, string message)
		{
			TzTypesSettings.LogMessage(source, message);
		}

		public virtual void OnLogException(string source, Exception ex)
		{
			TzTypesSettings.LogException(source, ex);
		}

		/// <summary>Asks the user to update the program; false when it is not updated.</summary>
		public virtual bool Update(string message)
		{
			return false;
		}

		/// <summary>Adds a message to the messages (on the thread that made the manager).</summary>
		public void AddMessage(string message, bool show, TzCommandError result)
		{
			SynchronizationContext context = synchronizationContext;
			if (context != null && SynchronizationContext.Current != context)
				context.Post(state => AddMessage(message, show, result), null);
			else if (formMessages != null)
				formMessages.AddMessage(message, show, result);
		}

		public void ShowMessages()
		{
			if (formMessages != null)
				formMessages.ShowMessages();
		}

		public string GetErrorMessage(TzCommandError error)
		{
			return TzLocalization.GetEnumText(error);
		}

		#region Connection
		/// <summary>
		/// Connects to ServerAddress ("server", "server:port", or "server\instance" on the default port).
		/// </summary>
		public bool Connect()
		{
			if (IsConnected)
				return true;
			isConnecting = true;
			try
			{
				string address = ServerAddress ?? TzTypesSettings.ServerIP;
				int pos = address.IndexOf('\\');
				if (pos >= 0)
					address = address.Substring(0, pos);
				int port = TzTypesSettings.ServerPort;
				pos = address.IndexOf(':');
				if (pos >= 0)
				{
					port = int.Parse(address.Substring(pos + 1));
					address = address.Substring(0, pos);
				}
				tcpClient = new TcpClient(address, port);
				netStream = tcpClient.GetStream();
				receiveThread = new Thread(ReceiveLoop) { IsBackground = true, Name = "TzBaseClientManager.Receive" };
				receiveThread.Start();
				if (UseSSL)
					InitSSL(address);
				return true;
			}
			catch (Exception ex)
			{
				loginMsg = ex.Message;
				OnLogException("TzBaseClientManager.Connect", ex);
				Disconnect(false);
				return false;
			}
			finally
			{
				isConnecting = false;
			}
		}

		/// <summary>
		/// Asks the server to switch to TLS, then authenticates it; the receive loop waits meanwhile.
		/// </summary>
		private void InitSSL(string address)
		{
			try
			{
				using (TzQuery query = new TzQuery(TzCommand.ssl_initCommand) { Empty = true })
				using (TzQuery reply = ProcessQuery(query, false))
				{
					if (reply.Result != TzCommandError.OK)
						throw new AuthenticationException(GetErrorMessage(reply.Result));
					SslStream ssl = new SslStream(tcpClient.GetStream(), false);
					ssl.AuthenticateAsClient(address, TelneZa.Utils.FindCertificate(CertThumbprint, StoreName.My, StoreLocation.CurrentUser), SslProtocols.None, false);
					netStream = ssl;
				}
			}
			finally
			{
				sslDone.Set();
			}
		}

		public void Disconnect(bool raiseEvent)
		{
			TcpClient client = tcpClient;
			tcpClient = null;
			IsLogined = false;
			if (client != null)
				client.Close();
			foreach (PendingQuery item in pending.Values)
				item.Done.Set();
			if (raiseEvent)
				OnDisconnectRequired();
		}

		private void ReceiveLoop()
		{
			TcpClient client = tcpClient;
			while (client != null && client == tcpClient)
			{
				try
				{
					TzQuery query = new TzQuery();
					if (!query.Read(netStream))
						break;
					// The TLS handshake follows the answer to ssl_initCommand: no reading until it is done.
					bool ssl = query.Cmd == TzCommand.ssl_initCommand;
					if (ssl)
						sslDone.Reset();
					OnQueryReceived(query);
					if (ssl)
						sslDone.WaitOne();
				}
				catch (Exception ex)
				{
					OnLogException("TzBaseClientManager.ReceiveLoop", ex);
					break;
				}
			}
			if (client != null && client == tcpClient)
				Disconnect(true);
		}

		private void OnQueryReceived(TzQuery query)
		{
			ReadData(query);
			PendingQuery item;
			if (query.QueryType != TzQueryType.Snd && pending.TryRemove(query.ID, out item))
			{
				item.Reply = query;
				query.Sender = item.Sender;
				if (item.Callback != null)
				{
					SynchronizationContext context = synchronizationContext;
					if (item.WithInvoke && item.Context != null && item.Context.InvokeRequired)
						item.Context.BeginInvoke(item.Callback, new object[] { query });
					else if (item.WithInvoke && item.Context == null && context != null && SynchronizationContext.Current != context)
						context.Post(state => item.Callback(query), null);
					else
						item.Callback(query);
				}
				item.Done.Set();
				return;
			}
			if (query.Cmd == TzCommand.SYSSendAlive)
			{
				query.Dispose();
				return;
			}
			OnSystemQuery(query);
		}
		#endregion

		#region Queries
		private PendingQuery Send(TzQuery query, PendingQuery item)
		{
			if (!IsConnected)
				throw new IOException(GetErrorMessage(TzCommandError.DISCONNECT_REQUIRED));
			item.Sender = query.Sender;
			pending[query.ID] = item;
			SendData(query);
			lock (sendSync)
			{
				if (!query.Send(netStream))
				{
					pending.TryRemove(query.ID, out item);
					throw query.exception;
				}
			}
			return item;
		}

		public TzQuery ProcessQuery(TzQuery query)
		{
			return ProcessQuery(query, true);
		}

		/// <summary>
		/// Sends a query and waits for the answer; withErrorProcessing hands a failed answer to
		/// OnErrorProcessed. A lost connection gives an answer with DISCONNECT_REQUIRED.
		/// </summary>
		public TzQuery ProcessQuery(TzQuery query, bool withErrorProcessing)
		{
			TzQuery reply;
			processingID = query.ID;
			MessageFilter filter = UseMessageFiltering ? new MessageFilter(this) : null;
			if (filter != null)
				Application.AddMessageFilter(filter);
			try
			{
				PendingQuery item = Send(query, new PendingQuery());
				while (!item.Done.WaitOne(UseAppDoEvents ? 50 : 1000))
				{
					// Mono's Application.MessageLoop turns false once a modal box (a nested loop) closes
					// while the thread's loop still runs; its synchronization context stays.
					if (UseAppDoEvents && (Application.MessageLoop || SynchronizationContext.Current is WindowsFormsSynchronizationContext))
						Application.DoEvents();
					if (!IsConnected)
						break;
				}
				reply = item.Reply;
			}
			catch (Exception ex)
			{
				OnLogException("TzBaseClientManager.ProcessQuery", ex);
				reply = null;
			}
			finally
			{
				processingID = Guid.Empty;
				if (filter != null)
					Application.RemoveMessageFilter(filter);
			}
			if (reply == null)
			{
				reply = new TzQuery(query.Cmd) { ID = query.ID, Result = TzCommandError.DISCONNECT_REQUIRED, Empty = true };
			}
			GenerateEvents(reply);
			if (withErrorProcessing && reply.Result != TzCommandError.OK)
				OnErrorProcessed(reply);
			return reply;
		}

		TzQuery IQueryManager.ProcessQuery(TzQuery readQuery, bool withEvents, NullEventHandler handler)
		{
			return ProcessQuery(readQuery, withEvents);
		}

		TzCommandError IQueryManager.Query(TzQuery sendQuery)
		{
			using (TzQuery reply = ProcessQuery(sendQuery, false))
				return reply.Result;
		}

		/// <summary>
		/// Sends a query and returns at once; callback gets the answer (when withInvoke: on context's
		/// thread, without a context on the thread that made the manager, as its messages). The callbacks of an owner (the context) can be dropped with UnregisterCallbacks.
		/// </summary>
		public void SendQueryAsync(ISynchronizeInvoke context, TzQuery query, Action<TzQuery> callback, bool unregister = false, bool withDelay = false, bool withInvoke = true)
		{
			PendingQuery item = new PendingQuery { Owner = context, Context = context, Callback = callback, WithInvoke = withInvoke };
			try
			{
				Send(query, item);
			}
			catch (Exception ex)
			{
				OnLogException("TzBaseClientManager.SendQueryAsync", ex);
				if (callback != null)
					callback(new TzQuery(query.Cmd) { ID = query.ID, Result = TzCommandError.DISCONNECT_REQUIRED, Empty = true });
			}
		}

		/// <summary>The answer of a query sent with SendQueryAsync, as a task.</summary>
		public Task<TzQuery> SendQueryAsyncTask(TzQuery query)
		{
			TaskCompletionSource<TzQuery> done = new TaskCompletionSource<TzQuery>();
			SendQueryAsync(null, query, done.SetResult, false, false, false);
			return done.Task;
		}

		/// <summary>Connects from now on to the server of the instance.</summary>
		public void UseInstanceSettings(ObbenixInstance instance)
		{
			ServerAddress = TzTypesSettings.GetServerAddress(instance);
			UseSSL = instance.OnlySSL;
		}

		/// <summary>
		/// Drops the pending callbacks of an owner (all of them, or the one of a query).
		/// </summary>
		public void UnregisterCallbacks(object owner, TzQuery query)
		{
			foreach (KeyValuePair<Guid, PendingQuery> item in pending.ToArray())
				if (item.Value.Owner == owner && item.Value.Callback != null && (query == null || query.ID == item.Key))
					item.Value.Callback = null;
		}

		/// <summary>
		/// Asks the server to abort the query being processed.
		/// </summary>
		public void Abort(IWin32Window owner, bool wait)
		{
			Guid id = processingID;
			if (id == Guid.Empty || !IsConnected)
				return;
			using (TzQuery query = new TzQuery(TzCommand.NONE) { ID = id, QueryType = TzQueryType.Break, Empty = true })
			{
				lock (sendSync)
					query.Send(netStream);
			}
		}

		protected void GenerateEvents(TzQuery query)
		{
			// The server's own notices (its messages, a command's progress) are system queries.
			QueryEventHandler handler = query.QueryType == TzQueryType.SysQuery || query.QueryType == TzQueryType.Snd || query.QueryType == TzQueryType.Notice ? SystemQueryProcessed : QueryProcessed;
			if (handler != null)
				handler(query);
		}
		#endregion

		#region Login
		/// <summary>
		/// Connects and logs in with the settings' login; unless silent the login dialog asks for
		/// the server and login first. False (with the message in LoginMsg) when it fails or is cancelled.
		/// </summary>
		public bool Login(IWin32Window owner, bool silent)
		{
			loginMsg = null;
			if (!silent)
			{
				using (LoginForm = new TzFormLogin(ServerAddress, LoginName))
				{
					DialogResult result = LoginForm.ShowDialog(owner);
					if (result == DialogResult.OK)
					{
						ServerAddress = LoginForm.ServerAddress;
						LoginName = LoginForm.LoginName;
						clientSettings.Password = LoginForm.Password;
					}
					LoginForm = null;
					if (result != DialogResult.OK)
						return false;
				}
			}
			if (!Connect())
				return false;
			TzDataRow login = new TzDataRow(TzTable.GlobalLogin);
			login[TzGlobalLoginFilter.UserName].Value = LoginName;
			login[TzGlobalLoginFilter.Password].Value = clientSettings.Password;
			login[TzGlobalLoginFilter.PassKey].Value = PassKey;
			// The pass key is made for this computer's installation code (the system password's change sends it so).
			login[TzGlobalLoginFilter.InstallationCode].Value = TzLicenseManager.LicenseInstance.NativeInstallCode;
			login[TzGlobalLoginFilter.InstanceName].Value = ServerInstance;
			login[TzGlobalLoginFilter.IsSysLogin].Value = IsSysLogin;
			login[TzGlobalLoginFilter.IsAPILogin].Value = isAPILogin;
			login[TzGlobalLoginFilter.IsAutoClient].Value = UseDefaults;
			login[TzGlobalLoginFilter.LocLanguage].Value = TzTypesSettings.LocLanguage;
			login[TzGlobalLoginFilter.ClientVersion].Value = TzUtils.GetFileVersion();
			login[TzGlobalLoginFilter.AppID].Value = appID;
			login[TzGlobalLoginFilter.AppName].Value = clientSettings.LoginApp ?? appID;
			login[TzGlobalLoginFilter.AppVersion].Value = TzUtils.GetFileVersion();
			login[TzGlobalLoginFilter.Version].Value = TzUtils.GetFileVersion();
			login[TzGlobalLoginFilter.LoginVersion].Value = TzTypesSettings.LoginVersion.ToString();
			using (TzQuery query = new TzQuery(TzCommand.LoginCommand))
			{
				query.DS.Tables.Add(login.ExportToDataTable());
				TzQuery reply = ProcessQuery(query, false);
				if (reply.Result != TzCommandError.OK)
				{
					loginMsg = reply.GetMessage();
					if (!silent && withMessages)
						reply.ShowMessage(owner);
					reply.Dispose();
					Disconnect(false);
					return false;
				}
				IsLogined = true;
				OnLogined(reply);
				// A server of another version (the login's compatibleResult): a program that allows
				// no such login offers its update (Update) and is refused when it is not updated.
				System.Data.DataTable info = reply.DS.Tables["Info"];
				bool otherVersion = info != null && info.Columns.Contains("compatibleResult") && info.Rows.Count > 0 && Convert.ToInt32(info.Rows[0]["compatibleResult"]) != 0;
				reply.Dispose();
				if (otherVersion && !AllowNonCompatibleLogin)
				{
					string message = TzLocalization.CreateText(275913, "The server's version {0} is not this program's version {1}.", ServerVersion, TzUtils.GetFileVersion());
					if (!Update(message))
					{
						loginMsg = message;
						Logout();
						Disconnect(false);
						return false;
					}
				}
				return true;
			}
		}

		public TzCommandError Logout()
		{
			using (TzQuery query = new TzQuery(TzCommand.LogoutCommand) { Empty = true })
			using (TzQuery reply = ProcessQuery(query, false))
			{
				IsLogined = false;
				return reply.Result;
			}
		}
		#endregion

		#region Overridables
		protected virtual void OnLogined(TzQuery query)
		{
			System.Data.DataTable info = query.DS.Tables["Info"];
			Version version;
			if (info != null && info.Columns.Contains("productVersion") && info.Rows.Count > 0 && Version.TryParse(Convert.ToString(info.Rows[0]["productVersion"]), out version))
				ServerVersion = version;
		}

		protected virtual void OnRelogined(TzQuery query)
		{
			OnLogined(query);
		}

		protected virtual void OnDisconnectRequired()
		{
		}

		/// <summary>A query the server sent on its own (messages, state changes); its message goes to the messages.</summary>
		protected virtual void OnSystemQuery(TzQuery query)
		{
			if (query.Cmd == TzCommand.LoginMessage || query.Cmd == TzCommand.CMD_SYSTEM_MESSAGE)
				AddMessage(query.GetMessage(), withMessages, query.Result);
			GenerateEvents(query);
		}

		protected virtual void OnErrorProcessed(TzQuery query)
		{
		}

		/// <summary>Called for every query read from the server.</summary>
		protected virtual void ReadData(TzQuery readQuery)
		{
		}

		/// <summary>Called for every query before it is sent.</summary>
		protected virtual void SendData(TzQuery sendQuery)
		{
		}
		#endregion

		#region Message filtering
		/// <summary>Lets a control take input while a query is processed (with UseMessageFiltering).</summary>
		public void AllowHandle(Control control)
		{
			lock (allowedControls)
				if (!allowedControls.Contains(control))
					allowedControls.Add(control);
		}

		public void DeniedHandle(Control control)
		{
			lock (allowedControls)
				allowedControls.Remove(control);
		}

		/// <summary>
		/// Drops mouse and keyboard input to other windows while a query is processed.
		/// </summary>
		private sealed class MessageFilter : IMessageFilter
		{
			private readonly TzBaseClientManager manager;

			public MessageFilter(TzBaseClientManager manager)
			{
				this.manager = manager;
			}

			public bool PreFilterMessage(ref Message m)
			{
				bool input = (m.Msg >= 0x0100 && m.Msg <= 0x0109) || (m.Msg >= 0x0200 && m.Msg <= 0x020E);
				if (!input)
					return false;
				Control target = Control.FromChildHandle(m.HWnd);
				lock (manager.allowedControls)
					return !manager.allowedControls.Any(c => target != null && (c == target || c.Contains(target)));
			}
		}
		#endregion
	}
}
