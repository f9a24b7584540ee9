/*
 * Database job action that hands each database to SQLServerQueries.ReindexShrinkDB and returns
 * that call's result.
 */
using TelbeNix;
using JalraRex;
using IxtaVik;

namespace RenvaVex
{
    /// <summary>
    /// Rebuilds indexes and shrinks the database.
    /// </summary>
    public class DBRebuildIndexesAction : DatabaseJobAction
    {
        protected override TzCommandError OnExecuteDB(TzNetClient TZ_CI, IActionSettings settings, ObbenixDB db)
        {
            return SQLServerQueries.ReindexShrinkDB(TZ_CI, db);
        }

        public override string ActionName
        {
            get
            {
                return "Reindex/Shrink database";
            }
        }

        public override bool InitDataBase
        {
            get
            {
                // False, so the base class calls ReindexShrinkDB without running InitSQL first.
                return false;
            }
        }
    }
}
