/*
 * Request handlers for a connected client: each reads its parameters from the first rows of named
 * tables in the incoming data set, calls server or instance-management routines, and reports back
 * through output tables, file attachments or error messages, returning a TzCommandError code. The
 * handlers cover listing logged-in users and system connections, messaging or disconnecting them,
 * running an ad-hoc SQL query, viewing and clearing server logs, switching server mode, managing
 * instances and setting the archive path. Disconnecting clients and switching mode are not done
 * inline: they are handed to QueueMethod and run later only if the command finishes with OK.
 * CheckSqlInstance probes a SQL Server through its master database, fills the helper's server and
 * database caches, and records the outcome on every matching database in the instance settings.
 */
using IxtaVik;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Threading;
using JalraRex.MasterDB;

namespace JalraRex
{
    /// <summary>
    /// Сервер создает объекты этого класса для обработки соединений с клиентом.
    /// </summary>
    public sealed partial class TzNetClient : INetClient, IDisposable, IQueryManager, IDBInfo, IObbenixInstanceManager, IDBInterface, IDBInfoProvider, IErrorManager
    {
        #region Обработчики запросов от клиента
        #region Общие функции
        /// <summary>
        /// Builds the user list. A user with no live connection gives one row with offline values.
        /// A connected user gives one row per connection plus one row per async sub-connection of
        /// that connection. System connections are appended after all accounts. Example: a user
        /// with two connections, each holding one sub-connection, adds four rows.
        /// </summary>
        internal TzCommandError bllGetObbenixUsers()
        {
            var result = TzCommandError.OK;

            // Ordering by login keeps each user's rows together and sorted in the output.
            List<UserAccount> users = sqlHelper.UserAccounts.OrderBy(x => x.login).ToList();
            TzDataTable dtUsers = new TzDataTable(TzTable.UserAccount);

            for (var index = 0; index < users.Count; index++)
            {
                var user = users[index];
                var curRow = user.Row;

                // Live connections are looked up by login, so every session of the same account is
                // found.
                var netClients = Server2.FindAllClientsByUserID(user.login);
                if (netClients.Count == 0)
                {
                    // Offline row: the shown login time falls back to the stored last login, and
                    // the connection ID is the empty Guid, which marks the row as having no
                    // session.
                    curRow[TzUserAccountFrnFilter.NetInfo].Value = string.Empty;
                    curRow[TzUserAccountFrnFilter.IsLogined].Value = false;
                    curRow[TzUserAccountFrnFilter.LoginTime].Value =
                        curRow[TzUserAccountFilter.LastLoginTime].DateTimeValue;
                    curRow[TzUserAccountFrnFilter.ID].Value = Guid.Empty;
                    dtUsers.Rows.Add(user.Row);
                }
                else
                {
                    foreach (var client in netClients)
                    {
                        // Each row is cloned from the previous one before editing, so every added
                        // row is a separate object and the account's own Row is not changed for
                        // connected users. Columns not set below carry over from the previous
                        // clone.
                        curRow = (TzDataRow)curRow.Clone();
                        curRow[TzUserAccountFrnFilter.NetInfo].Value = client.NetInfo;
                        curRow[TzUserAccountFrnFilter.AppID].Value = client.AppID;
                        curRow[TzUserAccountFrnFilter.IsLogined].Value = client.IsLogined;
                        curRow[TzUserAccountFrnFilter.LoginTime].Value = client.LoginTime;
                        curRow[TzUserAccountFrnFilter.ID].Value = client.ID;
                        curRow[TzUserAccountFrnFilter.CertThumbprint].Value = client.CertThumbprint;
                        curRow[TzUserAccountFrnFilter.Cmd].Value = client.Cmd;
                        curRow[TzUserAccountFrnFilter.PrevCmd].Value = client.PrevCmd;
                        dtUsers.Rows.Add(curRow);

                        // Sub-connection rows take network, app, login and certificate data from
                        // the sub-connection, but Cmd and PrevCmd from the parent connection.
                        foreach (var subClient in (client as TzNetClient).AsyncNetClients)
                        {
                            curRow = (TzDataRow)curRow.Clone();
                            curRow[TzUserAccountFrnFilter.NetInfo].Value = subClient.NetInfo;
                            curRow[TzUserAccountFrnFilter.AppID].Value = subClient.AppID;
                            curRow[TzUserAccountFrnFilter.IsLogined].Value = subClient.IsLogined;
                            curRow[TzUserAccountFrnFilter.LoginTime].Value = subClient.LoginTime;
                            curRow[TzUserAccountFrnFilter.ID].Value = subClient.ID;
                            curRow[TzUserAccountFrnFilter.CertThumbprint].Value = subClient.CertThumbprint;
                            curRow[TzUserAccountFrnFilter.Cmd].Value = client.Cmd;
                            curRow[TzUserAccountFrnFilter.PrevCmd].Value = client.PrevCmd;
                            dtUsers.Rows.Add(curRow);
                        }
                    }
                }
            }

            // System connections have no user account, so their rows are built from scratch rather
            // than taken from the account table.
            var sysClients = Server2.GetSysClients(true);

            foreach (var sysClient in sysClients)
            {
                var curRow = new TzDataRow(TzTable.UserAccount);
                // The connection's user name fills both manageID and login; IsActive is false and
                // IsSystem is true so these rows can be told apart from account rows.
                curRow[TzUserAccountFilter.manageID].Value = sysClient.UserName;
                curRow[TzUserAccountFilter.login].Value = sysClient.UserName;
                curRow[TzUserAccountFilter.IsActive].Value = false;
                curRow[TzUserAccountFilter.LastLoginTime].Value = sysClient.LoginTime;
                curRow[TzUserAccountFrnFilter.NetInfo].Value = sysClient.NetInfo;
                curRow[TzUserAccountFrnFilter.IsSystem].Value = true;
                curRow[TzUserAccountFrnFilter.IsLogined].Value = sysClient.IsLogined;
                curRow[TzUserAccountFrnFilter.LoginTime].Value = sysClient.LoginTime;
                curRow[TzUserAccountFrnFilter.ID].Value = sysClient.ID;
                curRow[TzUserAccountFrnFilter.CertThumbprint].Value = sysClient.CertThumbprint;
                curRow[TzUserAccountFrnFilter.Cmd].Value = sysClient.Cmd;
                curRow[TzUserAccountFrnFilter.PrevCmd].Value = sysClient.PrevCmd;

                dtUsers.Rows.Add(curRow);

                // Sub-connection rows are cloned from the system row, so IsSystem stays true for
                // them as well.
                foreach (var subClient in (sysClient as TzNetClient).AsyncNetClients)
                {
                    curRow = (TzDataRow)curRow.Clone();
                    curRow[TzUserAccountFrnFilter.NetInfo].Value = subClient.NetInfo;
                    curRow[TzUserAccountFrnFilter.AppID].Value = subClient.AppID;
                    curRow[TzUserAccountFrnFilter.IsLogined].Value = subClient.IsLogined;
                    curRow[TzUserAccountFrnFilter.LoginTime].Value = subClient.LoginTime;
                    curRow[TzUserAccountFrnFilter.ID].Value = subClient.ID;
                    curRow[TzUserAccountFrnFilter.CertThumbprint].Value = subClient.CertThumbprint;
                    curRow[TzUserAccountFrnFilter.Cmd].Value = sysClient.Cmd;
                    curRow[TzUserAccountFrnFilter.PrevCmd].Value = sysClient.PrevCmd;
                    dtUsers.Rows.Add(curRow);
                }
            }

            // Only the columns combined into this filter are exported; any other column of the
            // rows is dropped from the output table.
            var flist =
                TzFilter.EmptyFilter
                | TzUserAccountFilter.manageID
                | TzUserAccountFilter.login
                | TzUserAccountFilter.title
                | TzUserAccountFilter.IsActive
                | TzUserAccountFilter.CertThumbprint
                | TzUserAccountFilter.LastLoginTime

                | TzUserAccountFrnFilter.NetInfo
                | TzUserAccountFrnFilter.IsSystem
                | TzUserAccountFrnFilter.AppID
                | TzUserAccountFrnFilter.IsLogined
                | TzUserAccountFrnFilter.LoginTime
                | TzUserAccountFrnFilter.Cmd
                | TzUserAccountFrnFilter.PrevCmd
                | TzUserAccountFrnFilter.ID
                | TzUserAccountFrnFilter.CertThumbprint;

            AddOutTable(dtUsers.Export(flist));

            return result;
        }

        /// <summary>
        /// Sends the text from the first Message row to targets listed in the User table. A row
        /// with a null netClientFID targets every connection of its login; otherwise it targets the
        /// single connection with that ID, and an ID with no live connection is skipped.
        /// </summary>
        internal TzCommandError bllSendMessageToUsers()
        {
            var result = TzCommandError.OK;

            string message = (string)ds_in.Tables[@"Message"].Rows[0]["text"];

            foreach (DataRow dr in ds_in.Tables[@"User"].Rows)
            {
                string login = string.Empty;

                Guid netClientFID = Guid.Empty;

                if (dr.IsNull(@"netClientFID"))
                {
                    login = (string)dr["login"] as string;

                    List<INetClient> loginedClients = Server.FindAllClientsByUserID(login);

                    foreach (INetClient lC in loginedClients)
                        lC.SendMessage(message, TzCommandError.OK);
                }
                else
                {
                    netClientFID = (Guid)dr["netClientFID"];

                    INetClient netClient = Server.GetClient(netClientFID);

                    if (netClient != null)
                        netClient.SendMessage(message, TzCommandError.OK);
                }
            }

            return result;
        }

        /// <summary>
        /// Collects the connections to disconnect first, then drops them in a queued callback
        /// rather than during the request itself. A null or empty netClientFID means every
        /// connection of the row's login; any other value means one connection, ignored if it is
        /// not found.
        /// </summary>
        internal TzCommandError bllKickUsers()
        {
            var result = TzCommandError.OK;
            DataTable users = ds_in.Tables[@"User"];

            List<INetClient> netClients = new List<INetClient>();

            foreach (DataRow dr in users.Rows)
            {
                var login = string.Empty;

                Guid netClientFID = dr.IsNull(@"netClientFID") ? Guid.Empty : (Guid)dr["netClientFID"];

                if (netClientFID == Guid.Empty)
                {
                    login = (string)dr["login"] as string;

                    List<INetClient> loginedClients = Server.FindAllClientsByUserID(login);

                    foreach (var lC in loginedClients)
                        netClients.Add(lC);
                }
                else
                {
                    INetClient netClient = Server.GetClient(netClientFID);

                    if (netClient != null)
                        netClients.Add(netClient);
                }
            }

            // The callback receives the command's final error code and the collected list; nothing
            // is dropped unless that code is OK.
            QueueMethod((e, x) =>
            {
                if (e != TzCommandError.OK)
                    return;

                try
                {
                    // An exception from one DropUser call ends the loop, so connections later in
                    // the list stay connected; the exception is logged and not returned to the
                    // client.
                    foreach (var netClient in (List<INetClient>)x)
                        netClient.DropUser(null);
                }
                catch (ThreadAbortException) { }
                catch (Exception ex)
                {
                    TzServer.LogException("bllKickUsers", ex, true);
                }
            }, netClients);

            return result;
        }

        /// <summary>
        /// Runs the SQL text from Settings.sqlQuery as given and returns its result as a table
        /// named ResultTable.
        /// </summary>
        internal TzCommandError bllExecuteSqlQuery()
        {
            var result = TzCommandError.OK;

            var sql = (string)ds_in.Tables[@"Settings"].Rows[0]["sqlQuery"];

            DataTable dt = null;

            // catchExceptions is false so database exceptions reach the catch below and come back
            // to the client as an error message.
            var dbManager = new TzDBManager(this, false) { catchExceptions = false };

            try
            {
                result = dbManager.dbExecToDataTable(sql, out dt, @"ResultTable");

                if (result != TzCommandError.OK)
                    return result;
            }
            catch (Exception ex)
            {
                return AddErrorMessage(ex.Message);
            }

            AddOutTable(dt);

            return result;
        }

        /// <summary>
        /// Attaches the server error log file to the reply; if the file does not exist,
        /// Log_NotExist is returned and nothing is attached.
        /// </summary>
        internal TzCommandError bllViewServerErrorLog()
        {
            var filePath = TzTypesSettings.ServerErrorsLogPath;

            if (!File.Exists(filePath))
                return TzCommandError.Log_NotExist;

            TzQueryAttachment attachment = new TzQueryAttachment("log", filePath, true);

            sendQuery.Attachments.Add(attachment);

            return TzCommandError.OK;
        }

        /// <summary>
        /// Same as the error log handler, but for the main server log.
        /// </summary>
        internal TzCommandError bllViewServerLog()
        {
            var filePath = TzTypesSettings.ServerLogPath;

            if (!File.Exists(filePath))
                return TzCommandError.Log_NotExist;

            TzQueryAttachment attachment = new TzQueryAttachment("log", filePath, true);

            sendQuery.Attachments.Add(attachment);

            return TzCommandError.OK;
        }

        /// <summary>
        /// Clears the error log by deleting it and creating a new empty file in its place, creating
        /// the folder too if it is missing.
        /// </summary>
        internal TzCommandError bllClearServerErrorLog()
        {
            var filePath = TzTypesSettings.ServerErrorsLogPath;

            if (File.Exists(filePath))
                TzUtils.DeleteFile(filePath);

            var path = Path.GetDirectoryName(filePath);

            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            // File.Create returns an open stream; closing it at once leaves a zero-length file and
            // releases the handle.
            File.Create(filePath).Close();

            return TzCommandError.OK;
        }
        /// <summary>
        /// Same delete-and-recreate sequence as the error log, applied to the main server log.
        /// </summary>
        internal TzCommandError bllClearServerLog()
        {
            var filePath = TzTypesSettings.ServerLogPath;

            if (File.Exists(filePath))
                TzUtils.DeleteFile(filePath);

            var path = Path.GetDirectoryName(filePath);

            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            File.Create(filePath).Close();

            return TzCommandError.OK;
        }

        /// <summary>
        /// Returns the log directory as a one-row, one-column table named Info.
        /// </summary>
        internal TzCommandError ViewServerLogDir()
        {
            var dt = new DataTable("Info");
            dt.Columns.Add("logDir", typeof(string));
            var dataRow = dt.NewRow();
            dataRow["logDir"] = TzTypesSettings.LogDirectory;
            dt.Rows.Add(dataRow);
            AddOutTable(dt);
            return TzCommandError.OK;
        }

        /// <summary>
        /// Switching to demo mode is refused while more than one client is logged in. Example: two
        /// logged-in clients return Security_TooManyConnection. The mode is set later by the queued
        /// callback, and only if the command ends with OK.
        /// </summary>
        internal TzCommandError bllSetServerMode()
        {
            var result = TzCommandError.OK;

            var isDemo = (bool)ds_in.Tables[@"Settings"].Rows[0]["isDemo"];

            var clients = Server.GetLoginedClients();
            if (isDemo && clients.Count > 1)
                return TzCommandError.Security_TooManyConnection;

            QueueMethod((e, x) =>
            {
                if (e == TzCommandError.OK)
                    Server.SetMode((bool)x);
            }, isDemo);

            return result;
        }
        #endregion

        #region Работа с инстансами
        /// <summary>
        /// Checks a proposed instance name. CheckInstanceName may return a changed name and a
        /// message. The message is added as an error, and the handler stops if that call returns a
        /// failure code; otherwise the checked name is returned in the Instance table.
        /// </summary>
        internal TzCommandError bllCheckObbenixInstanceName()
        {
            var instanceName = (string)TZ_CI.ds_in.Tables[@"Instance"].Rows[0]["name"];
            instanceName = CheckInstanceName(instanceName, out var message);

            if (message != null)
            {
                var error = TZ_CI.AddErrorMessage(message);
                if (error != TzCommandError.OK)
                    return error;
            }

            var tbl = ds_out.Tables.Add(@"Instance");
            tbl.Columns.Add("name", typeof(string));

            DataRow dr = tbl.NewRow();
            dr[0] = instanceName;
            tbl.Rows.Add(dr);

            return TzCommandError.OK;
        }

        /// <summary>
        /// Creates an instance from the first Instance row: SQL connection fields go into an
        /// ObbenixDB, and name, alias, autostart, system login and remote-access flag go into the
        /// ObbenixInstance. A non-null message from NewInstance is added as an error, and the
        /// handler stops only if AddErrorMessage returns a failure code.
        /// </summary>
        internal TzCommandError bllNewObbenixInstance()
        {
            var tbl = TZ_CI.ds_in.Tables[@"Instance"];

            ObbenixDB dataBase = new ObbenixDB();
            dataBase.Instance = (string)tbl.Rows[0][@"sqlInstance"];
            dataBase.Database = (string)tbl.Rows[0][@"database"];
            dataBase.Login = (string)tbl.Rows[0][@"sqlLogin"];
            dataBase.Password = (string)tbl.Rows[0][@"sqlPassword"];
            dataBase.SSPI = (bool)tbl.Rows[0][@"sqlSSPI"];

            ObbenixInstance obbenixInstance = new ObbenixInstance((string)tbl.Rows[0][@"name"], true, dataBase);
            obbenixInstance.AliasName = (string)tbl.Rows[0][@"aliasName"];
            obbenixInstance.AutoStart = (bool)tbl.Rows[0][@"autoStart"];
            obbenixInstance.SysLogin = (string)tbl.Rows[0][@"sysLogin"];
            obbenixInstance.SysPassword = (string)tbl.Rows[0][@"sysPassword"];
            obbenixInstance.AllowRemoteConnections = (bool)tbl.Rows[0][@"allowRemoteConnections"];
            NewInstance(obbenixInstance, out var result);

            if (result != null)
            {
                var error = TZ_CI.AddErrorMessage(result);
                if (error != TzCommandError.OK)
                    return error;
            }

            // Returns the created instance as one row. The port column is named port here, while
            // bllGetObbenixInstances uses serverPort.
            var dt = ds_out.Tables.Add(@"Instances");
            dt.Columns.Add("name", typeof(string));
            dt.Columns.Add("aliasName", typeof(string));
            dt.Columns.Add("isInstance", typeof(bool));
            dt.Columns.Add("isRunning", typeof(bool));
            dt.Columns.Add("autoStart", typeof(bool));
            dt.Columns.Add("serverIP", typeof(string));
            dt.Columns.Add("port", typeof(UInt16));

            DataRow dr = dt.NewRow();
            dr["name"] = obbenixInstance.Name;
            dr["aliasName"] = obbenixInstance.AliasName;
            dr["isInstance"] = obbenixInstance.IsInstance;
            dr["isRunning"] = obbenixInstance.IsRunning;
            dr["autoStart"] = obbenixInstance.AutoStart;
            dr["serverIP"] = obbenixInstance.ServerIP;
            dr["port"] = obbenixInstance.ServerPort;
            dt.Rows.Add(dr);

            return TzCommandError.OK;
        }

        /// <summary>
        /// Removes an instance by name. removeDB and removeFiles default to true when the request
        /// has no such columns, so an older request with only a name removes both the database and
        /// the files.
        /// </summary>
        internal TzCommandError bllRemoveObbenixInstance()
        {
            var tbl = TZ_CI.ds_in.Tables[@"Instance"];

            var instanceName = (string)tbl.Rows[0][@"name"];
            var removeDB = true;
            var removeFiles = true;

            if (tbl.Columns.Contains("removeDB"))
                removeDB = (bool)tbl.Rows[0]["removeDB"];

            if (tbl.Columns.Contains("removeFiles"))
                removeFiles = (bool)tbl.Rows[0]["removeFiles"];

            RemoveInstance(instanceName, removeDB, removeFiles, out var result);

            if (result != null)
            {
                var error = TZ_CI.AddErrorMessage(result);
                if (error != TzCommandError.OK)
                    return error;
            }

            return TzCommandError.OK;
        }

        /// <summary>
        /// When StartInstance succeeds, any message is only added to the reply and the result stays
        /// OK. When it fails, the code from AddErrorMessage is returned; a failure with no message
        /// still returns OK.
        /// </summary>
        internal TzCommandError bllStartObbenixInstance()
        {
            var instanceName = (string)TZ_CI.ds_in.Tables[@"Instance"].Rows[0]["name"];

            if (StartInstance(instanceName, out var result))
            {
                if (result != null)
                    TZ_CI.AddErrorMessage(result);
            }
            else
            {
                if (result != null)
                    return TZ_CI.AddErrorMessage(result);
            }

            return TzCommandError.OK;
        }

        /// <summary>
        /// Uses the same result handling as the start handler, with StopInstance.
        /// </summary>
        internal TzCommandError bllStopObbenixInstance()
        {
            var instanceName = (string)TZ_CI.ds_in.Tables[@"Instance"].Rows[0]["name"];

            if (StopInstance(instanceName, out var result))
            {
                if (result != null)
                    TZ_CI.AddErrorMessage(result);
            }
            else
            {
                if (result != null)
                    return TZ_CI.AddErrorMessage(result);
            }

            return TzCommandError.OK;
        }

        /// <summary>
        /// aliasName is passed by ref, so the returned table holds the alias as EditInstance left
        /// it, which may differ from the requested one. A message from a successful edit is added
        /// without changing the OK result.
        /// </summary>
        internal TzCommandError bllEditObbenixInstance()
        {
            var instanceName = (string)TZ_CI.ds_in.Tables[@"Instance"].Rows[0]["name"];
            var aliasName = (string)TZ_CI.ds_in.Tables[@"Instance"].Rows[0]["aliasName"];
            var autoStart = (bool)TZ_CI.ds_in.Tables[@"Instance"].Rows[0]["autoStart"];

            if (EditInstance(instanceName, ref aliasName, autoStart, out var result))
            {
                var tb = ds_out.Tables.Add(@"Instance");
                tb.Columns.Add("aliasName", typeof(string));

                DataRow dr = tb.NewRow();
                dr[0] = aliasName;
                tb.Rows.Add(dr);

                if (result != null)
                    TZ_CI.AddErrorMessage(result);
            }
            else
            {
                if (result != null)
                    return TZ_CI.AddErrorMessage(result);
            }

            return TzCommandError.OK;
        }

        /// <summary>
        /// Lists the entries from GetInstances whose IsInstance flag is set, including their system
        /// login, password and certificate fields. Entries with IsInstance false are skipped.
        /// </summary>
        internal TzCommandError bllGetObbenixInstances()
        {
            var instanceList = GetInstances();

            var tb = ds_out.Tables.Add(@"Instances");
            tb.Columns.Add("name", typeof(string));
            tb.Columns.Add("isInstance", typeof(bool));
            tb.Columns.Add("aliasName", typeof(string));
            tb.Columns.Add("isRunning", typeof(bool));
            tb.Columns.Add("autoStart", typeof(bool));
            tb.Columns.Add("serverIP", typeof(string));
            tb.Columns.Add("serverPort", typeof(UInt16));
            tb.Columns.Add("sysLogin", typeof(string));
            tb.Columns.Add("sysPassword", typeof(string));
            tb.Columns.Add("sysCertThumbprint", typeof(string));
            tb.Columns.Add("allowRemoteConnections", typeof(bool));
            tb.Columns.Add("certThumbprint", typeof(string));
            tb.Columns.Add("onlySSL", typeof(bool));
            foreach (var instance in instanceList)
            {
                if (instance.IsInstance)
                {
                    DataRow dr = tb.NewRow();
                    dr["name"] = instance.Name;
                    dr["isInstance"] = instance.IsInstance;
                    dr["aliasName"] = instance.AliasName;
                    dr["isRunning"] = instance.IsRunning;
                    dr["autoStart"] = instance.AutoStart;
                    dr["serverIP"] = instance.ServerIP;
                    dr["serverPort"] = instance.ServerPort;
                    dr["sysLogin"] = instance.SysLogin;
                    dr["sysPassword"] = instance.SysPassword;
                    dr["sysCertThumbprint"] = instance.SysCertThumbprint;
                    dr["allowRemoteConnections"] = instance.AllowRemoteConnections;
                    dr["certThumbprint"] = instance.CertThumbprint;
                    dr["onlySSL"] = instance.OnlySSL;

                    tb.Rows.Add(dr);
                }
            }

            return TzCommandError.OK;
        }

        /// <summary>
        /// An empty path is rejected with Admin_DirectoryNameEmpty. The file manager's root is
        /// changed first, and the path is saved to the current instance settings only if that call
        /// does not throw.
        /// </summary>
        internal TzCommandError bllSetArchivePath()
        {
            var instance = TzServer.Settings.Current;
            var archivePath = (string)ds_in.Tables["Settings"].Rows[0]["archivePath"];

            if (string.IsNullOrEmpty(archivePath))
                return TzCommandError.Admin_DirectoryNameEmpty;

            try
            {
                OnTransactionFileManager.ChangeRootPath(archivePath);
            }
            catch (Exception ex)
            {
                return AddErrorMessage(ex.Message);
            }

            instance.ArchivePath = archivePath;
            TzServer.Settings.SaveInstance(instance);

            return TzCommandError.OK;
        }
        #endregion
        #endregion

        /// <summary>
        /// Probes a SQL Server through its master database: it logs the version, reads the machine
        /// name and default backup folder, lists all databases into the caches, and in the finally
        /// block stamps the result and message on each matching database in the instance settings.
        /// The server object is added to serverCache before any check, so it is cached even when
        /// the connection fails.
        /// </summary>
        internal TzCommandError CheckSqlInstance(
            TzSQLHelper sqlHelper,
            ObbenixSQLServer server,
            DataSet ds,
            out string message)
        {
            TzCommandError result = TzCommandError.OK;
            message = string.Empty;
            sqlHelper.serverCache.Add(server);

            var connectionMark = server.Name;
            List<ObbenixDB> connectionsCheck = new List<ObbenixDB>();
            try
            {
                // connectionMark is the server name; it tags the start and end log lines of this
                // check.
                TzServer.LogMessage($"TzNetClient.CheckSqlInstance", $@"[ {connectionMark} ] : ...");
                TzDBManager dbManager = null;

                ObbenixInstance settings = TzServer.Settings.Current;

                ObbenixDB dataBase = new ObbenixDB
                {
                    Instance = server.Name,
                    Login = server.Login,
                    Password = server.Password,
                    SSPI = server.SSPI,
                    Database = @"master"
                };

                // The connection uses the server's own login or SSPI setting and always targets
                // master, which is present on every SQL Server.
                result = sqlHelper.InitSQL(dataBase, null, true, false, false, false, false, null, false, false, TzServer.Settings.ServerName + @" Master", false, null);
                if (result != TzCommandError.OK)
                {
                    message = TzLocalization.CreateText(260028, "Cannot create connection to SQL Server. {x}{0}", sqlHelper.SqlMessage);
                    return result;
                }

                try
                {
                    dbManager = sqlHelper.DBM;

                    var sqlQuery = @"SELECT @@version";

                    DataTable dt = null;

                    // Reset is called before each query so every query runs on a fresh state of
                    // the shared DB manager.
                    dbManager.Reset();
                    result = dbManager.dbExecToDataTable(sqlQuery, out dt);
                    if (result != TzCommandError.OK)
                    {
                        message = TzErrorProvider.ErrorMessage(result);
                        return result;
                    }

                    // Line breaks in the version text become spaces so the log entry stays on one
                    // line. Example: "A\r\nB" becomes "A B".
                    var edition = Regex.Replace((string)dt.Rows[0][0], @"\r\n?|\n", @" ");

                    TzServer.LogMessage($"TzNetClient.CheckSqlInstance", $@"{edition}");

                    // xp_instance_regread reads the BackupDirectory registry value into @path;
                    // 'no_output' keeps the procedure from returning its own result set, so the
                    // only rows read come from the final SELECT.
                    sqlQuery = @"DECLARE @path NVARCHAR(4000) 
EXEC master.dbo.xp_instance_regread N'HKEY_LOCAL_MACHINE',  N'Software\Microsoft\MSSQLServer\MSSQLServer',N'BackupDirectory', @path OUTPUT, 'no_output'
SELECT SERVERPROPERTY('MachineName') AS MachineName, @path AS BackupPath";

                    dt = null;

                    dbManager.Reset();
                    result = dbManager.dbExecToDataTable(sqlQuery, out dt);
                    if (result != TzCommandError.OK)
                    {
                        message = TzErrorProvider.ErrorMessage(result);
                        return result;
                    }

                    if (dt.Rows.Count > 0)
                    {
                        server.ComputerName = dt.Rows[0][0].ToString();
                        server.BackupDirectory = dt.Rows[0][1].ToString();
                        // The server is treated as local when its reported machine name matches
                        // this computer's name, ignoring case.
                        server.IsLocal = TzIxtaVikHelper.EqualNoCase(server.ComputerName, Environment.MachineName);
                        // A BackupPath that is already set is kept; the server's default backup
                        // folder fills it only when it is empty.
                        if (string.IsNullOrEmpty(server.BackupPath))
                        {
                            server.BackupPath = server.BackupDirectory;
                        }
                    }

                    // Получаем заполненный набор баз в выбранном SQL
                    dbManager.Reset();
                    // A failure here returns without a message; the finally block then fills the
                    // message from the error code.
                    result = dbManager.dbExecToDataSet(@"SELECT name FROM master.dbo.sysdatabases", out ds);
                    if (result != TzCommandError.OK)
                    {
                        return result;
                    }

                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        var databaseName = (string)dr["name"];
                        // Each database entry copies the master connection settings, then switches
                        // to its own database name and takes the server's IsLocal flag.
                        ObbenixDB newDB = new ObbenixDB(dataBase, false, false);
                        newDB.IsLocal = server.IsLocal;
                        newDB.Database = databaseName;

                        // dbCache is checked by ID so repeat checks of the same server do not add
                        // duplicates.
                        if (!sqlHelper.dbCache.Contains(newDB.ID))
                            sqlHelper.dbCache.Add(newDB);

                        // Every listed database is queued for the status update below, whether or
                        // not it was already cached.
                        connectionsCheck.Add(newDB);
                    }
                }
                catch (ThreadAbortException)
                {
                    result = TzCommandError.PluginTerminated;
                    throw;
                }
                catch (Exception ex)
                {
                    // The message is set here, then the exception is rethrown to the outer
                    // handler, which replaces it with the localized internal-exception text. The
                    // DB_Exception code set here is kept, because the outer handler only overrides
                    // an OK result.
                    message = ex.Message;
                    if (result == TzCommandError.OK)
                        result = TzCommandError.DB_Exception;
                    throw;
                }
            }
            catch (ThreadAbortException)
            {
                result = TzCommandError.PluginTerminated;
                throw;
            }
            catch (Exception ex)
            {
                if (result == TzCommandError.OK)
                    result = TzCommandError.Exception;

                message = TzLocalization.CreateText(260025, "Internal Exception: {x}{0}", ex.Message);
            }
            finally
            {
                // Any failure that left no message gets the standard text for its error code, so
                // the log line and database status always carry a reason.
                if (string.IsNullOrEmpty(message) && result != TzCommandError.OK)
                {
                    message = TzErrorProvider.ErrorMessage(result);
                }

                var msg = result == TzCommandError.OK ? @"OK" : message;

                // Only databases known to the instance settings and not already inactive are
                // updated. A failure marks them inactive, so later runs of this loop leave them
                // unchanged. If the check failed before the database list was read, the list is
                // empty and no database is marked.
                foreach (var dataBase in connectionsCheck)
                {
                    ObbenixDB db = InstanceSettings.DBSettings.GetDB(dataBase.ID);
                    if (db != null && !db.IsInactive)
                    {
                        db.Error = result;
                        db.Message = msg;
                        db.IsInactive = result != TzCommandError.OK;
                    }
                }
                TzServer.LogMessage($"TzNetClient.CheckSqlInstance", $@"[ {connectionMark} ] : {msg}");
            }
            return result;
        }
    }
}
