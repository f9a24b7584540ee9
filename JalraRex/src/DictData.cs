/*
 * Record with an ID, dbID and syncTime, starting with an empty dbID and SQL Server's minimum
 * datetime.
 */
using System;
using System.Data.SqlTypes;

namespace JalraRex
{
    public class DictData
    {
        public int ID;
        public string dbID;
        public DateTime syncTime;
        
        public DictData()
        {
            dbID = string.Empty;
            SqlDateTime min = SqlDateTime.MinValue;
            syncTime = min.Value;
        }
    }
}
