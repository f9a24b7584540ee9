using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using IxtaVik;

namespace JalraRex
{
	/// <summary>
	/// The application server: a window that is never shown (the program's message loop runs on
	/// it) holding the TCP listener of the current instance (TzServerSettings.Current: address and
	/// port). Each accepted connection becomes a session. It also writes the server's log.
	/// </summary>
	public sealed partial class TzServer : Form
	{
		/// <summary>The login of the diagnosis access, left out of the user lists.</summary>
		public const string DiagnosisLogin = "DIAGNOSIS";

		private static readonly object syncSettings = new object();
		private static readonly object syncLog = new object();
		private static TzServerSettings settings;

		private readonly object syncStart = new object();
		private TcpListener listener;
		private Process restProcess;
		/// <summary>Held while this server lives: a second server finds it (TzUtils.ExistMutex).</summary>
		private Mutex serverMutex;

		/// <summary>The REST server's program (IxvaLia), started beside the server.</summary>
		private const string RestFileName = "IxvaLia.exe";
		private const string ScriptResourcePrefix = "JalraRex.Resources.SQLScripts.";

		/// <summary>-nostart: the listener is not started with the program.</summary>
		public bool noStart;

		/// <summary>-autoClose: the program ends once its last session is closed.</summary>
		public bool AutoClose { get; set; }

		/// <summary>The server's settings, loaded with their first use.</summary>
		public static TzServerSettings Settings
		{
			get
			{
				lock (syncSettings)
				{
					if (settings == null)
						settings = TzSettings.LoadSettings<TzServerSettings>();
					return settings;
				}
			}
		}

		/// <summary>The server of this process, or null.</summary>
		public static TzServer Instance { get; private set; }

		/// <summary>The server serves its users; the listener stays open while it is stopped (system logins).</summary>
		public bool IsRunning { get; private set; }

		/// <summary>The listener is being started.</summary>
		public bool IsInitServer { get; private set; }

		/// <summary>The address the listener is bound to.</summary>
		public IPAddress ListenAddress { get; private set; } = IPAddress.Loopback;

		public TzServer() : this(true)
		{
		}

		/// <param name="isServer">false: only to set up (install); it does not become the process's server.</param>
		public TzServer(bool isServer)
		{
			ShowInTaskbar = false;
			FormBorderStyle = FormBorderStyle.None;
			Text = TzUtility.ServerServiceName;
			if (isServer)
			{
				Instance = this;
				serverMutex = new Mutex(false, TzTypesSettings.ServerMutexName);
				TzTypesSettings.OnLogMessage = LogMessage;
				TzTypesSettings.OnLogException = LogException;
			}
		}

		/// <summary>The window stays hidden while the message loop runs on it.</summary>
		protected override void SetVisibleCore(bool value)
		{
			if (!IsHandleCreated)
				CreateHandle();
			base.SetVisibleCore(false);
		}

		/// <summary>
		/// Writes the settings of the current instance (the install step), with a system password
		/// hash when it has none.
		/// </summary>
		public void SetSettings()
		{
			ObbenixInstance instance = Settings.Current;
			if (string.IsNullOrEmpty(instance.SysPassHash))
				instance.GeneratePassHash(null);
			Settings.SaveInstance(instance);
		}

		/// <summary>
		/// The program's start (FenvaVik, its service): the master database goes on the first SQL
		/// Server of the instance's settings, with its login, when they name one; then the server
		/// starts unless -nostart. A failure is logged, not thrown.
		/// </summary>
		public void SafeStart()
		{
			ObbenixSQLServer sqlServer = Settings.Current.DBSettings.Servers.FirstOrDefault();
			if (sqlServer != null)
			{
				TzTypesSettings.SqlInstance = sqlServer.Name;
				TzTypesSettings.useSSPI = sqlServer.SSPI;
				TzTypesSettings.saUser = sqlServer.Login ?? string.Empty;
				TzTypesSettings.saPassword = sqlServer.Password ?? string.Empty;
			}
			if (noStart)
				return;
			try
			{
				Start();
			}
			catch (Exception ex)
			{
				LogException("TzServer.SafeStart", ex, true);
			}
		}

		/// <summary>
		/// Listens on the address and port of the current instance (on all addresses when it
		/// allows remote connections).
		/// </summary>
		public void Start()
		{
			lock (syncStart)
			{
				if (IsRunning)
					return;
				IsInitServer = true;
				try
				{
					ObbenixInstance instance = Settings.Current;
					if (listener == null)
						Listen(instance);
					IsRunning = true;
					if (instance.HostRestApi)
						StartRestAPI();
					OnStarted();
					SendStateToSysSessions(TzCommand.ServerStart);
				}
				finally
				{
					IsInitServer = false;
				}
			}
		}

		private void Listen(ObbenixInstance instance)
		{
			IPAddress address;
			if (instance.AllowRemoteConnections)
				address = IPAddress.Any;
			else if (!IPAddress.TryParse(instance.ServerIP, out address))
				address = IPAddress.Loopback;
			TcpListener tcpListener = new TcpListener(address, instance.ServerPort);
			tcpListener.Start();
			ListenAddress = address;
			listener = tcpListener;
			LogMessage("TzServer.Start", string.Format("Instance '{0}' listening on {1}", instance.NameIs(string.Empty) ? "default" : instance.Name, tcpListener.LocalEndpoint));
			tcpListener.BeginAcceptTcpClient(AcceptCallback, tcpListener);
		}

		/// <summary>Closes the sessions of the users (not those of the system login).</summary>
		public void Stop()
		{
			lock (syncStart)
			{
				if (!IsRunning)
					return;
				IsRunning = false;
				CloseSessions(false);
				OnStopped();
				SendStateToSysSessions(TzCommand.ServerStop);
				StopRestAPI();
				LogMessage("TzServer.Stop", "Stopped");
			}
		}

		public void Restart()
		{
			Stop();
			Start();
		}

		private void AcceptCallback(IAsyncResult ar)
		{
			TcpListener tcpListener = (TcpListener)ar.AsyncState;
			TcpClient tcpClient = null;
			try
			{
				tcpClient = tcpListener.EndAcceptTcpClient(ar);
			}
			catch (ObjectDisposedException)
			{
				return;
			}
			catch (Exception ex)
			{
				if (listener == tcpListener)
					LogException("TzServer.AcceptCallback", ex, false);
			}
			if (listener == tcpListener)
			{
				try
				{
					tcpListener.BeginAcceptTcpClient(AcceptCallback, tcpListener);
				}
				catch (Exception ex)
				{
					LogException("TzServer.AcceptCallback", ex, true);
				}
			}
			if (tcpClient == null)
				return;
			LogMessage("TzServer.Accept", string.Format("Accepted {0}", tcpClient.Client.RemoteEndPoint));
			bool started = false;
			try
			{
				StartSession(tcpClient, ref started);
			}
			catch (Exception ex)
			{
				LogException("TzServer.StartSession", ex, true);
			}
			if (!started)
				tcpClient.Close();
		}

		/// <summary>Hands the connection to a new session (set started when one took it).</summary>
		partial void StartSession(TcpClient tcpClient, ref bool started);

		partial void CloseSessions(bool withSysLogin);

		/// <summary>The listener runs: the server's own jobs (automation) start.</summary>
		partial void OnStarted();

		partial void OnStopped();

		/// <summary>A message to every session.</summary>
		public void SendMessageAll(string message)
		{
			SendMessageToSessions(message);
		}

		partial void SendMessageToSessions(string message);

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				Stop();
				if (listener != null)
					listener.Stop();
				listener = null;
				CloseSessions(true);
				if (Instance == this)
					Instance = null;
				if (serverMutex != null)
				{
					serverMutex.Dispose();
					serverMutex = null;
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>The database scripts (JalraRex.Resources.SQLScripts.VERSION.sql) newer than dbVersion, oldest first.</summary>
		public static List<TzScriptFile> GetScriptFiles(TzVersion dbVersion)
		{
			List<TzScriptFile> scripts = Assembly.GetExecutingAssembly().GetManifestResourceNames()
				.Where(name => name.StartsWith(ScriptResourcePrefix) && name.EndsWith(".sql", StringComparison.OrdinalIgnoreCase))
				.Select(name => new TzScriptFile(name))
				.Where(script => dbVersion == null || script.Version.CompareTo(dbVersion) > 0)
				.ToList();
			scripts.Sort(new TzScriptComparer<TzScriptFile>());
			return scripts;
		}

		#region REST API
		public bool IsRestStarted
		{
			get
			{
				Process process = restProcess;
				return process != null && !process.HasExited;
			}
		}

		/// <summary>
		/// Starts the REST server (IxvaLia) for the current instance: its address and port, this
		/// server's address and port; it ends with this process (PID).
		/// </summary>
		public void StartRestAPI()
		{
			if (IsRestStarted)
				return;
			ObbenixInstance instance = Settings.Current;
			string arguments = string.Format("INSTANCE={0} ADDRESS={1} PORT={2} SERVERIP={3} SERVERPORT={4} PID={5}",
				instance.Name, instance.RestAddress, instance.RestApiPort, instance.ServerIP, instance.ServerPort, Process.GetCurrentProcess().Id);
			arguments += string.IsNullOrEmpty(instance.RestCertThumbprint) ? " HTTP" : " CERTTHUMBPRINT=" + instance.RestCertThumbprint;
			if (instance.HostWebApp)
				arguments += " HOSTWEBAPP";
			try
			{
				ProcessStartInfo info = new ProcessStartInfo(Path.Combine(TzTypesSettings.AppPath, RestFileName), arguments);
				info.UseShellExecute = false;
				info.WorkingDirectory = TzTypesSettings.AppPath;
				restProcess = Process.Start(info);
				LogMessage("TzServer.StartRestAPI", arguments);
			}
			catch (Exception ex)
			{
				LogException("TzServer.StartRestAPI", ex, true);
			}
		}

		/// <summary>Asks the REST server to close (its pipe), else ends it.</summary>
		public void StopRestAPI()
		{
			Process process = restProcess;
			restProcess = null;
			if (process == null)
				return;
			try
			{
				if (!process.HasExited && (SendToRest(process, "Close") == null || !process.WaitForExit(10000)))
					process.Kill();
			}
			catch (Exception ex)
			{
				LogException("TzServer.StopRestAPI", ex, false);
			}
			finally
			{
				process.Dispose();
			}
		}

		/// <summary>Hands the instance's settings to the running REST server: false when it did not take them.</summary>
		public bool SendSettingsToRest(ObbenixInstance instance)
		{
			Process process = restProcess;
			if (process == null || process.HasExited)
				return false;
			TzRestSettings restSettings = new TzRestSettings()
			{
				ServerInstance = instance.Name,
				Address = instance.RestAddress,
				Port = instance.RestApiPort,
				ServerIP = instance.ServerIP,
				ServerPort = instance.ServerPort,
				CertThumbprint = instance.RestCertThumbprint,
				HOST_WEB_APP = instance.HostWebApp,
				HTTPS = !string.IsNullOrEmpty(instance.RestCertThumbprint),
			};
			StringWriter writer = new StringWriter();
			using (XmlWriter xml = XmlWriter.Create(writer, new XmlWriterSettings() { Indent = false, NewLineHandling = NewLineHandling.Entitize }))
				new XmlSerializer(typeof(TzRestSettings)).Serialize(xml, restSettings);
			return SendToRest(process, writer.ToString()) == TzCommandError.Success.ToString();
		}

		/// <summary>One line to the REST server's pipe; its answer, or null when it could not be sent.</summary>
		private static string SendToRest(Process process, string line)
		{
			try
			{
				using (NamedPipeClientStream pipe = new NamedPipeClientStream(".", "ObbenixPipe" + process.Id, PipeDirection.InOut))
				{
					pipe.Connect(5000);
					StreamWriter writer = new StreamWriter(pipe);
					writer.WriteLine(line);
					writer.Flush();
					return new StreamReader(pipe).ReadToEnd();
				}
			}
			catch (Exception ex)
			{
				LogException("TzServer.SendToRest", ex, false);
				return null;
			}
		}
		#endregion

		#region log
		/// <summary>A line of the server's log (FenvaVik.log), also traced.</summary>
		public static void LogMessage(string source, string message)
		{
			string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.ffff}\t{1}\t{2}\t{3}", DateTime.Now, Thread.CurrentThread.ManagedThreadId, source, message);
			System.Diagnostics.Trace.WriteLine(line);
			if (!TzTypesSettings.EnabledFileLog)
				return;
			try
			{
				lock (syncLog)
					File.AppendAllText(TzTypesSettings.ServerLogPath, line + Environment.NewLine);
			}
			catch (Exception)
			{
			}
		}

		public static void LogException(string source, Exception ex)
		{
			LogException(source, ex, true);
		}

		/// <summary>An exception in the log; isError also puts it in the error log (FenvaVikErrors.log).</summary>
		public static void LogException(string source, Exception ex, bool isError)
		{
			string message = string.Format("EXCEPTION: {0}{1}{2}", ex.Message, Environment.NewLine, ex.StackTrace);
			LogMessage(source, message);
			if (!isError || !TzTypesSettings.EnabledFileLog)
				return;
			try
			{
				lock (syncLog)
					File.AppendAllText(TzTypesSettings.ServerErrorsLogPath, string.Format("{0:yyyy-MM-dd HH:mm:ss.ffff}\t{1}\t{2}{3}", DateTime.Now, source, message, Environment.NewLine));
			}
			catch (Exception)
			{
			}
		}

		public static void LogCommandError(string source, TzCommandError err)
		{
			LogMessage(source, string.Format("Error {0}: {1}", err, TzLocalization.GetEnumText(err)));
		}

		/// <summary>A message of the SQL layer (a failed statement with its command).</summary>
		public static void LogSQLMessage(string source, string message)
		{
			LogMessage(source, "SQL: " + message);
		}
		#endregion
	}
}
