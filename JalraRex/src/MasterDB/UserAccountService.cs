/*
 * Stores user accounts in the master database and mirrors them in memory as a lazily loaded list
 * and a case-insensitive login dictionary, both guarded by syncUsers. Per-login session fields are
 * kept apart in CacheData entries under syncCache, and ProcessCacheData copies them onto accounts
 * as they are loaded or fetched. Reads hand out copies made with the UserAccount copy constructor.
 * Writes go to the database first, then update the caller's object and both caches. Active users
 * are checked against license limits before they are written.
 */
using System;
using System.Linq;
using System.Data.Entity;
using System.Collections.Generic;
using System.Collections.Concurrent;
using JalraRex.MasterDB;
using IxtaVik;

namespace JalraRex.MasterDB {
    public class UserAccountService {
        /// <summary>
        /// Null until GetUsers first loads it and null again after DeleteAll; writes keep it in
        /// step only while it is loaded.
        /// </summary>
        private List<UserAccount> listUsersCache;
        // lock
        readonly object syncUsers = new object();
        /// <summary>
        /// Guards dictCacheData. ProcessCacheData is also called while syncUsers is held, so the
        /// lock order is syncUsers, then syncCache.
        /// </summary>
        readonly object syncCache = new object();
        readonly object syncObjects = new object();

        /// <summary>
        /// Maps login to cached account, ignoring case. GetUser fills it from the database even
        /// while listUsersCache is null, replacing any existing entry with a new instance.
        /// </summary>
        ConcurrentDictionary<string, UserAccount> dictUsersCache = new ConcurrentDictionary<string, UserAccount>(StringComparer.OrdinalIgnoreCase);
        ConcurrentDictionary<string, CacheData> dictCacheData = new ConcurrentDictionary<string, CacheData>(StringComparer.OrdinalIgnoreCase);
        // syncObject for each processed UserAccount.Login
        ConcurrentDictionary<string, Object> dictSyncObjects = new ConcurrentDictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        #region Setup
        /// <summary>
        /// Session fields are pulled from CacheData before sar is copied from the eagerly included
        /// group, or from a lookup by userGroupName when that reference is empty. The list and the
        /// dictionary end up sharing the same instances.
        /// </summary>
        private void InitCache(MasterDBContext db) { // private => call from lock only
            dictUsersCache.Clear();
            listUsersCache = db.UserAccount.Include("UserGroup").ToList();
            foreach ( var user in listUsersCache ) {
                ProcessCacheData(user, true);
                UserGroup ug = user.UserGroup;
                if ( ug == null ) { ug = db.UserGroup.Find(user.userGroupName); }
                user.sar = ug.sar;
                dictUsersCache.TryAdd(user.login, user);
            }
        }
        /// <summary>
        /// Session state per login: both timestamps start at SqlDateTime.MinValue, the try count at
        /// 0 and the GUID at Guid.Empty.
        /// </summary>
        internal class CacheData {
            public Guid currClientGUID;
            public DateTime useClientTime;
            public DateTime loginTryTime;
            public int loginTryCount;
            public CacheData() {
                currClientGUID = Guid.Empty;
                useClientTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
                loginTryTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            }
        }

        /// <summary>
        /// get copies the entry onto user, set copies user into the entry, and delete removes the
        /// entry. get wins over set, so ProcessCacheData(user, true) only reads even though set
        /// defaults to true. A missing entry is created with defaults except on delete; for
        /// example, get for a never-seen login registers an entry and sets user.loginTryCount to 0.
        /// </summary>
        public void ProcessCacheData(UserAccount user, bool get = false, bool set = true, bool delete = false) {
            if ( !get && !set && !delete ) { throw new ArgumentException(); }
            lock ( syncCache ) {
                CacheData cacheData = null;
                if ( dictCacheData.ContainsKey(user.login) ) {
                    cacheData = dictCacheData[user.login];
                    if ( delete ) {
                        dictCacheData.TryRemove(user.login, out cacheData);
                        return;
                    }
                } else {
                    if ( delete ) { return; }
                    cacheData = new CacheData();
                    dictCacheData.TryAdd(user.login, cacheData);
                }
                if ( get ) {
                    user.currClientGUID = cacheData.currClientGUID;
                    user.useClientTime = cacheData.useClientTime;
                    user.loginTryCount = cacheData.loginTryCount;
                    user.loginTryTime = cacheData.loginTryTime;
                } else if ( set ) {
                    cacheData.currClientGUID = user.currClientGUID;
                    cacheData.useClientTime = user.useClientTime;
                    cacheData.loginTryCount = user.loginTryCount;
                    cacheData.loginTryTime = user.loginTryTime;
                }
            }
        }
        #endregion
        #region API

        /// <summary>
        /// Returns one lock object per login, created on first request and reused afterwards. Keys
        /// ignore case, so 'Admin' and 'admin' share a lock, and syncObjects makes the
        /// check-then-add atomic.
        /// </summary>
        public object GetLock(string login) {
            lock ( syncObjects ) {
                if ( dictSyncObjects.ContainsKey(login) ) { return dictSyncObjects[login]; }
                var obj = new Object();
                dictSyncObjects.TryAdd(login, obj);
                return obj;
            }
        }

        public int Count {
            get {
                lock ( syncUsers ) {
                    if ( listUsersCache != null ) { return listUsersCache.Count; }
                }
                using ( var db = MasterDBContext.Create() ) {
                    return db.UserAccount.Count();
                }
            }
        }

        /// <summary>
        /// Loads the cache on the first call. No ProcessCacheData runs here, so the session fields
        /// on the returned copies are as of each account's last refresh.
        /// </summary>
        public List<UserAccount> GetUsers() {
            lock ( syncUsers ) {
                if ( listUsersCache == null ) {
                    using ( var db = MasterDBContext.Create() ) {
                        InitCache(db);
                    }
                }
                var result = new List<UserAccount>(listUsersCache.Count);
                foreach ( UserAccount user in listUsersCache ) {
                    result.Add(new UserAccount(user));
                }
                return result;
            }
        }

        /// <summary>
        /// A dictionary hit refreshes the cached account's session fields and returns a copy; a
        /// miss returns null when onlyCache is set. Otherwise the database is read outside the
        /// lock, and a found account is cached even when useCache is false. An unknown login yields
        /// null and is not cached.
        /// </summary>
        public UserAccount GetUser(string login, bool onlyCache = false, bool useCache = true) {
            if ( string.IsNullOrEmpty(login) ) { throw new ArgumentNullException("login"); }
            UserAccount result = null;
            if ( useCache ) {
                lock ( syncUsers ) {
                    if ( dictUsersCache.ContainsKey(login) ) {
                        result = dictUsersCache[login];
                        if ( result == null ) { return null; }
                        ProcessCacheData(result, true);
                        return new UserAccount(result);
                    } else if ( onlyCache ) {
                        return null;
                    }
                }
            }
            using ( var db = MasterDBContext.Create() ) {
                result = GetUser(db, login);
            }
            if ( result != null ) {
                lock ( syncUsers ) {
                    if ( dictUsersCache.ContainsKey(login) ) {
                        dictUsersCache[login] = result;
                    } else {
                        dictUsersCache.TryAdd(login, result);
                    }
                }
                result = new UserAccount(result);
            }
            return result;
        }

        public TzCommandError NewUser(UserAccount user, bool checkRestriction = true) {
            if ( user == null ) { throw new ArgumentNullException("user"); }
            if ( string.IsNullOrEmpty(user.login) ) { throw new ArgumentNullException("user.login"); }
            user.useGroupLicense = !string.IsNullOrEmpty(user.licenseName);

            // Any failed check is reported as Licence_to_many_Users, whichever limit
            // CheckRestriction actually hit.
            if ( checkRestriction && CheckRestriction(user) != TzCommandError.Ok ) { return TzCommandError.Licence_to_many_Users; }
            using ( var db = MasterDBContext.Create() ) {
                // Checks the cache and then the database, so a login present in either is reported
                // as already existing.
                var item = GetUser(user.login, false); // check cache
                if ( item != null ) { return TzCommandError.UserAlreadyExists; }
                db.UserAccount.Add(user);
                db.SaveChanges();
                item = db.UserAccount.Find(user.login);
                if ( item == null ) { throw new Exception($"UserAccount '{user.login}' not exists"); }
                ProcessCacheData(user, false, true);
                UserGroup ug = db.UserGroup.Find(item.userGroupName);
                if ( ug != null ) { item.sar = ug.sar; }
                // The saved row is imported into the caller. The caches receive a copy only when
                // the list is loaded; otherwise the next GetUser reads the account from the
                // database.
                lock ( syncUsers ) {
                    user.Import(item);
                    if ( listUsersCache != null ) {
                        item = new UserAccount(item);
                        listUsersCache.Add(item);
                        dictUsersCache.TryAdd(user.login, item);
                    }
                }
            }
            return TzCommandError.Ok;
        }

        /// <summary>
        /// Without a filter, every primary field except login and sar is written, because XOR
        /// removes both from the full set; a caller's filter always gains login and syncTime.
        /// useGroupLicense is recomputed from licenseName and added to the filter when it changes.
        /// </summary>
        public TzCommandError SaveUser(UserAccount user, TzFilter updFilter = null, bool checkRestriction = true) {
            if ( user == null ) { throw new ArgumentNullException("user"); }
            if ( string.IsNullOrEmpty(user.login) ) { throw new ArgumentNullException("user.login"); }
            if ( updFilter == null ) {
                updFilter = TzTableProvider.Instance[TzTable.UserAccount].FilterPrimary.All ^ TzUserAccountFilter.login ^ TzUserAccountFilter.sar; // -> next
            } else {
                updFilter |= TzFilter.EmptyFilter | TzUserAccountFilter.login | TzUserAccountFilter.syncTime; // required
            }
            var useGroupLicense = !string.IsNullOrEmpty(user.licenseName);
            if ( useGroupLicense != user.useGroupLicense ) {
                user.useGroupLicense = useGroupLicense;
                updFilter |= TzUserAccountFilter.useGroupLicense;
            }
            if ( !user.isInactive & checkRestriction ) {
                var error = CheckRestriction(user);
                if ( error != TzCommandError.Ok ) { return error; }
            }
            user.syncTime = TzIxtaVikHelper.SqlDateTime(DateTime.Now);
            using ( var db = MasterDBContext.Create() ) {
                // onlyCache: an account not yet in the dictionary makes this throw, even if its
                // row exists in the database.
                var item = GetUser(user.login, true); // only from cache
                if ( item == null ) { throw new Exception($"UserAccount '{user.login}' not exists"); }
                // Group references are cleared so that only the account is saved. Marking item
                // Modified writes all of its columns, which hold the cached values except those
                // imported through updFilter.
                user.UserGroup = null;
                item.Import(user, updFilter);
                item.UserGroup = null;
                db.Entry(item).State = EntityState.Modified;
                db.SaveChanges();
                ProcessCacheData(user, false, true);
                item = GetUser(db, user.login);
                lock ( syncUsers ) {
                    user.Import(item);
                    if ( listUsersCache != null ) {
                        UserAccount upd = listUsersCache.Find(u => u.login.EqualNoCase(user.login));
                        if ( upd != null ) { upd.Import(item); }
                    }
                    UserAccount cached;
                    if ( dictUsersCache.TryGetValue(user.login, out cached) && cached != null ) { cached.Import(item); }
                }
            }
            return TzCommandError.Ok;
        }

        public void DeleteUser(UserAccount user) {
            if ( user == null ) { throw new ArgumentNullException("user"); }
            if ( string.IsNullOrEmpty(user.login) ) { throw new ArgumentNullException("user.login"); }
            using ( MasterDBContext db = MasterDBContext.Create() ) {
                var item = db.UserAccount.Find(user.login);
                if ( item == null ) { throw new Exception($"UserAccount '{user.login}' not exists"); }
                // Runs for every deletion: some other active account must remain in the
                // Administrator group, or even a non-admin user cannot be deleted.
                if ( !db.UserAccount.Any(x => x.login != user.login && x.userGroupName == "Administrator" && !x.isInactive) ) {
                    throw new Exception(TzLocalization.GetEnumText(TzCommandError.AdminGroupMustHaveAtLeast1Member));
                }
                db.UserAccount.Remove(item);
                db.SaveChanges();
                ProcessCacheData(user, false, false, true);
                lock ( syncUsers ) {
                    if ( listUsersCache != null ) {
                        UserAccount upd = listUsersCache.Find(u => u.login.EqualNoCase(user.login));
                        if ( upd != null ) { listUsersCache.Remove(upd); }
                    }
                    if ( dictUsersCache.ContainsKey(user.login) ) { dictUsersCache.TryRemove(user.login, out item); }
                }
            }
        }

        /// <summary>
        /// Clears all state except GetLock's objects. listUsersCache returns to null, so the next
        /// GetUsers reloads from the database.
        /// </summary>
        public void DeleteAll() {
            lock ( syncCache ) { dictCacheData.Clear(); }
            using ( MasterDBContext db = MasterDBContext.Create() ) {
                db.UserAccount.RemoveRange(db.UserAccount);
                db.SaveChanges();
                lock ( syncUsers ) {
                    listUsersCache = null;
                    dictUsersCache.Clear();
                }
            }
        }

        /// <summary>
        /// Only list entries are updated. Dictionary entries change along with them only where they
        /// are the same instances, as InitCache and NewUser store them, not entries replaced by
        /// GetUser's database path.
        /// </summary>
        public void RefreshSar(UserGroup userGroup) { // lock syncGroup -> lock syncUser !!! lock (syncUsers) only not dangerous
            lock ( syncUsers ) {
                if ( listUsersCache != null ) {
                    foreach ( var user in listUsersCache ) {
                        if ( user.userGroupName.EqualNoCase(userGroup.name) ) { user.sar = userGroup.sar; }
                    }
                }
            }
        }
        #endregion

        #region Helper
        /// <summary>
        /// Returns the first exceeded limit, checking Obbenix, web and API users in that order;
        /// each count includes this user only when IsValueIncreased reports an increase. For
        /// Obbenix users, a RestrictionCount of 0 or less means no limit: with 5 allowed and 5
        /// counted, a newly flagged user makes 6 and fails.
        /// </summary>
        private TzCommandError CheckRestriction(UserAccount user) {
            // only active users
            if ( user.isInactive ) { return TzCommandError.Ok; }

            string LicFilename = TzLicenseManager.GetFileNameByGroup(user.licenseName);
            if ( "license.lic".ToLower().Trim() == LicFilename.ToLower().Trim() ) {
                return TzCommandError.License_InvalidLicenseFile_TechnicalDifficulties;
            }
            var liInstance = new TzLicenseInstance(false, LicFilename);
            var userItems = GetUsers().Select(u => u.Row).ToList();
            var userItem = liInstance.AllLicenseItems[TzLicenseItemType.ObbenixUser] as TzUserAccountLicenseItem;
            if ( user.isObbenixUser ) {
                int countUser = userItem.GetCount(liInstance.GroupName, userItems);
                if ( IsValueIncreased(user, TzUserAccountFilter.isObbenixUser, liInstance.GroupName) ) { countUser++; }
                if ( userItem.RestrictionCount > 0 && countUser > userItem.RestrictionCount ) { return TzCommandError.Licence_to_many_Users; }
            }
            // Skipped for IsTopalino licenses; otherwise TotalWebUserCount is a hard cap with no
            // zero exception.
            if ( user.isWebUser && !userItem.IsTopalino ) {
                int countUser = userItem.GetWebUsersCount(user.licenseName, userItems);
                if ( IsValueIncreased(user, TzUserAccountFilter.isWebUser, liInstance.GroupName) ) { countUser++; }
                var item = liInstance.AllLicenseItems[TzLicenseItemType.WebUserPackage] as TzWebUserPackage;
                if ( countUser > item.TotalWebUserCount ) {
                    return TzCommandError.Licence_to_many_WebUsers;
                }
            }
            // API users who are also Obbenix users were counted above; for the rest, a limit of 0
            // allows none.
            if ( user.isAPIUser && !user.isObbenixUser ) {
                int countUser = userItem.GetApiUsersCount(user.licenseName, userItems);
                if ( IsValueIncreased(user, TzUserAccountFilter.isAPIUser, liInstance.GroupName) ) { countUser++; }
                var item = liInstance.AllLicenseItems[TzLicenseItemType.ApiUser] as TzApiUser;  //no package, one by one
                if ( countUser > item.RestrictionCount ) {
                    return TzCommandError.Licence_to_many_ApiUsers;
                }
            }
            return TzCommandError.Ok;
        }
        /// <summary>
        /// True when saving user adds one to the valueEnum count for groupName. That requires the
        /// user to be active with the flag on, and the prior account to be missing, inactive, under
        /// another licenseName, or to have had the flag off. The prior account comes from GetUser,
        /// which checks the cache first, and before SaveUser's write the cache still holds the old
        /// values. For example, isWebUser going from false to true within the same group gives
        /// true.
        /// </summary>
        public bool IsValueIncreased(UserAccount user, Enum valueEnum, string groupName) {
            if ( user.isInactive ) { return false; }
            if ( !user.Row[valueEnum].BooleanValue ) { return false; }
            UserAccount oldUser = GetUser(user.login); // user is updated, get from database
            if ( oldUser == null ) { return true; } //new user
            if ( oldUser.isInactive ) { return true; }
            if ( !oldUser.Row[TzUserAccountFilter.licenseName].StringTrimValue.EqualNoCase(groupName) ) { return true; }
            if ( !oldUser.Row[valueEnum].BooleanValue ) { return true; }
            return false;
        }

        /// <summary>
        /// Found accounts get session fields from CacheData and sar from their group when it
        /// exists; nothing is stored in the dictionaries here.
        /// </summary>
        private UserAccount GetUser(MasterDBContext db, string login) {
            UserAccount ua = db.UserAccount.Find(login);
            if ( ua != null ) {
                ProcessCacheData(ua, true);
                UserGroup ug = db.UserGroup.Find(ua.userGroupName);
                if ( ug != null ) { ua.sar = ug.sar; }
            }
            return ua;
        }
        #endregion
    }
}
