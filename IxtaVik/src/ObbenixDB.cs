using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace IxtaVik
{
	/// <summary>
	/// One database of an instance on a SQL Server (Instance), with its credentials, the options
	/// it was created with and the state the server last found it in.
	/// </summary>
	[Serializable]
	public class ObbenixDB
	{
		private const char IDSeparator = '/';

		public string Instance { get; set; } = string.Empty;
		public string Database { get; set; } = string.Empty;
		public string Login { get; set; }
		public string Password { get; set; }
		public bool SSPI { get; set; }
		public bool IsInactive { get; set; }
		public string DataPath { get; set; }
		public string LogPath { get; set; }
		public string BackupPath { get; set; }
		public bool IsDefaultPath { get; set; } = true;
		public bool WithData { get; set; }
		public bool UseScript { get; set; }
		public bool IncludeTemplateClients { get; set; }
		/// <summary>Chosen (by the agent) for a job on several databases.</summary>
		public bool Checked { get; set; }

		#region state (not saved)
		[XmlIgnore] public bool isNew;
		/// <summary>null: not checked yet.</summary>
		[XmlIgnore] public bool? isUpdateNeeded;
		[XmlIgnore] public bool IsCheckNeeded { get; set; } = true;
		[XmlIgnore] public bool IsRemoveNeeded { get; set; }
		[XmlIgnore] public string Message { get; set; }
		[XmlIgnore] public TzCommandError Error { get; set; }
		/// <summary>Error as its number, in the XML of a job's outcome (TzDBSettings.ToXML).</summary>
		[XmlIgnore] public int ErrorNumber { get { return (int)Error; } set { Error = (TzCommandError)value; } }
		[XmlIgnore] public long DatabaseSize { get; set; }
		/// <summary>The size of the last backup, as text ("12.3 MB").</summary>
		[XmlIgnore] public string BackupSize { get; set; }
		[XmlIgnore] public int CountUsers { get; set; }
		[XmlIgnore] public int CountClients { get; set; }
		[XmlIgnore] public List<string> Backups { get; set; } = new List<string>();
		[XmlIgnore] public ObbenixSQLServer Server { get; set; }
		[XmlIgnore] public object Tag { get; set; }
		[XmlIgnore] public TzVersion dbVersion { get; set; }
		private bool? isLocal;
		#endregion

		public ObbenixDB()
		{
		}

		/// <summary>
		/// A copy of source; withState also copies the state found by the server, withBackups its
		/// list of backups.
		/// </summary>
		public ObbenixDB(ObbenixDB source, bool withState, bool withBackups)
		{
			Import(source);
			Server = source.Server;
			if (withState)
			{
				isNew = source.isNew;
				isUpdateNeeded = source.isUpdateNeeded;
				Message = source.Message;
				Error = source.Error;
				DatabaseSize = source.DatabaseSize;
				BackupSize = source.BackupSize;
				CountUsers = source.CountUsers;
				CountClients = source.CountClients;
			}
			if (withBackups)
				Backups = new List<string>(source.Backups);
		}

		/// <summary>Server and database: "INSTANCE/DATABASE", the key of the database everywhere.</summary>
		[XmlIgnore]
		public string ID
		{
			get { return string.IsNullOrEmpty(Database) ? Instance : Instance + IDSeparator + Database; }
		}

		[XmlIgnore] public bool IsNew { get { return isNew; } }
		[XmlIgnore] public bool IsUpdateNeeded { get { return isUpdateNeeded == true; } }

		/// <summary>Without a server or a database name the entry can not be used.</summary>
		[XmlIgnore]
		public bool IsInvalid
		{
			get { return string.IsNullOrWhiteSpace(Instance) || string.IsNullOrWhiteSpace(Database); }
		}

		[XmlIgnore]
		public bool IsLocal
		{
			get { return isLocal ?? (Server != null ? Server.IsLocal : ObbenixSQLServer.IsLocalName(Instance)); }
			set { isLocal = value; }
		}

		/// <summary>Takes the saved settings (not the state) of db.</summary>
		public void Import(ObbenixDB db)
		{
			Instance = db.Instance;
			Database = db.Database;
			Login = db.Login;
			Password = db.Password;
			SSPI = db.SSPI;
			IsInactive = db.IsInactive;
			DataPath = db.DataPath;
			LogPath = db.LogPath;
			BackupPath = db.BackupPath;
			IsDefaultPath = db.IsDefaultPath;
			WithData = db.WithData;
			UseScript = db.UseScript;
			IncludeTemplateClients = db.IncludeTemplateClients;
		}

		/// <summary>Takes the credentials of the server the database is on.</summary>
		public void GetCredentialsFrom(ObbenixSQLServer server)
		{
			if (server == null)
				return;
			Server = server;
			Login = server.Login;
			Password = server.Password;
			SSPI = server.SSPI;
		}

		public bool EqualID(ObbenixDB db)
		{
			return db != null && string.Equals(ID, db.ID, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// The database of an ID ("INSTANCE/DATABASE"); withServer also looks its server up in the
		/// server cache, from which it takes the credentials.
		/// </summary>
		public static ObbenixDB FromID(string id, bool withServer = true)
		{
			ObbenixDB db = new ObbenixDB();
			int i = (id ?? string.Empty).LastIndexOf(IDSeparator);
			db.Instance = i < 0 ? (id ?? string.Empty) : id.Substring(0, i);
			db.Database = i < 0 ? string.Empty : id.Substring(i + 1);
			if (withServer)
				db.GetCredentialsFrom(ObbenixSQLServer.Find(db.Instance));
			return db;
		}

		/// <summary>
		/// A new database beside this one (same server and options) with the first name of the
		/// form DATABASE_n that none of databases has.
		/// </summary>
		public ObbenixDB Next(IEnumerable<ObbenixDB> databases)
		{
			HashSet<string> names = new HashSet<string>(databases.Where(db => db != null).Select(db => db.Database), StringComparer.OrdinalIgnoreCase);
			string stem = System.Text.RegularExpressions.Regex.Replace(Database ?? string.Empty, @"_\d+$", string.Empty);
			ObbenixDB next = new ObbenixDB(this, false, false);
			int n = 2;
			while (names.Contains(next.Database = stem + "_" + n))
				n++;
			return next;
		}

		/// <summary>The keys of the settings a database is sent with to the server.</summary>
		public static readonly TzSettingsKey[] ObbenixDB_NON_TRANSFERABLE = { TzSettingsKey.Service };

		/// <summary>The XML of database settings (TzDBSettings) holding db alone.</summary>
		public static string ToXML(ObbenixDB db, params TzSettingsKey[] keys)
		{
			TzDBSettings settings = new TzDBSettings();
			settings.AddDB(db, false);
			return settings.ToXML(keys);
		}

		public override string ToString()
		{
			return ID;
		}
	}
}
