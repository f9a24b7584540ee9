/*
 * Stores user groups in the master database and caches them as a lazily loaded list plus a name
 * dictionary under syncGroups, in the same pattern as UserAccountService. Both loading and saving
 * force the sar of every IsAdmin group to the serialized full-admin rights string, rewriting rows
 * that differ. Reads return copies made with the UserGroup copy constructor. Writes go to the
 * database, then to the caller's object and both caches. A save whose filter includes sar is
 * pushed to cached users through the injected UserAccountService.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Concurrent;
using IxtaVik;
using JalraRex.MasterDB;
using ZenveRa;

namespace JalraRex.MasterDB {
    public class UserGroupService {
        /// <summary>
        /// Null until GetUserGroups loads it and null again after DeleteAll.
        /// </summary>
        private List<UserGroup> listGroupsCache;
        private UserAccountService userService;

        // lock
        readonly object syncGroups = new object();
        readonly object syncObjects = new object();
        // syncObject for each processed UserGroup
        ConcurrentDictionary<string, object> dictSyncObjects = new ConcurrentDictionary<string, object>();

        /// <summary>
        /// Uses the default, case-sensitive comparer, unlike the list lookups below, which ignore
        /// case. A lookup for 'admin' misses an 'Admin' entry and goes to the database.
        /// </summary>
        ConcurrentDictionary<string, UserGroup> dictGroupsCache = new ConcurrentDictionary<string, UserGroup>();

        #region Setup
        public UserGroupService(UserAccountService userService) {
            this.userService = userService;
        }

        /// <summary>
        /// Any IsAdmin group whose sar differs from adminSARString, ignoring case, is rewritten and
        /// saved immediately, with one SaveChanges per group, before it is cached.
        /// </summary>
        private void InitCache(MasterDBContext db) { // private => call from lock only
            dictGroupsCache.Clear();
            listGroupsCache = db.UserGroup.ToList();
            foreach ( var item in listGroupsCache ) {
                if ( item.IsAdmin && !item.sar.EqualNoCase(adminSARString) ) {
                    item.sar = adminSARString;
                    db.Entry(item).State = System.Data.Entity.EntityState.Modified;
                    db.SaveChanges();
                }
                dictGroupsCache.TryAdd(item.name, item);
            }
        }

        #endregion
        #region API

        /// <summary>
        /// Returns one lock object per group name, created on first request and reused afterwards;
        /// names here are case-sensitive.
        /// </summary>
        public object GetLock(string name) {
            lock ( syncObjects ) {
                if ( dictSyncObjects.ContainsKey(name) ) { return dictSyncObjects[name]; }
                var obj = new Object();
                dictSyncObjects.TryAdd(name, obj);
                return obj;
            }
        }

        public int Count {
            get {
                lock ( syncGroups ) {
                    if ( listGroupsCache != null ) { return listGroupsCache.Count; }
                }
                using ( var db = MasterDBContext.Create() ) {
                    return db.UserGroup.Count();
                }
            }
        }

        /// <summary>
        /// Full admin rights, serialized once; admin groups' sar is compared against and
        /// overwritten with this string.
        /// </summary>
        private static string adminSARString = new IxtaVik.SaR().SetAdminRights().SarToString();

        /// <summary>
        /// The first call loads the cache under syncGroups; callers get copies, never the cached
        /// instances.
        /// </summary>
        public List<UserGroup> GetUserGroups() {
            lock ( syncGroups ) {
                if ( listGroupsCache == null ) {
                    dictGroupsCache.Clear();
                    using ( var db = MasterDBContext.Create() ) {
                        InitCache(db);
                    }
                    foreach ( UserGroup item in listGroupsCache ) { dictGroupsCache.TryAdd(item.name, item); }
                }
                var result = new List<UserGroup>(listGroupsCache.Count);
                foreach ( UserGroup item in listGroupsCache ) {
                    result.Add(new UserGroup(item));
                }
                return result;
            }
        }

        /// <summary>
        /// A dictionary hit returns a copy; a miss returns null when onlyCache is set. Otherwise
        /// the group is read from the database outside the lock, cached even when useCache is
        /// false, and returned as a copy. An unknown name yields null.
        /// </summary>
        public UserGroup GetUserGroup(string userGroupName, bool onlyCache = false, bool useCache = true) {
            if ( string.IsNullOrEmpty(userGroupName) ) { throw new ArgumentNullException("userGroupName"); }
            UserGroup result = null;
            if ( useCache ) {
                lock ( syncGroups ) {
                    if ( dictGroupsCache.ContainsKey(userGroupName) ) {
                        result = dictGroupsCache[userGroupName];
                        return result == null ? null : new UserGroup(result);
                    } else if ( onlyCache ) {
                        return null;
                    }
                }
            }
            using ( var db = MasterDBContext.Create() ) {
                result = GetUserGroup(db, userGroupName);
            }
            if ( result != null ) {
                lock ( syncGroups ) {
                    if ( dictGroupsCache.ContainsKey(userGroupName) ) {
                        dictGroupsCache[userGroupName] = result;
                    } else {
                        dictGroupsCache.TryAdd(userGroupName, result);
                    }
                }
                result = new UserGroup(result);
            }
            return result;
        }

        /// <summary>
        /// Checks the cache and then the database for the name. After saving, the row is imported
        /// into the caller and added as a copy to both caches only when the list is loaded.
        /// </summary>
        public TzCommandError NewUserGroup(UserGroup userGroup) {
            if ( userGroup == null ) { throw new ArgumentNullException("userGroup"); }
            if ( string.IsNullOrEmpty(userGroup.name) ) { throw new ArgumentNullException("userGroup.name"); }
            using ( var db = MasterDBContext.Create() ) {
                var item = GetUserGroup(userGroup.name, false);
                if ( item != null ) { return TzCommandError.UserGroupAlreadyExists; }
                db.UserGroup.Add(userGroup);
                db.SaveChanges();
                item = db.UserGroup.Find(userGroup.name);
                if ( item == null ) { throw new Exception($"UserGroup '{userGroup.name}' not exists"); }
                lock ( syncGroups ) {
                    userGroup.Import(item);
                    if ( listGroupsCache != null ) {
                        item = new UserGroup(item);
                        listGroupsCache.Add(item);
                        dictGroupsCache.TryAdd(userGroup.name, item);
                    }
                }
            }
            return TzCommandError.Ok;
        }

        /// <summary>
        /// Without a filter, every primary field except name is written; a caller's filter always
        /// gains name and syncTime. The group must already be in the dictionary, because the lookup
        /// below uses onlyCache.
        /// </summary>
        public void SaveUserGroup(UserGroup userGroup, TzFilter updFilter = null) {
            if ( userGroup == null ) { throw new ArgumentNullException("userGroup"); }
            if ( string.IsNullOrEmpty(userGroup.name) ) { throw new ArgumentNullException("userGroup.name"); }
            if ( updFilter == null ) {
                updFilter = TzTableProvider.Instance[TzTable.UserGroup].FilterPrimary.All ^ TzUserGroupFilter.name;
            } else {
                updFilter |= TzFilter.EmptyFilter | TzUserGroupFilter.name | TzUserGroupFilter.syncTime; // required
            }
            // Decided before the admin rewrite below. If a caller's filter lacks sar, a sar forced
            // only by that rewrite does not refresh users.
            bool refreshSar = updFilter.Contains(TzUserGroupFilter.sar);
            if ( userGroup.IsAdmin && !userGroup.sar.EqualNoCase(adminSARString) ) {
                userGroup.sar = adminSARString;
                updFilter |= TzUserGroupFilter.sar;
            }
            userGroup.syncTime = TzIxtaVikHelper.SqlDateTime(DateTime.Now);
            using ( var db = MasterDBContext.Create() ) {
                var item = GetUserGroup(userGroup.name, true); // only from cache
                if ( item == null ) { throw new Exception($"UserGroup '{userGroup.name}' not exists"); }
                item.Import(userGroup, updFilter);
                // Marking item Modified writes all of its columns: the cached values, except
                // fields imported through updFilter.
                db.Entry(item).State = System.Data.Entity.EntityState.Modified;
                db.SaveChanges();
                item = GetUserGroup(db, userGroup.name);
                lock ( syncGroups ) {
                    userGroup.Import(item);
                    if ( listGroupsCache != null ) {
                        UserGroup upd = listGroupsCache.Find(u => u.name.EqualNoCase(userGroup.name));
                        if ( upd != null ) { upd.Import(item); }
                    }
                    if ( dictGroupsCache.ContainsKey(userGroup.name) ) { dictGroupsCache[userGroup.name].Import(item); }
                }
            }
            // Runs after syncGroups is released, so this service never holds syncGroups while
            // RefreshSar takes syncUsers.
            if ( refreshSar ) { userService.RefreshSar(userGroup); }
        }

        public void DeleteUserGroup(UserGroup userGroup) {
            if ( userGroup == null ) { throw new ArgumentNullException("userGroup"); }
            if ( string.IsNullOrEmpty(userGroup.name) ) { throw new ArgumentNullException("userGroup.name"); }
            using ( MasterDBContext db = MasterDBContext.Create() ) {
                var item = db.UserGroup.Find(userGroup.name);
                if ( item == null ) { throw new Exception($"UserGroup '{userGroup.name}' not exists"); }
                // Groups flagged isSystem cannot be deleted; the error text is the localized
                // UserGroupIsSystem message.
                if ( item.isSystem ) { throw new Exception(TzLocalization.GetEnumText(TzCommandError.UserGroupIsSystem)); }
                db.UserGroup.Remove(item);
                db.SaveChanges();
                lock ( syncGroups ) {
                    if ( listGroupsCache != null ) {
                        UserGroup upd = listGroupsCache.Find(u => u.name.EqualNoCase(userGroup.name));
                        if ( upd != null ) { listGroupsCache.Remove(upd); }
                    }
                    if ( dictGroupsCache.ContainsKey(userGroup.name) ) { dictGroupsCache.TryRemove(userGroup.name, out item); }
                }
            }
        }

        public void DeleteAll() {
            // Unlike UserAccountService.DeleteAll, this also drops the per-name lock objects; the
            // list returns to null and the dictionary to empty.
            lock ( syncObjects ) { dictSyncObjects.Clear(); }
            using ( MasterDBContext db = MasterDBContext.Create() ) {
                db.UserGroup.RemoveRange(db.UserGroup);
                db.SaveChanges();
                lock ( syncGroups ) {
                    listGroupsCache = null;
                    dictGroupsCache.Clear();
                }
            }
        }
        #endregion

        #region Helper
        /// <summary>
        /// Plain primary-key lookup; nothing is cached and no admin sar is enforced here.
        /// </summary>
        private UserGroup GetUserGroup(MasterDBContext db, string name) {
            return db.UserGroup.Find(name);
        }
        #endregion
    }
}
