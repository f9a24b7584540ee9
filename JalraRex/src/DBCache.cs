/*
 * Keeps loaded ObbenixDB objects in a thread-safe dictionary keyed case-insensitively by ID, with
 * a null ID mapped to the empty-string key in every method. Lookups return null for an unknown ID
 * instead of throwing, and Add overwrites any entry that has the same ID.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using IxtaVik;

namespace JalraRex
{
    internal class DBCache
    {
        /// <summary>
        /// Builds a new list on each call, a point-in-time snapshot that later adds and removals do
        /// not change.
        /// </summary>
        public List<ObbenixDB> Databases { get { return dbCache.Values.ToList(); } }

        public List<ObbenixDB> GetDatabasesByInstance(string instance)
        {
            // Filters a fresh snapshot, so each call first copies every cached database into a
            // list.
            return this.Databases.Where(db => db.Instance.EqualNoCase(instance)).ToList();
        }

        private ConcurrentDictionary<string, ObbenixDB> dbCache = new ConcurrentDictionary<string, ObbenixDB>(StringComparer.OrdinalIgnoreCase);

        internal ObbenixDB this[string dbID]
        {
            get
            {
                // ConcurrentDictionary rejects null keys, so null becomes the empty-string key,
                // which matches how Add and Remove store and drop entries.
                if (dbID == null)
                    dbID = string.Empty;

                ObbenixDB tmp = null;
                this.dbCache.TryGetValue(dbID, out tmp);
                return tmp;
            }
        }

        internal bool Contains(string dbID)
        {
            if (dbID == null)
                dbID = string.Empty;
            return this.dbCache.ContainsKey(dbID);
        }

        internal void Clear()
        {
            // The syncDBCache lock is shared with SqlServerCache.Clear, so clearing either cache
            // waits for a clear of the other.
            lock (TzSQLHelper.syncDBCache)
            {
                this.dbCache.Clear();
            }
        }

        internal void Add(ObbenixDB db)
        {
            string dbID = db.ID;
            if (dbID == null)
                dbID = string.Empty;

            ObbenixDB check = this[dbID];
            if (check != null)
                this.dbCache[dbID] = db;
            else
                this.dbCache[dbID] = db;
        }

        internal void Remove(string dbID)
        {
            if (dbID == null)
                dbID = string.Empty;

            ObbenixDB tmp = null;
            this.dbCache.TryRemove(dbID, out tmp);
        }
    }
}
