using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace IxtaVik
{
	/// <summary>
	/// The databases of an instance and the SQL Servers they are on; kept in the instance's
	/// settings and sent to the agent as XML.
	/// </summary>
	[Serializable]
	public class TzDBSettings : TzIDBSettings
	{
		private List<ObbenixDB> databases = new List<ObbenixDB>();
		private List<ObbenixSQLServer> servers = new List<ObbenixSQLServer>();

		#region backup options
		public bool UseZip { get; set; }
		/// <summary>Backups go to a sub folder (SubDir) of the backup folder.</summary>
		public bool UseDateSubdir { get; set; }
		public string SubDir { get; set; }
		public bool AllowOverwrite { get; set; }
		#endregion

		/// <summary>For the XML only.</summary>
		[XmlElement("Database")]
		public List<ObbenixDB> DatabaseList
		{
			get { return databases; }
			set { databases = value ?? new List<ObbenixDB>(); }
		}

		[XmlIgnore]
		public IReadOnlyList<ObbenixDB> Databases
		{
			get { return databases; }
		}

		/// <summary>For the XML only.</summary>
		[XmlElement("Server")]
		public List<ObbenixSQLServer> ServerList
		{
			get { return servers; }
			set { servers = value ?? new List<ObbenixSQLServer>(); }
		}

		/// <summary>The servers of the databases (one per server name, each with its databases).</summary>
		[XmlIgnore]
		public List<ObbenixSQLServer> Servers
		{
			get
			{
				foreach (ObbenixSQLServer server in servers)
					server.Databases.Clear();
				foreach (ObbenixDB db in databases)
				{
					ObbenixSQLServer server = GetServerEntry(db.Instance);
					if (server == null)
					{
						server = new ObbenixSQLServer() { Name = db.Instance, Login = db.Login, Password = db.Password, SSPI = db.SSPI };
						servers.Add(server);
					}
					server.Databases.Add(db);
					db.Server = server;
				}
				return servers;
			}
		}

		public ObbenixSQLServer GetServer(string name)
		{
			return Servers.Find(server => string.Equals(server.Name, name, StringComparison.OrdinalIgnoreCase));
		}

		private ObbenixSQLServer GetServerEntry(string name)
		{
			return servers.Find(server => string.Equals(server.Name, name, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>The databases by their ID.</summary>
		public Dictionary<string, ObbenixDB> GetDictionary()
		{
			return databases.ToDictionary(db => db.ID, StringComparer.OrdinalIgnoreCase);
		}

		public ObbenixDB this[int index]
		{
			get { return databases[index]; }
		}

		public ObbenixDB this[string dbID]
		{
			get { return GetDB(dbID); }
		}

		public ObbenixDB GetDB(string dbID)
		{
			return databases.Find(db => string.Equals(db.ID, dbID, StringComparison.OrdinalIgnoreCase));
		}

		public bool IsDBExists(string dbID)
		{
			return GetDB(dbID) != null;
		}

		public bool IsDBExists(ObbenixDB db)
		{
			return IsDBExists(db.ID);
		}

		/// <summary>The database is registered, active and was found usable.</summary>
		public bool IsOK(string dbID)
		{
			ObbenixDB db = GetDB(dbID);
			return db != null && !db.IsInactive && !db.IsInvalid && db.Error == default(TzCommandError);
		}

		/// <summary>Adds db (a copy of it when saveCopy is set), replacing an entry with its ID.</summary>
		public void AddDB(ObbenixDB db, bool saveCopy)
		{
			RemoveDB(db);
			databases.Add(saveCopy ? new ObbenixDB(db, true, true) : db);
		}

		public void RemoveDB(ObbenixDB db)
		{
			databases.RemoveAll(d => d.EqualID(db));
		}

		/// <summary>Empties the list (a list handed out before keeps its entries).</summary>
		public void Clear()
		{
			databases = new List<ObbenixDB>();
		}

		/// <summary>
		/// The backup file of db: its own, else one in its server's backup folder; null where none
		/// is known (the SQL Server's own backup folder).
		/// </summary>
		public string GetBackupPath(ObbenixDB db)
		{
			if (!string.IsNullOrEmpty(db.BackupPath))
				return db.BackupPath;
			ObbenixSQLServer server = db.Server ?? Servers.Find(s => string.Equals(s.Name, db.Instance, StringComparison.OrdinalIgnoreCase));
			return server == null ? null : server.GetAutoBackupPath(db);
		}

		public void FromXML(string xml)
		{
			TzDBSettings settings = SettingsFromXML(xml);
			TzIxtaVikHelper.CopyProperties(settings, this);
		}

		/// <summary>The XML of the settings with each database's outcome of a job (error, message, backup size).</summary>
		private static readonly XmlSerializer withState = StateSerializer();

		private static XmlSerializer StateSerializer()
		{
			XmlAttributeOverrides overrides = new XmlAttributeOverrides();
			foreach (string state in new[] { "Message", "ErrorNumber", "BackupSize" })
				overrides.Add(typeof(ObbenixDB), state, new XmlAttributes());
			return new XmlSerializer(typeof(TzDBSettings), overrides);
		}

		/// <summary>
		/// The settings as XML. keys name the settings' readers; with default(TzSettingsKey)
		/// among them the settings alone, else with the state the server found (a job's outcome).
		/// </summary>
		public string ToXML(params TzSettingsKey[] keys)
		{
			using (StringWriter writer = new StringWriter())
			{
				(keys.Contains(default(TzSettingsKey)) ? new XmlSerializer(typeof(TzDBSettings)) : withState).Serialize(writer, this);
				return writer.ToString();
			}
		}

		public static TzDBSettings SettingsFromXML(string xml)
		{
			if (string.IsNullOrEmpty(xml))
				return new TzDBSettings();
			using (StringReader reader = new StringReader(xml))
				return (TzDBSettings)withState.Deserialize(reader);
		}
	}

	/// <summary>The database settings of an instance, as the server's database jobs hold them.</summary>
	public interface TzIDBSettings
	{
	}
}
