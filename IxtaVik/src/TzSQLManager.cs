/*
 * Runs SQL Server administration through SMO: connecting, listing servers and databases, checking,
 * creating, deleting, backing up and restoring databases, building the Obbenix database and
 * importing localization tables. Each public method in the Data Layer region copies its arguments
 * into instance fields, wraps a CmdEnum in a DMOQuery and hands it to ProcessQuery from
 * TzCommandManager. ProcessingQuery then switches on the command and reads those same fields, so
 * the fields are the parameter channel and must be set before the query is processed. Results come
 * back through member lists, the backupPath and backupSize fields, isLocal and query.msg. Every
 * command except the listing of servers uses the Server object that SQL_SERVER_CONNECT creates, so
 * Connect has to succeed first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;
using Microsoft.SqlServer.Management.Smo;
using ZenveRa.Properties;

namespace IxtaVik
{
    /// <summary>
    /// Command manager whose database cases all act on one SMO Server kept in m_Server; callers use
    /// the wrapper methods at the end rather than building queries themselves.
    /// </summary>
    public class TzSQLManager : TzCommandManager
    {

        #region enums
        /// <summary>
        /// Result codes that ProcessingQuery returns as int: FAILED is -1, OK is 0, and the
        /// unnumbered members count up from there, so ERROR is 1 and DB_EXIST is 7.
        /// </summary>
        public enum ErrEnum : int
        {
            FAILED = -1,
            OK = 0,
            ERROR,
            ABORTED,
            UNKNOWN_COMMAND,
            SQLDMO_NOT_INITED,
            SQLDMO_FAILED,
            DB_EXIST
        }

        public enum CmdEnum : int
        {
            NONE = 0,

            /// <summary>
            /// METHOD fixes the base at 100 and the members after it count up from it: INIT_SQLDMO
            /// is 101, SQL_SERVER_CONNECT 103 and GET_BACKUPS 118. Inserting or reordering a member
            /// shifts the value of every member after it.
            /// </summary>
            METHOD = 100,

            INIT_SQLDMO,
            DONE_SQLDMO,
            /// <summary>connects to a SQL Server instance</summary>	
            SQL_SERVER_CONNECT,
            /// <summary>Disconnects from the SQL Server</summary>
            SQL_SERVER_DISCONNECT,
            /// <summary>checks existence of the DB</summary>
            EXIST_DB,
            /// <summary>creates a DB</summary>
            CREATE_DB,
            /// <summary>deletes a DB</summary>
            DELETE_DB,
            /// <summary>Backups the specified DB</summary>
            BACKUP_DB,
            /// <summary>Restores the specified DB</summary>
            RESTORE_DB,
            /// <summary>Creates a Obbenix DB</summary>
            CREATE_OBBENIX_DB,
            // <summary>Lists available SQL Server instances</summary>
            LIST_AVAILABLE_SQL_SERVERS,
            // <summary>Lists installed SQL Server databases</summary>
            LIST_INSTALLED_DATABASES,
            /// <summary>
            /// Both memory commands reach ProcessingQuery as empty cases that return OK and leave
            /// the SqlMemoryData in query.obj untouched.
            /// </summary>
            GET_SQL_SERVER_MEMORY,
            SET_SQL_SERVER_MEMORY,
            // <summary>checks if SQL Server is a remote</summary>
            CHECK_IS_REMOTE_SQL_SERVER,
            // <summary>imports a localization</summary>
            IMPORT_LOCALIZATION,
            // <summary>List DATABASES </summary>
            LIST_DATABASES,
            GET_BACKUPS,
        }

        /// <summary>
        /// Three states: UNKNOWN is -1, OK is 0 and FAILED is 1.
        /// </summary>
        public enum SQLDMOStatusEnum : int { UNKNOWN = -1, OK, FAILED }

        #endregion

        #region version class
        public TzSQLManager()
        {
        }
        /// <summary>
        /// Typed view over the base Query: it exposes the integer cmd and err fields as CmdEnum and
        /// ErrEnum.
        /// </summary>
        public class DMOQuery : Query
        {
            public DMOQuery()
            {
            }

            public DMOQuery(CmdEnum cmd)
            {
                Cmd = cmd;
            }

            public CmdEnum Cmd
            {
                // Setting a command also calls the base NewGuid, so the constructor that takes a
                // command runs it too.
                set { cmd = (int)value; NewGuid(); }
                get { return ((CmdEnum)cmd); }
            }

            /// <summary>
            /// Connect reads this after ProcessQuery to decide IsConnected.
            /// </summary>
            public ErrEnum Err
            {
                set { err = (int)value; }
                get { return ((ErrEnum)err); }
            }
        }
        #endregion

        #region public members
        /// <summary>
        /// Reset to an empty Version by Init and at the start of every Connect, then taken from
        /// Server.Version once the connection opens, so a failed connect leaves it at 0.0.
        /// </summary>
        public System.Version SqlProductVersion
        {
            get;
            private set;
        }

        /// <summary>
        /// Set only by Connect, from whether its query ended with ErrEnum.OK.
        /// </summary>
        public bool IsConnected
        {
            get { return isConnected; }
        }
        #endregion

        #region private members
        bool isConnected = false;
        /// <summary>
        /// Stored as object and read back typed through the Server property; it is null before a
        /// connect and again after a disconnect.
        /// </summary>
        private object m_Server = null;
        /// <summary>
        /// The listing commands clear these result lists and refill them, and the wrappers return
        /// the same instances, so a list handed to a caller changes on the next listing call.
        /// </summary>
        List<string> availableSqlServers = new List<string>();
        List<string> installedDatabases = new List<string>();
        List<SqlDatabase> databases = new List<SqlDatabase>();
        /// <summary>
        /// Refers to the caller's list passed to GetBackupFiles; GET_BACKUPS appends to it and does
        /// not clear it first.
        /// </summary>
        List<string> backupFiles = null;
        /// <summary>
        /// Chosen by ListInstalledDatabases just before it runs LIST_INSTALLED_DATABASES.
        /// </summary>
        bool obbenixOnly = false;
        /// <summary>
        /// Rows per INSERT statement in generated data scripts; Connect sets it to 100 for server
        /// major version 10 or later and to 1 otherwise.
        /// </summary>
        int bulkInsertLimit = 100;
        #endregion

        #region public
        /// <summary>
        /// Parameter fields: the wrappers assign them and ProcessingQuery reads them, and they keep
        /// their values between commands.
        /// </summary>
        public string database = String.Empty;
        /// <summary>
        /// Input and output: BACKUP_DB fills in a default path when this is empty and ends with the
        /// final file path here, which can be a .zip or a UNC target.
        /// </summary>
        public string backupPath = String.Empty;
        public string serverName = String.Empty;
        /// <summary>
        /// Filled only when the finished backup file can be seen from this machine; otherwise it
        /// stays empty.
        /// </summary>
        public string backupSize = String.Empty;
        public string subDir = null;
        public bool allowOverwrite = true;
        public bool useZip = false;
        public bool useScript = true;
        public bool useSSPI = true;
        /// <summary>
        /// Used only when useSSPI is false; otherwise the connection uses integrated Windows login.
        /// </summary>
        public string login = Environment.UserName;
        public string password = String.Empty;
        public bool isDefaultPath = true;
        /// <summary>
        /// Written by BACKUP_DB, from the server's NetBIOS name, and by CHECK_IS_REMOTE_SQL_SERVER,
        /// from SERVERPROPERTY('MachineName').
        /// </summary>
        public bool isLocal = false;
        /// <summary>
        /// Set on connect to the server's install data directory plus DATA; restore uses it as the
        /// target folder when the database does not exist yet.
        /// </summary>
        public string dbPath = String.Empty;
        public string dbDataPath = String.Empty;
        public string dbLogPath = String.Empty;
        /// <summary>
        /// When false, CREATE_OBBENIX_DB removes the UserAccount and UserGroup insert blocks from
        /// the creation script.
        /// </summary>
        public bool withUser = true;
        public bool includeTemplateClients = false;
        #endregion

        #region private
        /// <summary>
        /// Typed access to m_Server; every command case except the listing of servers goes through
        /// this property.
        /// </summary>
        Server Server
        {
            set { m_Server = value; }
            get { return ((Server)m_Server); }
        }

        /// <summary>
        /// After base initialization, turns on withDoEvents and resets SqlProductVersion to 0.0
        /// until a connection reports the real version.
        /// </summary>
        protected override void Init()
        {
            base.Init();
            withDoEvents = true;
            SqlProductVersion = new System.Version();
            return;
        }

        protected override void Done()
        {
            base.Done();
            return;
        }

        protected override string GetThreadName()
        {
            return "SQLSMO Thread";
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside an N'...' literal; for example
        /// C:\Bak\it's becomes C:\Bak\it''s. A null input returns null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Command dispatcher: each case reads the parameter fields, acts on Server, and returns an
        /// ErrEnum as int. Commands it does not know fall through to the base class. Exceptions
        /// thrown by SMO or file calls are not caught here.
        /// </summary>
        protected override int ProcessingQuery(TzCommandManager.Query query)
        {
            ErrEnum rc = ErrEnum.OK;
            CmdEnum cmd = (CmdEnum)query.Cmd;
            // Cleared so a message from an earlier command never comes back with this one; only
            // the cases that report an outcome set it again.
            query.msg = null;
            switch (cmd)
            {
                #region Connect

                case CmdEnum.SQL_SERVER_CONNECT:
                    rc = CheckSQLDMOCommand(query);
                    if (rc != ErrEnum.OK)
                        return ((int)rc);

                    // A new SMO Server is built on every connect, so the settings below replace
                    // any earlier connection's.
                    Server = new Microsoft.SqlServer.Management.Smo.Server();
                    Server.ConnectionContext.ApplicationName = "Obbenix SQLSMO";
                    Server.ConnectionContext.ServerInstance = serverName;
                    // Integrated Windows login ignores login and password; SQL login sends both.
                    if (useSSPI)
                    {
                        Server.ConnectionContext.LoginSecure = true;
                    }
                    else
                    {
                        Server.ConnectionContext.LoginSecure = false;
                        Server.ConnectionContext.Login = login;
                        Server.ConnectionContext.Password = password;
                    }
                    // An empty or null database leaves the connection's default database as it is.
                    if (!String.IsNullOrEmpty(database))
                        Server.ConnectionContext.DatabaseName = database;
                    Server.ConnectionContext.ConnectTimeout = TzTypesSettings.SqlConnectTimeout;
                    Server.ConnectionContext.LockTimeout = TzTypesSettings.SqlLockTimeout;
                    Server.ConnectionContext.StatementTimeout = TzTypesSettings.SqlStatementTimeout;
                    Server.ConnectionContext.MaxPoolSize = TzTypesSettings.SqlMaxPoolSize;
                    // A failed connection throws here, so the version, batch size and data path
                    // below are set only after the connection has opened.
                    Server.ConnectionContext.Connect();

                    SqlProductVersion = Server.Version;
                    // Multi-row VALUES lists in an INSERT need SQL Server version 10 or later, so
                    // older servers get one row per INSERT statement.
                    bulkInsertLimit = (Server.VersionMajor >= 10) ? 100 : 1;
                    // For example, an InstallDataDirectory of C:\SQL\MSSQL gives
                    // C:\SQL\MSSQL\DATA.
                    dbPath = Path.Combine(Server.InstallDataDirectory, "DATA");
                    break;

                #endregion // Connect

                #region Disconnect

                case CmdEnum.SQL_SERVER_DISCONNECT:
                    rc = CheckSQLDMOCommand(query);
                    if (rc != ErrEnum.OK)
                        return ((int)rc);
                    // Disconnecting without a connection does nothing and still returns OK.
                    if (Server != null)
                    {
                        Server.ConnectionContext.Disconnect();
                        Server = null;
                    }
                    break;

                #endregion //Disconnect

                #region EXIST_DB

                case CmdEnum.EXIST_DB:
                    rc = CheckSQLDMOCommand(query);
                    if (rc != ErrEnum.OK)
                        return ((int)rc);

                    // Names are compared without regard to case, so asking about "sales" matches a
                    // database called Sales. Any match sets DB_EXIST and the localized
                    // already-exists message; with no match the result stays OK and msg stays
                    // null.
                    foreach (Database db in Server.Databases)
                    {
                        if (StringComparer.OrdinalIgnoreCase.Equals(db.Name, database))
                        {
                            query.msg = TzLocalization.GetEnumText(TzLocTextEnum.DatabaseAllreadyExists);
                            rc = ErrEnum.DB_EXIST;
                        }
                    }
                    break;

                #endregion // EXIST_DB

                #region CREATE_DB

                case CmdEnum.CREATE_DB:
                    rc = CheckSQLDMOCommand(query);
                    if (rc != ErrEnum.OK)
                        return ((int)rc);

                    // The SMO Database object describes the new database; nothing exists on the
                    // server until Create is called.
                    Database db1 = new Database(Server, database);
                    // With a custom path, the PRIMARY filegroup gets one data file at dbDataPath
                    // and a separate log file at dbLogPath; with the default path the server
                    // chooses files and sizes.
                    if (!isDefaultPath)
                    {
                        db1.FileGroups.Add(new FileGroup(db1, "PRIMARY"));
                        DataFile dataFile = new DataFile(db1.FileGroups["PRIMARY"], database, dbDataPath);
                        // The data file starts at 8 MB and grows in fixed 1 MB steps.
                        dataFile.Size = 8192.0; //in kB
                        dataFile.GrowthType = FileGrowthType.KB;
                        dataFile.Growth = 1024.0;//in kB
                        db1.FileGroups["PRIMARY"].Files.Add(dataFile);

                        LogFile logFile = new LogFile(db1, database + "_Log", dbLogPath);
                        logFile.Size = 2048.0;//in kB
                        // The log starts at 2 MB and grows by 10 percent of its current size each
                        // time.
                        logFile.GrowthType = FileGrowthType.Percent;
                        logFile.Growth = 10.0;
                        db1.LogFiles.Add(logFile);
                    }
                    // Refresh reloads the object's properties from the server after creation.
                    db1.Create();
                    db1.Refresh();
                    break;

                #endregion // CREATE_DB

                #region DELETE_DB

                case CmdEnum.DELETE_DB:
                    rc = CheckSQLDMOCommand(query);
                    if (rc != ErrEnum.OK)
                        return ((int)rc);

                    // SMO's KillDatabase ends the database's connections and then drops it.
                    Server.KillDatabase(database);
                    break;

                #endregion // DELETE_DB

                #region BACKUP_DB

                case CmdEnum.BACKUP_DB:
                    rc = CheckSQLDMOCommand(query);
                    if (rc != ErrEnum.OK)
                        return ((int)rc);

                    // With no path given, the default is
                    // BackupDirectory\[subDir]\<database>_<yyyyMMdd_HHmmss>.bak, stamped with the
                    // local time; for example Sales in D:\Bak with subDir daily gives
                    // D:\Bak\daily\Sales_<stamp>.bak.
                    if (String.IsNullOrEmpty(backupPath))
                    {
                        backupPath = Server.BackupDirectory;
                        if (!String.IsNullOrEmpty(subDir))
                            backupPath = Path.Combine(backupPath, subDir);
                        backupPath = Path.Combine(backupPath, String.Format("{0}_{1:yyyyMMdd_HHmmss}.bak", database, DateTime.Now));
                    }

                    backupSize = String.Empty;
                    // backupDone and backupFileCreated tell the finally block whether to discard
                    // the saved copy or roll back to it.
                    bool backupDone = false;
                    bool backupFileCreated = false;
                    string finishBackupPath = null;
                    // backPath keeps the requested target; backupPath may be replaced below by a
                    // temporary file that the server writes first.
                    var backPath = backupPath;
                    string backPathBak = null;
                    // A path starting with two backslashes is treated as a UNC share.
                    bool networkPath = backupPath.StartsWith(@"\\");
                    bool remoteFile = false;
                    isLocal = TzIxtaVikHelper.EqualNoCase(Server.ComputerNamePhysicalNetBIOS, Environment.MachineName);
                    // When the server runs on this machine and the target is a share, the server
                    // writes to a local temporary file and this code moves it to the share
                    // afterwards; finishBackupPath holds the share path until then.
                    if (isLocal & networkPath)
                    {
                        remoteFile = true;
                        finishBackupPath = backupPath;
                        backupPath = TzTypesSettings.GetTempFileName(false);
                    }

                    try
                    {
                        // This local variable hides the database field; the field's name is
                        // reached through this.database.
                        var database = new Database(Server, this.database);
                        var folder = Path.GetDirectoryName(backPath);
                        isLocal = TzIxtaVikHelper.EqualNoCase(Server.ComputerNamePhysicalNetBIOS, Environment.MachineName);
                        // A server on another machine with a local-style path: the folder is on
                        // the server, so its existence is checked and created through the server's
                        // extended procedures, not System.IO.
                        if (!isLocal && !networkPath)
                        {
                            var fileName = Path.GetFileName(backPath);
                            var directoryExist = false;
                            DataSet fileSet = null;
                            // xp_dirtree with depth 1 and the file flag set lists the folder's
                            // direct entries; the subdirectory column holds each entry's name,
                            // including file names, and is compared to the backup file name
                            // without regard to case.
                            fileSet = database.ExecuteWithResults(String.Format("exec xp_dirtree N'{0}', 1, 1", EscapeSql(folder)));
                            foreach (DataRow row in fileSet.Tables[0].Rows)
                            {
                                if (TzIxtaVikHelper.EqualNoCase(row["subdirectory"].ToString(), fileName))
                                {
                                    directoryExist = true;
                                    break;
                                }
                            }
                            if (directoryExist)
                            {
                                // An existing file with overwrite allowed is left for the backup
                                // to overwrite; with overwrite refused the command throws before
                                // anything is written.
                                if (!allowOverwrite)
                                    throw new Exception(String.Format("File allready exists '{0}'", backPath));
                            }
                            else
                            {
                                // Creates the folder on the server only if xp_fileexist reports
                                // that it is not there.
                                database.ExecuteNonQuery(String.Format(@"DECLARE @BakDest nvarchar(1024) = N'{0}'; 
DECLARE @DirExists int; 
EXEC master.dbo.xp_fileexist @BakDest, @DirExists OUT; 
IF @DirExists = 0 EXEC master.sys.xp_create_subdir @BakDest", EscapeSql(folder)));
                            }
                        }
                        else
                        {
                            // The target is visible to this process, either a local path on the
                            // server's own machine or a share.
                            if (File.Exists(backPath))
                            {
                                if (!allowOverwrite)
                                    throw new Exception(String.Format("File allready exists '{0}'", backPath));
                                // An existing file is renamed to <name>.bak so the finally block
                                // can restore it if the backup fails.
                                backPathBak = backPath + ".bak";
                                bool delete = true;
                                if (File.Exists(backPathBak))
                                    delete = TzUtils.DeleteFile(backPathBak, false);
                                if (delete)
                                    File.Move(backPath, backPathBak);
                            }
                            else
                            {
                                if (!Directory.Exists(folder))
                                    Directory.CreateDirectory(folder);
                            }
                            // Creates the empty file ahead of time and grants Everyone full
                            // control, so the server's service account can write to a file that
                            // this process created.
                            File.Create(backupPath).Close();
                            backupFileCreated = true;
                            var accountRules = new FileSystemAccessRule(TzUtils.GetEveryoneAccount(), FileSystemRights.FullControl, AccessControlType.Allow);
                            TzUtils.AddFileSecurity(backupPath, accountRules);
                        }

                        // A full database backup to one file device: Initialize overwrites any
                        // backup sets already in the file, Checksum verifies pages as they are
                        // written, and ContinueAfterError lets the backup go on past checksum
                        // errors.
                        var backup = new Backup();
                        backup.Action = BackupActionType.Database;
                        backup.Database = this.database;
                        backup.Devices.Add(new BackupDeviceItem(backupPath, DeviceType.File));
                        backup.Initialize = true;//erase all old backupsets
                        backup.Checksum = true;
                        backup.ContinueAfterError = true;
                        backup.Incremental = false;
                        backup.LogTruncation = BackupTruncateLogType.Truncate;
                        // Runs synchronously; if it throws, backupDone stays false and the finally
                        // block rolls back.
                        backup.SqlBackup(Server);
                        backupDone = true;

                        // Zipping needs the file to be readable here, so it happens only for a
                        // local server or the temporary-file case; the unzipped file is deleted
                        // afterwards.
                        if (useZip && (remoteFile || isLocal))
                        {
                            string zipFileName = TzUtils.ZipFile(backupPath);
                            TzUtils.DeleteFile(backupPath, false);
                            backupPath = zipFileName;
                            // Whatever extension the returned name has is replaced with .zip; for
                            // example D:\Bak\Sales.tmp becomes D:\Bak\Sales.zip.
                            backupPath = Path.Combine(Path.GetDirectoryName(backupPath), Path.GetFileNameWithoutExtension(backupPath)) + ".zip";
                        }

                        // Moves the finished temporary file to the share, first deleting an
                        // existing file there or creating the missing folder, and reports the
                        // share path in backupPath.
                        if (remoteFile)
                        {
                            if (File.Exists(finishBackupPath))
                            {
                                TzUtils.DeleteFile(finishBackupPath, false);
                            }
                            else
                            {
                                var folder1 = Path.GetDirectoryName(finishBackupPath);
                                if (!Directory.Exists(folder1))
                                    Directory.CreateDirectory(folder1);
                            }
                            File.Move(backupPath, finishBackupPath);
                            backupPath = finishBackupPath;
                        }

                        // The size is readable only when the file is reachable from this machine;
                        // for example a length of 1048576 becomes whatever
                        // TzUtils.GetStringFileSize formats.
                        if (isLocal | remoteFile)
                        {
                            FileInfo backupFileInfo = new FileInfo(backupPath);
                            if (backupFileInfo != null)
                                backupSize = TzUtils.GetStringFileSize(backupFileInfo.Length);
                        }
                    }
                    finally
                    {
                        // Runs whether or not the backup threw. On success the saved .bak copy of
                        // the previous file is discarded.
                        if (backupDone)
                        {
                            if (backPathBak != null)
                                TzUtils.DeleteFile(backPathBak, false);
                        }
                        else
                        {
                            // On failure, the partly written file at the requested path is deleted
                            // and, if that worked, the saved .bak copy is renamed back to the
                            // requested name.
                            bool rename = true;
                            if (backupFileCreated)
                                rename = TzUtils.DeleteFile(backPath, false);
                            if (rename && backPathBak != null)
                                File.Move(backPathBak, backPath);
                        }
                    }

                    break;

                #endregion // BACKUP_DB

                #region RESTORE_DB

                case CmdEnum.RESTORE_DB:
                    rc = CheckSQLDMOCommand(query);
                    if (rc != ErrEnum.OK)
                        return ((int)rc);
                    // Grants Everyone full control on the backup file, when it is visible here, so
                    // the server's service account can read it for the restore.
                    if (File.Exists(backupPath))
                    {
                        var accountRules = new FileSystemAccessRule(TzUtils.GetEveryoneAccount(), FileSystemRights.FullControl, AccessControlType.Allow);
                        TzUtils.AddFileSecurity(backupPath, accountRules);
                    }
                    RestoreDBFromBackup(database, backupPath);
                    break;

                #endregion // RESTORE_DB

                #region CREATE_OBBENIX_DB

                case CmdEnum.CREATE_OBBENIX_DB:
                    rc = CheckSQLDMOCommand(query);
                    if (rc != ErrEnum.OK)
                        return ((int)rc);

                    // Creates the database the same way as CREATE_DB, but with AutoClose off so
                    // the server keeps it open when no one is connected.
                    Database db2 = new Database(Server, database);
                    db2.AutoClose = false;
                    if (!isDefaultPath)
                    {
                        db2.FileGroups.Add(new FileGroup(db2, "PRIMARY"));
                        DataFile dataFile = new DataFile(db2.FileGroups["PRIMARY"], database, dbDataPath);
                        dataFile.Size = 8192.0; //in kB
                        dataFile.GrowthType = FileGrowthType.KB;
                        dataFile.Growth = 1024.0;//in kB
                        db2.FileGroups["PRIMARY"].Files.Add(dataFile);

                        LogFile logFile = new LogFile(db2, database + "_Log", dbLogPath);
                        logFile.Size = 2048.0;//in kB
                        logFile.GrowthType = FileGrowthType.Percent;
                        logFile.Growth = 10.0;
                        db2.LogFiles.Add(logFile);
                    }
                    db2.Create();
                    db2.Refresh();
                    // The schema and data come from the embedded Obbenix script or, when useScript
                    // is false, from restoring the file at ObbenixBackupPath over the new
                    // database.
                    if (useScript)
                    {
                        string query2 = Resources.Obbenix;
                        // Cuts each user block from its IDENTITY_INSERT ON marker through its OFF
                        // marker. A marker that is missing, or found at position 0, leaves the
                        // script unchanged.
                        if (!withUser)
                        {
                            int pos = query2.IndexOf("SET IDENTITY_INSERT [dbo].[UserAccount] ON");
                            int pos2 = query2.IndexOf("SET IDENTITY_INSERT [dbo].[UserAccount] OFF");
                            if (pos > 0 && pos2 > pos)
                            {
                                // The offset added is the length of the OFF marker plus one, so
                                // one character after the marker is cut too; the UserGroup cut
                                // below follows the same rule with 42.
                                query2 = query2.Substring(0, pos) + query2.Substring(pos2 + 44);
                            }
                            pos = query2.IndexOf("SET IDENTITY_INSERT [dbo].[UserGroup] ON");
                            pos2 = query2.IndexOf("SET IDENTITY_INSERT [dbo].[UserGroup] OFF");
                            if (pos > 0 && pos2 > pos)
                            {
                                query2 = query2.Substring(0, pos) + query2.Substring(pos2 + 42);
                            }
                        }
                        // The whole script, with or without the user blocks, runs in the new
                        // database.
                        db2.ExecuteNonQuery(query2);
                    }
                    else
                    {
                        if (File.Exists(TzTypesSettings.ObbenixBackupPath))
                        {
                            var accountRules = new FileSystemAccessRule(TzUtils.GetEveryoneAccount(), FileSystemRights.FullControl, AccessControlType.Allow);
                            TzUtils.AddFileSecurity(TzTypesSettings.ObbenixBackupPath, accountRules);
                        }
                        else
                        {
                            query.msg = TzLocalization.GetEnumText(TzLocTextEnum.InstallFailed);
                            rc = ErrEnum.ERROR;
                            // Exits the switch with ERROR and the install-failed message; the new
                            // empty database is kept, and the RepText and template steps below are
                            // skipped.
                            break;
                        }
                        RestoreDBFromBackup(database, TzTypesSettings.ObbenixBackupPath);
                    }

                    // If the XML file exists, its RepText rows are turned into INSERT statements,
                    // batched by bulkInsertLimit without IDENTITY_INSERT, and run in the new
                    // database.
                    if (File.Exists(TzTypesSettings.ZipPath))
                    {
                        using (DataSet ds = new DataSet())
                        {
                            ds.ReadXml(TzTypesSettings.ZipPath);
                            var tewtTable = new TzDataTable(TzTable.RepText, ds);
                            StringBuilder sql = new StringBuilder();
                            tewtTable.GenerateDataScripts(sql, false, this.bulkInsertLimit);
                            db2.ExecuteNonQuery(sql.ToString());
                        }
                    }

                    // Each XML file in the template folder is loaded into a fresh data set and
                    // turned into one batch of INSERT statements.
                    if (includeTemplateClients && Directory.Exists(TzTypesSettings.TemaplateClientPath))
                    {
                        var excludedTableNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                        excludedTableNames.Add("Info");
                        excludedTableNames.Add("RepLanguage");

                        var files = Directory.GetFiles(TzTypesSettings.TemaplateClientPath, "*.xml");
                        foreach (var file in files)
                        {
                            using (DataSet ds = TzTypesSettings.CreateDS(true))
                            {
                                TzXmlReader.ReadXml(ds, file, XmlReadMode.Auto);
                                // Tables in this filter are removed from the loaded data before
                                // scripting, so their contents are not copied from the template
                                // files.
                                var filter = TzFilter.EmptyFilter | TzTable.MasterDetectorModule | TzTable.Detector | TzTable.Material | TzTable.RepText;
                                foreach (var tbl in filter)
                                {
                                    TzTableInfo tableInfo = TzTableProvider.Instance[tbl];
                                    if (ds.Tables.Contains(tableInfo.TableName))
                                        ds.Tables.Remove(tableInfo.TableName);
                                }

                                StringBuilder sql = new StringBuilder();
                                // Info, RepLanguage and any table unknown to TzTableProvider are
                                // skipped; only Client rows are written with their identity values
                                // kept.
                                foreach (DataTable dt in ds.Tables)
                                {
                                    if (excludedTableNames.Contains(dt.TableName))
                                        continue;
                                    bool identity = false;
                                    TzTableInfo ti = TzTableProvider.Instance[dt.TableName];
                                    if (ti == null)
                                        continue;
                                    if (ti.Table.Equals(TzTable.Client))
                                        identity = true;

                                    var dbTable = new TzDataTable(ti.Table, dt);
                                    dbTable.GenerateDataScripts(sql, identity, bulkInsertLimit);
                                }
                                // The statements for all tables of one file run together; an empty
                                // StringBuilder still runs as an empty statement.
                                db2.ExecuteNonQuery(sql.ToString());
                            }
                        }
                    }
                    break;

                #endregion // CREATE_OBBENIX_DB

                #region LIST_AVAILABLE_SQL_SERVERS

                case CmdEnum.LIST_AVAILABLE_SQL_SERVERS:
                    rc = CheckSQLDMOCommand(query);
                    if (rc != ErrEnum.OK)
                        return ((int)rc);
                    // Instances from TzTypesSettings.RegInstances come first, then the SMO network
                    // enumeration adds more. Duplicates are dropped by comparing lower-case names,
                    // and the first spelling is kept: for example PC\SQL from the first list wins
                    // over pc\sql from the network.
                    availableSqlServers.Clear();
                    List<string> avSqlServersLowerCase = new List<string>();
                    foreach (string inst in TzTypesSettings.RegInstances)
                    {
                        string inst2 = inst.ToLower();
                        if (!avSqlServersLowerCase.Contains(inst2))
                        {
                            availableSqlServers.Add(inst);
                            avSqlServersLowerCase.Add(inst2);
                        }
                    }
                    {
                        // The enumeration can return null, which leaves only the instances from
                        // the first list.
                        DataTable dataTable = Microsoft.SqlServer.Management.Smo.SmoApplication.EnumAvailableSqlServers();
                        if (dataTable != null)
                        {
                            foreach (DataRow row in dataTable.Rows)
                            {
                                string sqlServer = (string)row["name"];
                                string sqlServerLowerCase = sqlServer.ToLower();
                                if (!avSqlServersLowerCase.Contains(sqlServerLowerCase))
                                {
                                    availableSqlServers.Add(sqlServer);
                                    avSqlServersLowerCase.Add(sqlServerLowerCase);
                                }
                            }
                        }
                    }
                    break;

                #endregion // LIST_AVAILABLE_SQL_SERVERS	

                #region LIST_DATABASES

                case CmdEnum.LIST_DATABASES:
                    rc = CheckSQLDMOCommand(query);
                    if (rc != ErrEnum.OK)
                        return ((int)rc);
                    // Each entry pairs a database's name with its primary file path.
                    databases.Clear();
                    DatabaseCollection databaseCollection = Server.Databases;
                    if (databaseCollection != null)
                    {
                        foreach (Database databaseItem in databaseCollection)
                        {
                            SqlDatabase database = new SqlDatabase(databaseItem.Name, databaseItem.PrimaryFilePath);
                            databases.Add(database);
                        }
                    }
                    break;

                #endregion // LIST_DATABASES

                #region LIST_INSTALLED_DATABASES

                case CmdEnum.LIST_INSTALLED_DATABASES:
                    rc = CheckSQLDMOCommand(query);
                    if (rc != ErrEnum.OK)
                        return ((int)rc);
                    installedDatabases.Clear();
                    // With obbenixOnly, only online databases that contain the table dbo.dbinfo
                    // are listed, sorted by name; otherwise every database on the server is
                    // listed.
                    if (obbenixOnly)
                    {
                        // The CASE calls OBJECT_ID only for ONLINE databases, so offline or
                        // restoring databases yield NULL and are filtered out.
                        string sqlQuery = "SELECT name FROM sys.databases WHERE CASE WHEN state_desc = 'ONLINE' THEN OBJECT_ID(QUOTENAME(name) +'.[dbo].[dbinfo]', 'U') END IS NOT NULL ORDER BY name";
                        DataSet ds = Server.ConnectionContext.ExecuteWithResults(sqlQuery);
                        foreach (DataRow row in ds.Tables[0].Rows)
                        {
                            var dbName = (string)row[0];
                            installedDatabases.Add(dbName);
                        }
                    }
                    else
                    {
                        DatabaseCollection collection = Server.Databases;
                        if (collection != null)
                        {
                            foreach (Database databaseItem in Server.Databases)
                            {
                                installedDatabases.Add(databaseItem.Name);
                            }
                        }
                    }
                    break;

                #endregion // LIST_INSTALLED_DATABASES

                #region GET_SQL_SERVER_MEMORY

                case CmdEnum.GET_SQL_SERVER_MEMORY:
                    break;

                #endregion GET_SQL_SERVER_MEMORY

                #region SET_SQL_SERVER_MEMORY

                case CmdEnum.SET_SQL_SERVER_MEMORY:
                    break;

                #endregion SET_SQL_SERVER_MEMORY

                #region Check SQL Server is remote

                case CmdEnum.CHECK_IS_REMOTE_SQL_SERVER:
                    rc = CheckSQLDMOCommand(query);
                    if (rc != ErrEnum.OK)
                        return ((int)rc);
                    // Takes the machine name the server reports for itself from the first row and
                    // column of the result.
                    DataSet ds2 = Server.ConnectionContext.ExecuteWithResults("USE master SELECT SERVERPROPERTY('MachineName') AS MachineName");
                    string machineName = (string)ds2.Tables[0].Rows[0][0];
                    // A plain == comparison, so it depends on case; CheckIsRemoteSqlServer reports
                    // the opposite of this value.
                    isLocal = machineName == Environment.MachineName;
                    break;

                #endregion

                #region Import Localization

                case CmdEnum.IMPORT_LOCALIZATION:
                    rc = CheckSQLDMOCommand(query);
                    if (rc != ErrEnum.OK)
                        return ((int)rc);
                    // Reads the LocLanguage, LocTreeItem and Localization tables from the data set
                    // that ImportLocalization stored in ds_Data.
                    var locLanguageTable = new TzDataTable(TzTable.LocLanguage, ds_Data);
                    var locTreeItemTable = new TzDataTable(TzTable.LocTreeItem, ds_Data);
                    var locTable = new TzDataTable(TzTable.Localization, ds_Data);
                    // Rows in the Localization table mean a full replacement: the existing tables
                    // are cleared and those rows are inserted too.
                    bool withEng = locTable != null && locTable.Rows.Count > 0;

                    // The import needs exactly one language row and at least one tree item row.
                    if (locLanguageTable == null || locLanguageTable.Rows.Count != 1) throw new Exception("Invalid localization: LocLanguage error");
                    if (locTreeItemTable == null || locTreeItemTable.Rows.Count == 0) throw new Exception("Invalid localization: Localization error");

                    // Each supported language maps to a fixed ID from 1 to 4. English is accepted
                    // only together with Localization rows; any other language name throws.
                    switch (locLanguageTable.Rows[0][TzLocLanguageFilter.Language].StringTrimValue)
                    {
                        case "English":
                            if (!withEng) throw new Exception("Invalid localization: English localization tree not exist");
                            locLanguageTable.Rows[0].ID = 1;
                            break;
                        case "FrançaisCH":
                            locLanguageTable.Rows[0].ID = 2;
                            break;
                        case "DeutschCH":
                            locLanguageTable.Rows[0].ID = 3;
                            break;
                        case "Русский":
                            locLanguageTable.Rows[0].ID = 4;
                            break;
                        default:
                            throw new Exception("Invalid localization: Unsupported language");
                    }

                    int id = locLanguageTable.Rows[0].ID;
                    // Every tree item row gets a new Guid and the language ID chosen above.
                    foreach (TzDataRow row in locTreeItemTable.Rows)
                    {
                        row.Guid = Guid.NewGuid();
                        row[TzLocalizationFilter.LangID].Value = id;
                    }

                    StringBuilder sql1 = new StringBuilder();
                    // The three delete statements run before any insert, so an English import
                    // first replaces the whole localization data.
                    if (withEng)
                    {
                        sql1.AppendLine("DELETE FROM [LocLanguage]");
                        sql1.AppendLine("DELETE FROM [Localization]");
                        sql1.AppendLine("DELETE FROM [LocTreeItem]");
                        InsertRecords(locTable, sql1);
                    }
                    InsertRecords(locLanguageTable, sql1);
                    InsertRecords(locTreeItemTable, sql1);
                    // All statements run as one command on the server connection; with no database
                    // given on connect, they run in whatever database that connection uses.
                    Server.ConnectionContext.ExecuteNonQuery(sql1.ToString());
                    break;
                #endregion

                #region GET_BACKUPS

                case CmdEnum.GET_BACKUPS:
                    // xp_dirtree with depth 0 lists every level below backupPath, with files
                    // included.
                    string query1 = string.Format("exec xp_dirtree N'{0}', 0, 1, N'*'", EscapeSql(backupPath));
                    var ds1 = Server.ConnectionContext.ExecuteWithResults(query1);
                    var backupTable = ds1.Tables[0];
                    if (backupTable != null && backupTable.Rows.Count > 0)
                    {
                        // Keeps only file rows, ordered by name; the name is in the subdirectory
                        // column.
                        var drs = backupTable.Select("file=1", "subdirectory ASC");
                        foreach (var dr in drs)
                        {
                            var name = (string)dr["subdirectory"];
                            backupFiles.Add(name);
                        }
                    }
                    break;
                #endregion
                default:
                    // Commands not handled here, such as INIT_SQLDMO and DONE_SQLDMO, go to the
                    // base class, and its result is returned unchanged.
                    return (base.ProcessingQuery(query));
            }
            return ((int)rc);
        }

        /// <summary>
        /// Appends INSERT statements for every row of dt to sql, using the columns in the table's
        /// FilterPrimary list. Rows are grouped into multi-row VALUES lists with a GO line after
        /// each group. An empty table appends nothing.
        /// </summary>
        private void InsertRecords(TzDataTable dt, StringBuilder sql)
        {
            if (dt.Rows.Count == 0)
                return;

            // Whether the first row reports IsInt decides whether the inserts are wrapped in SET
            // IDENTITY_INSERT ON and OFF for the whole table.
            bool identity = dt.Rows[0].IsInt;

            string tableName = dt.TableName;
            StringBuilder header = new StringBuilder();
            // For example, a table Loc with the fields ID and Text gives the header
            // INSERT[dbo].[Loc]([ID], [Text]) VALUES.
            header.Append(String.Format("INSERT[dbo].[{0}](", tableName));
            bool next = false;
            foreach (TzField fld in dt.TableInfo.FilterPrimary)
            {
                header.Append(String.Format("{0}[{1}]", (next ? ", " : String.Empty), fld));
                if (!next)
                    next = true;
            }
            header.Append(") VALUES ");

            // count starts at 1 and is raised before each check, so the first group holds limit -
            // 1 rows and the later groups hold limit rows. With limit 100 that is 99 rows, then
            // 100 rows each; with limit 1 every row gets its own INSERT and GO.
            int limit = bulkInsertLimit;
            int count = 1;

            if (identity) sql.AppendLine(String.Format("SET IDENTITY_INSERT [dbo].[{0}] ON", tableName));

            next = false;
            foreach (TzDataRow row in dt.Rows)
            {
                // The header starts each new group; rows after the first in a group are joined
                // with a comma.
                sql.Append(String.Format("{0}{1}", next ? ", " : header.ToString(), Environment.NewLine));
                StringBuilder values = new StringBuilder("(");
                bool next1 = false;
                {
                    foreach (TzField fld in dt.TableInfo.FilterPrimary)
                    {
                        values.Append(next1 ? ", " : String.Empty);
                        TzDataCell cell = row[fld];
                        // Text and enum values become N'...' literals escaped by
                        // TzIxtaVikHelper.SQLString, dates become casts, Guids become quoted
                        // strings, and bits become 1 or 0. Any other type is written as an
                        // integer.
                        if (cell.FieldType == TzFieldType.VarChar ||
                            cell.FieldType == TzFieldType.WideVarChar ||
                            cell.FieldType == TzFieldType.Enum)
                        {
                            values.Append(String.Format("N'{0}'", TzIxtaVikHelper.SQLString(cell.StringValue)));
                        }
                        else if (cell.FieldType == TzFieldType.DB2Date ||
                            cell.FieldType == TzFieldType.MSSQLDate ||
                             cell.FieldType == TzFieldType.MSSQLSmallDate ||
                            cell.FieldType == TzFieldType.ODBCDate ||
                            cell.FieldType == TzFieldType.ODBCTimeStamp)
                        {
                            // The invariant format gives, for example, CAST(N'2001-02-03
                            // 04:05:06.007' AS DateTime), whatever the current culture is.
                            values.Append(String.Format("CAST(N'{0}' AS DateTime)", cell.DateValue.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.DateTimeFormatInfo.InvariantInfo)));
                        }
                        else if (cell.FieldType == TzFieldType.GUID)
                        {
                            values.Append(String.Format("'{0}'", cell.GuidValue.ToString()));
                        }
                        else if (cell.FieldType == TzFieldType.Bit || cell.FieldType == TzFieldType.Bool)
                        {
                            values.Append(cell.BooleanValue ? "1" : "0");
                        }
                        else
                        {
                            values.Append(cell.IntValue.ToString());

                        }
                        if (!next1)
                            next1 = true;
                    }
                }
                values.Append(")");
                sql.Append(values);
                // The GO line ends the group; resetting next makes the following row start with
                // the header again.
                if (++count >= limit)
                {
                    sql.AppendLine();
                    sql.AppendLine("GO");
                    count = 0;
                    next = false;
                }
                else
                    next = true;
            }
            sql.AppendLine();

            // The closing IDENTITY_INSERT OFF comes after the last GO, on its own line.
            if (identity) sql.AppendLine(String.Format("SET IDENTITY_INSERT [dbo].[{0}] OFF", tableName));

            return;
        }

        /// <summary>
        /// Returns ErrEnum.OK whatever the query is, so the check at the top of each command case
        /// lets processing continue.
        /// </summary>
        private ErrEnum CheckSQLDMOCommand(Query query)
        {
            ErrEnum rc = ErrEnum.OK;

            return (rc);
        }

        /// <summary>
        /// Restores a full backup file into dbname, replacing any database of that name. The first
        /// two entries in the backup's file list are moved to &lt;folder&gt;\&lt;dbname&gt;.mdf and
        /// &lt;folder&gt;\&lt;dbname&gt;_log.ldf.
        /// </summary>
        private void RestoreDBFromBackup(string dbname, string backupPath)
        {
            Database newDB = null;

            // Finds an existing database with the same name, ignoring case; its primary file path
            // becomes the folder for the restored files.
            foreach (Database db in Server.Databases)
            {
                if (StringComparer.OrdinalIgnoreCase.Equals(db.Name, dbname))
                    newDB = db;
            }            

            /* Restore the full database backup */
            Microsoft.SqlServer.Management.Smo.Restore restore = new Microsoft.SqlServer.Management.Smo.Restore();
            restore.Database = dbname;
            restore.Action = RestoreActionType.Database;
            BackupDeviceItem bkpitem = new BackupDeviceItem(backupPath, DeviceType.File);
            restore.Devices.Add(bkpitem);

            // Moves this connection to master and ends every process using the target, so the
            // restore can take exclusive access; failures here are ignored and the restore is
            // still tried.
            Database DbExist = Server.Databases[dbname];
            if (DbExist != null)
            {
                try
                {
                    var cnn = Server.ConnectionContext.SqlConnectionObject;
                    cnn.ChangeDatabase("master");
                    Server.KillAllProcesses(dbname);
                }
                catch { }
            }

            // Reads the logical file names from the backup; row 0 is taken as the data file and
            // row 1 as the log file.
            DataTable FileTable = restore.ReadFileList(Server);
            string NameMDF = FileTable.Rows[0][0].ToString();
            // For example, dbname Sales with no existing database and dbPath C:\SQL\MSSQL\DATA
            // gives C:\SQL\MSSQL\DATA\Sales.mdf.
            string sourceMDF = (newDB != null ? newDB.PrimaryFilePath : dbPath) + "\\" + dbname + ".mdf";
            string NameLOG = FileTable.Rows[1][0].ToString();
            string sourceLOG = (newDB != null ? newDB.PrimaryFilePath : dbPath) + "\\" + dbname + "_log.ldf";

            restore.RelocateFiles.Add(new RelocateFile(NameMDF, sourceMDF));
            restore.RelocateFiles.Add(new RelocateFile(NameLOG, sourceLOG));

            // ReplaceDatabase lets the restore overwrite an existing database of this name even if
            // it came from a different backup.
            restore.ReplaceDatabase = true;
            restore.SqlRestore(Server);
            DbExist = Server.Databases[dbname];
            // The database is looked up again after the restore, brought online, and the server's
            // cached objects are refreshed.
            DbExist.SetOnline();
            Server.Refresh();
            return;
        }
        #endregion

        #region methods for Data Layer

        /// <summary>
        /// Stores the connection settings and runs SQL_SERVER_CONNECT; IsConnected reflects the
        /// query's Err and the query's message is returned.
        /// </summary>
        public string Connect(string serverName, bool useSSPI, string login, string password, string database = null)
        {
            SqlProductVersion = new System.Version();
            this.serverName = serverName;
            this.useSSPI = useSSPI;
            this.login = login;
            this.password = password;
            this.database = database;

            using (DMOQuery query = new DMOQuery(CmdEnum.SQL_SERVER_CONNECT))
            {
                ProcessQuery(query);
                isConnected = (query.Err == ErrEnum.OK);
                return query.msg;
            }
        }

        public void Disconnect()
        {
            using (DMOQuery query = new DMOQuery(CmdEnum.SQL_SERVER_DISCONNECT))
            {
                ProcessQuery(query);
            }
        }

        public string CheckIsRemoteSqlServer(out bool isRemote)
        {
            using (DMOQuery query = new DMOQuery(CmdEnum.CHECK_IS_REMOTE_SQL_SERVER))
            {
                ProcessQuery(query);
                // isRemote is the negation of the isLocal value that CHECK_IS_REMOTE_SQL_SERVER
                // computes.
                isRemote = !isLocal;
                return query.msg;
            }
        }

        /// <summary>
        /// Returns the shared member list itself, not a copy.
        /// </summary>
        public List<string> ListAvailableSQLServers()
        {
            using (DMOQuery query = new DMOQuery(CmdEnum.LIST_AVAILABLE_SQL_SERVERS))
            {
                ProcessQuery(query, true);
            }
            return availableSqlServers;
        }

        public List<SqlDatabase> ListDatabases()
        {
            using (DMOQuery query = new DMOQuery(CmdEnum.LIST_DATABASES))
            {
                ProcessQuery(query, true);
            }
            return databases;
        }

        /// <summary>
        /// The flag is stored before processing because LIST_INSTALLED_DATABASES reads the field,
        /// not the query.
        /// </summary>
        public List<string> ListInstalledDatabases(bool obbenixOnly)
        {
            using (DMOQuery query = new DMOQuery(CmdEnum.LIST_INSTALLED_DATABASES))
            {
                this.obbenixOnly = obbenixOnly;
                ProcessQuery(query, true);
            }
            return installedDatabases;
        }

        /// <summary>
        /// Returns the already-exists message when the database is found and null when it is not.
        /// </summary>
        public string ExistDB(string DBName)
        {
            database = DBName;
            using (DMOQuery query = new DMOQuery(CmdEnum.EXIST_DB))
            {
                ProcessQuery(query);
                return query.msg;
            }
        }

        public string CreateDB(string database, bool isDefaultPath, string dbDataPath, string dbLogPath)
        {
            this.database = database;
            this.isDefaultPath = isDefaultPath;
            this.dbDataPath = dbDataPath;
            this.dbLogPath = dbLogPath;
            using (DMOQuery query = new DMOQuery(CmdEnum.CREATE_DB))
            {
                ProcessQuery(query);
                return query.msg;
            }
        }

        public string DeleteDB(string DBName)
        {
            database = DBName;
            using (DMOQuery query = new DMOQuery(CmdEnum.DELETE_DB))
            {
                ProcessQuery(query);
                return query.msg;
            }
        }

        /// <summary>
        /// Pass an empty or null backupPath to get the default folder and a timestamped name;
        /// afterwards the backupPath field holds the file actually written.
        /// </summary>
        public string BackupDB(string DBName, string backupPath, string subDir = null, bool allowOverwrite = true, bool useZip = false)
        {
            database = DBName;
            this.backupPath = backupPath;
            this.subDir = subDir;
            this.allowOverwrite = allowOverwrite;
            this.useZip = useZip;
            using (DMOQuery query = new DMOQuery(CmdEnum.BACKUP_DB))
            {
                ProcessQuery(query);
                return query.msg;
            }
        }

        public string RestoreDB(string DBName, string backupPath)
        {
            database = DBName;
            this.backupPath = backupPath;
            using (DMOQuery query = new DMOQuery(CmdEnum.RESTORE_DB))
            {
                // Clears this process's pooled ADO.NET connections so idle ones do not keep the
                // target database in use during the restore.
                SqlConnection.ClearAllPools();
                ProcessQuery(query);
                return query.msg;
            }
        }

        /// <summary>
        /// Stores every option before processing, since CREATE_OBBENIX_DB reads them all from
        /// fields.
        /// </summary>
        public string CreateObbenixDB(string database, bool isDefaultPath, bool useScript, string dbDataPath, string dbLogPath, bool withUser = true, bool includeTemplateClients = false)
        {
            this.database = database;
            this.useScript = useScript;
            this.isDefaultPath = isDefaultPath;
            this.dbDataPath = dbDataPath;
            this.dbLogPath = dbLogPath;
            this.withUser = withUser;
            this.includeTemplateClients = includeTemplateClients;
            using (DMOQuery query = new DMOQuery(CmdEnum.CREATE_OBBENIX_DB))
            {
                ProcessQuery(query);
                return query.msg;
            }
        }

        /// <summary>
        /// The data object rides in query.obj; the command case does not read or fill it, so the
        /// call returns a null message.
        /// </summary>
        public string GetSqlMemory(SqlMemoryData data)
        {
            using (DMOQuery query = new DMOQuery(CmdEnum.GET_SQL_SERVER_MEMORY))
            {
                query.obj = data;
                ProcessQuery(query);
                return query.msg;
            }
        }

        public string SetSqlMemory(SqlMemoryData data)
        {
            using (DMOQuery query = new DMOQuery(CmdEnum.SET_SQL_SERVER_MEMORY))
            {
                query.obj = data;
                ProcessQuery(query);
                return query.msg;
            }
        }

        /// <summary>
        /// Holds the data set only for the duration of ImportLocalization; the finally block clears
        /// it even when the import throws.
        /// </summary>
        public DataSet ds_Data = null;
        public string ImportLocalization(DataSet ds)
        {
            try
            {
                using (DMOQuery query = new DMOQuery(CmdEnum.IMPORT_LOCALIZATION))
                {
                    ds_Data = ds;
                    ProcessQuery(query);
                    return query.msg;
                }
            }
            finally
            {
                ds_Data = null;
            }
        }
        /// <summary>
        /// Appends the file names found under backupPath to the list the caller passes in and
        /// returns the query's message.
        /// </summary>
        public string GetBackupFiles(string backupPath, List<string> backupFiles)
        {
            this.backupPath = backupPath;
            this.backupFiles = backupFiles;
            using (DMOQuery query = new DMOQuery(CmdEnum.GET_BACKUPS))
            {

                ProcessQuery(query);
                return query.msg;
            }
        }
        #endregion

    }
}
