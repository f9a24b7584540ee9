/*
 * Holds ObbenixSQLServer objects in a thread-safe dictionary keyed case-insensitively by name. A
 * lookup falls back to ObbenixSQLServer.Find when the name is not cached. Add uses that same
 * lookup to choose between overwriting and adding. Unlike DBCache, names are not normalised, so a
 * null name goes straight to the dictionary.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using IxtaVik;

namespace JalraRex
{
    internal class SqlServerCache
    {
        /// <summary>
        /// Returns a snapshot of the dictionary only; servers that the indexer reaches only through
        /// Find are not in it.
        /// </summary>
        public List<ObbenixSQLServer> Servers { get { return serverCache.Values.ToList(); } }

        public List<ObbenixSQLServer> GetServersByName(string name)
        {
            return this.Servers.Where(s => s.Name.EqualNoCase(name)).ToList();
        }

        private ConcurrentDictionary<string, ObbenixSQLServer> serverCache = new ConcurrentDictionary<string, ObbenixSQLServer>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// A server not checked here is one of the known servers (those of the instance's settings),
        /// null for an unknown name; a null name makes TryGetValue throw.
        /// </summary>
        internal ObbenixSQLServer this[string name]
        {
            get
            {
                ObbenixSQLServer tmp = null;
                this.serverCache.TryGetValue(name, out tmp);
                return tmp ?? ObbenixSQLServer.Find(name);
            }
        }

        /// <summary>
        /// Checks the dictionary only, so it can return false for a name that the indexer still
        /// resolves through Find.
        /// </summary>
        internal bool Contains(string name)
        {
            return this.serverCache.ContainsKey(name);
        }

        internal void Clear()
        {
            // Uses the same syncDBCache lock as DBCache.Clear.
            lock (TzSQLHelper.syncDBCache)
            {
                this.serverCache.Clear();
            }
        }

        internal void Add(ObbenixSQLServer server)
        {
            ObbenixSQLServer check = this[server.Name];
            if (check != null)
                this.serverCache[server.Name] = server;
            else
                this.serverCache.TryAdd(server.Name, server);
        }

        internal void Remove(string name)
        {
            ObbenixSQLServer tmp = null;
            this.serverCache.TryRemove(name, out tmp);
        }
    }
}
