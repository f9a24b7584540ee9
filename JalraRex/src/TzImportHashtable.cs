using System.Collections.Generic;

namespace JalraRex
{
    /// <summary>
    /// References an import could not set yet: a source ID (e.g. of an account that is imported
    /// later) with the IDs of the rows that refer to it. Several rows may refer to the same ID.
    /// </summary>
    internal class TzImportHashtable : Dictionary<int, List<object>>
    {
        internal void Add(int sourceID, object rowID)
        {
            List<object> rowIDs;
            if (!TryGetValue(sourceID, out rowIDs))
            {
                rowIDs = new List<object>();
                base.Add(sourceID, rowIDs);
            }
            rowIDs.Add(rowID);
        }
    }
}
