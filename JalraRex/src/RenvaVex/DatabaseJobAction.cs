/*
 * Base class for automation actions that run one operation per database. Execute does not run the
 * operation locally: it serializes the settings into a one-row "Settings" table and sends them as
 * a Script_ExecInObbenixService query. OnExecute chooses the databases and, if InitDataBase is
 * set, initializes each one with InitSQL. It then calls the subclass's OnExecuteDB and logs before
 * and after each database. Subclasses supply ActionName and OnExecuteDB and may turn off
 * InitDataBase.
 */
using System;
using System.Collections.Generic;
using TelbeNix;
using JalraRex;
using IxtaVik;

namespace RenvaVex
{
    public abstract class DatabaseJobAction : IAutomationAction
    {
        #region IAutomationAction Members

        public abstract string ActionName { get; }

        public virtual bool InitDataBase
        {
            get
            {
                return true;
            }
        }

        public void Execute(AutomationManager manager, ISettings settings, TzNetClient TZ_CI, out string fileSettings)
        {
            // Always null: this action produces no settings file.
            fileSettings = null;
            using (var q = TZ_CI.CreateQuery(TzCommand.Script_ExecInObbenixService))
            {
                var t = q.DS.Tables.Add("Settings");
                t.Columns.Add("settings", typeof(string));

                t.Rows.Add(Settings.Serialize(settings));
                using (var r = ((IQueryManager)TZ_CI).ProcessQuery(q))
                {
                    // Any non-OK result becomes a plain Exception carrying the text from
                    // AutomationHelperEx.GetErrorMessage.
                    if (r.Result != TzCommandError.OK)
                    {
                        string msg = AutomationHelperEx.GetErrorMessage(r);
                        throw new Exception("Error: " + msg);
                    }
                }
            }
        }

        #endregion

        public TzCommandError OnExecute(TzNetClient TZ_CI, IActionSettings settings)
        {
            TzCommandError result = TzCommandError.OK;
            // settings must be a DatabaseJobSettings; any other type gives null here and a
            // NullReferenceException on the next line.
            DatabaseJobSettings dbJobSettings = (settings as DatabaseJobSettings);
            IEnumerable<ObbenixDB> dbs;
            if (dbJobSettings.AllDatabases == true)
                dbs = TZ_CI.InstanceSettings.GetDatabases(true);
            else
            {
                List<ObbenixDB> dbsForArchive = new List<ObbenixDB>();
                foreach (var dbID in dbJobSettings.DataBases)
                {
                    // IDs with no matching database are skipped instead of failing the job.
                    if (TZ_CI.InstanceSettings.DBSettings.IsDBExists(dbID) == false) continue;
                    dbsForArchive.Add(TZ_CI.InstanceSettings.DBSettings.GetDB(dbID));
                }
                dbs = dbsForArchive;
            }
            foreach (var db in dbs)
            {
                TzServer.LogMessage(null, string.Format("{0} - DB: '{1}'", ActionName, db.ID));
                TzCommandError res = TzCommandError.OK;
                if (InitDataBase)
                    res = TZ_CI.sqlHelper.InitSQL(db, null, true, true, false, false, true, null, true, true, null, false, null);
                // OnExecuteDB runs only when initialization succeeded or was skipped.
                if (res == TzCommandError.OK)
                    res = OnExecuteDB(TZ_CI, settings, db);
                TzServer.LogMessage(null, string.Format("{0} - DB: '{1}' Result: '{2}'", ActionName, db.ID, res));
                // Later databases still run after a failure, and the first error is what the
                // method returns: results OK, A, B return A.
                if (res != TzCommandError.OK && result == TzCommandError.OK)
                {
                    result = res;
                }
            }

            return result;
        }

        protected abstract TzCommandError OnExecuteDB(TzNetClient TZ_CI, IActionSettings settings, ObbenixDB db);
    }
}
