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
	public class TzDBSettings
	{
		private List<ObbenixDB> databases = new List<ObbenixDB>();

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

		/// <summary>The servers of the databases, one per server name, each with its databases.</summary>
		[XmlIgnore]
		public List<ObbenixSQLServer> Servers
		{
			get
			{
				List<ObbenixSQLServer> servers = new List<ObbenixSQLServer>();
				foreach (ObbenixDB db in databases)
				{
					ObbenixSQLServer server = servers.Find(s => string.Equals(s.Name, db.Instance, StringComparison.OrdinalIgnoreCase));
					if (server == null)
					{
						server = new ObbenixSQLServer() { Name = db.Instance, Login = db.Login, Password = db.Password, SSPI = db.SSPI, BackupPath = db.BackupPath };
						servers.Add(server);
					}
					server.Databases.Add(db);
					db.Server = server;
				}
				return servers;
			}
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

		/// <summary>The backup file of db: its own backup folder, else its server's.</summary>
		public string GetBackupPath(ObbenixDB db)
		{
			if (!string.IsNullOrEmpty(db.BackupPath))
				return db.BackupPath;
			ObbenixSQLServer server = db.Server ?? Servers.Find(s => string.Equals(s.Name, db.Instance, StringComparison.OrdinalIgnoreCase));
			return server == null ? TzTypesSettings.ObbenixBackupPath : Path.GetDirectoryName(server.GetAutoBackupPath(db));
		}

		public void FromXML(string xml)
		{
			databases = SettingsFromXML(xml).databases;
		}

		public static TzDBSettings SettingsFromXML(string xml)
		{
			if (string.IsNullOrEmpty(xml))
				return new TzDBSettings();
			using (StringReader reader = new StringReader(xml))
				return (TzDBSettings)new XmlSerializer(typeof(TzDBSettings)).Deserialize(reader);
		}
	}
}
