/*
 * Holds TzData entries keyed by their table, with isLocalOp recording the mode passed at
 * construction. Add replaces any entry for the same table, while Table returns the stored entry or
 * creates and stores a new one.
 */
using System.Collections;
using IxtaVik;

namespace JalraRex
{
    internal class ImportExchange
    {
        internal Hashtable tzData;
        internal bool isLocalOp;
        internal ImportExchange(bool boolLocalOrImport)
        {
            this.isLocalOp = boolLocalOrImport;
            this.tzData = new Hashtable();
        }
        internal void Clear()
        {
            if (tzData != null) tzData.Clear();
            // Clear leaves tzData null, so any later Add or Table call fails on the null table.
            tzData = null;
        }
        internal bool Add(TzData data)
        {
            if (this.tzData.ContainsKey(data.tableID))
                this.tzData.Remove(data.tableID);
            this.tzData.Add(data.tableID, data);
            return true;
        }
        internal TzData Table(TzTable table)
        {
            if (this.tzData.ContainsKey(table))
                return (TzData)this.tzData[table];
            TzData data = new TzData(table);
            this.tzData.Add(table, data);
            return data;
        }
    }
}
