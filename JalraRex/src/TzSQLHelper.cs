/*
 * Works for the network client it is given: it picks a database, takes a per-database lock shared
 * by all instances, opens SQL work through one TzSQLHelperItem per database ID, and keeps static
 * maps of the IDs that users and groups from the master store have in each database. InitCache
 * sets up the static state the rest reads: it resets caches and locks, checks or rebuilds the
 * master database and ensures three system groups. InitSQL resolves, checks, locks and initializes
 * a database, runs MasterSync and sets the user ID. DoneSQL, also run by Dispose, finishes every
 * item and releases its locks.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Net.Mail;

using System.Data.Entity;
using System.Data.Entity.Validation;

using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Data.SqlServerCe;

using System.IO;
using System.Web;

using Microsoft.Win32;

using IxtaVik;
using JalraRex.MasterDB;

namespace JalraRex
{
    public partial class TzSQLHelper : IDisposable
    {
        #region Static cache methods
        /// <summary>
        /// Static and shared by every instance; InitCache replaces it with a new ClientCache, so it
        /// stays null until InitCache has run, and CheckName, FindDB and UseUser dereference it.
        /// </summary>
        internal static ClientCache clientCache;
        /// <summary>
        /// Replaced by a fresh UserClientsCache in each InitCache run; the Delete and Clean methods
        /// remove entries from it through the UserClientCache property.
        /// </summary>
        internal static UserClientsCache userClientCache;
        /// <summary>
        /// These caches are created once per process; InitCache clears _dbCache, while DoneCache
        /// clears _locCache and _repCache on every call.
        /// </summary>
        static SqlServerCache _serverCache = new SqlServerCache();
        static DBCache _dbCache = new DBCache();
        static LocalizationCache _locCache = new LocalizationCache();
        static ReportsCache _repCache = new ReportsCache();

        /// <summary>
        /// Static syncObj
        /// </summary>
        public static readonly object syncCache = new object();

        /// <summary>
        /// Static syncListClients
        /// </summary>
        public static readonly object syncListClients = new object();

        /// <summary>
        /// Static syncDictNums
        /// </summary>
        public static readonly object syncDictNums = new object();

        /// <summary>
        /// Static syncClientDataCache
        /// </summary>
        public static readonly object syncClientDataCache = new object();

        /// <summary>
        /// Static syncUserClientsCache
        /// </summary>
        public static readonly object syncUserClientsCache = new object();

        /// <summary>
        /// Static syncDBCache
        /// </summary>
        public static readonly object syncDBCache = new object();

        /// <summary>
        /// Static syncLocalizationCache
        /// </summary>
        public static readonly object syncLocalizationCache = new object();

        /// <summary>
        /// Static syncReportsCache
        /// </summary>
        public static readonly object syncReportsCache = new object();


        /// <summary>
        /// The instance accessors hand out the same static cache objects to every helper, so a
        /// change made through one helper is seen by all of them.
        /// </summary>
        internal DBCache dbCache { get { return _dbCache; } }
        internal SqlServerCache serverCache { get { return _serverCache; } }
        internal LocalizationCache locCache { get { return _locCache; } }

        internal ReportsCache repCache { get { return _repCache; } }
        #endregion

        #region Sql
        public const string sqlSelectTran = @"SELECT sys.dm_tran_active_transactions.transaction_id, sys.dm_tran_active_transactions.name, sys.dm_tran_active_transactions.transaction_type, sys.dm_tran_active_transactions.transaction_begin_time, DATEDIFF(SECOND,sys.dm_tran_active_transactions.transaction_begin_time,GETDATE()) AS Duration, sys.dm_tran_session_transactions.session_id, sys.dm_tran_session_transactions.is_local, sys.dm_exec_sessions.program_name, sys.dm_exec_sessions.host_name, sys.dm_exec_sessions.login_name FROM sys.dm_tran_active_transactions INNER JOIN sys.dm_tran_session_transactions ON sys.dm_tran_active_transactions.transaction_id=sys.dm_tran_session_transactions.transaction_id INNER JOIN sys.dm_exec_sessions ON sys.dm_tran_session_transactions.session_id=sys.dm_exec_sessions.session_id where sys.dm_tran_active_transactions.name=@name";

        #endregion Sql

        #region License Data Services
        /// <summary>
        /// The only license data source; CheckLicenseData passes it to
        /// EncryptedLicenseDataManager.CheckData, which InitCache runs inside its master database
        /// retry loop.
        /// </summary>
        static LicenseDataService licDataService = new LicenseDataService();
        #endregion

        #region UserGroup/UserAccount Services
        /// <summary>
        /// Assigned in the static constructor after userService, because the group service is built
        /// around the user service; the instance property only exposes this static object.
        /// </summary>
        static UserGroupService userGroupService = null;
        /// <summary>
        /// UserGroupService
        /// </summary>
        public UserGroupService  UserGroupService { get { return userGroupService; } }

        /// <summary>
        /// Master store of user accounts; FindUser, DeleteUser and RefreshUsers take the master
        /// copy of a login from here before any per-database lookup.
        /// </summary>
        static UserAccountService userService = null;
        /// <summary>
        /// UserGroupService
        /// </summary>
        public UserAccountService UserService { get { return userService; } }
        #endregion

        #region static private

        /// <summary>
        /// One CmdLockInfo per database ID, with the empty string as the key of the master-wide
        /// lock; entries are created lazily by GetLocker and all of them are dropped by InitCache.
        /// Unlike the two maps below, this one uses the default case-sensitive key comparison.
        /// </summary>
        static ConcurrentDictionary<string, CmdLockInfo> dictLockers = new ConcurrentDictionary<string, CmdLockInfo>();
        /// <summary>
        /// Outer and inner keys are case-insensitive, because UseUser creates the inner maps with
        /// OrdinalIgnoreCase. The inner Dictionary is not thread-safe, so UseUser and
        /// GetDBUsersByDBID touch it inside lock(dictDBUserIDs).
        /// </summary>
        static ConcurrentDictionary<string, Dictionary<string, DictData>> dictDBUserIDs = new ConcurrentDictionary<string, Dictionary<string, DictData>>(StringComparer.OrdinalIgnoreCase); // <string dbID, <string login, int userID> >
        /// <summary>
        /// Same layout as dictDBUserIDs, keyed by group name, and written only by UseUserGroup
        /// under lock(dictDBUserGroupIDs).
        /// </summary>
        static ConcurrentDictionary<string, Dictionary<string, DictData>> dictDBUserGroupIDs = new ConcurrentDictionary<string, Dictionary<string, DictData>>(StringComparer.OrdinalIgnoreCase); //<dbID, <userGroupName, UserGroupInfo>>

        /// <summary>
        /// XOR toggles the None and SystemAccount bits relative to All. UpdUserFilter hands out a
        /// copy, and MasterSync and RefreshUsers OR SystemAccount back into that copy when they
        /// update user rows.
        /// </summary>
        static TzFilter _updUserFilter = TzTableProvider.Instance[TzTable.UserAccount].FilterPrimary.All ^ TzUserAccountFilter.None ^ TzUserAccountFilter.SystemAccount;
        /// <summary>
        /// RefreshUserGroups also toggles userGroupID out of a copy of this filter, so importing
        /// master values leaves the row's own database ID in place.
        /// </summary>
        static TzFilter _updUserGroupFilter = TzTableProvider.Instance[TzTable.UserGroup].FilterPrimary.All ^ TzUserGroupFilter.None;

        /// <summary>
        /// Stays at MinValue until InitCache stamps it. RefreshUsers and RefreshUserGroups give
        /// this time to the rows they create in the master store, and those rows are then compared
        /// against per-database syncTime values.
        /// </summary>
        static DateTime _syncTime = DateTime.MinValue;
        /// <summary>
        /// Serializes RefreshUsers, RefreshUserGroups and reads of the UserGroups and UserAccounts
        /// lists across all instances.
        /// </summary>
        static object syncObj = new object();
        /// <summary>
        /// Held while DBLock and DBUnlock inspect and change CmdLockInfo entries, so the GetLocker
        /// check-then-add and each lock decision run one thread at a time.
        /// </summary>
        static object syncLockObj = new object();

        static object syncMasterChangesObj = new object();
        /// <summary>
        /// InitCache enters this with a 15 second timeout, and DoneCache locks it while it changes
        /// _isInitMode and isCacheInited.
        /// </summary>
        static object syncInitCache = new object();

        /// <summary>
        /// Commands InitSQL still lets through when a database is marked as needing a check or an
        /// update, or is inactive.
        /// </summary>
        static HashSet<TzCommand> allowCommands = null;
        #endregion static private

        #region private
        /// <summary>
        /// Filled from item.Init by InitSQL and read through SqlMessage.
        /// </summary>
        private string message;
        /// <summary>
        /// Receives the lock state copy that DBLock returns through InitSQL; InitSQL reports it
        /// when the lock wait fails, and LockInfo exposes it.
        /// </summary>
        private CmdLockInfo lockInfo;
        /// <summary>
        /// The current database item: null until InitSQL runs and null again after DoneSQL, which
        /// is why DB and DBID use null-conditional access and DBM returns null.
        /// </summary>
        private TzSQLHelperItem item;
        private TzNetClient netClient;
        /// <summary>
        /// Owner identity for database locks. DBUnlock releases only locks whose lockID equals it,
        /// and DBLock ignores a master lock that this same instance holds.
        /// </summary>
        private Guid ID = Guid.NewGuid();
        /// <summary>
        /// Every database this helper has initialized since the last DoneSQL, keyed
        /// case-insensitively by database ID; InitSQL reuses an entry instead of locking and
        /// initializing the same database again.
        /// </summary>
        private Dictionary<string, TzSQLHelperItem> dictItems = new Dictionary<string, TzSQLHelperItem>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// A number of seconds, because DBLock compares it with Stopwatch TotalSeconds. Once
        /// InitSQL sets it to 0, it stays 0 for every later InitSQL call on this instance.
        /// </summary>
        private int lockDelay = TzTypesSettings.LockCmdWaitDelay;
        #endregion private

        /// <summary>
        /// Runs once before first use of the type; it fills the command allow list and builds the
        /// user service before the group service that receives it.
        /// </summary>
        static TzSQLHelper()
        {
            allowCommands = new HashSet<TzCommand>();
            allowCommands.Add(TzCommand.PDBChange);
            allowCommands.Add(TzCommand.PLicenseInfo);
            allowCommands.Add(TzCommand.PUserGUIDGet);
            allowCommands.Add(TzCommand.LicenseSet);
            allowCommands.Add(TzCommand.LicenseEncryptedSet);
            allowCommands.Add(TzCommand.LicenseDecriptedSet);
            allowCommands.Add(TzCommand.PUserLogin);
            allowCommands.Add(TzCommand.PUserSet);
            allowCommands.Add(TzCommand.PUserChangePassword);
            allowCommands.Add(TzCommand.PUserLogout);
            allowCommands.Add(TzCommand.PUUDBIDGet);
            allowCommands.Add(TzCommand.PFileDownload);

            // The group service is constructed with this instance, so both services work over the
            // same user store.
            userService = new UserAccountService();
            userGroupService = new UserGroupService(userService);
        }

        /// <summary>
        /// The client is the source of the command, login, settings and abort state read through
        /// TZ_CI throughout.
        /// </summary>
        public TzSQLHelper(TzNetClient TZ_CI)
        {
            netClient = TZ_CI;
        }

        /// <summary>
        /// Returns CacheTimeout, or an error from the master database checks or group creation,
        /// with message set for timeouts and SQL errors.
        /// </summary>
        internal TzCommandError InitCache(out string message)
        {
            message = null;

            // Waits up to 15000 ms for another InitCache or DoneCache to finish; on timeout it
            // returns at once and leaves the caches untouched.
            if (!System.Threading.Monitor.TryEnter(syncInitCache, 15000))
            {
                message = "Init cache timeout expired";
                return TzCommandError.CacheTimeout;
            }

            TzCommandError err = TzCommandError.None;
            try
            {
                // The stamp is taken at the start of the rebuild, before the master database is
                // checked.
                _syncTime = TzIxtaVikHelper.SqlDateTime(DateTime.Now);

                // Empties every SqlConnection pool in the process before the caches are rebuilt.
                SqlConnection.ClearAllPools();

                // Client and user-client caches get new objects instead of being cleared, and the
                // lock and per-database ID maps are emptied, so any database lock held before this
                // point is forgotten.
                dbCache.Clear();

                clientCache = new ClientCache();

                userClientCache = new UserClientsCache();

                dictLockers.Clear();
                dictLockers.Clear();
                dictDBUserIDs.Clear();
                dictDBUserGroupIDs.Clear();

                // Set before the master database check, so it is true even if the steps below
                // return an error; InitSQL uses it to decide whether to take database locks at
                // all.
                isCacheInited = true;


                // Init mode is decided only once. An early error return leaves _isInitMode null,
                // so the next InitCache runs the master database check again.
                if (_isInitMode == null)
                {
                    // A missing master database file means it must be created and the instance
                    // starts in init mode.
                    bool isCreateNeeded = !File.Exists(IxtaVik.TzTypesSettings.MasterDBFilePath);
                    int err_cnt = 0;
                    // At most two attempts. If opening an existing file throws a SqlCeException,
                    // the file is moved to .bak and the second pass creates a new database; a
                    // failure while creating, or a second failure, ends the loop. Trace: the first
                    // pass fails, err_cnt becomes 1, the file is renamed, and the loop runs again
                    // because 1 <= 1.
                    do
                    {
                        // Cleared on each pass so a successful retry does not keep the text of the
                        // first failure.
                        message = null;
                        if (isCreateNeeded)
                        {
                            TzServer.LogMessage(null, String.Format("Create master DB '{0}'", TzTypesSettings.MasterDBFilePath));
                            MasterDBContextFactory.CreateDatabase();
                        }
                        try
                        {
                            // A non-None result leaves the method here; the finally block still
                            // releases syncInitCache.
                            err = CheckLicenseData(isCreateNeeded);
                            if (err != TzCommandError.None)
                            {
                                return err;
                            }
                            // Success on either attempt ends the loop with err still None.
                            break;
                        }
                        catch (SqlCeException ex)
                        {
                            err_cnt++;
                            TzServer.LogException(null, ex, true);
                            message = ex.Message;
                            err = TzCommandError.SQLError;

                            // A database that fails right after it was created is not renamed or
                            // tried again.
                            if (isCreateNeeded)
                            {
                                break;
                            }
                            // Moves the broken master file aside, replacing any older .bak copy,
                            // and marks the next pass to create a new database.
                            if (File.Exists(IxtaVik.TzTypesSettings.MasterDBFilePath))
                            {
                                string bakPath = IxtaVik.TzTypesSettings.MasterDBFilePath + ".bak";
                                if (File.Exists(bakPath))
                                {
                                    TzUtils.DeleteFile(bakPath,true);
                                }
                                TzServer.LogMessage(null, String.Format("Rename master DB to '{0}'", bakPath));
                                File.Move(IxtaVik.TzTypesSettings.MasterDBFilePath, bakPath);
                                isCreateNeeded = true;
                            }
                        }
                    } while (err_cnt <= 1);
                    // Reached only when both attempts failed; err is SQLError and message holds
                    // the last exception text.
                    if (err != TzCommandError.None)
                    {
                        return err;
                    }

                    // An existing master database without any user also counts as init mode.
                    if (!isCreateNeeded && userService.Count == 0)
                    {
                        isCreateNeeded = true;
                    }

                    // Cached for the process; DoneCache turns it off after the init work succeeds.
                    _isInitMode = isCreateNeeded;
                }

                // After inin mode , default UserGroups creation
                if (userGroupService.GetUserGroup("Administrator", false, true) == null)
                {
                    // Each of the three system groups is created only when the master store lacks
                    // it, and this check runs on every InitCache call, not only in init mode. The
                    // rights string is the matching SaR preset serialized by SarToString.
                    UserGroup ug = new UserGroup();
                    ug.name = "Administrator";
                    ug.description = TzLocalization.CreateText(534200, "System Account. Noneditable. Full access to database");
                    ug.isSystem = true;
                    SaR sar = new SaR();
                    sar.SetAdminRights();
                    ug.sar = sar.SarToString();
                    // A failure returns at once, so groups later in the sequence are not created
                    // until the next InitCache.
                    err = userGroupService.NewUserGroup(ug);
                    if (err != TzCommandError.None)
                    {
                        return err;
                    }
                }

                if (userGroupService.GetUserGroup("Power User", false, true) == null)
                {
                    UserGroup ug = new UserGroup();
                    ug.name = "Power User";
                    ug.description = TzLocalization.CreateText(534201, "System Account. Limited access to database. Full access to database but deletion of data");
                    ug.isSystem = true;
                    SaR sar = new SaR();
                    sar.SetPowerUserRights();
                    ug.sar = sar.SarToString();
                    err = userGroupService.NewUserGroup(ug);
                    if (err != TzCommandError.None)
                    {
                        return err;
                    }
                }

                if (userGroupService.GetUserGroup("Guest", false, true) == null)
                {
                    UserGroup ug = new UserGroup();
                    ug.name = "Guest";
                    ug.description = TzLocalization.CreateText(534202, "System Account. Limited access to database. User can only view data");
                    ug.isSystem = true;
                    SaR sar = new SaR();
                    sar.SetGuestRights();
                    ug.sar = sar.SarToString();
                    err = userGroupService.NewUserGroup(ug);
                    if (err != TzCommandError.None)
                    {
                        return err;
                    }
                }
            }
            finally
            {
                // Runs on every path after TryEnter succeeded, early returns included, and then
                // yields the thread for 1 ms.
                System.Threading.Monitor.Exit(syncInitCache);
                System.Threading.Thread.Sleep(1);
            }
            return err;
        }

            
        /// <summary>
        /// Ends an init cycle. Localization and report caches are cleared on every call; only in
        /// init mode does the flag change: an error marks the cache as not initialized and keeps
        /// init mode, while success leaves init mode.
        /// </summary>
        internal void DoneCache(bool withError)
        {
            _locCache.Clear();
            _repCache.Clear();

            lock (TzSQLHelper.syncInitCache)
            {
                if (IsInitMode)
                {
                    if (withError)
                    {
                        TzSQLHelper.isCacheInited = false;
                        return;
                    }
                    _isInitMode = false;
                }
            }
        }


        /// <summary>
        /// Relies on InitCache having created the Administrator group in the master store; if
        /// GetUserGroup returned null, reading ug.name would throw a NullReferenceException.
        /// </summary>
        internal TzCommandError CreateTopUser()
        {
            TzCommandError err = TzCommandError.None;

            UserGroup ug = userGroupService.GetUserGroup("Administrator", false, true);

            UserAccount user = new UserAccount();
            user.login = "TopUser";
            user.name = "TopUser";
            user.userGroupName = ug.name;
            user.salt = TzUtils.generateSalt();
            // The stored hash is computed from the lower-cased login and a freshly generated salt.
            user.passHash = TzUtils.getHashSHA256(user.login.ToLower(), user.salt);
            user.syncTime = TzIxtaVikHelper.SqlDateTime(DateTime.Now);
            user.sar = ug.sar;
            // Marks the account for AssignClients, which adds every active account with this flag
            // to the database and its clients.
            user.isAutoAssign = true;

            user.currLocLanguageFID = TzTypesSettings.ProductLanguageFID;

            err = userService.NewUser(user, true);
            return err;
        }

        /// <summary>
        /// Gives every active auto-assign account from the master store access to the listed
        /// clients in dbID. Without such accounts it returns None and does nothing, even when
        /// clients are listed.
        /// </summary>
        internal TzCommandError AssignClients(string dbID, List<Guid> clientGuids)
        {
            TzCommandError err = TzCommandError.None;
            List<UserAccount> users = UserAccounts.Where(u => u.isAutoAssign && !u.isInactive).ToList();
            if (users.Count == 0)
            {
                return err;
            }

            // The system groups and these users must exist in the database before user-client rows
            // that reference them are sent.
            err = CreateGroupsAndUsers(dbID, users.Select(u => u.login).ToList());
            if (err != TzCommandError.None)
            {
                return err;
            }
            // With an empty client list only the groups and users are created.
            if (clientGuids.Count > 0)
            {
                using (DataSet ds = new DataSet())
                {
                    DataTable dt = ds.Tables.Add("UserClient");
                    dt.Columns.Add("userLogin", typeof(string));
                    dt.Columns.Add("userGroupName", typeof(string));
                    dt.Columns.Add("clientGUID", typeof(Guid));
                    // One row per user and client pair: 2 accounts and 3 client GUIDs give 6 rows.
                    foreach (UserAccount u in users)
                    {
                        foreach (Guid clientGuid in clientGuids)
                        {
                            dt.Rows.Add(u.login, u.userGroupName, clientGuid);
                        }
                    }

                    // The table is passed to the client's business call while the DataSet is
                    // alive; the using block disposes it afterwards.
                    err = TZ_CI.bllSetUsedClient(ds);
                    if (err != TzCommandError.None)
                    {
                        return err;
                    }
                }
            }
            return err;
        }

        /// <summary>
        /// Neįmantoja CI duomenų
        /// </summary>
        /// <param name="clientName"></param>
        /// <param name="add"></param>
        /// <returns></returns>
        internal string CheckName(string clientName, bool add = true)
        {
            // clientCache is the static instance from InitCache, so this throws if called before
            // InitCache has run.
            return clientCache.CheckName(clientName, add);
        }

        /// <summary>
        /// Removes every cached trace of dbID: per-database user and group entries (master records
        /// stay), then user-client and client rows whose trimmed dbID matches case-insensitively.
        /// logins receives each affected login once.
        /// </summary>
        internal void CleanCache(string dbID, out List<string> logins)
        {
            logins = new List<string>();

            #region Usernames
            // GetDBUsersByDBID returns a separate list, so DeleteUser can change dictDBUserIDs
            // while this loop runs; an empty dbID throws ArgumentNullException there.
            List<UserAccount> users = GetDBUsersByDBID(dbID);
            foreach (var u in users)
            {
                // With a dbID, DeleteUser drops only this database's entry and the user's
                // user-client rows for it; it throws if the login is missing from the master
                // store.
                DeleteUser(u.login, dbID);
                if (!logins.Contains(u.login))
                {
                    logins.Add(u.login);
                }
            }
            #endregion Usernames

            #region UserGroups
            // Groups are removed after the users, whose cached rights UseUser reads from the group
            // entry of the same database.
            List<UserGroup> userGroups = GetDBUserGroupsByDBID(dbID);
            foreach (var ug in userGroups)
            {
                DeleteUserGroup(ug.name, dbID);
            }
            #endregion UserGroups

            #region userclients

            // ToList materializes the matches before Delete, so the cache is not changed while it
            // is enumerated.
            List<TzDataRow> uClientsForDel = this.UserClientCache.Where(uc => TzIxtaVikHelper.EqualNoCase(dbID, uc[TzUserClientFrnFilter.dbID].StringTrimValue)).ToList();
            UserClientCache.Delete(uClientsForDel);

            List<TzDataRow> clientsForDel = this.ClientCache.Where(c => TzIxtaVikHelper.EqualNoCase(dbID, c[TzClientFrnFilter.dbID].StringTrimValue)).ToList();
            this.ClientCache.Delete(clientsForDel);

            #endregion userclients

        }
        #region License data service methods

        /// <summary>
        /// A SqlCeException thrown from here is what makes InitCache rename and rebuild the master
        /// database.
        /// </summary>
        public TzCommandError CheckLicenseData(bool createEmpty)
        {
            return EncryptedLicenseDataManager.CheckData(licDataService, true);
        }
        #endregion License data service methods

        #region Lock DB methods

        /// <summary>
        /// Locks DB if dbID is empty also locks Master DB if withLock
        /// </summary>
        /// <param name="withLock"></param>
        /// <param name="dbID"></param>
        /// <param name="waitDelay"></param>
        /// <param name="info"></param>
        /// <returns></returns>
        public bool DBLock(bool withLock, string dbID, int waitDelay, out CmdLockInfo info)
        {
            // Polls every 100 ms (the first pass does not sleep) until the lock is granted, the
            // command may proceed without it, or waitDelay seconds pass. It returns true to
            // proceed and false on timeout, with info holding a copy of the blocking lock state
            // plus this command's name and ID.
            try
            {
                Stopwatch swt = new Stopwatch();
                swt.Start();
                bool firstTime = false;
                do
                {
                    if (firstTime)
                    {
                        System.Threading.Thread.Sleep(100);
                    }
                    else
                    {
                        firstTime = true;
                    }
                    lock (syncLockObj)
                    {
                        CmdLockInfo lockerInfo = null;

                        // An empty dbID means the master-wide lock. For a named database, a master
                        // lock held by another instance is the one waited on, so any master lock
                        // blocks every database.
                        if (String.IsNullOrEmpty(dbID))
                        {
                            lockerInfo = GetLocker(dbID);
                        }
                        else
                        {
                            // autoCreate is false so that merely checking a database does not add
                            // a master entry to dictLockers.
                            CmdLockInfo masterDBinfo = GetLocker("", false);
                            if (masterDBinfo != null && masterDBinfo.IsLocked && masterDBinfo.lockID != ID)
                            {
                                lockerInfo = masterDBinfo;
                            }
                            else
                            {
                                lockerInfo = GetLocker(dbID);
                            }
                        }

                        info = new CmdLockInfo(lockerInfo);

                        info.lockedCMD = TZ_CI.Cmd;
                        info.lockedCMDGuid = TZ_CI.CmdInfo.cmdID;

                        // With waitDelay 5, a pass after 5.x seconds returns false with Elapsed
                        // set. The time check comes before the lock checks, and a waitDelay of 0
                        // or less waits without limit.
                        if (waitDelay > 0)
                        {
                            var sub = swt.Elapsed;

                            if (sub.TotalSeconds > waitDelay)
                            {
                                info.Elapsed = true;
                                return false;
                            }
                        }

                        // A strong lock holds back every command, read-only ones included, unless
                        // ignoreStrongLock is set on this instance.
                        if (lockerInfo.IsStrongLocked && !ignoreStrongLock)
                        {
                            continue;
                        }

                        // Callers not asking for a lock, and commands that do not modify data,
                        // proceed at once, even past an ordinary lock held by someone else.
                        if (!withLock || !TZ_CI.commandInfo.IsModify)
                        {
                            // may work out without DB lock
                            return true;
                        }

                        // Before the master lock is taken, every other processing client whose
                        // current command uses an SQL connection is aborted; this client is
                        // skipped by reference. The aborts repeat on each pass while this request
                        // waits.
                        if (String.IsNullOrEmpty(dbID))
                        {
                            // All singal needed Abort 

                            List<INetClient> clients = TZ_CI.Server2.GetAllClients();
                            foreach (INetClient client in clients)
                            {
                                TzCommandAttribute cmdAttr = TzAttributProvider.GetCommandAttribute(client.Cmd);
                                if (!ReferenceEquals(client, TZ_CI) && client.IsProcessing && cmdAttr.IsSqlConnection)
                                {
                                    client.Abort();
                                }
                            }
                        }


                        // A lock whose holding thread is still alive is waited on; a lock left by
                        // a dead thread is logged and released, and the lock is then recorded for
                        // this instance's ID, command, command ID and user name.
                        if (lockerInfo.IsLocked)
                        {
                            if (lockerInfo.isAliveThread)
                            {
                                continue;
                                // wait for lock
                            }
                            else
                            {
                                TzServer.LogMessage("TzServer.DBLock", "Locked thread not alive");
                                lockerInfo.UnLock();
                            }
                        }

                        // need to lock

                        lockerInfo.Lock(ID, TZ_CI.Cmd, TZ_CI.CmdInfo.cmdID, TZ_CI.UserName, String.IsNullOrEmpty(dbID));

                        return true;
                    }
                } while (true);

            }
            catch (Exception ex)
            {
                // The exception is logged and rethrown to the caller.
                TzServer.LogException("TzSQLHelper.DBLock", ex, true);
                throw ex;
            }
        }

        /// <summary>
        /// Unlocks DB
        /// </summary>
        /// <param name="dbID"></param>
        public void DBUnlock(string dbID)
        {
            // Releases the lock only when this instance holds it. An unknown dbID just gets an
            // unlocked entry added by GetLocker.
            try
            {
                lock (syncLockObj)
                {
                    CmdLockInfo lockInfo = GetLocker(dbID);

                    if (lockInfo.IsLocked && ID == lockInfo.lockID)
                    {
                        lockInfo.UnLock();
                    }
                }
            }
            catch (Exception ex)
            {
                TzServer.LogException("TzSQLHelper.DBUnlock", ex, true);
                throw ex;
            }
        }

        /// <summary>
        /// The ContainsKey then TryAdd pair is safe only because DBLock and DBUnlock call this
        /// inside syncLockObj. With autoCreate false, a missing key returns null instead of a new
        /// entry.
        /// </summary>
        private CmdLockInfo GetLocker(string dbID, bool autoCreate = true)
        {
            if (!dictLockers.ContainsKey(dbID))
            {
                if (!autoCreate)
                {
                    return null;
                }
                CmdLockInfo newInfo = new CmdLockInfo();
                dictLockers.TryAdd(dbID, newInfo);
                return newInfo;
            }
            return dictLockers[dbID];
        }
        #endregion Lock DB methods

        /// <summary>
        /// Paleidžia SQLCommand Open() metodą
        /// ir uždeda DB lock
        /// </summary>
        /// <param name="db">If null and dbID is empty than used use dbIDCurrent</param>
        /// <param name="dbID">Only if db is null</param>
        /// <param name="getUser">if true use user always  exists </param>
        /// <param name="withLock"></param>
        /// <param name="withoutLock">No DB lock needed</param>
        /// <param name="clearPool"></param>
        /// <param name="withTran"></param>
        /// <param name="login"></param>
        /// <param name="licenseCheck">Default=true. If false db.IsNoLicense no check needed;</param>
        /// <param name="autoDone">Made DoneSQL if db changed or the previous db not inited</param>
        /// <returns></returns>

        public TzCommandError InitSQL(
            ObbenixDB db = null, 
            string dbID = null, 
            bool getUser = true,
            bool withLock = true,
            bool withoutLock = false,
            bool clearPool = false,
            bool withTran = true,
            String login = null,
            bool licenseCheck = true,
            bool autoDone = false,
            string appName = null,
            bool autoCreate = false,
            List<string> logins = null
            )
        {
            // Makes a database current for this helper and returns None, a database state error,
            // CommandIsLocked, or an error from item initialization, group or user creation.
            // Repeated calls for a database already in dictItems skip locking and initialization.
            TzCommandError err = TzCommandError.None;

            TzTypesSettings.Trace("BEGIN");

            // A null login falls back to the client's own login; that login is used only when
            // resolving the user at the end.
            if (login == null)
            {
                login = TZ_CI.Login;
            }

            try
            {
                // Resolution order without a db: the cache entry for dbID, or GetDB() when dbID is
                // empty (client GUID, then login, then the first database); then the instance
                // settings by dbID; CannotFindDB when all give null.
                if (db == null)
                {
                    if (!String.IsNullOrEmpty(dbID))
                    {
                        db = dbCache[dbID];
                    }
                    else
                    {
                        db = this.GetDB();
                    }
                    if (db == null)
                    {
                        db = TZ_CI.InstanceSettings.DBSettings[dbID];
                    }

                    if (db == null)
                    {
                        return TzCommandError.CannotFindDB;
                    }
                }

                // Works on a new ObbenixDB constructed from the resolved one, and dbID is taken
                // from it, so the item key always matches db.ID.
                db = new ObbenixDB(db,false,false);
                dbID = db.ID;

                // For external clients, a database marked as needing a check, needing an update,
                // or inactive refuses every command outside allowCommands, tested in that order,
                // so the first matching state decides the error.
                if (!TZ_CI.isInternal)
                {
                    ObbenixDB dbs = TZ_CI.InstanceSettings.DBSettings.GetDB(dbID);
                    if (dbs != null && !allowCommands.Contains(TZ_CI.Cmd))
                    {
                        if (dbs.IsCheckNeeded)
                        {
                            err = TzCommandError.CheckNeeded;
                            return err;
                        }

                        if (dbs.IsUpdateNeeded)
                        {
                            err = TzCommandError.DBWaitForUpdate;
                            return err;
                        }
                        if (dbs.IsInactive)
                        {
                            err = TzCommandError.DBInactive;
                            return err;
                        }
                    }
                }

                // With autoDone, every item opened so far is finished and unlocked first. Without
                // it, the same database returns at once, while a different one becomes current and
                // the earlier item stays open in dictItems.
                if (item != null && item.sqlConnection != null)
                {
                    if (autoDone)
                    {
                        err = DoneSQL(err);
                        if (err != TzCommandError.None)
                        {
                            return err;
                        }
                    }
                    else
                    {
                        if (item.db.EqualID(db))
                        {
                            // all ok doesnt need action
                            return TzCommandError.None;
                        }
                    }
                }

                // A reused item keeps the clearPool, withTran and licenseCheck values it was
                // created with; the arguments of this call do not change them.
                if (dictItems.ContainsKey(dbID))
                {
                    item = dictItems[dbID];
                }
                else
                {
                    item = new TzSQLHelperItem();
                    item.db = db;
                    item.clearPool = clearPool;
                    item.withTran = withTran;
                    item.TZ_CI = TZ_CI;
                    item.sqlTransactionName = TZ_CI.IDString;
                    item.licenseCheck = licenseCheck;

                    // The item is registered before locking and Init, so DoneSQL also reaches
                    // items whose setup stopped with an error.
                    dictItems.Add(dbID, item);

                    lockInfo = null;

                    // Uninitialized caches or withoutLock skip locking entirely, and the zero
                    // stays for this instance's later calls.
                    if (withoutLock || !isCacheInited)
                    {
                        lockDelay = 0;
                    }

                    // The loop repeats until DBLock succeeds. For ProcessLockInfo and Login
                    // commands it instead returns the lock table and CommandIsLocked. For every
                    // other command, each timeout shows the lock table to the client and retries.
                    if (lockDelay > 0)
                    {
                        bool relock = false;
                        bool timedOut = false;
                        do
                        {
                            relock = false;
                            if (DBLock(withLock, dbID, lockDelay, out lockInfo))
                            {
                                item.isLocked = true;
                                break;
                            }
                            else
                            {
                                TzServer.LogMessage("TzNetClient.ProcessThreadMethod", string.Format("The command '{0}' is locked. [{1}]", TZ_CI.Cmd, lockInfo.ToLog()));
                                // Debug clients also get the lock state as a plain text message.
                                if (TZ_CI.isDebug)
                                {
                                    TZ_CI.SendMessage(string.Format("The command '{0}' is locked. [{1}]", TZ_CI.Cmd, lockInfo.ToString("; ")), TzCommandError.None);
                                }


                                if (TZ_CI.Cmd == TzCommand.ProcessLockInfo || TZ_CI.Cmd == TzCommand.Login)
                                {
                                    TZ_CI.AddOutTable(lockInfo.ToTable());
                                    err = TzCommandError.CommandIsLocked;
                                    break;
                                }

                                relock = true;

                                using (TzQuery q = new TzQuery(TzCommand.CmdQuery))
                                {
                                    q.QueryType = TzQueryType.ShowMsgOK;
                                    q.DS.Tables.Add(lockInfo.ToTable());
                                    q.Result = TzCommandError.None;

                                    // SendQuery's result is kept in timedOut, and only the value
                                    // from the last failed wait is checked after the loop.
                                    timedOut = TZ_CI.SendQuery(q);
                                }

                            }
                        } while (relock);

                        // The CommandIsLocked item stays in dictItems with isLocked false, so
                        // DoneSQL later calls Done on it without unlocking anything.
                        if (err != TzCommandError.None)
                        {
                            return err;
                        }

                        // After the lock is finally won, a true result from the last prompt makes
                        // the client receive the lock table once more with ConnectionTimeout as
                        // its result.
                        if (timedOut)
                        {
                            using (TzQuery q = new TzQuery(TzCommand.CmdQuery))
                            {
                                q.QueryType = TzQueryType.ShowMsgOK;
                                q.DS.Tables.Add(lockInfo.ToTable());
                                q.Result = TzCommandError.ConnectionTimeout;

                                timedOut = TZ_CI.SendQuery(q);
                            }
                        }
                    }

                    message = null;
                    // Runs only for a newly created item; message keeps the text item.Init gives
                    // back and is exposed by SqlMessage.
                    err = item.Init(out message, appName);
                    if (err != TzCommandError.None)
                    {
                        return err;
                    }
                }

                // With autoCreate, the system groups and the listed logins are copied from the
                // master store into this database before users are resolved.
                if (autoCreate)
                {
                    err = CreateGroupsAndUsers(dbID, logins);

                    if (err != TzCommandError.None)
                    {
                        return err;
                    }
                }

                // Pushes newer master user and group values into the current database on every
                // InitSQL call that gets this far.
                MasterSync();

                // System logins keep their user ID untouched. Otherwise a login missing from this
                // database is created when autoCreate is set, or gives UserID -1.
                if (!TZ_CI.IsSysLogin)
                {
                    if (getUser)
                    {
                        UserAccount user = FindUser(login, dbID);
                        if (user == null && autoCreate)
                        {
                            err = GetUserOrCreate(login, dbID, out user);
                            if (err != TzCommandError.None)
                            {
                                return err;
                            }
                            TZ_CI.UserID = user.userID;
                        }
                        else
                        {
                            if (user == null)
                            {
                                TZ_CI.UserID = -1;
                            }
                            else
                            {
                                TZ_CI.UserID = user.userID;
                            }
                        }
                    }
                }

                return err;
            }
            catch (Exception ex)
            {
                TzServer.LogException("TzSQLHelper.InitSQL", ex, true);
                // Logged with its source and rethrown; the finally block still writes the END
                // trace.
                throw ex;
            }
            finally
            {
                TzTypesSettings.Trace("END");
            }
        }

        /// <summary>
        /// Finishes each item with the incoming error and releases each lock this helper holds. The
        /// result is the last non-None error from an item's Done, or the incoming error if none
        /// failed: passing None while item A returns X and item B returns None gives X.
        /// </summary>
        public TzCommandError DoneSQL(TzCommandError err, bool clearPool = false)
        {
            TzTypesSettings.Trace("BEGIN");
            try
            {
                foreach (TzSQLHelperItem item in dictItems.Values)
                {

                    // An aborted client or an explicit clearPool request forces every item to
                    // clear its connection pool.
                    if (TZ_CI.IsAborted || clearPool)
                    {
                        item.clearPool = true;
                    }

                    TzCommandError err2 = item.Done(err);
                    if (err2 != TzCommandError.None)
                    {
                        err = err2;
                    }

                    if (item.isLocked)
                    {
                        DBUnlock(item.db.ID);
                        item.isLocked = false;
                    }

                }

                return err;


            }
            catch (Exception ex)
            {
                TzServer.LogMessage("TzSQLHelper.DoneSQL",
                    "ID: "+TZ_CI.IDString +
                    " Exception: " + ex.Message);
                TzServer.LogException("TzSQLHelper.DoneSQL", ex, true);
                throw ex;
            }
            finally
            {
                // Runs even when Done throws, so the helper is left with no current item and an
                // empty item map either way.
                dictItems.Clear();
                item = null;
                TzTypesSettings.Trace("END");
            }
        }

        /// <summary>
        /// Copies every system group from the master store into dbID, then each listed login,
        /// skipping those already cached for that database; the first failure stops the work. A
        /// null logins list creates groups only.
        /// </summary>
        public TzCommandError CreateGroupsAndUsers(string dbID, List<string> logins)
        {
            TzCommandError err = TzCommandError.None;
            List<string> userGroupNames = UserGroups.Where(ug => ug.isSystem).Select(ug => ug.name).ToList();

            foreach (string name in userGroupNames)
            {
                UserGroup userGroup = FindUserGroup(name, dbID);
                if (userGroup == null)
                {
                    err = GetUserGroupOrCreate(name, dbID, out userGroup);
                    if (err != TzCommandError.None)
                    {
                        return err;
                    }
                }
            }

            if (logins != null)
            {
                foreach (string login in logins)
                {
                    UserAccount user = FindUser(login, dbID);
                    if (user == null)
                    {
                        err = GetUserOrCreate(login, dbID, out user);
                        if (err != TzCommandError.None)
                        {
                            return err;
                        }
                    }
                }
            }
            return err;
        }

        /// <summary>
        /// Updates rows of the current database (DBID) whose master copy has a newer syncTime,
        /// groups before users. Only rows already cached for that database are updated; missing
        /// ones are not created. Without a current item DBID is null and GetDBUserGroupsByDBID
        /// throws ArgumentNullException.
        /// </summary>
        public TzCommandError MasterSync()
        {
            TzCommandError err = TzCommandError.None;
            TzDBManager dbm = this.DBM;

            #region sync usergroups
            List<UserGroup> masterUserGroups = UserGroups;
            List<UserGroup> dbUserGroups = GetDBUserGroupsByDBID(DBID);

            foreach (var masterUserGroup in masterUserGroups)
            {
                var dbUserGroup = dbUserGroups.Find(ug => TzIxtaVikHelper.EqualNoCase(ug.name, masterUserGroup.name));
                // Only a strictly newer master time triggers an update: master 10:05 against a
                // cached 10:00 writes the row, and the cached time then becomes 10:05, so the next
                // call skips it.
                if (dbUserGroup != null && masterUserGroup.syncTime > dbUserGroup.syncTime)
                {

                    // The row copy carries the master values with this database's userGroupID,
                    // which the criteria also match.
                    dbm.DataRow = dbUserGroup.RowCopy;
                    dbm.SelFlt = dbm.SelFlt.All;
                    dbm.FrnFlt = dbm.FrnFlt.All;
                    dbm.UpdFlt = UpdUserGroupFilter;
                    dbm.Criteria.Add(TzUserGroupFilter.userGroupID, TzSQLOperator.Equal, dbUserGroup.userGroupID, true);

                    int cnt = 0;
                    err = dbm.dbUpdate(out cnt);
                    if (err != TzCommandError.None)
                    {
                        return err;
                    }
                    // Anything other than exactly one updated row logs a fault and stops the sync.
                    if (cnt != 1)
                    {
                        TzServer.LogMessage("TzSQLHelper.InitSQL", String.Format("FAULT: UserGroup '{0}' not found in db '{1}'.", dbUserGroup.name, DBID));
                        return TzCommandError.GeneralError;
                    }

                    // The cached syncTime is moved forward only after the database update
                    // succeeded, so a failed write is tried again on the next sync.
                    dictDBUserGroupIDs[DBID][dbUserGroup.name].syncTime = masterUserGroup.syncTime;
                }
            }
            #endregion sync usergroups

            #region Sync usernames

            List<UserAccount> masterUsers = UserAccounts;
            List<UserAccount> dbUsers = GetDBUsersByDBID(DBID);

            foreach (var masterUser in masterUsers)
            {
                var dbUser = dbUsers.Find(u => TzIxtaVikHelper.EqualNoCase(u.login, masterUser.login));
                if (dbUser != null && masterUser.syncTime > dbUser.syncTime)
                {

                    // The user row copy carries master values with this database's userID, and the
                    // update filter includes SystemAccount again.
                    dbm.DataRow = dbUser.RowCopy;
                    dbm.SelFlt = dbm.SelFlt.All;
                    dbm.FrnFlt = dbm.FrnFlt.All;
                    dbm.UpdFlt = UpdUserFilter | TzUserAccountFilter.SystemAccount;
                    dbm.Criteria.Add(TzUserAccountFilter.userID, TzSQLOperator.Equal, dbUser.userID, true);

                    int cnt = 0;
                    err = dbm.dbUpdate(out cnt);
                    if (err != TzCommandError.None)
                    {
                        return err;
                    }
                    if (cnt != 1)
                    {
                        TzServer.LogMessage("TzSQLHelper.InitSQL", String.Format("FAULT: UserAccount '{0}' not found in db '{1}'.", dbUser.login, DBID));
                        return TzCommandError.GeneralError;
                    }

                    dictDBUserIDs[DBID][dbUser.login].syncTime = masterUser.syncTime;
                }
            }
            #endregion Sync usernames
            return err;
        }

        /// <summary>
        /// Returns the cached database user when there is one. Otherwise it copies the master
        /// account into dbID, first creating the user's group there if needed, and registers the
        /// new ID. An unknown master login gives InvalidLogin.
        /// </summary>
        public TzCommandError GetUserOrCreate(string userLogin, string dbID, out UserAccount user)
        {
            if (String.IsNullOrEmpty(dbID))
            {
                throw new ArgumentNullException("dbID");
            }

            TzCommandError err = TzCommandError.None;
            user = FindUser(userLogin, dbID);
            if (user == null)
            {
                // load from master
                UserAccount masterUser = userService.GetUser(userLogin, false, true);
                if (masterUser == null)
                {
                    return TzCommandError.InvalidLogin;
                }

                UserGroup userGroup = FindUserGroup(masterUser.userGroupName, dbID);
                if (userGroup == null)
                {
                    err = GetUserGroupOrCreate(masterUser.userGroupName, dbID, out userGroup);
                    if (err != TzCommandError.None)
                    {
                        return err;
                    }
                }

                // Inserting needs dbID to be the current database, so InitSQL switches to it; the
                // helper stays on that database after this method returns.
                if (!TzIxtaVikHelper.EqualNoCase(DBID, dbID))
                {
                    ObbenixDB db = TZ_CI.InstanceSettings.DBSettings[dbID];
                    err = this.InitSQL(db, null, true);
                    if (err != TzCommandError.None)
                    {
                        return err;
                    }
                }

                TzDBManager dbm = this.DBM;

                dbm.Table = TzTable.UserAccount;
                dbm.Criteria.Add(TzUserAccountFilter.login, TzSQLOperator.Equal, userLogin, true);
                int cnt = 0;
                // A row for the login that the cache does not know about is treated as a fault
                // rather than adopted.
                err = dbm.dbCount(out cnt);
                if (err != TzCommandError.None)
                {
                    return err;
                }

                if (cnt != 0)
                {
                    TzServer.LogMessage("TzSQLHelper.GetUser", String.Format("FAULT: UserAccount '{0}' allready exist in db '{1}'.", userLogin, dbID));
                    return TzCommandError.GeneralError;
                }

                // The database row is a new copy of the master row whose userGroupID is replaced
                // by the group's ID in this database.
                dbm.DataRow = masterUser.RowCopyNew;
                dbm.DataRow[TzUserAccountFilter.userGroupID].Value = userGroup.userGroupID;
                dbm.SelFlt = dbm.SelFlt.All;
                dbm.FrnFlt = dbm.FrnFlt.All;
                TzDataTable dt = null;
                err = dbm.dbInsert(out dt);
                if (err != TzCommandError.None)
                {
                    return err;
                }
                if (dt.Rows.Count != 1)
                {
                    TzServer.LogMessage("TzSQLHelper.GetUser", String.Format("FAULT: UserAccount '{0}' not found in db '{1}'.", userLogin, dbID));
                    return TzCommandError.GeneralError;
                }
                TzDataRow newUser = dt.Rows[0];
                // The inserted row gets dbID set before it is wrapped, so the new UserAccount
                // belongs to this database.
                newUser[TzUserAccountFrnFilter.dbID].Value = dbID;

                user = new UserAccount(newUser);
                // Registers the database-assigned userID so later FindUser calls for this database
                // return it.
                UseUser(user, user.dbID, user.userID);
            }
            return err;
        }

        /// <summary>
        /// Group counterpart of GetUserOrCreate: it returns the cached database group, or copies
        /// the master group into dbID and registers its ID. An unknown master group gives
        /// InvalidUserGroup.
        /// </summary>
        public TzCommandError GetUserGroupOrCreate(string userGroupName, string dbID, out UserGroup userGroup)
        {
            if (String.IsNullOrEmpty(dbID))
            {
                throw new ArgumentNullException("dbID");
            }

            TzCommandError err = TzCommandError.None;
            userGroup = FindUserGroup(userGroupName, dbID);
            if (userGroup == null)
            {
                UserGroup groupMaster = userGroupService.GetUserGroup(userGroupName, false, true);
                if (groupMaster == null)
                {
                    return TzCommandError.InvalidUserGroup;
                }

                if (!TzIxtaVikHelper.EqualNoCase(DBID, dbID))
                {
                    ObbenixDB db = TZ_CI.InstanceSettings.DBSettings[dbID];
                    err = this.InitSQL(db, null, true);
                    if (err != TzCommandError.None)
                    {
                        return err;
                    }
                }

                TzDBManager dbm = this.DBM;

                dbm.Table = TzTable.UserGroup;
                dbm.Criteria.Add(TzUserGroupFilter.name, TzSQLOperator.Equal, userGroupName, true);
                int cnt = 0;
                err = dbm.dbCount(out cnt);
                if (err != TzCommandError.None)
                {
                    return err;
                }

                if (cnt != 0)
                {
                    TzServer.LogMessage("TzSQLHelper.GetUserGroup", String.Format("FAULT: UserGroup '{0}' allready exist in db '{1}'.", userGroupName, dbID));
                    return TzCommandError.GeneralError;
                }

                dbm.DataRow = groupMaster.RowCopyNew;
                dbm.SelFlt = dbm.SelFlt.All;
                dbm.FrnFlt = dbm.FrnFlt.All;
                // Unlike the user insert, the group insert sets the IdentityIdentical parameter to
                // 1 on the manager before inserting.
                dbm.SetParam(TzFieldParam.IdentityIdentical, 1);
                TzDataTable dt = null;
                err = dbm.dbInsert(out dt);
                if (err != TzCommandError.None)
                {
                    return err;
                }
                if (dt.Rows.Count != 1)
                {
                    TzServer.LogMessage("TzSQLHelper.GetUserGroup", String.Format("FAULT: UserGroup '{0}' not found in db '{1}'.", userGroupName, dbID));
                    return TzCommandError.GeneralError;
                }

                TzDataRow newGroup = dt.Rows[0];
                newGroup[TzUserGroupFrnFilter.dbID].Value = dbID;

                // The inserted row, tagged with dbID, becomes the group whose ID UseUserGroup
                // records for this database.
                userGroup = new UserGroup(newGroup);
                UseUserGroup(userGroup, userGroup.dbID, userGroup.userGroupID);
            }
            return err;
        }
        public void Set()
        {

        }


        #region IDispose

        /// <summary>
        /// Finishing the SQL work is tied to disposal, so a using block releases this helper's
        /// database locks.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the explicit path does work; the client's current error is passed to DoneSQL, whose
        /// exceptions propagate out of Dispose.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                TzCommandError err = netClient.err;
                DoneSQL(err);
            }
        }

        #endregion IDispose

        #region Masters
        /// <summary>
        /// Returns DB
        /// </summary>
        /// <returns></returns>
        public ObbenixDB GetDB()
        {
            // Order of choice: the database of the client's current GUID, then the first database
            // holding the login's user, then the first database from the settings; null only when
            // all of these fail.
            ObbenixDB db = null;

            if (TZ_CI.ClientGUID != Guid.Empty)
            {
                db = FindDB(TZ_CI.ClientGUID);
                if (db != null)
                {
                    return db;
                }
            }

            db = FindDB(TZ_CI.Login);
            if (db != null)
            {
                return db;
            }
            List<ObbenixDB> dbs = settings.GetDatabases(true).ToList();
            if (dbs.Count == 0)
            {
                return null;
            }

            return dbs[0];
        }

        /// <summary>
        /// Looks in the instance settings by case-insensitive ID first; the database cache is
        /// consulted only when withCache is set.
        /// </summary>
        public ObbenixDB GetDB(string dbID, bool withCache=false)
        {
            ObbenixDB db = TZ_CI.InstanceSettings.DBSettings.Databases.ToList().Find(x => TzIxtaVikHelper.EqualNoCase(x.ID, dbID));
            if (db == null && withCache)
            {
                db = dbCache[dbID];
            }
            return db;
        }

        /// <summary>
        /// Client-free overload; the client row filled in by the full overload is thrown away.
        /// </summary>
        public ObbenixDB FindDB(Guid clientGUID)
        {
            TzDataRow client = null;
            return FindDB(clientGUID, out client);
        }
        /// <summary>
        /// Return master from master DB
        /// </summary>
        /// <param name="clientGUID"></param>
        /// <param name="clientID"></param>
        /// <param name="original"></param>
        /// <returns></returns>
        public ObbenixDB FindDB(Guid clientGUID, out int clientID, bool original = false)
        {
            // client is always a new row, so an uncached GUID gives the ID of that empty row
            // instead of throwing.
            TzDataRow client = null;
            ObbenixDB db = FindDB(clientGUID, out client, original);
            clientID = client.ID;
            return db;

        }

        /// <summary>
        /// FindClientDB
        /// </summary>
        /// <param name="clientGUID"></param>
        /// <param name="client"></param>
        /// <returns></returns>
        public ObbenixDB FindDB(Guid clientGUID, out TzDataRow client, bool original = false)
        {
            // client receives a copy of the cached row through Import; the database is looked up
            // in the settings by the row's trimmed dbID. An uncached GUID returns null with client
            // still empty.
            client = new TzDataRow(TzTable.Client);

            TzDataRow cl = clientCache[clientGUID];

            if (cl == null)
            {
                return null;
            }

            client.Import(cl);



            string dbID = cl[TzClientFrnFilter.dbID].StringTrimValue;
            return settings.DBSettings[dbID];
        }


        /// <summary>
        /// GetDBUsersByLogin sorts by dbID, so the first database by ID wins. With no database
        /// user, the settings are asked for String.Empty.
        /// </summary>
        public ObbenixDB FindDB(String login)
        {
            String dbID = String.Empty;
            List<UserAccount> users = GetDBUsersByLogin(login);
            if (users.Count > 0)
            {
                dbID = users[0].dbID;
            }
            return settings.DBSettings[dbID];
        }

        /// <summary>
        /// Needs a current item and a client that maps to a database, because this.DB and db are
        /// dereferenced directly. InitSQL runs only when the client's database differs from the
        /// current one.
        /// </summary>
        public TzCommandError SetClientDB(Guid clientGUID)
        {
            ObbenixDB db = FindDB(clientGUID);
            if (!TzIxtaVikHelper.EqualNoCase(this.DB.ID, db.ID))
            {
                return InitSQL(db);
            }

            return TzCommandError.None;
        }
        #endregion Masters

        #region Users
        /// <summary>
        /// UseUser
        /// </summary>
        /// <param name="user"></param>
        /// <param name="dbID"></param>
        /// <param name="userID"></param>
        /// <param name="delete"></param>
        /// <returns></returns>
        public UserAccount UseUser(UserAccount user, string dbID, int userID = -1, bool delete = false)
        {

            // Reads or writes the per-database ID entry for user.login, then fills rights, group
            // ID, language and client from the user's group in the same database. With delete it
            // removes the entry and drops the database map once it is empty; deleting under an
            // unknown dbID throws.
            if (user == null)
            {
                throw new ArgumentNullException("user");
            }

            if (String.IsNullOrEmpty(user.login))
            {
                throw new ArgumentNullException("user.login");
            }

            Dictionary<string, DictData> dictLogins = null;
            // A null dbID is stored under the empty string, the same key the master-level entries
            // use.
            if (dbID == null)
            {
                dbID = String.Empty;
            }

            lock (dictDBUserIDs)
            {
                if (dictDBUserIDs.ContainsKey(dbID))
                {
                    dictLogins = dictDBUserIDs[dbID];

                    if (delete)
                    {
                        dictLogins.Remove(user.login);
                        if (dictLogins.Count == 0)
                        {
                            dictDBUserIDs.TryRemove(dbID, out dictLogins);
                        }
                        return user;
                    }
                }
                else
                {
                    if (delete)
                    {
                        throw new Exception(String.Format("Delete UserAccount '{0}' from database '{1}' - dbID not exists", user.login, dbID));
                    }

                    dictLogins = new Dictionary<string, DictData>(StringComparer.OrdinalIgnoreCase);
                    dictDBUserIDs.TryAdd(dbID, dictLogins);
                }


                // An existing entry wins: its ID, syncTime and dbID overwrite the user's values,
                // and the userID argument is ignored. Only a new entry takes the given userID, -1
                // by default.
                if (dictLogins.ContainsKey(user.login))
                {
                    var dictData = dictLogins[user.login];
                    user.userID = dictData.ID;
                    user.syncTime = dictData.syncTime;
                    user.dbID = dictData.dbID;
                }
                else
                {
                    user.userID = userID;
                    DictData dictData = new DictData() { ID = userID, dbID = dbID, syncTime = user.syncTime };
                    dictLogins.Add(user.login, dictData);
                }
            }
            // The user's group must exist in the same database, or in the master store when dbID
            // is empty; a null result makes the next line throw a NullReferenceException.
            UserGroup userGroup = FindUserGroup(user.userGroupName, dbID);

            user.Row[TzUserAccountFrnFilter.sar].Value = userGroup.sar;
            user.dbID = dbID;
            user.userGroupFID = userGroup.userGroupID;

            // -1 as the language means none is set, and the product language is used.
            if (user.currLocLanguageFID == -1)
            {
                user.currLocLanguageFID = TzTypesSettings.ProductLanguageFID;
            }

            // A current client GUID that the client cache no longer holds is reset to Guid.Empty.
            if (user.currClientGUID != Guid.Empty)
            {
                if(clientCache[user.currClientGUID] ==  null)
                {
                    user.currClientGUID = Guid.Empty;
                }
            }

            return user;
        }

        /// <summary>
        /// Atnaujina ir naujina user, usergroup, userclients lenteles iš serverio
        /// </summary>
        /// <param name="users"></param>
        /// <param name="userClients"></param>
        /// <param name="isSetInactiveUsers"></param>
        /// <returns></returns>
        public TzCommandError RefreshUsers(List<TzDataRow> users, List<TzDataRow> userClients, bool isSetInactiveUsers)
        {
            // For each user row from the database: creates or reconciles the master account, makes
            // sure its group exists in the row's database, writes the row back when syncNeeded is
            // set, and re-registers it in the cache. The first error returns at once.
            TzCommandError err = TzCommandError.None;
            lock (syncObj)
            {
                foreach (TzDataRow serverUser in users)
                {
                    UserAccount masterUser = new UserAccount(serverUser);
                    string masterUserGroupName = "Guest";

                    // The per-login lock from the user service keeps master changes for one login
                    // serialized.
                    lock (userService.GetLock(masterUser.login))
                    {
                        UserAccount dbUser = userService.GetUser(masterUser.login, false, true);

                        // A row whose syncTime is at or below the SQL minimum has never been
                        // synced and is written back.
                        if (masterUser.syncTime <= SqlDateTime.MinValue.Value)
                        {
                            masterUser.syncNeeded = true;
                        }

                        // New master accounts get Guest when the row names no group, and are made
                        // inactive when isSetInactiveUsers is set outside init mode, or when that
                        // flag is set and the group was empty.
                        if (dbUser == null)
                        {
                            // sukurti master DB
                            // OK

                            if (String.IsNullOrWhiteSpace(masterUser.userGroupName))
                            {
                                masterUser.userGroupName = masterUserGroupName;
                                if (isSetInactiveUsers)
                                {
                                    masterUser.isInactive = true;
                                }
                            }
                            masterUser.syncNeeded = true;
                            masterUser.syncTime = _syncTime;

                            if (!IsInitMode & isSetInactiveUsers)
                            {
                                // --> One command should run
                                masterUser.isInactive = true;
                            }
                            dbUser = new UserAccount(masterUser);
                            dbUser.syncTime = _syncTime;

                            err = userService.NewUser(dbUser, false);
                            if (err != TzCommandError.None)
                            {
                                return err;
                            }
                        }
                        else
                        {
                            // For a known account the row's empty group is filled from the master
                            // account's group, or Guest when that is also empty.
                            if (!String.IsNullOrWhiteSpace(dbUser.userGroupName))
                            {
                                masterUserGroupName = dbUser.userGroupName;
                            }

                            if (String.IsNullOrWhiteSpace(masterUser.userGroupName))
                            {
                                if (isSetInactiveUsers)
                                {
                                    masterUser.isInactive = true;
                                }
                                masterUser.userGroupName = masterUserGroupName;
                                masterUser.syncNeeded = true;
                            }

                            // Atnauiname user laiką
                            if (dbUser.useClientTime < masterUser.useClientTime)
                            {
                                dbUser.useClientTime = masterUser.useClientTime;
                                dbUser.currClientGUID = masterUser.currClientGUID;
                                userService.ProcessCacheData(dbUser, false, true, false);
                            }

                            // Any difference in syncTime, older or newer, lets the master values
                            // win.
                            if (masterUser.syncTime != dbUser.syncTime)
                            {
                                // atnaujinti master DB jeigu nesutampa syncTime
                                // OK
                                // The master's values; the row keeps its IDs in this database (the master's are -1 and none).
                                int userID = masterUser.userID;
                                string dbID = masterUser.dbID;
                                masterUser.Import(dbUser);
                                masterUser.userID = userID;
                                masterUser.dbID = dbID;
                                masterUser.syncNeeded = true;
                            }
                        }
                    }
                    // The group is looked up in the row's own database; a missing one is created
                    // from the master copy, and the row is flagged for write-back.
                    UserGroup dbGroup = FindUserGroup(masterUser.userGroupName, masterUser.dbID);
                    if (dbGroup == null)
                    {
                        // suskurti usergroup kodiuje jei neranda sukurti
                        if (isSetInactiveUsers)
                        {
                            // --> One command should run
                            masterUser.isInactive = true;
                        }
                        masterUser.userGroupFID = -1;
                        masterUser.syncNeeded = true;

                        err = GetUserGroupOrCreate(masterUser.userGroupName, masterUser.dbID, out dbGroup);
                        if (err != TzCommandError.None)
                        {
                            return err;
                        }

                    }

                    // The row always takes the group's name, ID and rights from the database copy
                    // before the write-back.
                    masterUser.userGroupName = dbGroup.name;
                    masterUser.userGroupFID = dbGroup.userGroupID;
                    masterUser.sar = dbGroup.sar;

                    if (masterUser.syncNeeded)
                    {
                        // Jeigu pasikeite reiksmes, atnaujina serveri db
                        TzDBManager dbm = this.DBM;

                        // The update writes through the current database item, matched by the
                        // row's userID; anything other than one updated row is a fault.
                        dbm.DataRow = masterUser.RowCopy;
                        dbm.SelFlt = dbm.SelFlt.All;
                        dbm.UpdFlt = UpdUserFilter | TzUserAccountFilter.SystemAccount;
                        dbm.Criteria.Add(TzUserAccountFilter.userID, TzSQLOperator.Equal, masterUser.userID, true);
                        int cnt = 0;
                        err = dbm.dbUpdate(out cnt);
                        if (err != TzCommandError.None)
                        {
                            return err;
                        }
                        if (cnt != 1)
                        {
                            TzServer.LogMessage("UserAccountService.RefreshUsers", String.Format("FAULT: UserAccount '{0}' not found in db '{1}'.", masterUser.login, masterUser.dbID));
                            return TzCommandError.GeneralError;
                        }
                    }

                    // update in cache
                    UseUser(masterUser, masterUser.dbID, masterUser.userID);
                }
            }


            return err;
        }

        /// <summary>
        /// DeleteUser
        /// </summary>
        /// <param name="login"></param>
        /// <param name="dbID"></param>
        /// <param name="dbUsers"></param>
        /// <param name="deleteMaster"></param>
        /// <returns></returns>
        public UserAccount DeleteUser(string login, string dbID = null, List<UserAccount> dbUsers = null, bool deleteMaster = true)
        {
            // The login must exist in the master store or this throws. With dbID it drops only
            // that database's entry and user-client rows and returns the database user, or null.
            // Otherwise it drops each listed database entry and then, when deleteMaster is set,
            // the master account with all its user-client rows.
            if (String.IsNullOrEmpty(login))
            {
                throw new ArgumentNullException("login");
            }
            UserAccount user = userService.GetUser(login, false, true);
            if (user == null)
            {
                throw new Exception(String.Format("UserAccount '{0}' not exists", login));
            }

            // Here the master account and the other databases are kept, and the return value is
            // the database user.
            if (!String.IsNullOrEmpty(dbID))
            {
                // delete in user clients in user
                UserClientCache.FindUserClients(login, Guid.Empty, dbID).ForEach(x => UserClientCache.Refresh(x, true));

                // masters DB keep
                UserAccount dbUser = FindUser(login, dbID);
                if (dbUser != null)
                {
                    UseUser(dbUser, dbID, -1, true);
                }

                return dbUser;
            }

            if (dbUsers != null)
            {
                foreach (UserAccount dbUser in dbUsers)
                {
                    // delete in user clients in user
                    UserClientCache.FindUserClients(login, Guid.Empty, dbUser.dbID).ForEach(x => UserClientCache.Refresh(x, true));

                    UseUser(dbUser, dbUser.dbID, -1, true);
                }
            }

            if (deleteMaster)
            {

                UserClientCache.FindUserClients(login, Guid.Empty).ForEach(x => UserClientCache.Refresh(x, true));

                userService.DeleteUser(user);

            }

            // Without dbID the return value is the master account.
            return user;
        }



        /// <summary>
        /// With no dbID only the master store is checked; with one, only the per-database cache.
        /// </summary>
        public bool UserExist(string login, string dbID = null)
        {
            if (String.IsNullOrEmpty(login))
            {
                throw new ArgumentNullException("login");
            }

            if (String.IsNullOrEmpty(dbID))
            {
                return userService.GetUser(login, false, true) != null;
            }

            return dictDBUserIDs.ContainsKey(dbID) && dictDBUserIDs[dbID].ContainsKey(login);
        }

        /// <summary>
        /// Takes a snapshot of the logins under the map lock, then builds each user outside it;
        /// logins that FindUser no longer resolves are skipped. The result is sorted by login.
        /// </summary>
        public List<UserAccount> GetDBUsersByDBID(string dbID)
        {
            if (String.IsNullOrEmpty(dbID))
            {
                throw new ArgumentNullException("dbID");
            }

            List<UserAccount> list = new List<UserAccount>();
            if (dictDBUserIDs.ContainsKey(dbID))
            {
                List<string> logins;
                lock (dictDBUserIDs)
                {
                    logins = dictDBUserIDs[dbID].Keys.ToList();
                }
                foreach (string login in logins)
                {
                    UserAccount ua = FindUser(login, dbID);
                    if (ua != null)
                    {
                        list.Add(ua);
                    }
                }
            }

            return list.OrderBy(x => x.login).ToList();
        }

        /// <summary>
        /// Searches every database that has a cached user, skipping databases the settings report
        /// as not OK when checkDB is set, and sorts the result by dbID. An unknown master login
        /// gives an empty list.
        /// </summary>
        public List<UserAccount> GetDBUsersByLogin(string login, bool checkDB = true)
        {
            if (String.IsNullOrEmpty(login))
            {
                throw new ArgumentNullException("login");
            }

            List<UserAccount> list = new List<UserAccount>();

            UserAccount uBase = userService.GetUser(login, false, true);
            if (uBase == null)
            {
                return list;
            }

            foreach (var dbID in dictDBUserIDs.Keys)
            {
                if (!checkDB || settings.DBSettings.IsOK(dbID))
                {
                    var uDB = FindUser(login, dbID, uBase);
                    if (uDB != null)
                    {
                        list.Add(uDB);
                    }
                }
            }

            return list.OrderBy(x => x.dbID).ToList();
        }

        /// <summary>
        /// Return the latest used user client
        /// </summary>
        /// <param name="login"></param>
        /// <returns></returns>
        public TzDataRow FindUserClient(string login)
        {
            // Among this login's user-client rows with a non-empty client GUID in a database that
            // is OK, returns the one with the latest useTime, or null.
            return UserClientCache.UserClients.Where(uc => TzIxtaVikHelper.EqualNoCase(uc[TzUserClientFrnFilter.login].StringTrimValue, login) && uc[TzUserClientFrnFilter.clientGUID].GuidValue != Guid.Empty && settings.DBSettings.IsOK(uc[TzUserClientFrnFilter.dbID].StringTrimValue)).OrderByDescending<TzDataRow, DateTime>(uc => uc[TzUserClientFilter.useTime].DateTimeValue).FirstOrDefault();
        }

        /// <summary>
        /// The first row for this login and client GUID; the database state is not checked here.
        /// </summary>
        public TzDataRow FindUserClient(string login, Guid clientGUID)
        {
            return UserClientCache.UserClients.Where(item => TzIxtaVikHelper.EqualNoCase(item[TzUserClientFrnFilter.login].StringTrimValue, login) && item[TzUserClientFrnFilter.clientGUID].GuidValue == clientGUID).FirstOrDefault();

        }


        /// <summary>
        /// Returns user info joined by TzUserAccounty and candidates DB info 
        /// </summary>
        /// <param name="login"></param>
        /// <param name="dbID">If null or empty than only master is finding</param>
        /// <param name="masterUser"></param>
        /// <returns></returns>
        public UserAccount FindUser(string login, string dbID = null, UserAccount masterUser = null)
        {
            // With no dbID the master account object itself is returned. Otherwise a new
            // UserAccount built from the master one gets this database's ID through UseUser, and
            // null means the login is not cached for that database.
            if (String.IsNullOrEmpty(login))
            {
                throw new ArgumentNullException("login");
            }

            if (masterUser == null)
            {
                masterUser = userService.GetUser(login, false, true);
                if (masterUser == null)
                {
                    return null;
                }
            }

            if (String.IsNullOrEmpty(dbID))
            {
                return masterUser;
            }

            UserAccount dbUser = new UserAccount(masterUser);
            if (dictDBUserIDs.ContainsKey(dbID) && dictDBUserIDs[dbID].ContainsKey(login))
            {
                UseUser(dbUser, dbID);

                // The entry exists, so UseUser copied its stored ID; -1 means it was registered
                // without a real ID and is reported as an exception.
                if (dbUser.userID == -1)
                {
                    throw new Exception(String.Format("UserAccount '{0}' not exist in database '{1}'", login, dbID));
                }
                return dbUser;
            }
            return null;
        }
        #endregion Users

        #region UserGroups

        /// <summary>
        /// UseUserGroup
        /// </summary>
        /// <param name="userGroup"></param>
        /// <param name="dbID"></param>
        /// <param name="userGroupID"></param>
        /// <param name="delete"></param>
        /// <returns></returns>
        public UserGroup UseUserGroup(UserGroup userGroup, string dbID, int userGroupID = -1, bool delete = false)
        {

            // Same entry handling as UseUser, keyed by group name: an existing entry supplies ID,
            // syncTime and dbID, a new one records userGroupID. Nothing beyond dbID is filled in
            // afterwards.
            if (userGroup == null)
            {
                throw new ArgumentNullException("userGroup");
            }

            if (String.IsNullOrEmpty(userGroup.name))
            {
                throw new ArgumentNullException("userGroup.name");
            }

            Dictionary<string, DictData> dictLogins = null;
            if (dbID == null)
            {
                dbID = String.Empty;
            }

            lock (dictDBUserGroupIDs)
            {
                if (dictDBUserGroupIDs.ContainsKey(dbID))
                {
                    dictLogins = dictDBUserGroupIDs[dbID];

                    if (delete)
                    {
                        dictLogins.Remove(userGroup.name);
                        if (dictLogins.Count == 0)
                        {
                            dictDBUserGroupIDs.TryRemove(dbID, out dictLogins);
                        }
                        return userGroup;
                    }
                }
                else
                {
                    if (delete)
                    {
                        throw new Exception(String.Format("Delete UserGroup '{0}' from database '{1}' - dbID not exists", userGroup.name, dbID));
                    }

                    dictLogins = new Dictionary<string, DictData>(StringComparer.OrdinalIgnoreCase);
                    dictDBUserGroupIDs.TryAdd(dbID, dictLogins);
                }


                if (dictLogins.ContainsKey(userGroup.name))
                {
                    var dictData = dictLogins[userGroup.name];
                    userGroup.userGroupID = dictData.ID;
                    userGroup.syncTime = dictData.syncTime;
                    userGroup.dbID = dictData.dbID;
                }
                else
                {
                    userGroup.userGroupID = userGroupID;

                    DictData dictData = new DictData() { ID = userGroupID, syncTime = userGroup.syncTime, dbID = dbID };
                    dictLogins.Add(userGroup.name, dictData);
                }
            }

            userGroup.dbID = dbID;

            return userGroup;

        }

        /// <summary>
        /// Atnaujiną lokalų cache, tvarko userGroups master db
        /// </summary>
        /// <param name="userGroups"></param>
        /// <returns></returns>
        public TzCommandError RefreshUserGroups(List<TzDataRow> userGroups)
        {
            // For each group row from the database: creates the master group if missing, or
            // imports master values when the syncTime differs, writes the row back when needed and
            // re-registers it. The first error returns at once.
            TzCommandError err = TzCommandError.None;
            lock (syncObj)
            {
                foreach (TzDataRow userGroup in userGroups)
                {
                    UserGroup serverUser = new UserGroup(userGroup);
                    SaR sa = new SaR();

                    // A never-synced row at the SQL minimum time is always written back.
                    if (serverUser.syncTime <= SqlDateTime.MinValue.Value)
                    {
                        serverUser.syncNeeded = true;
                    }

                    lock (userGroupService.GetLock(serverUser.name))
                    {
                        UserGroup userGroupMaster = userGroupService.GetUserGroup(serverUser.name, false, true);

                        if (userGroupMaster == null)
                        {
                            // sukurti master DB
                            // OK
                            serverUser.syncNeeded = true;
                            serverUser.syncTime = _syncTime;

                            // Outside init mode, newly seen groups start with no rights.
                            if (!IsInitMode)
                            {
                                serverUser.sar = String.Empty;
                            }

                            // The master copy is built from the server copy, so it takes its
                            // cleared rights too.
                            userGroupMaster = new UserGroup(serverUser);

                            userGroupMaster.syncTime = _syncTime;
                            err = userGroupService.NewUserGroup(userGroupMaster);
                            if (err != TzCommandError.None)
                            {
                                return err;
                            }
                        }
                        else
                        {
                            // Jeigu pasikeite reiksmes, atnaujina master db
                            // OK
                            if (serverUser.syncTime != userGroupMaster.syncTime)
                            {
                                // The master's values; the row keeps its ID in this database (the master's are -1 and none).
                                serverUser.Import(userGroupMaster, UpdUserGroupFilter ^ TzUserGroupFilter.userGroupID);
                                // The import covers the update fields except userGroupID, so the
                                // row keeps the ID it has in its own database.
                                serverUser.syncNeeded = true;
                            }
                        }

                        if (serverUser.syncNeeded)
                        {
                            // Jeigu pasikeite reiksmes, atnaujina serveri db
                            TzDBManager dbm = this.DBM;

                            // Updates the row by its own userGroupID through the current database
                            // item; anything other than one updated row is a fault.
                            dbm.DataRow = serverUser.RowCopy;
                            dbm.SelFlt = dbm.SelFlt.All;
                            dbm.UpdFlt = UpdUserGroupFilter;
                            dbm.Criteria.Add(TzUserGroupFilter.userGroupID, TzSQLOperator.Equal, serverUser.userGroupID, true);
                            int cnt = 0;
                            err = dbm.dbUpdate(out cnt);
                            if (err != TzCommandError.None)
                            {
                                return err;
                            }
                            if (cnt != 1)
                            {
                                TzServer.LogMessage("UserAccountService.RefreshUserGroups", String.Format("FAULT: Usergroup '{0}' not found in db '{1}'.", serverUser.name, serverUser.dbID));
                                return TzCommandError.GeneralError;
                            }
                        }

                        UseUserGroup(serverUser, serverUser.dbID, serverUser.userGroupID);
                    }
                }
            }

            return err;
        }

        /// <summary>
        /// DeleteUserGroup
        /// </summary>
        /// <param name="userGroupName"></param>
        /// <param name="dbID"></param>
        /// <param name="dbUserGroups"></param>
        /// <param name="deleteMaster"></param>
        /// <returns></returns>
        public UserGroup DeleteUserGroup(string userGroupName, string dbID = null, List<UserGroup> dbUserGroups = null, bool deleteMaster = true)
        {
            // The group must exist in the master store or this throws. User-client entries are
            // looked up with the group name and dbID and refreshed with true before any other
            // removal. With dbID only that database's entry goes and the database group, or null,
            // is returned; otherwise the listed entries and, when deleteMaster is set, the master
            // group are removed.
            if (String.IsNullOrEmpty(userGroupName))
            {
                throw new ArgumentNullException("userGroupName");
            }
            var origUserGroup = userGroupService.GetUserGroup(userGroupName, false, true);
            if (origUserGroup == null)
            {
                throw new Exception(String.Format("UserGroup '{0}' not exists", userGroupName));
            }

            // update in user goups
            UserClientCache.FindUserClients(userGroupName, Guid.Empty, dbID).ForEach(x => UserClientCache.Refresh(x, true));

            if (!String.IsNullOrEmpty(dbID))
            {
                var ug = FindUserGroup(userGroupName, dbID);
                if (ug != null)
                {
                    UseUserGroup(ug, dbID, -1, true);
                }
                return ug;
            }

            if (dbUserGroups != null)
            {
                foreach (UserGroup ug in dbUserGroups)
                {
                    UseUserGroup(ug, ug.dbID, -1, true);
                }
            }

            if (deleteMaster)
            {
                userGroupService.DeleteUserGroup(origUserGroup);
            }
            return origUserGroup;
        }

        /// <summary>
        /// With no dbID only the master store is checked; with one, only the per-database cache.
        /// </summary>
        public bool UserGroupExist(string userGroupName, string dbID = null)
        {
            if (String.IsNullOrEmpty(userGroupName))
            {
                throw new ArgumentNullException("userGroupName");
            }

            if (String.IsNullOrEmpty(dbID))
            {
                return userGroupService.GetUserGroup(userGroupName, false, true) != null;
            }

            return dictDBUserGroupIDs.ContainsKey(dbID) && dictDBUserGroupIDs[dbID].ContainsKey(userGroupName);
        }

        /// <summary>
        /// Takes a snapshot of names under the map lock, resolves each outside it, skips names that
        /// no longer resolve, and sorts by name.
        /// </summary>
        public List<UserGroup> GetDBUserGroupsByDBID(string dbID)
        {
            if (String.IsNullOrEmpty(dbID))
            {
                throw new ArgumentNullException("dbID");
            }

            List<UserGroup> list = new List<UserGroup>();
            if (dictDBUserGroupIDs.ContainsKey(dbID))
            {
                List<string> names;
                lock (dictDBUserGroupIDs)
                {
                    names = dictDBUserGroupIDs[dbID].Keys.ToList();
                }
                foreach (string name in names)
                {
                    UserGroup ug = FindUserGroup(name, dbID);
                    if (ug != null)
                    {
                        list.Add(ug);
                    }
                }
            }

            return list.OrderBy(x => x.name).ToList();
        }

        /// <summary>
        /// Collects the group's copy in every database that has cached groups, filtered by IsOK
        /// when checkDB is set, sorted by dbID. An unknown master group gives an empty list.
        /// </summary>
        public List<UserGroup> GetDBUserGroupsByName(string userGroupName, bool checkDB = true)
        {
            if (String.IsNullOrEmpty(userGroupName))
            {
                throw new ArgumentNullException("userGroupName");
            }

            List<UserGroup> list = new List<UserGroup>();

            UserGroup ug = userGroupService.GetUserGroup(userGroupName, false, true);
            if (ug == null)
            {
                return list;
            }

            foreach (var dbID in dictDBUserGroupIDs.Keys)
            {
                if (!checkDB || settings.DBSettings.IsOK(dbID))
                {
                    var ugDB = FindUserGroup(userGroupName, dbID);
                    if (ugDB != null)
                    {
                        list.Add(ugDB);
                    }
                }
            }

            return list.OrderBy(x => x.dbID).ToList();
        }

        /// <summary>
        /// Return userGroup info
        /// </summary>
        /// <param name="userGroupName"></param>
        /// <returns></returns>
        public UserGroup FindUserGroup(string userGroupName, string dbID = null, UserGroup masterUserGroup = null)
        {
            // With no dbID the master group object itself is returned. Otherwise a new copy gets
            // this database's ID through UseUserGroup, null means not cached there, and a stored
            // ID of -1 throws.
            if (String.IsNullOrEmpty(userGroupName))
            {
                throw new ArgumentNullException("userGroupName");
            }

            if (masterUserGroup == null)
            {
                masterUserGroup = userGroupService.GetUserGroup(userGroupName, false, true);
                if (masterUserGroup == null)
                {
                    return null;
                }
            }

            if (String.IsNullOrEmpty(dbID))
            {
                return masterUserGroup;
            }

            UserGroup dbUserGroup = new UserGroup(masterUserGroup);
            if (dictDBUserGroupIDs.ContainsKey(dbID) && dictDBUserGroupIDs[dbID].ContainsKey(userGroupName))
            {
                UseUserGroup(dbUserGroup, dbID);

                if (dbUserGroup.userGroupID == -1)
                {
                    throw new Exception(String.Format("UserGroup'{0}' not exist in database '{1}'", userGroupName, dbID));
                }
                return dbUserGroup;
            }
            return null;
        }

        #endregion UserGroups

        #region Properties
        /// <summary>
        /// These dereference item directly, so they throw before InitSQL or after DoneSQL, unlike
        /// DB and DBID below.
        /// </summary>
        public SqlConnection SQLConnection { get { return item.sqlConnection; } }
        public SqlTransaction SQLTransaction { get { return item.sqlTransaction; } }

        public TzNetClient TZ_CI { get { return netClient; } }
        public int UserID { get { return TZ_CI.UserID; } }
        public String Login { get { return TZ_CI.Login; } }

        public DateTime LastTimeStamp
        {
            get { return TZ_CI.LastTimeStamp; }
            set { TZ_CI.LastTimeStamp = value; }
        }
        public ObbenixInstance settings { get { return netClient.InstanceSettings; } }

        public UserClientsCache UserClientCache { get { return userClientCache; } }
        public ClientCache ClientCache { get { return clientCache; } }


        /// <summary>
        /// Each call returns a new copy, so callers can OR extra fields in without changing the
        /// static filters.
        /// </summary>
        public TzFilter UpdUserFilter { get { return new TzFilter(_updUserFilter); } }
        public TzFilter UpdUserGroupFilter { get { return new TzFilter(_updUserGroupFilter); } }

        /// <summary>
        /// Both lists are fetched under syncObj, the lock the Refresh methods hold while they
        /// change master records.
        /// </summary>
        public List<UserGroup> UserGroups
        {
            get
            {
                lock (syncObj)
                {
                    return userGroupService.GetUserGroups();
                }
            }
        }

        public List<UserAccount> UserAccounts
        {
            get
            {
                lock (syncObj)
                {
                    return userService.GetUsers();
                }
            }
        }
        /// <summary>
        /// Current Db
        /// </summary>
        public ObbenixDB DB { get { return item?.db; } }

        /// <summary>
        /// Current DB id
        /// </summary>
        public String DBID { get { return item?.db?.ID; } }

        public CmdLockInfo LockInfo { get { return lockInfo; } }

        /// <summary>
        /// Each read builds a new manager for the client. Items created with licenseCheck false
        /// turn off license checks and their automatic reset on it.
        /// </summary>
        public TzDBManager DBM
        {
            get
            {
                if (item == null)
                {
                    return null;
                }

                TzDBManager dbm = new TzDBManager(this.TZ_CI, false);
                if (!item.licenseCheck)
                {
                    dbm.CheckLicense = false;
                    dbm.AutoResetCheckLicense = false;
                }

                return dbm;
            }
        }

        public String SqlMessage { get { return message; } }

        public string SQLTransactionName { get { return item.sqlTransactionName; } }
        private bool withMessages = true;

        /// <summary>
        /// Ar send messages to client
        /// </summary>
        public bool WithMessages
        {
            get { return withMessages; }
            set { withMessages = value; }
        }

        /// <summary>
        /// False while the mode is still undecided (null) before InitCache's master check
        /// completes.
        /// </summary>
        internal static bool IsInitMode { get { return _isInitMode.HasValue && _isInitMode.Value; } }

        static bool? _isInitMode = null;

        /// <summary>
        /// Set by InitCache and cleared only by DoneCache after a failed init; while false, InitSQL
        /// takes no database locks.
        /// </summary>
        internal static bool isCacheInited { get; private set; }
        /// <summary>
        /// Lets DBLock pass a strong lock instead of waiting for it.
        /// </summary>
        internal bool ignoreStrongLock { get; set; }
        #endregion Properties

        /// <summary>
        /// Delegates the state check for a failed SQL command to the client.
        /// </summary>
        public TzCommandError CheckState(SqlCommand cmd, SqlException ex)
        {
            return TZ_CI.CheckState(cmd, ex);
        }
    }
}
