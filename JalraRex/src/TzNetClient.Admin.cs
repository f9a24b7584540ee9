using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using IxtaVik;

namespace JalraRex
{
	public sealed partial class TzNetClient
	{
		/// <summary>The name of the session's temporary data view table.</summary>
		internal string GetTempTableName()
		{
			return TzDBDataViewManager.GetTempTableName(this);
		}

		/// <summary>At the server's start: checks the database, brings it up to date and takes it into use; the server's log tells how it went.</summary>
		internal TzCommandError CheckDatabaseOnStart(ObbenixDB db)
		{
			string message;
			using (TzSQLHelper sqlHelper = this.sqlHelper = new TzSQLHelper(this))
				return CheckDatabase(sqlHelper, db, null, out message, true, true, false, false, m => TzServer.LogMessage("TzServer.CheckDatabases", m), true);
		}

		/// <summary>
		/// The agent's check of a database (table ServerSettings: dbSettings holding it): checked,
		/// brought up to date and taken into use as at the server's start, by an internal session
		/// (a user's session may not open a database that needs its check); the answer's
		/// ErrorMessage tells how it went, on success too.
		/// </summary>
		internal TzCommandError bllCheckForDatabase()
		{
			ObbenixDB db = ReadAgentDB();
			string message;
			TzCommandError err;
			TzNetClient checker = server2.CreateNetClient(null, true);
			try
			{
				using (TzSQLHelper helper = checker.sqlHelper = new TzSQLHelper(checker))
					err = checker.CheckDatabase(helper, db, ds_in, out message, true, true, true, true, null, true);
			}
			finally
			{
				server2.UninitClient(checker);
			}
			AddErrorMessage(message);
			return err;
		}

		/// <summary>The agent's connection check of a database (table ServerSettings: dbSettings holding it).</summary>
		internal TzCommandError bllDbConnectionCheck()
		{
			string message;
			TzCommandError err = CheckConnectionDatabase(ReadAgentDB(), out message);
			return err == TzCommandError.OK ? err : AddErrorMessage(message);
		}

		/// <summary>The SQL Servers found (table SqlServer, column instance); Settings.useCache takes those found before.</summary>
		internal TzCommandError bllGetLocalSqlInstances()
		{
			List<string> instances = new List<string>();
			string message;
			TzCommandError err = GetSqlInstances(instances, (bool)ds_in.Tables["Settings"].Rows[0]["useCache"], out message);
			if (err != TzCommandError.OK)
				return AddErrorMessage(message);
			DataTable table = new DataTable("SqlServer");
			table.Columns.Add("instance", typeof(string));
			foreach (string instance in instances)
				table.Rows.Add(instance);
			AddOutTable(table);
			return err;
		}

		/// <summary>
		/// The databases of a SQL Server (table Settings: instance, login, password, sspi): table
		/// Database (name) and table Instance (its data folder dbPath, isLocal).
		/// </summary>
		internal TzCommandError bllGetLocalSqlInstanceDatabases()
		{
			DataRow row = ds_in.Tables["Settings"].Rows[0];
			ObbenixDB db = new ObbenixDB { Instance = (string)row["instance"], Login = row["login"] as string, Password = row["password"] as string, SSPI = (bool)row["sspi"] };
			List<string> databases = new List<string>();
			string dbPath, message;
			bool? isLocal;
			TzCommandError err = GetSqlDatabases(db, databases, true, out dbPath, out isLocal, out message);
			if (err != TzCommandError.OK)
				return AddErrorMessage(message);
			DataTable instance = new DataTable("Instance");
			instance.Columns.Add("dbPath", typeof(string));
			instance.Columns.Add("isLocal", typeof(bool));
			instance.Rows.Add(dbPath, isLocal.HasValue ? (object)isLocal.Value : DBNull.Value);
			AddOutTable(instance);
			DataTable table = new DataTable("Database");
			table.Columns.Add("name", typeof(string));
			foreach (string name in databases)
				table.Rows.Add(name);
			AddOutTable(table);
			return err;
		}

		/// <summary>
		/// The users dialog's data (TelbeNix TzFormUsers): the users (UserAccount, without their passwords
		/// and hashes) and groups (UserGroup) of the master database, the languages of the server's
		/// localization files (LocLanguage, as the login sends them), the clients (Client) and the
		/// company licences (CompanyLicense, LicenseInfo). Users and groups have the ID 0, as
		/// bllSaveUserAccount answers a saved user: the dialog saves a row of ID -1 as a new one.
		/// </summary>
		internal TzCommandError bllCreateDialogUsersData()
		{
			TzDataTable users = new TzDataTable(TzTable.UserAccount);
			foreach (JalraRex.MasterDB.UserAccount user in sqlHelper.UserAccounts.OrderBy(u => u.login))
			{
				user.userID = 0;
				users.Rows.Add(user.Row);
			}
			AddOutTable(users.Export(users.TableInfo.FilterPrimary.All ^ TzUserAccountFilter.salt ^ TzUserAccountFilter.passHash ^ TzUserAccountFilter.Password ^ TzUserAccountFilter.userCustomSettings | TzUserAccountFrnFilter.UserGroupName));
			TzDataTable groups = new TzDataTable(TzTable.UserGroup);
			foreach (JalraRex.MasterDB.UserGroup group in sqlHelper.UserGroups.OrderBy(g => g.name))
			{
				group.userGroupID = 0;
				groups.Rows.Add(group.Row);
			}
			AddOutTable(groups.Export());
			DataTable languages = new TzDataTable(TzTable.LocLanguage).Export();
			foreach (TzXMLFile file in new TzLocalizationFiles().Files)
				using (DataSet ds = new DataSet())
				{
					ds.ReadXml(file.FilePath, XmlReadMode.Auto);
					new TzDataRow(ds.Tables["LocLanguage"].Rows[0]).ExportToDataRow(languages);
				}
			AddOutTable(languages);
			TzCommandError err = bllGetClientList();
			return err == TzCommandError.OK ? GetCompanyLincenses() : err;
		}

		/// <summary>The clients a user has (table UserClient: login): the user's UserClient rows with their client's GUID.</summary>
		internal TzCommandError bllCreateDialogUsersGetUserClient()
		{
			TzCommandError err = CheckOnInputValues(ds_in, "UserClient", 1, "login", "System.String", -1);
			if (err != TzCommandError.OK)
				return err;
			TzDataTable table = new TzDataTable(TzTable.UserClient);
			foreach (TzDataRow row in sqlHelper.UserClientCache.FindUserClients((string)ds_in.Tables["UserClient"].Rows[0]["login"]))
				table.Rows.Add(row);
			AddOutTable(table.Export(TzFilter.EmptyFilter | TzUserClientFrnFilter.ClientGUID | TzUserClientFrnFilter.dbID));
			return err;
		}

		/// <summary>The users of a database (the database page's users count): its copies of the master database's users, without their passwords and hashes.</summary>
		internal TzCommandError bllDBUsers()
		{
			DBUsersQueryData d = new DBUsersQueryData();
			if ((d.err = d.ServerRead(readQuery)) == TzCommandError.None)
			{
				TzDataTable users = new TzDataTable(TzTable.UserAccount);
				foreach (JalraRex.MasterDB.UserAccount user in sqlHelper.GetDBUsersByDBID(d.dbID).OrderBy(u => u.login))
					users.Rows.Add(user.Row);
				d.users = users.Export(users.TableInfo.FilterPrimary.All ^ TzUserAccountFilter.salt ^ TzUserAccountFilter.passHash ^ TzUserAccountFilter.Password ^ TzUserAccountFilter.userCustomSettings);
			}
			d.ServerSend(sendQuery);
			return d.err;
		}

		/// <summary>The clients of a database (the database page's clients count), as the server's cache holds them.</summary>
		internal TzCommandError bllDBClients()
		{
			DBClientsQueryData d = new DBClientsQueryData();
			if ((d.err = d.ServerRead(readQuery)) == TzCommandError.None)
				d.clients = TzDataTable.FromList(sqlHelper.ClientCache.Clients.Where(c => TzIxtaVikHelper.EqualNoCase(c[TzClientFrnFilter.dbID].StringTrimValue, d.dbID)).ToList(), "Client").Export();
			d.ServerSend(sendQuery);
			return d.err;
		}

		/// <summary>The database the agent sends (table ServerSettings, dbSettings: its XML).</summary>
		private ObbenixDB ReadAgentDB()
		{
			return TzDBSettings.SettingsFromXML((string)ds_in.Tables["ServerSettings"].Rows[0]["dbSettings"]).Databases[0];
		}

		/// <summary>
		/// Checks a database of the instance: its schema version (table DBInfo) is read, on a
		/// connection of its own (so the server answers and the database is there: checkConnection
		/// asks no more). The state found goes into db and into the
		/// instance's entry of it (dbVersion, update needed, size, check done, Message, Error); message
		/// tells it. update: an outdated database is brought to the newest schema; activate: the
		/// database is taken into use (save: the instance is written, refresh: reloaded in
		/// sqlHelper's cache). progress gets the message of each step. ds: the query data of the
		/// command that asks it (not needed here).
		/// </summary>
		private TzCommandError CheckDatabase(TzSQLHelper sqlHelper, ObbenixDB db, DataSet ds, out string message, bool update, bool activate, bool save, bool refresh, Action<string> progress, bool checkConnection)
		{
			TzCommandError err = TzCommandError.OK;
			TzVersion version;
			message = ReadDBVersion(db, out version);
			if (message != null)
				err = TzCommandError.ClientDBIsWrong;
			if (err == TzCommandError.OK)
			{
				db.dbVersion = version;
				db.isUpdateNeeded = TzServer.GetScriptFiles(version).Count > 0;
				if (progress != null)
					progress(TzLocalization.Format("Database '{0}': version {1}", db.ID, version));
				if (db.IsUpdateNeeded && update)
				{
					// The update backs it up first, into its server's folder (the instance's entry of the server).
					if (db.Server == null)
						db.Server = InstanceSettings.DBSettings.GetServer(db.Instance);
					err = UpdateDatabase(db);
					if (err == TzCommandError.OK)
						db.isUpdateNeeded = false;
				}
			}
			if (err == TzCommandError.OK)
				db.DatabaseSize = SQLServerQueries.GetDatabaseSize(db);
			if (err == TzCommandError.OK && activate)
			{
				if (refresh && sqlHelper != null)
					sqlHelper.dbCache.Remove(db.ID);
				err = ActivateDB(db, false, save, refresh, ds);
			}
			if (message == null)
				message = err != TzCommandError.OK ? TzLocalization.GetEnumText(err)
					: db.IsUpdateNeeded ? TzLocalization.Format("Database '{0}' (version {1}) needs an update.", db.ID, db.dbVersion)
					: TzLocalization.Format("Database '{0}' (version {1}) is OK.", db.ID, db.dbVersion);
			if (progress != null)
				progress(message);
			ObbenixDB entry = InstanceSettings == null ? null : InstanceSettings.DBSettings.GetDB(db.ID);
			foreach (ObbenixDB item in new[] { db, entry })
			{
				if (item == null)
					continue;
				item.IsCheckNeeded = err != TzCommandError.OK;
				item.Error = err;
				item.Message = message;
				if (err == TzCommandError.OK)
				{
					item.dbVersion = db.dbVersion;
					item.isUpdateNeeded = db.isUpdateNeeded;
					item.DatabaseSize = db.DatabaseSize;
				}
			}
			return err;
		}

		/// <summary>The schema version the database holds (DBInfo.dbVersion); the message of a failure, else null.</summary>
		private static string ReadDBVersion(ObbenixDB db, out TzVersion version)
		{
			version = null;
			try
			{
				using (SqlConnection connection = new SqlConnection(SQLServerQueries.GetConnectionString(db)))
				using (SqlCommand command = new SqlCommand("SELECT TOP 1 dbVersion FROM DBInfo", connection))
				{
					connection.Open();
					object value = command.ExecuteScalar();
					version = new TzVersion(value == null || value == DBNull.Value ? null : value.ToString());
					return null;
				}
			}
			catch (SqlException ex)
			{
				return ex.Message;
			}
		}
	}
}
