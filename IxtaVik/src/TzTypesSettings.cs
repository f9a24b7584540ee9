using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Win32;

namespace IxtaVik
{
	/// <summary>
	/// Paths, ports and defaults shared by the server and the clients, plus the log hooks the
	/// programs set at start.
	/// </summary>
	public static class TzTypesSettings
	{
		private const string CompanyFolder = "Obbenix";

		public static ushort ServerPort = 8500;
		public static string ServerIP = "127.0.0.1";
		public static ushort RestApiPort = 8510;
		public static string RestAddress = "localhost";
		public static string ServerInstance = "OBBENIX";
		public static string SqlInstance = @".\SQLEXPRESS";
		public static bool useSSPI = false;
		public static string saUser = "sa";
		public static string saPassword = string.Empty;
		public static string DBName = "Obbenix";
		public static string SysLogin = "sys";
		public static string SysPassword = string.Empty;
		public static string Language = "English";
		public static string LocLanguage = "English";
		public static int ProductLanguageFID = 1;
		public static bool isDebugMode = Debugger.IsAttached;
		public static bool IsServerMode;
		public static bool IsPortable;
		public static bool EnabledFileLog = true;
		public static int LogLevel;
		/// <summary>Seconds a session may stay silent before it counts as lost.</summary>
		public static int NetTimeout = 60;
		public static int VerifyTimeout = 60;
		public static int ImportConfirmationTimeout = 120;
		public static int LockCmdWaitDelay = 100;
		public static int SqlConnectTimeout = 30;
		public static int SqlStatementTimeout = 600;
		public static int SqlLockTimeout = -1;
		public static int SqlMaxPoolSize = 100;
		public static int CompressionLevel = 6;
		public static string ServerMutexName = "Global\\ObbenixServer";
		/// <summary>Application id of the REST server's http.sys certificate binding.</summary>
		public static readonly Guid RestID = new Guid("5B0E3C2A-7D41-4F8E-9A63-2C1D8E7F4B90");
		/// <summary>The login protocol version of this build; the server refuses older clients.</summary>
		public static TzVersion LoginVersion = new TzVersion("1.1");

		/// <summary>The application ID of the desktop client.</summary>
		public const string PelvaTorAppID = "OBBENIX Client";
		public static TzHelpTopic HelpTopic;

		public static Action<string, string> OnLogMessage;
		public static Action<string, Exception, bool> OnLogException;

		public static string AppPath
		{
			get { return AppDomain.CurrentDomain.BaseDirectory; }
		}

		public static bool IsPelvaTorApplication(string appID)
		{
			return string.Equals(appID, PelvaTorAppID, StringComparison.OrdinalIgnoreCase);
		}

		public static string AlmeDexPath { get { return Path.Combine(AppPath, "AlmeDex.exe"); } }

		/// <summary>The server program is installed beside this one.</summary>
		public static bool IsServerFeatureInstalled { get { return File.Exists(Path.Combine(AppPath, "FenvaVik.exe")); } }

		public static string SetupKind { get { return IsServerFeatureInstalled ? "Server" : "Client"; } }

		/// <summary>The setup's command line: silent, and starting the client afterwards when runClient.</summary>
		public static string SetupFilePathArgs(bool runClient)
		{
			return runClient ? "/S /RUNCLIENT" : "/S";
		}

		public static void ShowCertificate(X509Certificate2 certificate)
		{
			if (certificate != null)
				X509Certificate2UI.DisplayCertificate(certificate);
		}

		/// <summary>Shows a certificate of the local computer's store by its thumbprint.</summary>
		public static void ShowCertificate(string thumbprint)
		{
			X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
			store.Open(OpenFlags.ReadOnly);
			try
			{
				X509Certificate2Collection found = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint ?? string.Empty, false);
				if (found.Count > 0)
					ShowCertificate(found[0]);
			}
			finally
			{
				store.Close();
			}
		}

		public static string ProductVersion
		{
			get { return TzUtils.GetFileVersion(); }
		}

		/// <summary>
		/// The user's application data folder of the product (the program folder when portable).
		/// </summary>
		public static string GetAppDataDirectory()
		{
			string dir = IsPortable ? Path.Combine(AppPath, "Data")
				: Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), CompanyFolder);
			Directory.CreateDirectory(dir);
			return dir;
		}

		/// <summary>
		/// The application data folder shared by all users.
		/// </summary>
		public static string GetCommonAppDirectories()
		{
			string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), CompanyFolder);
			Directory.CreateDirectory(dir);
			return dir;
		}

		private static string AppDataPath(string name)
		{
			return Path.Combine(GetAppDataDirectory(), name);
		}

		public static string LogDirectory { get { return Directory.CreateDirectory(AppDataPath("Logs")).FullName; } }
		/// <summary>The log folder of the programs on this machine (the server's own may be elsewhere).</summary>
		public static string LogDirectory2 { get { return LogDirectory; } }
		/// <summary>The icon of a TLS connection.</summary>
		public static System.Drawing.Icon SSL { get { return System.Drawing.SystemIcons.Shield; } }
		public static string ServerLogPath { get { return Path.Combine(LogDirectory, "FenvaVik.log"); } }
		public static string ServerErrorsLogPath { get { return Path.Combine(LogDirectory, "FenvaVikErrors.log"); } }
		/// <summary>The backup of an empty database shipped with the program (used to create databases).</summary>
		public static string ObbenixBackupPath { get { return Path.Combine(AppPath, "Obbenix.bak"); } }
		public static string TemaplateClientPath { get { return AppDataPath("Templates"); } }
		public static string MasterDBFilePath { get { return AppDataPath("MasterDB.sdf"); } }
		public static string TasksPath { get { return AppDataPath("Tasks.xml"); } }
		public static string ZipPath { get { return AppDataPath("Zip.xml"); } }
		public static string BankFileName { get { return AppDataPath("Banks.xml"); } }
		public static string AgentConfigPath { get { return AppDataPath("AlmeDex.config"); } }
		public static string ObbenixAgentSettingsXML { get { return AppDataPath("AlmeDexSettings.xml"); } }
		public static string ObbenixXMLWizardSettingsXML { get { return AppDataPath("XMLWizardSettings.xml"); } }
		public static string NorteNixSettingsXML { get { return AppDataPath("IxvaLiaSettings.xml"); } }
		public static string MelriNexSettingsXML { get { return AppDataPath("MelriNexSettings.xml"); } }

		/// <summary>
		/// The SQL Server instances installed on this computer ("." or ".\NAME"), from the registry.
		/// </summary>
		public static List<string> RegInstances
		{
			get
			{
				List<string> result = new List<string>();
				foreach (RegistryView view in new RegistryView[] { RegistryView.Registry64, RegistryView.Registry32 })
				{
					try
					{
						using (RegistryKey root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
						using (RegistryKey key = root.OpenSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server"))
						{
							string[] names = key == null ? null : key.GetValue("InstalledInstances") as string[];
							if (names != null)
								foreach (string name in names)
									result.Add(name == "MSSQLSERVER" ? "." : @".\" + name);
						}
					}
					catch (Exception)
					{
					}
				}
				return result;
			}
		}

		/// <summary>All tables of the data model.</summary>
		public static TzFilter DefaultTableFilter
		{
			get { return TzTableProvider.Instance.AllTableFilter; }
		}

		/// <summary>
		/// A DataSet with an empty table (all columns) for every table of the data model; without
		/// includeSystem only the tables of a client (those with a clientFID column).
		/// </summary>
		public static DataSet CreateDS(bool includeSystem = true)
		{
			DataSet ds = new DataSet("Obbenix");
			foreach (TzTableInfo info in TzTableProvider.Instance.dictTablesByEnum.Values)
				if (info.FilterType != null && !ds.Tables.Contains(info.TableName) && (includeSystem || info.enumClientFID != null))
					ds.Tables.Add(new TzDataRow(info.Table).CreateFullTableSchema());
			return ds;
		}

		/// <summary>
		/// The setup kept for client updates, one per platform.
		/// </summary>
		public static string GetSetupPath(bool x64)
		{
			return Path.Combine(Directory.CreateDirectory(AppDataPath("Setup")).FullName, x64 ? "ObbenixSetup_x64.exe" : "ObbenixSetup.exe");
		}

		/// <summary>
		/// The temporary folder of the product (per user, or shared by all users).
		/// </summary>
		public static string GetTempRoot(bool create)
		{
			string dir = Path.Combine(Path.GetTempPath(), CompanyFolder);
			if (create)
				Directory.CreateDirectory(dir);
			return dir;
		}

		public static string GetCommonTempRoot(bool create)
		{
			string dir = Path.Combine(GetCommonAppDirectories(), "Temp");
			if (create)
				Directory.CreateDirectory(dir);
			return dir;
		}

		/// <summary>
		/// Deletes the product's data folders (per user and shared) and its temporary folder:
		/// 1 when done, 0 when one of them could not be deleted.
		/// </summary>
		public static int RemoveObbenixData()
		{
			try
			{
				foreach (string dir in new[] { GetAppDataDirectory(), GetCommonAppDirectories(), GetTempRoot(false) })
					if (Directory.Exists(dir))
						Directory.Delete(dir, true);
				return 1;
			}
			catch (Exception)
			{
				return 0;
			}
		}

		public static string TempLogsDirectory { get { return Path.Combine(GetTempRoot(false), "Logs"); } }

		public static string GetTempLogPath(string fileName)
		{
			return Path.Combine(Directory.CreateDirectory(TempLogsDirectory).FullName, fileName);
		}

		/// <summary>
		/// The temporary folder of this process, or a sub folder of it.
		/// </summary>
		public static string GetTempDirectory(bool create = true, string subFolder = null)
		{
			string dir = Path.Combine(GetTempRoot(false), Process.GetCurrentProcess().Id.ToString());
			if (!string.IsNullOrEmpty(subFolder))
				dir = Path.Combine(dir, subFolder);
			if (create)
				Directory.CreateDirectory(dir);
			return dir;
		}

		public static string GetTempFileFullPath(string fileName, bool create)
		{
			return Path.Combine(GetTempDirectory(create), fileName);
		}

		/// <summary>
		/// A new unique file name in the temporary folder; created empty when createFile is set.
		/// </summary>
		public static string GetTempFileName(bool createFile = true)
		{
			string path = GetTempFileFullPath(Guid.NewGuid().ToString("N") + ".tmp", true);
			if (createFile)
				File.WriteAllBytes(path, new byte[0]);
			return path;
		}

		public static string GetServerAddress(string serverIP, int port)
		{
			return string.Format("{0}:{1}", serverIP, port);
		}

		/// <summary>
		/// The address by the instance's name: the host and the instance name instead of the port
		/// (the default instance has the port).
		/// </summary>
		public static string GetServerAddress(ObbenixInstance instance)
		{
			if (string.IsNullOrEmpty(instance.Name))
				return GetServerAddress(instance.ServerIP, instance.ServerPort);
			return string.Format("{0}\\{1}", instance.ServerIP, instance.Name);
		}

		/// <summary>
		/// The SQL database name of a client: the product prefix and the client's name or id.
		/// </summary>
		public static string CreateDbName(string name, string id)
		{
			string value = string.IsNullOrEmpty(name) ? id : name;
			foreach (char c in Path.GetInvalidFileNameChars())
				value = value.Replace(c, '_');
			return DBName + "_" + value.Replace(' ', '_');
		}

		public static void LogMessage(string source, string message)
		{
			Action<string, string> handler = OnLogMessage;
			if (handler != null)
				handler(source, message);
			else
				System.Diagnostics.Trace.WriteLine(source + ": " + message);
		}

		public static void LogException(string source, Exception ex)
		{
			Action<string, Exception, bool> handler = OnLogException;
			if (handler != null)
				handler(source, ex, false);
			else
				System.Diagnostics.Trace.WriteLine(source + ": " + ex);
		}

		/// <summary>
		/// Writes a trace line naming the calling method when logging is on.
		/// </summary>
		public static void Trace(string message)
		{
			if (LogLevel > 0)
				LogMessage(new StackFrame(1).GetMethod().Name, message);
		}
	}
}
