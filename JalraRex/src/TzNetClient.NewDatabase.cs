/*
 * Creates a new SQL Server database for a client and registers it in the instance settings. It
 * requires a known login, then takes the database name from db or derives it from the first Client
 * row. It connects directly to the server, picks a name not yet in use, and creates the database,
 * placing its files in the current database's folder when that database exists. On success the
 * database is cached, saved to the settings, activated and initialized through sqlHelper; each
 * failure sets err to cmErrInitDB and returns early.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using IxtaVik;

namespace JalraRex
{
    public partial
    class TzNetClient
    {
        #region NewDatabase
        /// <summary>
        /// Writes the shared err field on every path and changes db in place (Database, isNew);
        /// returns cmErrNone only after both activation and initialization succeed.
        /// </summary>
        TzCommandError NewDatabase(TzSQLHelper sqlHelper, DataSet ds, List<string> logins, ObbenixDB db)
        {
            string sMessage = null;

            // A system login may go on without a login name; any other client needs one.
            if (!IsSysLogin && String.IsNullOrEmpty(Login))
            {
                err = TzCommandError.cmErrInitDB;
                sMessage = "Unknown db login. NewDatabase login name required";
                AddErrorMessage(sMessage, null);
                TzServer.LogMessage("TzNetClient.NewDatabase", sMessage);
                return err;
            }

            // Only the first row of the Client table feeds the derived name.
            TzDataRow clientRow = new TzDataRow(ds.Tables["Client"].Rows[0]);
            string sDatabase = TzTypesSettings.CreateDbName(clientRow[TzClientFilter.csClientName].StringTrimValue, clientRow[TzClientFilter.csClientId].StringTrimValue);

            // A name already on db takes precedence over the derived one, and the derived name is
            // written back so both cases continue from the same base.
            if (String.IsNullOrEmpty(db.Database))
                db.Database = sDatabase;
            else
                sDatabase = db.Database;

            try
            {
                using (var sqlDirect = new TzSQLManager())
                {
                    sMessage = sqlDirect.Connect(db.Instance, db.SSPI, db.Login, db.Password, null);
                    if (sMessage != null)
                    {
                        err = TzCommandError.cmErrInitDB;
                        return err;
                    }

                    var dbs = sqlDirect.ListDatabases();
                    HashSet<string> existingDBs = new HashSet<string>(dbs.Select(x => x.Name).ToArray(), StringComparer.OrdinalIgnoreCase);
                    // Tries the base name, then base#1, base#2, and so on: if "X" and "X#1" exist,
                    // "X#2" is chosen. Server names are compared ignoring case.
                    for (int i = 0; i < Int32.MaxValue; i++)
                    {
                        db.Database = $"{sDatabase}{((i > 0) ? ("#" + i) : "")}";
                        if ((InstanceSettings.DBSettings[db.ID] == null) && (existingDBs.Contains(db.Database) == false))
                            break;
                    }

                    // if old database exists, copy files path, otherwise just the new path will be used
                    ObbenixDB oldDB = sqlHelper.DB;

                    // Both paths stay null when no current database is found, and then only the
                    // new default path is used.
                    string sDbPath = null, sLogPath = null;
                    if (oldDB != null && existingDBs.Contains(oldDB.Database))
                    {
                        var fileInfo = dbs.Find(x => TzIxtaVikHelper.EqualNoCase(x.Name, oldDB.Database));
                        string sDir = System.IO.Path.Combine(fileInfo.PrimaryFilePath);
                        sDbPath = System.IO.Path.Combine(sDir, db.Database + ".mdf");
                        sLogPath = System.IO.Path.Combine(sDir, db.Database + "_log.ldf");
                    }

                    // The second argument is true exactly when no file paths were computed.
                    sMessage = sqlDirect.CreateObbenixDB(db.Database, sDbPath == null, true, sDbPath, sLogPath, false, false);

                    if (sMessage != null)
                    {
                        err = TzCommandError.cmErrInitDB;
                        return err;
                    }

                    // db is marked as not new and cached only after the database was created.
                    db.isNew = false;
                    sqlHelper.dbCache.Add(db);

                    sqlDirect.Disconnect();

                    InstanceSettings.DBSettings.AddDB(db, true);
                    TzServer.Settings.SaveInstance(
                            InstanceSettings,
                            OnServerSettingsChanged
                        );
                }
            }
            catch( Exception ex )
            {
                err = TzCommandError.cmErrInitDB;
                sMessage = ex.Message;
                TzServer.LogMessage("TzNetClient.NewDatabase", sMessage);
                return err;
            }
            finally
            {
                // Errors from Connect, CreateObbenixDB or an exception are reported once, here.
                if (sMessage != null)
                    AddErrorMessage(sMessage, null);
            }

            // This runs only after the try block completed without a failure.
            err = ActivateDB(db, false, false, false, ds);
            // InitSQL runs only on a database that was activated.
            if (err != TzCommandError.cmErrNone)
                return err;

            err = sqlHelper.InitSQL(db, null, !IsSysLogin, true, false, false, true, null, true, true, null, true, logins);

            return err;
        }
        #endregion
    }
}
