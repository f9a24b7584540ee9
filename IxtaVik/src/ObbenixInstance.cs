using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml.Serialization;

namespace IxtaVik
{
	/// <summary>
	/// One application server instance: its listener (address, port, SSL), its system login, its
	/// REST host and its databases. The default instance has an empty name and runs in the main
	/// server process; named instances run as processes of their own (FenvaVik -instance=NAME).
	/// Both are served instances (IsInstance), which the server lists.
	/// </summary>
	[Serializable]
	public class ObbenixInstance
	{
		/// <summary>A field, so that callers can pass it by reference.</summary>
		public string AliasName = string.Empty;

		public string Name { get; set; } = string.Empty;
		public bool IsInstance { get; set; }
		public bool AutoStart { get; set; }
		public string ServerIP { get; set; } = TzTypesSettings.ServerIP;
		public ushort ServerPort { get; set; } = TzTypesSettings.ServerPort;
		public bool AllowRemoteConnections { get; set; }
		public string CertThumbprint { get; set; } = string.Empty;
		public bool OnlySSL { get; set; }
		public bool CheckCertRevocation { get; set; }
		public string SysLogin { get; set; } = TzTypesSettings.SysLogin;
		public string SysPassword { get; set; } = TzTypesSettings.SysPassword;
		public string SysPassHash { get; set; }
		public byte[] Salt { get; set; }
		public string SysCertThumbprint { get; set; } = string.Empty;
		public string BackupDBPath { get; set; }
		public bool HostRestApi { get; set; }
		public bool HostWebApp { get; set; }
		public string RestAddress { get; set; } = TzTypesSettings.RestAddress;
		public ushort RestApiPort { get; set; } = TzTypesSettings.RestApiPort;
		public string RestCertThumbprint { get; set; }
		public TzDBSettings DBSettings { get; set; } = new TzDBSettings();
		/// <summary>The root folder of the documents kept by the server (DMS).</summary>
		public string ArchivePath { get; set; } = System.IO.Path.Combine(TzTypesSettings.GetAppDataDirectory(), "Archive");
		/// <summary>Backups take the documents along.</summary>
		public bool UseBackupDocuments { get; set; }

		/// <summary>Filled from the instance's process (or by the agent from the server's answer).</summary>
		[XmlIgnore]
		public bool IsRunning { get; set; }

		public ObbenixInstance()
		{
		}

		public ObbenixInstance(string name, bool isInstance)
		{
			Name = name ?? string.Empty;
			AliasName = Name;
			IsInstance = isInstance;
		}

		public ObbenixInstance(string name, bool isInstance, ObbenixDB dataBase) : this(name, isInstance)
		{
			if (dataBase != null)
				DBSettings.AddDB(dataBase, true);
		}

		[XmlIgnore]
		public string serverAddress
		{
			get { return TzTypesSettings.GetServerAddress(ServerIP, ServerPort); }
		}

		public bool NameIs(string name)
		{
			return string.Equals(Name ?? string.Empty, name ?? string.Empty, StringComparison.OrdinalIgnoreCase);
		}

		public bool IsDBExists(string dbID)
		{
			return DBSettings.IsDBExists(dbID);
		}

		/// <summary>The databases of the instance; activeOnly leaves out the inactive ones.</summary>
		public IEnumerable<ObbenixDB> GetDatabases(bool activeOnly)
		{
			return DBSettings.Databases.Where(db => !activeOnly || !db.IsInactive);
		}

		/// <summary>
		/// New hash of the system login's password; a null salt is replaced by a new one.
		/// </summary>
		public void GeneratePassHash(byte[] salt)
		{
			Salt = salt ?? TzUtils.generateSalt();
			SysPassHash = TzUtils.getHashSHA256((SysLogin ?? string.Empty).ToLower() + SysPassword, Salt);
		}

		/// <summary>
		/// The pass key a client keeps for this installation and login: the hash of the install
		/// code, the login and its password hash. Null arguments stand for the system login.
		/// </summary>
		public string GeneratePassKey(string installCode, string login, string passHash, byte[] salt)
		{
			if (login == null)
			{
				if (SysPassHash == null || Salt == null)
					GeneratePassHash(Salt);
				login = (SysLogin ?? string.Empty).ToLower();
				passHash = SysPassHash;
				salt = Salt;
			}
			return TzUtils.getHashSHA256(installCode + login + passHash, salt);
		}

		/// <summary>
		/// The running server process of this instance (its -instance= switch), or null.
		/// </summary>
		public Process FindProcess()
		{
			string arg = "-instance=" + Name;
			foreach (Process process in Process.GetProcesses())
			{
				try
				{
					string commandLine = GetCommandLine(process);
					if (commandLine != null && commandLine.IndexOf(TzUtility.ServerFileName, StringComparison.OrdinalIgnoreCase) >= 0 &&
						commandLine.IndexOf(arg, StringComparison.OrdinalIgnoreCase) >= 0)
						return process;
				}
				catch (Exception)
				{
				}
				process.Dispose();
			}
			return null;
		}

		private static string GetCommandLine(Process process)
		{
			string procFile = string.Format("/proc/{0}/cmdline", process.Id);
			if (System.IO.File.Exists(procFile))
				return System.IO.File.ReadAllText(procFile).Replace('\0', ' ');
			using (var searcher = new System.Management.ManagementObjectSearcher("SELECT CommandLine FROM Win32_Process WHERE ProcessId = " + process.Id))
				foreach (System.Management.ManagementBaseObject item in searcher.Get())
					return item["CommandLine"] as string;
			return null;
		}

		/// <summary>The instance of that name in the server's saved settings, or null.</summary>
		public static ObbenixInstance FindInstance(string name)
		{
			TzServerSettings settings = TzSettings.LoadSettings<TzServerSettings>(false);
			return settings == null ? null : settings.Instances.Find(instance => instance.NameIs(name));
		}

		public override string ToString()
		{
			return string.IsNullOrEmpty(AliasName) ? Name : AliasName;
		}
	}
}
