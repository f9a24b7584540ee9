/*
 * Imports standing orders with the base manager's behaviour, except that rows are inserted in
 * bulk.
 */
using IxtaVik;

namespace JalraRex
{
    class TzStandingOrderManager : TzTableManager
    {
        override internal TzTable TableEnum { get { return TzTable.StandingOrder; } }

        override internal void Init()
        {
            base.Init();
            bulkInsert = true;
        }
    }
}
