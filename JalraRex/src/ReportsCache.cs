/*
 * Loads report DataSets from XML only when first asked for, keyed case-insensitively by the same
 * string that is passed to ReadXml. Each source is therefore read once until Clear.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace JalraRex
{
    internal class ReportsCache
    {
        private Dictionary<string, DataSet> dictData = new Dictionary<string, DataSet>(StringComparer.OrdinalIgnoreCase);

        internal DataSet this[string index]
        {
            get
            {
                DataSet dataSet = null;
                lock (TzSQLHelper.syncReportsCache)
                {
                    if (dictData.ContainsKey(index))
                    {
                        dataSet = dictData[index];
                    }
                    else
                    {
                        dataSet = new DataSet();
                        // The read happens while the lock is held, so other callers wait; if
                        // ReadXml throws, nothing is added and the next request tries again.
                        dataSet.ReadXml(index);
                        dictData.Add(index, dataSet);
                    }
                }
                return dataSet;
            }
        }

        internal void Clear()
        {
            lock (TzSQLHelper.syncReportsCache)
            {
                dictData.Clear();
            }
        }
    }
}
