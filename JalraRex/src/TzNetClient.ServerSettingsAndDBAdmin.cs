/*
 * Server-side handlers of a client session for administering an instance and its SQL databases.
 * They read request rows from ds_in, act on ObbenixInstance settings or call the create, backup,
 * restore, delete and SQL-memory helpers, and write results to ds_out, to sendQuery attachments or
 * to progress queries. Instance edits go through TzServer.Settings and are persisted with
 * SaveInstance. Database list edits are compared with the stored list before any activation or
 * deactivation. Each handler returns a TzCommandError, where None means success, and several read
 * or set the session's err field.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Threading;
using System.Security;
using System.Security.Cryptography;
using IxtaVik;

namespace JalraRex
{
	public sealed partial class TzNetClient: INetClient, IDisposable, IQueryManager, IDBInfo, IObbenixInstanceManager, IDBInterface, IDBInfoProvider, IErrorManager {
		/// <summary>
		/// Applies one Settings row to an instance: the current one, or the one named in an
		/// optional instance column. Connection fields set changed, which later flags a restart.
		/// REST and web hosting fields set rstUpdate, which reconfigures the REST host instead. The
		/// database list arrives as XML and is validated against all instances before it replaces
		/// the stored list.
		/// </summary>
		internal TzCommandError bllSetServerSettings()
		{
			TzCommandError TempError = TzCommandError.None;
			string newServerInstance = TzTypesSettings.ServerInstance;
			ObbenixInstance instance = null;

			instance = TzServer.Settings.Current;

			DataTable table = ds_in.Tables["Settings"];
			// A missing or empty table is rejected before any setting is touched.
			if (table == null || table.Rows.Count == 0)
				return TzCommandError.RequestInvalid;

			bool changed = false;

			DataRow row = table.Rows[0];

			if (table.Columns.Contains("instance")) {
				newServerInstance = table.Rows[0]["instance"].ToString();
				// The named instance becomes the edit target; every later field is written to it,
				// not to Current.
				instance = TzServer.Settings[newServerInstance];
			}

			// Changes TzTypesSettings.ServerInstance, which is later compared with instance.Name
			// when deciding whether a restart is needed.
			if (table.Columns.Contains("serverInstance"))
			{
				string serverInstance = (string)row["serverInstance"];
				if (TzTypesSettings.ServerInstance != serverInstance)
				{
					TzTypesSettings.ServerInstance = serverInstance;
					changed = true;
				}
			}

			string newSysLogin = (string)row["sysLogin"];
			if (instance.SysLogin != newSysLogin)
			{
				instance.SysLogin = newSysLogin;
				// The pass hash is regenerated whenever the system login changes, just as
				// bllSetPassword does for a new password.
				instance.GeneratePassHash(null);
				changed = true;
			}

			string newIP = (string)row["ip"];
			if (instance.ServerIP != newIP)
			{
				instance.ServerIP = newIP;

				changed = true;
			}

			// The unboxing cast needs a UInt16 column; any other numeric type throws
			// InvalidCastException.
			ushort newPort = (ushort)row["port"];
			if (instance.ServerPort != newPort)
			{
				instance.ServerPort = newPort;

				changed = true;
			}

			bool newSSL = (bool)row["onlySSL"];
			if (instance.OnlySSL != newSSL)
			{
				// SSL-only mode needs a certificate: with an empty CertThumbprint, a request for
				// true still stores false, yet changed is set either way.
				instance.OnlySSL = string.IsNullOrEmpty(instance.CertThumbprint) ? false : newSSL;

				changed = true;
			}

			if (instance.AllowRemoteConnections != (bool)row["allowRemoteConnections"])
			{
				instance.AllowRemoteConnections = (bool)row["allowRemoteConnections"];
				changed = true;
			}

			// Working lists: databases to add, to edit and to remove, plus the ones to activate
			// and deactivate once the new list is accepted.
			List<ObbenixDB> toRegisterDBs = new List<ObbenixDB>();
			List<ObbenixDB> toChangeDBs = new List<ObbenixDB>();
			List<ObbenixDB> toUnregisterDBs = new List<ObbenixDB>();
			List<ObbenixDB> toActivateDBs = new List<ObbenixDB>();
			List<ObbenixDB> toDeactivateDBs = new List<ObbenixDB>();

			string dbSettingsXML = (string)row["dbSettings"];
			TzDBSettings dbSettingsNew = new TzDBSettings();
			// The incoming list is parsed, cleared and rebuilt through AddDB, then serialized with
			// the same keys as the stored list below, so the string comparison sees both lists in
			// one form.
			dbSettingsNew.FromXML(dbSettingsXML);
			IReadOnlyList<ObbenixDB> dbs2Remove = dbSettingsNew.Databases;
			dbSettingsNew.Clear();
			foreach (ObbenixDB db in dbs2Remove)
				dbSettingsNew.AddDB(db, true);
			dbSettingsXML = dbSettingsNew.ToXML(default(TzSettingsKey), TzSettingsKey.Service, TzSettingsKey.Site);

			// This is a detached copy of the stored list, made by an XML round trip; it outlives
			// the reload of instance.DBSettings in the finally block.
			string dbSettingsXMLold = instance.DBSettings.ToXML(default(TzSettingsKey), TzSettingsKey.Service, TzSettingsKey.Site);
			TzDBSettings dbSettingsOld = new TzDBSettings();
			dbSettingsOld.FromXML(dbSettingsXMLold);
			foreach (ObbenixDB db in dbSettingsOld.Databases)
			{
				ObbenixDB dbi = instance.DBSettings.GetDB(db.ID);
				db.Message = dbi.Message;
				db.Error = dbi.Error;
				db.isUpdateNeeded = dbi.isUpdateNeeded;
				db.DatabaseSize = dbi.DatabaseSize;
				db.CountUsers = dbi.CountUsers;
				db.CountClients = dbi.CountClients;
			}

			// Only a differing serialized list goes through validation and reload; equal XML
			// leaves the database list and its status untouched.
			if (dbSettingsXMLold != dbSettingsXML)
			{
				try
				{
					// Maps each database ID, case-insensitively, to the alias of the first
					// instance holding it, including the instance being edited; used to explain
					// duplicate registrations.
					Dictionary<string, string> dbList = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
					foreach (ObbenixInstance instancei in TzServer.Settings.Instances)
						foreach (ObbenixDB db in instancei.DBSettings.Databases)
							if (!dbList.ContainsKey(db.ID))
								dbList.Add(db.ID, instancei.AliasName);

					// A single invalid entry rejects the whole list with DBDetach; the finally
					// block then reloads the old XML.
					foreach (ObbenixDB db in dbSettingsNew.Databases)
						if (db.IsInvalid)
						{
							TZ_CI.AddErrorMessage(TzLocalization.CreateText(261613, "Invalid database: '{0}'", db), null);
							TempError = TzCommandError.DBDetach;
							return TempError;
						}

					// Matching is by ID. IDs in the new list but not in the instance are
					// registered, and IDs only in the instance are unregistered. Registered ones
					// are also activated and unregistered ones deactivated.
					toRegisterDBs.AddRange(dbSettingsNew.Databases.Where(db => !instance.IsDBExists(db.ID)).ToArray());
					toUnregisterDBs.AddRange(instance.DBSettings.Databases.Where(db => !dbSettingsNew.IsDBExists(db.ID)).ToArray());

					toActivateDBs.AddRange(toRegisterDBs);
					toDeactivateDBs.AddRange(toUnregisterDBs);

					// Besides choosing changed databases, the predicate fills the activate and
					// deactivate lists when an existing database flips IsInactive. That side
					// effect happens only because ToArray enumerates it here. A database counts as
					// changed when its serialized form differs from the stored one.
					toChangeDBs.AddRange(dbSettingsNew.Databases.Where(db =>
					{
						ObbenixDB old = instance.DBSettings.GetDB(db.ID);
						if (old == null)
							return false;
						if (old != null && db.IsInactive != old.IsInactive)
						{
							if (db.IsInactive)
								toDeactivateDBs.Add(db);
							else
								toActivateDBs.Add(db);
						}
						return ObbenixDB.ToXML(old, default(TzSettingsKey)) != ObbenixDB.ToXML(db, default(TzSettingsKey));
					}).ToArray());

					// A new ID already known to any instance rejects the list. If the holder is
					// this instance's alias, the message says already registered; otherwise it
					// names the other instance.
					foreach (ObbenixDB db in toRegisterDBs)
						if (dbList.ContainsKey(db.ID))
						{
							string instancename = dbList[db.ID];
							if (TzIxtaVikHelper.EqualNoCase(instancename, instance.AliasName))
								TZ_CI.AddErrorMessage(TzLocalization.CreateText(261614, "Database allready registered: '{0}'", db), null);
							else
								TZ_CI.AddErrorMessage(TzLocalization.CreateText(261616, "Database '{0}' is using by another Obbenix Instance: '{1}'", db, instancename), null);
							TempError = TzCommandError.DBDetach;
							return TempError;
						}
				}
				catch (Exception)
				{
					// Any exception returns Unknown; the finally block still restores the old
					// list.
					TempError = TzCommandError.Unknown;
					return TempError;
				}
				finally
				{
					// This runs on every exit from the try. The new XML is applied only when no
					// error was set; otherwise the old XML is reloaded. Either way the status
					// fields saved in dbSettingsOld are copied back by ID, and databases new to
					// the list have no entry there and keep their defaults.
					if (TempError == TzCommandError.None)
						instance.DBSettings.FromXML(dbSettingsXML);
					else
						instance.DBSettings.FromXML(dbSettingsXMLold);
					foreach (ObbenixDB dbi in instance.DBSettings.Databases)
					{
						ObbenixDB dbo = dbSettingsOld.GetDB(dbi.ID);
						if (dbo != null)
						{
							dbi.Message = dbo.Message;
							dbi.Error = dbo.Error;
							dbi.isUpdateNeeded = dbo.isUpdateNeeded;
							dbi.DatabaseSize = dbo.DatabaseSize;
							dbi.CountUsers = dbo.CountUsers;
							dbi.CountClients = dbo.CountClients;
						}
					}
				}
			}

			// rstUpdate collects REST and web-app changes; these do not set changed, so they never
			// flag a restart.
			bool rstUpdate = false;
			bool newHostRestApi = (bool)row["hostRestApi"];
			if (instance.HostRestApi != newHostRestApi)
			{
				instance.HostRestApi = newHostRestApi;
				rstUpdate = true;
			}

			bool newHostWebApp = (bool)row["hostWebApp"];
			if (instance.HostWebApp != newHostWebApp)
			{
				instance.HostWebApp = newHostWebApp;
				rstUpdate = true;
			}

			string newRestAddress = (string)row["restAddress"];
			if (instance.RestAddress != newRestAddress)
			{
				instance.RestAddress = newRestAddress;
				rstUpdate = true;
			}

			ushort newRestApiPort = (ushort)row["restApiPort"];
			if (instance.RestApiPort != newRestApiPort)
			{
				instance.RestApiPort = newRestApiPort;
				rstUpdate = true;
			}

			string newRestCertThumbprint = (string)row["restCertThumbprint"];
			if (instance.RestCertThumbprint != newRestCertThumbprint)
			{
				instance.RestCertThumbprint = newRestCertThumbprint;
				rstUpdate = true;
			}

			// Activation work runs only once the SQL cache exists, and it runs under syncCache.
			// Deactivation comes first, and only for databases that were active in the old
			// snapshot; every database in toActivateDBs is then activated. The first failure
			// returns before the instance is saved.
			if (TzSQLHelper.isCacheInited)
			{
				lock (TzSQLHelper.syncCache)
				{
					foreach (ObbenixDB db in toDeactivateDBs)
					{
						if (!dbSettingsOld.GetDB(db.ID).IsInactive)
						{
							TempError = DeactivateDB(db, true);
							if (TempError != TzCommandError.None)
								return TempError;
						}
					}
					foreach (ObbenixDB db in toActivateDBs)
					{
						TempError = ActivateDB(db, true, true, true, null);
						if (TempError != TzCommandError.None)
							return TempError;
					}
				}
			}

			// Persists the edited instance, passing OnServerSettingsChanged as the callback for
			// this save.
			TzServer.Settings.SaveInstance(instance, OnServerSettingsChanged);

			// The reply carries a pass key the instance builds from the upper-cased install code,
			// after any login change above.
			string installCode = (string)row["installCode"];
			System.Data.DataTable resultTable = new System.Data.DataTable("Info");
			resultTable.Columns.Add("passkey", typeof(string));

			System.Data.DataRow resultRow = resultTable.NewRow();
			resultRow["passkey"] = instance.GeneratePassKey(installCode.ToUpper(), null, null, null);
			resultTable.Rows.Add(resultRow);
			AddOutTable(resultTable, null, true);

			// A restart is flagged only when the edited instance is the server's own instance and
			// a connection field changed; edits to the database list alone do not flag it.
			if (instance.Name == TzTypesSettings.ServerInstance && changed)
				isRestartNeeded = true;

			// Also writes the resulting settings to the output; an error from that step replaces
			// success.
			TempError = bllGetServerSettings();
			if (TempError != TzCommandError.None)
				return TempError;

			// If the session's own instance was edited, the session login follows the new system
			// login.
			if (instance.NameIs(InstanceSettings.Name))
				login = instance.SysLogin;

			// With hosting on, a running REST host first receives the new settings and is stopped
			// and started only if SendSettingsToRest returns false; a stopped host is started.
			// With hosting off, the host is stopped.
			if (rstUpdate)
			{
				if (instance.HostRestApi)
					if (server2.IsRestStarted)
					{
						if (!server2.SendSettingsToRest(instance))
						{
							server2.StopRestAPI();
							server2.StartRestAPI();
						}
					}
					else
						server2.StartRestAPI();
				else
					server2.StopRestAPI();
			}

			return TempError;
		}

		/// <summary>
		/// Sets the backup path of the named instance and saves it; an unknown name is ignored and
		/// the handler still returns None.
		/// </summary>
		internal TzCommandError bllSetInstanceSettings()
		{
			TzCommandError TempError = TzCommandError.None;

			DataRow row = ds_in.Tables["Settings"].Rows[0];
			string instancename = (string)row["instance"];
			string backupDBPath = (string)row["backupDBPath"];

			if (TzServer.Settings.Contains(instancename))
			{
				ObbenixInstance ti = TzServer.Settings[instancename];
				ti.BackupDBPath = backupDBPath;

				TzServer.Settings.SaveInstance(ti, null);
			}

			return TempError;
		}

		/// <summary>
		/// Changes the current instance's system password. The old password must match exactly,
		/// then new and verify must match; each failure has its own error and leaves the settings
		/// unchanged. The reply holds a pass key for the given install code.
		/// </summary>
		internal TzCommandError bllSetPassword()
		{
			TzCommandError TempError = TzCommandError.None;

			DataRow row = ds_in.Tables["SystemLogin"].Rows[0];
			string password = (string)row["password"];
			string newPassword = (string)row["newPassword"];
			string verifyPassword = (string)row["verifyPassword"];
			string installCode = (string)row["installCode"];

			if (password != TzServer.Settings.Current.SysPassword)
				return TzCommandError.SetPasswordOldInvalid;

			if (newPassword != verifyPassword)
				return TzCommandError.SetPasswordNewVerifyMatch;

			ObbenixInstance instance = TzServer.Settings.Current;
			instance.SysPassword = newPassword;
			// The pass keys come from the password's hash: the old ones no longer log in.
			instance.GeneratePassHash(null);
			TzServer.Settings.SaveInstance(instance, null);

			DataTable resultTable = new DataTable("Info");
			resultTable.Columns.Add("passkey", typeof(string));

			DataRow resultRow = resultTable.NewRow();
			resultRow["passkey"] = instance.GeneratePassKey(installCode.ToUpper(), null, null, null);
			resultTable.Rows.Add(resultRow);
			AddOutTable(resultTable, null, true);

			return TempError;
		}

		/// <summary>
		/// Builds an ObbenixDB from the Settings row and hands it to DBCreate. Every column read
		/// here must be present, and the helper's message is reported only on failure.
		/// </summary>
		internal TzCommandError bllDBCreate()
		{
			DataRow row = ds_in.Tables["Settings"].Rows[0];
			string instance = (string)row["instance"];
			string login = (string)row["login"];
			string password = (string)row["password"];
			string database = (string)row["database"];
			bool sspi = (bool)row["sspi"];
			bool withData = (bool)row["withData"];
			bool useScript = (bool)row["useScript"];
			bool isDefaultPath = (bool)row["isDefaultPath"];
			// The agent sends no paths (null) for the server's default path.
			string dataPath = row["dbDataPath"] as string;
			string logPath = row["dbLogPath"] as string;
			bool includeTemplateClients = (bool)row["includeTemplateClients"];

			ObbenixDB newDb = new ObbenixDB();
			newDb.Instance = instance;
			newDb.Login = login;
			newDb.Password = password;
			newDb.Database = database;
			newDb.SSPI = sspi;
			newDb.WithData = withData;
			newDb.IsDefaultPath = isDefaultPath;
			newDb.UseScript = useScript;
			newDb.DataPath = dataPath;
			newDb.LogPath = logPath;
			newDb.IncludeTemplateClients = includeTemplateClients;

			string msg = null;
			TzCommandError TempError = DBCreate(newDb, out msg);
			if (TempError != TzCommandError.None && msg != null)
				AddErrorMessage(msg, null);
			return TempError;
		}

		internal TzCommandError bllDBBackupPrepare()
		{
			// withDocs starts true, so a request without a Settings row asks about the first
			// registered database itself.
			bool withDocs = true;

			// Archive backup only over current db
			DataTable table = ds_in.Tables["Settings"];
			if (table != null && table.Rows.Count > 0)
			{
				ObbenixDB dbObbenix = InstanceSettings.DBSettings.Databases.Count > 0 ? InstanceSettings.DBSettings.Databases[0] : new ObbenixDB();

				DataRow row = table.Rows[0];
				string instance = dbObbenix.Instance;
				string database = dbObbenix.Database;
				if (table.Columns.Contains("instance"))
				{
					instance = (string)row["instance"];
				}
				if (table.Columns.Contains("database"))
				{
					database = (string)row["database"];
				}
				// Example: the first database is on instance A, and the request names instance A
				// but another database, so withDocs becomes false. The comparison is
				// case-sensitive.
				withDocs = (dbObbenix.Instance == instance) && (dbObbenix.Database == database);
			}

			table = ds_out.Tables.Add("Settings");
			table.Columns.Add("withDocs", typeof(bool));
			DataRow rowOut = table.NewRow();
			// An empty archive turns the answer to false whatever was requested.
			rowOut["withDocs"] = withDocs && !OnTransactionFileManager.IsArchiveEmpty();
			table.Rows.Add(rowOut);

			return TzCommandError.None;
		}

		/// <summary>
		/// Backs up every checked database on every checked server of a settings list. It sends a
		/// progress query before and after each one, and returns the list with per-database results
		/// as XML.
		/// </summary>
		internal TzCommandError bllDBBackupBatch()
		{
			string msg = null;

			if (!IsSysLogin && !Access(TzAccessArea.App, TzAccessMethod.Read))
				return TzCommandError.AccessDenied;

			TzDBSettings dbSettings = null;

			DataTable table = ds_in.Tables["Settings"];
			// Without exactly one row holding non-null dbSettings XML, an empty list is used,
			// which ends in DatabaseListEmpty.
			if (table == null || table.Rows.Count != 1 || !table.Columns.Contains("dbSettings") || table.Rows[0].IsNull("dbSettings"))
				dbSettings = new TzDBSettings();
			else
				dbSettings = TzDBSettings.SettingsFromXML(table.Rows[0]["dbSettings"].ToString());

			bool processed = false;

			foreach (ObbenixSQLServer server in dbSettings.Servers)
				if (server.Checked)
					foreach (ObbenixDB dbtmp in server.Databases)
						if (dbtmp.Checked)
						{
							processed = true;
							try
							{
								// First progress message: state false marks the database as
								// started.
								using (TzQuery query = CreateQuery())
								{
									query.Cmd = TzCommand.DBBackupBatch;
									query.QueryType = TzQueryType.Result;
									query.Result = TzCommandError.None;
									DataTable resultTable = query.DS.Tables.Add("DB");
									resultTable.Columns.Add("dbID", typeof(string));
									resultTable.Columns.Add("state", typeof(bool));
									resultTable.Columns.Add("path", typeof(string));
									resultTable.Columns.Add("msg", typeof(string));
									resultTable.Rows.Add(dbtmp.ID, false, dbtmp.BackupPath, string.Empty);
									SendQuery(query);
								}

								string backupPath = dbtmp.BackupPath;
								TzServer.LogMessage(null, $"Backup DB {dbtmp.ID} ...");
								// The subfolder is passed only when UseDateSubdir is set. DBBackup
								// may change backupPath, and the final path is stored back on the
								// entry.
								err = DBBackup(dbtmp, ref backupPath, out msg, out string backupSize, true, dbSettings.UseDateSubdir ? dbSettings.SubDir : null,
									dbSettings.AllowOverwrite, dbSettings.UseZip);
								TzServer.LogMessage(null, $"Backup DB {dbtmp.ID} Result: {(err == TzCommandError.None ? "OK" : msg)}");
								dbtmp.Error = err;
								dbtmp.Message = msg;
								dbtmp.BackupPath = backupPath;
								dbtmp.BackupSize = backupSize;
							}
							catch (ThreadAbortException)
							{
								throw;
							}
							catch (Exception ex)
							{
								msg = ex.GetBaseException().Message;
								dbtmp.Error = TzCommandError.Unknown;
								dbtmp.Message = msg;
							}
							finally
							{
								if (dbtmp.Error == TzCommandError.None)
								{
									// A successful path is recorded relative to the server's
									// backup folder, skipping the separator. For example,
									// C:\Backup and C:\Backup\Db1.bak give Db1.bak, which is added
									// to Backups only once.
									string backup = dbtmp.BackupPath.Substring(server.BackupPath.Length + 1);
									if (dbtmp.Backups.Find(b => b == backup) == null)
										dbtmp.Backups.Add(backup);
								}
									
								// Second progress message, sent on every outcome: state true, with
								// OK or the error text.
								using (TzQuery query = CreateQuery())
								{
									query.Cmd = TzCommand.DBBackupBatch;
									query.QueryType = TzQueryType.Result;
									query.Result = dbtmp.Error;
									DataTable resultTable = query.DS.Tables.Add("DB");
									resultTable.Columns.Add("dbID", typeof(string));
									resultTable.Columns.Add("state", typeof(bool));
									resultTable.Columns.Add("path", typeof(string));
									resultTable.Columns.Add("msg", typeof(string));
									resultTable.Rows.Add(dbtmp.ID, true, dbtmp.BackupPath, dbtmp.Error == TzCommandError.None ? "OK" : dbtmp.Message);
									SendQuery(query);
								}
							}
							// err is reset after each database, so failures are reported per
							// database and do not fail the batch.
							err = TzCommandError.None;
						}
						
						
			if(!processed)
				return TzCommandError.DatabaseListEmpty;

			// The result is the same list serialized back, now carrying errors, messages, paths,
			// sizes and backup names.
			table = ds_out.Tables.Add("Result");
			table.Columns.Add("dbSettings", typeof(string));
			table.Rows.Add(dbSettings.ToXML(TzSettingsKey.Service, TzSettingsKey.Site));

			return TzCommandError.None;
		}

		/// <summary>
		/// Backs up one database to a temporary file and attaches it to the reply. The target
		/// starts as a copy of the first registered database. It is replaced by the database stored
		/// for the session's client when the client cache has one, then overridden column by column
		/// from the Settings row.
		/// </summary>
		internal TzCommandError bllDBBackup()
		{
			ObbenixDB database = new ObbenixDB();
			if (InstanceSettings.DBSettings.Databases.Count > 0)
				database.Import(InstanceSettings.DBSettings.Databases[0]);

			if (!IsSysLogin && !Access(TzAccessArea.App, TzAccessMethod.Read))
				return TzCommandError.AccessDenied;

			if (clientGUID != Guid.Empty)
			{
				TzDataRow rowD = TzSQLHelper.clientCache[clientGUID];
				if (rowD != null)
					database = ObbenixDB.FromID(rowD[TzClientFrnFilter.LOGINS_Info8].StringTrimValue, false);
			}

			bool withDocs = false;
			bool withCompression = false;
			DataTable table = ds_in.Tables["Settings"];
			if (table != null && table.Rows.Count > 0)
			{
				DataRow row = table.Rows[0];

				if (table.Columns.Contains("withDocs"))
				{
					withDocs = (bool)row["withDocs"];
				}

				if (table.Columns.Contains("withCompression"))
				{
					withCompression = (bool)row["withCompression"];
				}

				if (table.Columns.Contains("dbSettings"))
					return TzCommandError.NotImplemented;

				string instance = database.Instance;
				string name = database.Database;
				if (table.Columns.Contains("instance"))
				{
					instance = (string)row["instance"];
				}
				if (table.Columns.Contains("database"))
				{
					name = (string)row["database"];
				}
				if (table.Columns.Contains("login"))
				{
					database.Login = (string)row["login"];
				}
				if (table.Columns.Contains("password"))
				{
					database.Password = (string)row["password"];
				}
				if (table.Columns.Contains("sspi"))
				{
					database.SSPI = (bool)row["sspi"];
				}
				if (database.Instance != instance || database.Database != name)
				{
					database.Instance = instance;
					database.Database = name;
				}
			}

			// The temporary file is named after the database: Sales gives Sales.backup.
			string filePath = TzTypesSettings.GetTempFileFullPath(database.Database + ".backup", true);
			// The backup is made without a subfolder or zip, overwriting any existing file.
			TzCommandError error = DBBackup(database, ref filePath, out string resultMsg, out _, false, null, true, false);
			if (error == TzCommandError.None)
			{
				List<string> del = new List<string>();
				del.Add(filePath);
				if (withDocs)
				{
					string docsPath = OnTransactionFileManager.ArchiveRootFolder();
					if (!string.IsNullOrEmpty(docsPath))
						del.Add(docsPath);
				}
				// Documents travel only in the zip, so without compression withDocs has no effect.
				// With compression, the listed inputs are zipped into one .zip file and then
				// deleted, and the attachment points to the zip.
				if (withCompression)
				{
					filePath = Path.ChangeExtension(filePath, ".zip");
					TzUtils.ZipAll(1, del.ToArray(), filePath, null, null, true);
					TzUtils.DeleteFiles(del.ToArray());
				}
				TzQueryAttachment attachment = new TzQueryAttachment("backup", filePath, false, 0);
				attachment.removable = !isInternal;
				sendQuery.Attachments.Add(attachment);
			} else {
				// A failed backup leaves no temporary file behind.
				TzUtils.DeleteFile(filePath);
			}
			return error;
		}

		/// <summary>
		/// Restores a database from the attached backup file, optionally unzipping it and restoring
		/// the documents archive it carries. A target registered in this instance while the server
		/// runs is deactivated first and activated again after the restore.
		/// </summary>
		internal TzCommandError bllDBRestore()
		{
			if (!IsSysLogin && !Access(TzAccessArea.Backup, TzAccessMethod.Restore))
				return TzCommandError.AccessDenied;

			TzQueryAttachment attachment = readQuery.Attachments["backup"];
			if (attachment == null)
				return TzCommandError.RequestInvalid;

			bool withDocs = false;
			bool withCompression = false;

			string backupFilePath = attachment.filePath;
			string backupDocs = null;
			string backupZIPPath = null;

			bool activated = false;

			ObbenixDB database = new ObbenixDB();
			try
			{
				if (InstanceSettings.DBSettings.Databases.Count > 0)
					database.Import(InstanceSettings.DBSettings.Databases[0]);

				if (clientGUID != Guid.Empty)
				{
					TzDataRow rowD = TzSQLHelper.clientCache[clientGUID];
					if (rowD != null)
						database = ObbenixDB.FromID(rowD[TzClientFrnFilter.LOGINS_Info8].StringTrimValue, false);
				}

				DataTable table = ds_in.Tables["Settings"];
				if (table != null && table.Rows.Count > 0)
				{
					DataRow row = table.Rows[0];
					if (table.Columns.Contains("instance"))
					{
						database.Instance = (string)row["instance"];
					}
					if (table.Columns.Contains("database"))
					{
						database.Database = (string)row["database"];
					}

					ObbenixDB databaseTmp = InstanceSettings.DBSettings.GetDB(database.ID);
					// activated is true only for a database registered in this instance while the
					// server is running. Its stored settings are imported, and the login, password
					// and sspi columns still override them.
					if (activated = (databaseTmp != null && TzServer.Instance.IsRunning))
						database.Import(databaseTmp);

					if (table.Columns.Contains("login"))
					{
						database.Login = (string)row["login"];
					}
					if (table.Columns.Contains("password"))
					{
						database.Password = (string)row["password"];
					}
					if (table.Columns.Contains("sspi"))
					{
						database.SSPI = (bool)row["sspi"];
					}

					if (table.Columns.Contains("withDocs"))
					{
						withDocs = (bool)row["withDocs"];
					}

					if (table.Columns.Contains("withCompression"))
					{
						withCompression = (bool)row["withCompression"];
					}
				}

				TzCommandError tempError = TzCommandError.None;

				if (activated)
				{
					tempError = DeactivateDB(database, true);
					if (tempError != TzCommandError.None)
						return tempError;
					AllowKick = false;
				}

				if (withCompression)
				{
					// The zip is unpacked into a new folder named by a GUID. The .backup file
					// becomes the restore source and any other file is taken as the documents
					// archive; the loop stops once both are found.
					backupZIPPath = TzTypesSettings.GetTempDirectory(true, Guid.NewGuid().ToString());
					TzUtils.UnZipAll(backupFilePath, backupZIPPath);
					// The original zip is kept for internal requests.
					if (!isInternal)
						TzUtils.DeleteFile(backupFilePath);

					backupFilePath = null;
					foreach (string file in Directory.GetFiles(backupZIPPath))
					{
						if (Path.GetExtension(file) == ".backup")
							backupFilePath = file;
						else
							backupDocs = file;
						if (!string.IsNullOrEmpty(backupFilePath) && !string.IsNullOrEmpty(backupDocs))
							break;
					}
				}

				string msg = null;
				tempError = DBRestore(database, backupFilePath, true, out msg, false);
				// Only a failure that carries a message returns here; a failure without one goes
				// on to the reactivation step.
				if (tempError != TzCommandError.None && msg != null)
				{
					AddErrorMessage(msg, null);
					return tempError;
				}

				if (activated) {
					tempError = ActivateDB(database, true, false, false, null);
					return tempError;
				}

				return tempError;
			}
			finally
			{
				// This cleanup runs on every exit. The restore source is deleted when it was
				// unzipped or came from a non-internal request.
				if (withCompression || !isInternal)
					TzUtils.DeleteFile(backupFilePath);

				if (withDocs)
				{
					// Documents are unpacked only when the session's err field is None or
					// DBRestoreNotCompleted and an archive was found in the zip; without
					// compression none is found.
					if (err == TzCommandError.None || err == TzCommandError.DBRestoreNotCompleted)
						if (backupDocs != null)
							OnTransactionFileManager.UnArchiveRootFolder(backupDocs);
				}
				// The unzip folder is removed with everything in it.
				if (!string.IsNullOrEmpty(backupZIPPath))
					Directory.Delete(backupZIPPath, true);
			}
		}

		/// <summary>
		/// Reads the request into DeleteDBQueryData and deletes the database. The finally block
		/// always sends the same object back with the final err, even when reading fails.
		/// </summary>
		internal TzCommandError bllDBDelete()
		{
			DeleteDBQueryData d = new DeleteDBQueryData();
			try
			{
				err = d.ServerRead(readQuery);
				if (err != TzCommandError.None)
					return err;

				string resultMsg = null;
				err = DBDelete(d.db, d.unregisterDB, out resultMsg);
				if (err != TzCommandError.None && resultMsg != null)
				{
					AddErrorMessage(resultMsg, null);
				}
				return err;
			}
			finally
			{
				d.err = err;
				d.ServerSend(sendQuery);
			}
		}

		/// <summary>
		/// Connects to a SQL Server instance with the given credentials and returns its memory
		/// settings as one Memory row: current min and max, plus the allowed range of each. The
		/// local err string shadows the session field and holds the manager's error text, with null
		/// meaning success.
		/// </summary>
		internal TzCommandError bllGetSqlMemory()
		{
			TzCommandError result = TzCommandError.None;
			string err = null;
			try
			{
				DataRow row = ds_in.Tables["Settings"].Rows[0];

				string instance = (string)row["instance"];
				string login = (string)row["login"];
				string password = (string)row["password"];
				bool sspi = (bool)row["sspi"];

				using (TzSQLManager mi = new TzSQLManager())
				{
					err = mi.Connect(instance, sspi, login, password, null);
					if (err != null)
					{
						// A failed connect or read maps to DBDetach, and the finally block reports
						// the text.
						result = TzCommandError.DBDetach;
						return result;
					}
					SqlMemoryData sqlMemoryData = new SqlMemoryData();
					err = mi.GetSqlMemory(sqlMemoryData);
					if (err != null)
					{
						result = TzCommandError.DBDetach;
						return result;
					}

					DataTable table = ds_out.Tables.Add("Memory");
					table.Columns.Add("minValue", typeof(int));
					table.Columns.Add("minValueMinimum", typeof(int));
					table.Columns.Add("minValueMaximum", typeof(int));
					table.Columns.Add("maxValue", typeof(int));
					table.Columns.Add("maxValueMinimum", typeof(int));
					table.Columns.Add("maxValueMaximum", typeof(int));
					DataRow rowOut = table.NewRow();
					rowOut["minValue"] = sqlMemoryData.minValue;
					rowOut["minValueMinimum"] = sqlMemoryData.minValueMinimum;
					rowOut["minValueMaximum"] = sqlMemoryData.minValueMaximum;
					rowOut["maxValue"] = sqlMemoryData.maxValue;
					rowOut["maxValueMinimum"] = sqlMemoryData.maxValueMinimum;
					rowOut["maxValueMaximum"] = sqlMemoryData.maxValueMaximum;
					table.Rows.Add(rowOut);

					mi.Disconnect();
				}
			}
			finally
			{
				// The message is added only on failure, after the using block has disposed the
				// manager.
				if (result != TzCommandError.None)
				{
					if (err != null)
						AddErrorMessage(err, null);
				}
			}
			return result;
		}


		/// <summary>
		/// Writes only the min and max memory values to the instance; the range fields of
		/// SqlMemoryData are left unset. Failures are reported the same way as in bllGetSqlMemory.
		/// </summary>
		internal TzCommandError bllSetSqlMemory()
		{
			TzCommandError result = TzCommandError.None;
			string err = null;
			try
			{
				DataRow row1 = ds_in.Tables["Settings"].Rows[0];
				string instance = (string)row1["instance"];
				string login = (string)row1["login"];
				string password = (string)row1["password"];
				bool sspi = (bool)row1["sspi"];
				DataRow row2 = ds_in.Tables["Memory"].Rows[0];
				SqlMemoryData sqlMemoryData = new SqlMemoryData();

				// Unboxing with (int) needs both Memory columns to hold Int32 values.
				sqlMemoryData.minValue = (int)row2["minValue"];
				sqlMemoryData.maxValue = (int)row2["maxValue"];

				using (TzSQLManager mi = new TzSQLManager())
				{
					err = mi.Connect(instance, sspi, login, password, null);
					if (err != null)
					{
						result = TzCommandError.DBDetach;
						return result;
					}

					err = mi.SetSqlMemory(sqlMemoryData);
					if (err != null)
					{
						result = TzCommandError.DBDetach;
						return result;
					}
					mi.Disconnect();
				}
			}
			finally
			{
				if (result != TzCommandError.None)
				{
					if (err != null)
						AddErrorMessage(err, null);
				}
			}
			return result;
		}
	}
}
