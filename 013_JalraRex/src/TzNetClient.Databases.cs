using System;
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

		/// <summary>Creates the database with the suite's schema and registers it in the instance.</summary>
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
			return TzCommandError.OK;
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
			if (sqlHelper != null)
			{
				if (refresh)
					sqlHelper.dbCache.Remove(db.ID);
				sqlHelper.dbCache.Add(db);
			}
			if (save && InstanceSettings.DBSettings.IsDBExists(db))
			{
				InstanceSettings.DBSettings.GetDB(db.ID).IsInactive = false;
				TzServer.Settings.SaveInstance(InstanceSettings, OnServerSettingsChanged);
			}
			return TzCommandError.OK;
		}

		/// <summary>Takes the database out of use: marked inactive, sessions no longer find it.</summary>
		private TzCommandError DeactivateDB(ObbenixDB db, bool clearPools)
		{
			db.IsInactive = true;
			if (sqlHelper != null)
				sqlHelper.dbCache.Remove(db.ID);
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
