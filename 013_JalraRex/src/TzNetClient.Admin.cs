using System;
using System.Data;
using System.Data.SqlClient;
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

		/// <summary>At the server's start: checks the database and brings it up to date; the server's log tells how it went.</summary>
		internal TzCommandError CheckDatabaseOnStart(ObbenixDB db)
		{
			string message;
			using (TzSQLHelper sqlHelper = this.sqlHelper = new TzSQLHelper(this))
				return CheckDatabase(sqlHelper, db, null, out message, true, false, false, false, m => TzServer.LogMessage("TzServer.CheckDatabases", m), true);
		}

		/// <summary>
		/// Checks a database of the instance: its schema version (table DBInfo) is read, on a
		/// connection of its own (so the server answers and the database is there: checkConnection
		/// asks no more). The state found goes into db and into the
		/// instance's entry of it (dbVersion, update needed, check done, Message, Error); message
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
					err = UpdateDatabase(db);
					if (err == TzCommandError.OK)
						db.isUpdateNeeded = false;
				}
			}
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
