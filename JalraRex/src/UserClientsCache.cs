/*
 * Caches user-client rows in a list guarded by the syncUserClientsCache lock; each row links a
 * login to a client GUID, a DBID and a client name. Refresh merges incoming rows by login and
 * GUID, the FindUserClients overloads and FindUserLogins query the list, and the two Delete
 * methods remove rows. Readers get a new list, so they can iterate without holding the lock. C#
 * locks are re-entrant, which lets Refresh call FindUserClients while it already holds the lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using IxtaVik;

namespace JalraRex
{
    public class UserClientsCache : IEnumerable<TzDataRow>
    {
        private List<TzDataRow> _listUserClients = new List<TzDataRow>();
        public List<TzDataRow> UserClients
        {
            get
            {
                lock (TzSQLHelper.syncUserClientsCache)
                {
                    // Each cached row is passed to a new TzDataRow, so callers get new row objects
                    // in a new list rather than the cache's own list.
                    List<TzDataRow> lst = new List<TzDataRow>(_listUserClients.Count);
                    foreach (TzDataRow dr in _listUserClients)
                    {
                        lst.Add(new TzDataRow(dr, false));
                    }
                    return lst;
                }
            }
        }

        public void Clear()
        {
            lock (TzSQLHelper.syncUserClientsCache)
            {
                _listUserClients.Clear();
            }
        }

        /// <summary>
        /// Upserts each row by login and GUID; with delete set, matching rows are removed instead,
        /// and a row with no match is ignored.
        /// </summary>
        public void Refresh(TzDataTable dt_UserClient, bool delete = false)
        {
            lock (TzSQLHelper.syncUserClientsCache)
            {
                foreach (TzDataRow dr_UserClient in dt_UserClient.Rows)
                {
                    // This calls the two-argument overload, so matches are in list order and only
                    // the first one is updated or removed. An incoming row with an empty GUID
                    // matches every row of its login: for a login with two clients, the earlier
                    // one in the list is the one changed.
                    var matches = this.FindUserClients(dr_UserClient[TzUserClientFrnFilter.Login].StringTrimValue, dr_UserClient[TzUserClientFrnFilter.GUID].GuidValue);
                    if (matches.Count > 0)
                    {
                        if (delete)
                        {
                            _listUserClients.Remove(matches[0]);
                        }
                        else
                        {
                            matches[0].Import(dr_UserClient);
                        }
                    }
                    else if (!delete)
                        _listUserClients.Add(new TzDataRow(dr_UserClient, false));
                }
            }
        }

        /// <summary>
        /// Does the same merge as the table overload, for a single row.
        /// </summary>
        public void Refresh(TzDataRow dr_UserClient, bool delete = false)
        {
            lock (TzSQLHelper.syncUserClientsCache)
            {
                var matches = this.FindUserClients(dr_UserClient[TzUserClientFrnFilter.Login].StringTrimValue, dr_UserClient[TzUserClientFrnFilter.GUID].GuidValue);
                if (matches.Count > 0)
                {
                    if (delete)
                    {
                        _listUserClients.Remove(matches[0]);
                    }
                    else
                    {
                        matches[0].Import(dr_UserClient);
                    }
                }
                else if (!delete)
                    _listUserClients.Add(new TzDataRow(dr_UserClient, false));
            }
        }

        public List<TzDataRow> FindUserClients(string login, Guid clientGuid, string dbID = null)
        {
            // The result is sorted twice, and LINQ OrderBy is stable, so the final order is by
            // ClientName with ties kept in DBID order. For example, (DB2,"A"),(DB1,"B"),(DB1,"A")
            // ends as (DB1,"A"),(DB2,"A"),(DB1,"B").
            lock (TzSQLHelper.syncUserClientsCache)
            {
                // Stored logins are trimmed and compared ignoring case. An empty GUID and a null
                // or empty dbID each match any value.
                return _listUserClients.FindAll(x =>
                {
                    if (TzIxtaVikHelper.EqualNoCase(x[TzUserClientFrnFilter.Login].StringTrimValue, login))
                    {
                        if (clientGuid == Guid.Empty || x[TzUserClientFrnFilter.GUID].GuidValue == clientGuid)
                        {
                            return String.IsNullOrEmpty(dbID) || TzIxtaVikHelper.EqualNoCase(x[TzUserClientFrnFilter.DBID].StringTrimValue, dbID);
                        }
                    }
                    return false;
                })
                    .OrderBy(x => x[TzUserClientFrnFilter.DBID].StringTrimValue)
                    .ToList()
                    .OrderBy(x => x[TzUserClientFrnFilter.ClientName].StringTrimValue)
                    .ToList();
            }
        }

        public List<TzDataRow> FindUserClients(string login, Guid clientGUID)
        {
            lock (TzSQLHelper.syncUserClientsCache)
            {
                // Unlike the dbID overload, results stay in list order and are not sorted.
                return _listUserClients.FindAll(x =>
                {
                    return TzIxtaVikHelper.EqualNoCase(x[TzUserClientFrnFilter.Login].StringTrimValue, login) &&
                        (clientGUID == Guid.Empty || x[TzUserClientFrnFilter.GUID].GuidValue == clientGUID);
                });
            }
        }

        /// <summary>Every client of the login (all databases), in list order.</summary>
        public List<TzDataRow> FindUserClients(string login)
        {
            return FindUserClients(login, Guid.Empty);
        }

        public List<string> FindUserLogins(Guid clientGUID)
        {
            lock (TzSQLHelper.syncUserClientsCache)
            {
                // A login is returned once for each matching row, so duplicates are possible. An
                // empty GUID here matches only rows whose GUID is itself empty.
                return _listUserClients.FindAll(x => x[TzUserClientFrnFilter.GUID].GuidValue == clientGUID)
                    .Select(x => x[TzUserClientFrnFilter.Login].StringTrimValue)
                    .ToList();
            }
        }

        public void Delete(Guid clientGUID)
        {
            lock (TzSQLHelper.syncUserClientsCache)
            {
                // Matching rows are collected first so the cache list is not changed while FindAll
                // scans it. Each one is then removed with List.Remove, which removes the first
                // equal entry.
                List<TzDataRow> userClients = _listUserClients.FindAll(x => x[TzUserClientFrnFilter.GUID].GuidValue == clientGUID);
                while (userClients.Count > 0)
                {
                    TzDataRow uc = userClients[0];
                    userClients.RemoveAt(0);
                    _listUserClients.Remove(uc);
                }
            }
        }

        internal TzDataRow FindUserClient(string login, Guid clientGUID)
        {
            lock (TzSQLHelper.syncUserClientsCache)
            {
                // The GUID must match exactly here, with no empty-GUID wildcard, and the result is
                // null when no row matches.
                return this._listUserClients.Find(x =>
                {
                    return TzIxtaVikHelper.EqualNoCase(x[TzUserClientFrnFilter.Login].StringTrimValue, login) &&
                        x[TzUserClientFrnFilter.GUID].GuidValue == clientGUID;
                });
            }
        }
        internal void Delete(List<TzDataRow> userClients)
        {
            // An empty list returns before the lock is taken.
            if (userClients.Count == 0)
                return;

            lock (TzSQLHelper.syncUserClientsCache)
            {
                userClients.ForEach(uc => this._listUserClients.Remove(uc));
            }
        }

        /// <summary>
        /// The enumerator runs over a snapshot of the list taken inside the lock, so iterating
        /// does not throw if another thread changes the list meanwhile.
        /// </summary>
        IEnumerator<TzDataRow> IEnumerable<TzDataRow>.GetEnumerator()
        {
            lock (TzSQLHelper.syncUserClientsCache)
            {
                return new List<TzDataRow>(this._listUserClients).GetEnumerator();
            }
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            lock (TzSQLHelper.syncUserClientsCache)
            {
                return new List<TzDataRow>(this._listUserClients).GetEnumerator();
            }
        }
    }
}
