using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using IxtaVik;

namespace JalraRex
{
	/// <summary>
	/// The database administration of the instance (create, delete, back up, restore, switch a
	/// database on and off) on the SQL Server of each database, through TzSQLManager.
	/// </summary>
	public sealed partial class TzNetClient
	{
		/// <summary>Connects to the database's server; the message of a failure, else null.</summary>
		private static string ConnectDB(TzSQLManager sqlManager, ObbenixDB db)
		{
			return sqlManager.Connect(db.Instance, db.SSPI, db.Login, db.Password);
		}

		/// <summary>
		/// The server of the database answers with the given credentials and the database is there
		/// (a connection of its own opens on it).
		/// </summary>
		private TzCommandError CheckConnectionDatabase(ObbenixDB db, out string message)
		{
			message = null;
			try
			{
				using (SqlConnection connection = new SqlConnection(SQLServerQueries.GetConnectionString(db)))
					connection.Open();
				return TzCommandError.OK;
			}
			catch (SqlException ex)
			{
				message = ex.Message;
				return TzCommandError.ExceptionNoMessage;
			}
		}

		/// <summary>Creates the database with the suite's schema, registers it in the instance and takes it into use.</summary>
		private TzCommandError DBCreate(ObbenixDB db, out string msg)
		{
			using (TzSQLManager sqlManager = new TzSQLManager())
			{
				msg = ConnectDB(sqlManager, db);
				if (msg == null)
					msg = sqlManager.CreateObbenixDB(db.Database, db.IsDefaultPath, true, db.DataPath, db.LogPath, db.WithData, db.IncludeTemplateClients);
			}
			if (msg != null)
				return TzCommandError.cmErrInitDB;
			db.isNew = false;
			InstanceSettings.DBSettings.AddDB(db, true);
			TzServer.Settings.SaveInstance(InstanceSettings, OnServerSettingsChanged);
			// Made at the scripts' version, it is taken into use as NewDatabase does.
			return ActivateDB(db, false, true, false, null);
		}

		/// <summary>Drops the database; unregisterDB also takes it out of the instance.</summary>
		private TzCommandError DBDelete(ObbenixDB db, bool unregisterDB, out string msg)
		{
			using (TzSQLManager sqlManager = new TzSQLManager())
			{
				msg = ConnectDB(sqlManager, db);
				if (msg == null)
					msg = sqlManager.DeleteDB(db.Database);
			}
			if (msg != null)
				return TzCommandError.cmErrInitDB;
			if (sqlHelper != null)
				sqlHelper.dbCache.Remove(db.ID);
			if (unregisterDB && InstanceSettings.DBSettings.IsDBExists(db))
			{
				InstanceSettings.DBSettings.RemoveDB(InstanceSettings.DBSettings.GetDB(db.ID));
				TzServer.Settings.SaveInstance(InstanceSettings, OnServerSettingsChanged);
			}
			return TzCommandError.OK;
		}

		/// <summary>
		/// The database page's Reindex/Shrink of a database of the instance (ShrinkDBQueryData: its
		/// ID), as the automation's action does it; the answer is the database's state afterwards
		/// (as the page's figures: its clients and users, active, size).
		/// </summary>
		internal TzCommandError bllDBShrink()
		{
			ShrinkDBQueryData d = new ShrinkDBQueryData();
			if ((d.err = d.ServerRead(readQuery)) == TzCommandError.None)
			{
				ObbenixDB db = InstanceSettings.DBSettings.GetDB(d.dbID);
				d.err = db == null ? TzCommandError.CannotFindDB : SQLServerQueries.ReindexShrinkDB(this, db);
				if (d.err == TzCommandError.OK)
				{
					d.countClients = sqlHelper.ClientCache.Count(c => string.Equals(c[TzClientFrnFilter.dbID].StringTrimValue, db.ID, StringComparison.OrdinalIgnoreCase));
					d.countUsers = sqlHelper.GetDBUsersByDBID(db.ID).Count;
					d.isInactive = db.IsInactive;
					d.dbSize = db.DatabaseSize;
				}
			}
			d.ServerSend(sendQuery);
			return d.err;
		}

		/// <summary>
		/// Backs the database up into backupPath (empty: the server's backup folder, in subDir),
		/// giving the path and size of the backup written; writeLog logs it in the server's log.
		/// </summary>
		internal TzCommandError DBBackup(ObbenixDB db, ref string backupPath, out string msg, out string backupSize, bool writeLog, string subDir, bool allowOverwrite, bool useZip)
		{
			backupSize = null;
			using (TzSQLManager sqlManager = new TzSQLManager())
			{
				msg = ConnectDB(sqlManager, db);
				if (msg == null)
					msg = sqlManager.BackupDB(db.Database, backupPath, subDir, allowOverwrite, useZip);
				if (msg == null)
				{
					backupPath = sqlManager.backupPath;
					backupSize = sqlManager.backupSize;
				}
			}
			if (writeLog)
				TzServer.LogMessage("TzNetClient.DBBackup", msg == null ? $"Backup of {db.ID}: {backupPath} ({backupSize})" : $"Backup of {db.ID} failed: {msg}");
			return msg == null ? TzCommandError.OK : TzCommandError.ExceptionNoMessage;
		}

		/// <summary>
		/// Restores the database from a backup file; with registerDB the database is added to the
		/// instance when it is not in it; writeLog logs it in the server's log.
		/// </summary>
		private TzCommandError DBRestore(ObbenixDB db, string backupFilePath, bool registerDB, out string msg, bool writeLog)
		{
			using (TzSQLManager sqlManager = new TzSQLManager())
			{
				msg = ConnectDB(sqlManager, db);
				if (msg == null)
					msg = sqlManager.RestoreDB(db.Database, backupFilePath);
			}
			if (writeLog)
				TzServer.LogMessage("TzNetClient.DBRestore", msg == null ? $"Restore of {db.ID} from {backupFilePath}" : $"Restore of {db.ID} failed: {msg}");
			if (msg != null)
				return TzCommandError.ExceptionNoMessage;
			if (registerDB && !InstanceSettings.DBSettings.IsDBExists(db))
			{
				InstanceSettings.DBSettings.AddDB(db, true);
				TzServer.Settings.SaveInstance(InstanceSettings, OnServerSettingsChanged);
			}
			return TzCommandError.OK;
		}

		/// <summary>
		/// Takes the database into use: it is marked active and sessions find it (the cache of
		/// databases); checkConnection first checks that its server answers, save writes the
		/// instance. ds: the query data of the command that asks it (not needed here).
		/// </summary>
		private TzCommandError ActivateDB(ObbenixDB db, bool checkConnection, bool save, bool refresh, DataSet ds)
		{
			if (checkConnection)
			{
				string message;
				TzCommandError err = CheckConnectionDatabase(db, out message);
				if (err != TzCommandError.OK)
				{
					AddErrorMessage(message, null);
					return err;
				}
			}
			db.IsInactive = false;
			// A database a session takes into use (one it made, or registered for an import) is
			// checked so: sessions may open it.
			ObbenixDB entry = InstanceSettings == null ? null : InstanceSettings.DBSettings.GetDB(db.ID);
			if (entry != null)
				entry.IsCheckNeeded = false;
			if (sqlHelper != null)
			{
				List<string> logins;
				if (refresh)
				{
					sqlHelper.dbCache.Remove(db.ID);
					sqlHelper.CleanCache(db.ID, out logins);
				}
				sqlHelper.dbCache.Add(db);
				TzCommandError err = LoadDBCache(db);
				if (err != TzCommandError.OK)
					return err;
			}
			if (save && InstanceSettings.DBSettings.IsDBExists(db))
			{
				InstanceSettings.DBSettings.GetDB(db.ID).IsInactive = false;
				TzServer.Settings.SaveInstance(InstanceSettings, OnServerSettingsChanged);
			}
			return TzCommandError.OK;
		}

		/// <summary>
		/// Fills the server's caches from the database taken into use: its clients with their fiscal
		/// years and VAT periods, the users' client rows, its user groups and users (their ids in it).
		/// </summary>
		private TzCommandError LoadDBCache(ObbenixDB db)
		{
			Dictionary<TzTable, Enum[]> frnFields = new Dictionary<TzTable, Enum[]>
			{
				{ TzTable.Client, new Enum[] { TzClientFrnFilter.dbID } },
				{ TzTable.FiscalYear, new Enum[] { TzFiscalYearFrnFilter.ClientGUID, TzFiscalYearFrnFilter.Client } },
				{ TzTable.VATPeriod, new Enum[] { TzVATPeriodFrnFilter.ClientGUID } },
				{ TzTable.UserClient, new Enum[] { TzUserClientFrnFilter.dbID, TzUserClientFrnFilter.Login, TzUserClientFrnFilter.ClientGUID, TzUserClientFrnFilter.GUID, TzUserClientFrnFilter.ClientName } },
				{ TzTable.UserGroup, new Enum[] { TzUserGroupFrnFilter.dbID } },
				{ TzTable.UserAccount, new Enum[] { TzUserAccountFrnFilter.dbID } },
			};
			Dictionary<TzTable, TzDataTable> tables = new Dictionary<TzTable, TzDataTable>();
			TzCommandError err = sqlHelper.InitSQL(db, null, false);
			foreach (KeyValuePair<TzTable, Enum[]> table in frnFields)
			{
				if (err != TzCommandError.OK)
					break;
				TzDBManager dbm = sqlHelper.DBM;
				dbm.Table = table.Key;
				dbm.AutoSetDBID = true;
				foreach (Enum field in table.Value)
					dbm.FrnFlt = dbm.FrnFlt | field;
				TzDataTable dt;
				err = dbm.dbSelect(out dt);
				tables[table.Key] = dt;
			}
			if (err == TzCommandError.OK)
			{
				sqlHelper.ClientCache.Add(tables[TzTable.Client]);
				sqlHelper.ClientCache.AddFiscalYears(db.ID, tables[TzTable.FiscalYear]);
				sqlHelper.ClientCache.AddVATPeriods(db.ID, tables[TzTable.VATPeriod]);
				sqlHelper.UserClientCache.Refresh(tables[TzTable.UserClient]);
				// The table's own DBID column comes before the looked-up one.
				foreach (TzDataRow user in tables[TzTable.UserAccount].Rows)
					user[TzUserAccountFrnFilter.dbID].Value = db.ID;
				err = sqlHelper.RefreshUserGroups(tables[TzTable.UserGroup].Rows);
				if (err == TzCommandError.OK)
					err = sqlHelper.RefreshUsers(tables[TzTable.UserAccount].Rows, tables[TzTable.UserClient].Rows, true);
			}
			return sqlHelper.DoneSQL(err);
		}

		/// <summary>Takes the database out of use: marked inactive, sessions no longer find it nor its clients and users.</summary>
		private TzCommandError DeactivateDB(ObbenixDB db, bool clearPools)
		{
			db.IsInactive = true;
			if (sqlHelper != null)
			{
				List<string> logins;
				sqlHelper.dbCache.Remove(db.ID);
				sqlHelper.CleanCache(db.ID, out logins);
			}
			if (clearPools)
				System.Data.SqlClient.SqlConnection.ClearAllPools();
			return TzCommandError.OK;
		}

		/// <summary>
		/// Reads the state of a database (null: the session's current one, as a copy): how many
		/// clients it holds and, with withUsers, how many users; db.Error tells whether it could
		/// be read.
		/// </summary>
		private void GetDBInfo(ref ObbenixDB db, bool withUsers)
		{
			if (db == null)
				db = new ObbenixDB(sqlHelper.DB, false, false);
			TzDBManager dbm = new TzDBManager(this, false);
			dbm.Table = TzTable.Client;
			int count;
			db.Error = dbm.dbCount(out count);
			db.CountClients = db.Error == TzCommandError.OK ? count : 0;
			if (withUsers)
			{
				string dbID = db.ID;
				db.CountUsers = sqlHelper.UserAccounts.Count(x => string.Equals(x.dbID, dbID, StringComparison.OrdinalIgnoreCase));
			}
		}

		/// <summary>After the instance's settings were saved: the session works on the saved ones.</summary>
		private void OnServerSettingsChanged(ObbenixInstance instance)
		{
			if (instance != null && string.Equals(instance.Name, InstanceSettings.Name, StringComparison.OrdinalIgnoreCase))
				instanceSettings = instance;
		}
	}
}
