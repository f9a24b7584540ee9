using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Serialization;

namespace IxtaVik
{
	/// <summary>
	/// A SQL Server the instances keep databases on, with its credentials, backup folders and
	/// the databases found on it. Every server named is kept in a cache of known servers.
	/// </summary>
	[Serializable]
	public class ObbenixSQLServer
	{
		private static readonly ConcurrentDictionary<string, ObbenixSQLServer> known = new ConcurrentDictionary<string, ObbenixSQLServer>(StringComparer.OrdinalIgnoreCase);
		private string name = string.Empty;
		private string computerName;
		private bool? isLocal;

		public string Name
		{
			get { return name; }
			set
			{
				name = value ?? string.Empty;
				known.TryAdd(name, this);
			}
		}

		public string Login { get; set; }
		public string Password { get; set; }
		public bool SSPI { get; set; }
		/// <summary>The server's own backup folder (as the server reports it).</summary>
		public string BackupDirectory { get; set; }
		/// <summary>The folder chosen for backups of its databases.</summary>
		public string BackupPath { get; set; }
		public bool Checked { get; set; }
		[XmlIgnore]
		public List<ObbenixDB> Databases { get; } = new List<ObbenixDB>();

		/// <summary>The machine the server runs on, as it reports it; else the host part of the name.</summary>
		public string ComputerName
		{
			get
			{
				if (computerName != null)
					return computerName;
				string host = name.Split('\\', ',')[0].Trim();
				return IsLocalName(host) ? Environment.MachineName : host;
			}
			set { computerName = value; }
		}

		/// <summary>The server runs on this machine (as found by the server, else by its name).</summary>
		public bool IsLocal
		{
			get { return isLocal ?? IsLocalName(name); }
			set { isLocal = value; }
		}

		internal static bool IsLocalName(string serverName)
		{
			string host = (serverName ?? string.Empty).Split('\\', ',')[0].Trim();
			if (host == string.Empty || host == "." || host == "(local)" || host.StartsWith("(localdb)", StringComparison.OrdinalIgnoreCase) ||
				host.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase))
				return true;
			IPAddress address;
			if (host.Equals("localhost", StringComparison.OrdinalIgnoreCase))
				return true;
			return IPAddress.TryParse(host, out address) && IPAddress.IsLoopback(address);
		}

		/// <summary>The known server of that name, or null.</summary>
		public static ObbenixSQLServer Find(string serverName)
		{
			ObbenixSQLServer server;
			return known.TryGetValue(serverName ?? string.Empty, out server) ? server : null;
		}

		/// <summary>
		/// Where the automatic backup of db goes: the chosen backup folder, else the server's; null
		/// where neither is known (the SQL Server then takes its own backup folder).
		/// </summary>
		public string GetAutoBackupPath(ObbenixDB db)
		{
			string folder = !string.IsNullOrEmpty(BackupPath) ? BackupPath : BackupDirectory;
			if (string.IsNullOrEmpty(folder))
				return null;
			return Path.Combine(folder, string.Format("{0}_{1:yyyyMMdd_HHmmss}.bak", db.Database, DateTime.Now));
		}

		public override string ToString()
		{
			return name;
		}
	}
}
