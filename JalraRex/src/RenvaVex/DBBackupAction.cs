/*
 * Database job action that backs up one database at a time, taking the path and options from the
 * instance database settings; InitDataBase is false, so the base class runs no InitSQL before it.
 */
using TelbeNix;
using IxtaVik;
using JalraRex;

namespace RenvaVex
{
    public class DBBackupAction : DatabaseJobAction
    {
        protected override TzCommandError OnExecuteDB(TzNetClient TZ_CI, IActionSettings settings, ObbenixDB db)
        {
            string backupPath, resultMessage, resultDetails;
            var dbSettings = TZ_CI.InstanceSettings.DBSettings;
            backupPath = dbSettings.GetBackupPath(db);
            // backupPath is passed by ref and the result messages are discarded; the subdirectory
            // is passed only when UseDateSubdir is set.
            return TZ_CI.DBBackup(db, ref backupPath, out resultMessage, out resultDetails, true, dbSettings.UseDateSubdir ? dbSettings.SubDir : null, dbSettings.AllowOverwrite, dbSettings.UseZip);
        }

        public override string ActionName
        {
            get
            {
                return "Backup Databases";
            }
        }

        public override bool InitDataBase
        {
            get
            {
                return false;
            }
        }
    }
}
