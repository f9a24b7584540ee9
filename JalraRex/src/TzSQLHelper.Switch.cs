using IxtaVik;

namespace JalraRex
{
    public partial class TzSQLHelper
    {
        /// <summary>
        /// The call forms with which a session switches the helper to another database (db, or the
        /// database of dbID): it opens that database as InitSQL does by default. Credentials come
        /// from the database's settings and the helper always logs, so the other switches of these
        /// forms change nothing here.
        /// </summary>
        public TzCommandError InitSQL(ObbenixDB db, string dbID, bool useSSPI, bool logMessages, bool isSystemSql, bool addAppName,
            bool writeLog, string txt, bool forceFromGlobal)
        {
            return InitSQL(db, dbID);
        }

        public TzCommandError InitSQL(ObbenixDB db, string dbID, bool useSSPI, bool logMessages, bool isSystemSql, bool addAppName,
            bool fieldBookkeepingManagement)
        {
            return InitSQL(db, dbID);
        }
    }
}
