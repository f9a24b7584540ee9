/*
 * Handles the client-facing side of a server connection. Outgoing messages (plain text, rights
 * string, login status, templates, a password challenge and an import confirmation) are each built
 * as a Snd query whose DataSet holds one small table, then sent with SendQuery. Result tables are
 * collected in ds_out. Access checks run against SAR and record their outcome on cmdInfo.
 * SetClient and VerifyClientPass switch the current client and its database; the password
 * challenge shares verifyEvent, verifyCmd and verifyClientPassKey with ConfirmImport. The rest
 * maps SQL errors, routes IQueryManager calls through Query and TzQueryItem waits, exposes the
 * first configured database's settings and passes instance management on to ObbenixInstanceHelper.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using System.Collections.Generic;
using IxtaVik;
using System.Windows.Forms;

namespace JalraRex
{
    
    public sealed partial class TzNetClient : INetClient, IDisposable, IQueryManager, IDBInfo, IObbenixInstanceManager, IDBInterface, IDBInfoProvider, IErrorManager
    {
        #region INetClient Members

        /// <summary>
        /// Sends a LoginMessage query with one "Message" table of a single "msg" row; err travels
        /// as the query Result, so the same call carries plain notices and kick or ban codes. Only
        /// IsConnected is checked, not the login state, so DropUser can still send after clearing
        /// IsLogined. Returns false without sending when disconnected, otherwise whatever SendQuery
        /// returns.
        /// </summary>
        public bool SendMessage(string message, TzCommandError err = TzCommandError.OK)
        {
            if (!IsConnected)
            {
                return false;
            }

            using (TzQuery queryMessage = CreateQuery())
            {
                queryMessage.Cmd = TzCommand.LoginMessage;
                queryMessage.QueryType = TzQueryType.Snd;
                queryMessage.Result = err;
                DataTable tableMessage = queryMessage.DS.Tables.Add("Message");
                tableMessage.Columns.Add("msg", typeof(string));
                DataRow dataRowMessage = tableMessage.NewRow();
                dataRowMessage["msg"] = message;
                tableMessage.Rows.Add(dataRowMessage);
                return SendQuery(queryMessage);
            }
        }


        /// <summary>
        /// Pushes the current rights, serialized by SAR.SarToString, as one "SAR" row. Unlike
        /// SendMessage it requires both a completed login and a live connection, and returns false
        /// if either is missing.
        /// </summary>
        public bool SendSar()
        {
            if (!isLogined)
            {
                return false;
            }

            if (!IsConnected)
            {
                return false;
            }

            using (TzQuery queryMessage = CreateQuery())
            {
                queryMessage.Cmd = TzCommand.Sar;
                queryMessage.QueryType = TzQueryType.Snd;
                queryMessage.Result = TzCommandError.OK;
                DataTable tableMessage = queryMessage.DS.Tables.Add("SAR");
                tableMessage.Columns.Add("SAR", typeof(string));
                DataRow dataRowMessage = tableMessage.NewRow();
                dataRowMessage["SAR"] = SAR.SarToString();
                tableMessage.Rows.Add(dataRowMessage);
                return SendQuery(queryMessage);
            }
        }
        
        
        /// <summary>
        /// Reports this connection's PID in a single "Status" row. No connection or login check is
        /// made here, so the outcome rests entirely on SendQuery.
        /// </summary>
        public bool SendLoginStatus()
        {
            using (TzQuery queryMessage = CreateQuery(TzCommand.LoginStatus))
            {
                DataTable tableMessage = queryMessage.DS.Tables.Add("Status");
                tableMessage.Columns.Add("pid", typeof(Guid));
                DataRow dataRowMessage = tableMessage.NewRow();
                dataRowMessage["pid"] = PID;
                tableMessage.Rows.Add(dataRowMessage);
                queryMessage.QueryType = TzQueryType.Snd;
                queryMessage.Result = TzCommandError.OK;
                return SendQuery(queryMessage);
            }
        }


        /// <summary>
        /// Sends an empty UpdateGlobalClients query. The Result marks whether the triggering client
        /// is this same object (reference comparison through object casts): OK for itself and
        /// PasswordChanged for any other client. The SendQuery result is discarded.
        /// </summary>
        public void SendGlobalClients(INetClient TZ_CI)
        {
            using (TzQuery queryMessage = CreateQuery())
            {
                queryMessage.Cmd = TzCommand.UpdateGlobalClients;
                queryMessage.QueryType = TzQueryType.Snd;
                queryMessage.Result = ((object)TZ_CI == (object)this) ? TzCommandError.OK : TzCommandError.PasswordChanged;
                SendQuery(queryMessage);
            }
        }

        /// Is Connection to local or remote Sql Server?
        public bool IsRemoteSQLServer()
        {
            // The initial local name is always overwritten by the query result below.
            string machineName = Environment.MachineName;
            // Runs on the current connection and inside the current transaction, so it fails if
            // SQLConnection is null because sqlHelper is missing.
            using (SqlCommand sqlCmdTemp = new SqlCommand("SELECT SERVERPROPERTY('MachineName') AS MachineName", SQLConnection, SQLTransaction))
            {
                machineName = sqlCmdTemp.ExecuteScalar().ToString();
            }
            // Plain ordinal comparison of the server-reported machine name with the local one; any
            // difference, including letter case, counts as remote.
            return machineName != Environment.MachineName;
        }
        #endregion INetClient Members

        #region Out Data



        /// <summary>
        /// Merges a DataTable into ds, which defaults to ds_out. A null dt does nothing. A new name
        /// adds the caller's table object itself. When the name already exists, checkExist true
        /// throws; false copies every row into the existing table with ImportRow, which keeps the
        /// destination's columns and each row's state.
        /// </summary>
        public void AddOutTable(DataTable dt, DataSet ds = null, bool checkExist = true)
        {
            if (ds == null)
            {
                ds = ds_out;
            }
            if (dt != null)
            {
                if (ds.Tables.Contains(dt.TableName))
                {
                    if (checkExist)
                    {
                        throw new Exception("Datatable allready exists");
                    }
                    else
                    {
                        DataTable dtDestination = ds.Tables[dt.TableName];
                        // add all rows of source to destination
                        foreach (DataRow r in dt.Rows)
                        {
                            dtDestination.ImportRow(r);
                        }
                    }
                }
                else
                {
                    ds.Tables.Add(dt);
                }
            }
        }

        /// <summary>
        /// Same merge rules as the DataTable overload, for a TzDataTable converted with Export().
        /// Export() is called separately in the merge branch and in the add branch, so it runs once
        /// per call.
        /// </summary>
        public void AddOutTable(TzDataTable dt, DataSet ds = null, bool checkExist = true)
        {
            if (ds == null)
            {
                ds = ds_out;
            }
            if (dt != null)
            {
                if (ds.Tables.Contains(dt.TableName))
                {
                    if (checkExist)
                    {
                        throw new Exception("Datatable allready exists");
                    }
                    else
                    {
                        DataTable dtDestination = ds.Tables[dt.TableName];
                        // add all rows of source to destination
                        foreach (DataRow r in dt.Export().Rows)
                        {
                            dtDestination.ImportRow(r);
                        }
                    }
                }
                else
                {
                    ds.Tables.Add(dt.Export());
                }
            }
        }

        /// <summary>
        /// Unlike the overloads above, this one replaces rather than merges or throws: an existing
        /// ds_out table with the same name is removed first, then the exported table is added.
        /// </summary>
        public void AddOutTable(TzDataTable dt)
        {
            if (dt != null)
            {
                if (ds_out.Tables.Contains(dt.TableName))
                {
                    ds_out.Tables.Remove(dt.TableName);
                }
                ds_out.Tables.Add(dt.Export());
            }
        }

        public void AddOutTable(DataTable dt, string tableName)
        {
            if (dt != null)
            {
                // This renames the caller's table (a null name keeps its own). Adding it throws if
                // ds_out already has a table with that name.
                dt.TableName = tableName ?? dt.TableName;
                ds_out.Tables.Add(dt);
            }
        }
        /// <summary>
        /// Exports the TzDataTable, renames the export when tableName is not null, and adds it to
        /// ds_out. As with the DataTable overload, a duplicate name makes Tables.Add throw.
        /// </summary>
        public void AddOutTable(TzDataTable dt, string tableName)
        {
            if (dt != null)
            {
                DataTable dt2 = dt.Export();
                dt2.TableName = tableName ?? dt2.TableName;
                ds_out.Tables.Add(dt2);
            }
        }


        /// <summary>
        /// Sets every tracked ID to -1, the same value SetClient uses for "no client" when given an
        /// empty GUID.
        /// </summary>
        public void ResetIDs()
        {
            clientID = -1;
            fiscalYearID = -1;
            vatPeriodID = -1;
            repLanguageID = -1;
            previousFiscalYearID = -1;
            prePreviousFiscalYearID = -1;
            nextFiscalYearID = -1;
        }

        /// <summary>
        /// Only enqueues the method and its state; nothing here runs it. The lock on
        /// queueMethodsSync serializes concurrent enqueues on the shared queue.
        /// </summary>
        public void QueueMethod(Action<TzCommandError, object> method, object state)
        {
            lock (queueMethodsSync)
            {
                queueMethods.Enqueue(new QueueMethodItem(method, state));
            }
        }

        /// <summary>
        /// Maps the enum to its table name and looks it up in ds_in; the DataTableCollection name
        /// indexer returns null when ds_in has no such table.
        /// </summary>
        public DataTable GetDataTableIn(TzTable tableEnum)
        {
            return ds_in.Tables[TzTableProvider.Instance.GetTableName(tableEnum)];
        }
        #endregion Out Data

        #region Access
        /// <summary>
        /// The parameterless and single-argument overloads fill any missing area or method from the
        /// TzCommandAttribute of the command in cmdInfo.cmd. A command without that attribute is
        /// granted access straight away, and cmdInfo.accessInfo is then left untouched.
        /// </summary>
        public bool Access()
        {
            TzCommandAttribute cmdAttr = TzAttributProvider.GetCommandAttribute(cmdInfo.cmd);
            return cmdAttr == null || Access(cmdAttr.AccessArea, cmdAttr.AccessMethod);
        }

        public bool Access(TzAccessArea area)
        {
            TzCommandAttribute cmdAttr = TzAttributProvider.GetCommandAttribute(cmdInfo.cmd);
            return cmdAttr == null || Access(area, cmdAttr.AccessMethod);
        }

        public bool Access(TzAccessMethod method)
        {
            TzCommandAttribute cmdAttr = TzAttributProvider.GetCommandAttribute(cmdInfo.cmd);
            return cmdAttr == null || Access(cmdAttr.AccessArea, method);
        }

        /// <summary>
        /// The full check records the area, method, group area and SAR kind on cmdInfo.accessInfo
        /// before asking SAR. It then stores the verdict in cmdInfo.accessed, so the last check
        /// made for the current command stays visible to later code.
        /// </summary>
        public bool Access(TzAccessArea area, TzAccessMethod method)
        {
            cmdInfo.accessInfo.groupArea = SAR[area].GroupAccessArea;
            cmdInfo.accessInfo.sarKind = SAR[area].kind;
            cmdInfo.accessInfo.area = area;
            cmdInfo.accessInfo.method = method;
            cmdInfo.accessed = SAR.Access(area, method);
            return cmdInfo.accessed;
        }

        /// <summary>
        /// Checks the report-type entry of SAR directly and, unlike the area overloads, records
        /// nothing on cmdInfo.
        /// </summary>
        public bool Access(TzReportType reportType, TzAccessMethod method)
        {
            return SAR[reportType].Access(method);
        }
        #endregion Access

        #region Client methods

        /// <summary>
        /// Writes lastTimeStamp into the DateTimeValue column of the Client row whose ID equals
        /// ClientID; UpdFlt limits the update to that one column.
        /// </summary>
        public TzCommandError UpdateLastTimeStamp()
        {
            TzDBManager dbManagerServer = new TzDBManager(this, false);
            dbManagerServer.Table = TzTable.Client;
            dbManagerServer.UpdFlt = dbManagerServer.UpdFlt.Empty | TzClientFilter.DateTimeValue;
            dbManagerServer.Criteria.Add(TzClientFilter.ID, TzSQLOperator.Equal, ClientID);
            dbManagerServer.DataRow[TzClientFilter.DateTimeValue].Value = lastTimeStamp;
            return dbManagerServer.dbUpdate();
        }

        /// <summary>
        /// GetTemplates fills the query's DataSet, and its error goes back to the caller without
        /// anything being sent. On OK the query is sent, but the SendQuery result is ignored and
        /// the method returns the Result, which is still OK.
        /// </summary>
        public TzCommandError SendTemplates()
        {
            using (TzQuery queryMessage = CreateQuery())
            {
                queryMessage.Cmd = TzCommand.GetTemplates;
                queryMessage.QueryType = TzQueryType.Snd;
                queryMessage.Result = GetTemplates(queryMessage.DS);
                if (queryMessage.Result != TzCommandError.OK)
                {
                    return queryMessage.Result;
                }
                SendQuery(queryMessage);
                return queryMessage.Result;
            }
        }


        /// <summary>
        /// Appends a row to ds_out's "ErrorMessage" table, creating it on first use. The
        /// "description" column is created only when the call that creates the table passes a
        /// description, so later descriptions need that column to exist. Always returns
        /// ExceptionNoMessage, whatever the input.
        /// </summary>
        public TzCommandError AddErrorMessage(string msg, string description = null)
        {
            DataTable dtResult = ds_out.Tables["ErrorMessage"];
            if (dtResult == null)
            {
                dtResult = ds_out.Tables.Add("ErrorMessage");
                dtResult.Columns.Add("message", typeof(string));
                if (description != null)
                {
                    dtResult.Columns.Add("description", typeof(string));
                }
            }
            DataRow drNewResult = dtResult.NewRow();
            drNewResult["message"] = msg;
            if (description != null)
            {
                drNewResult["description"] = description;
            }
            dtResult.Rows.Add(drNewResult);
            return TzCommandError.ExceptionNoMessage;
        }

        /// <summary>
        /// Builds clientRow for the current clientGUID. An empty GUID or a cache miss gives a fresh
        /// empty row. Otherwise the cached row takes the user's read-only, write-only, admin,
        /// hidden, declarationer and locked flags from the user-client entry for login. Without a
        /// login or a matching entry, each flag is false.
        /// </summary>
        public void InitClientData()
        {
            if (clientGUID == Guid.Empty)
            {
                clientRow = new TzClientDataRow();
            }
            else
            {
                clientRow = sqlHelper.ClientCache[clientGUID];
                if (clientRow == null)
                {
                    clientRow = new TzClientDataRow();
                }
                else
                {
                    TzDataRow userClientRow = string.IsNullOrEmpty(login) ? null : sqlHelper.FindUserClient(login, clientGUID);
                    clientRow[TzClientFrnFilter.IsReadOnlyUser].Value = (userClientRow == null) ? false : userClientRow[TzUserClientFilter.isReadOnly].Value;
                    clientRow[TzClientFrnFilter.IsWriteOnlyUser].Value = (userClientRow == null) ? false : userClientRow[TzUserClientFilter.isWriteOnly].Value;
                    clientRow[TzClientFrnFilter.IsAdmin].Value = (userClientRow == null) ? false : userClientRow[TzUserClientFilter.adminLevel].Value;
                    clientRow[TzClientFrnFilter.isHidden].Value = ((userClientRow == null) ? false : userClientRow[TzUserClientFilter.isHidden].Value);
                    clientRow[TzClientFrnFilter.isDeclarationer].Value = (userClientRow == null) ? false : userClientRow[TzUserClientFilter.isDeclarationer].Value;
                    clientRow[TzClientFrnFilter.IsLockedUser].Value = (userClientRow == null) ? false : userClientRow[TzUserClientFilter.isLocked].Value;
                    // isCountrySet is true when a country is stored or the user holds any of the
                    // three rights flags; for example countryID 0 with IsAdmin true still yields
                    // true.
                    clientRow[TzClientFrnFilter.isCountrySet].Value = (clientRow[TzClientFilter.countryID].IntValue != 0 || clientRow[TzClientFrnFilter.IsReadOnlyUser].BooleanValue || clientRow[TzClientFrnFilter.IsWriteOnlyUser].BooleanValue || clientRow[TzClientFrnFilter.IsAdmin].BooleanValue);
                }
            }
        }

        /// <summary>
        /// Switches the current client, by GUID or by name when the GUID is empty. Steps run in
        /// order: the password check first, then the database switch, and only then are clientID
        /// and clientGUID assigned, so any failure leaves the current client unchanged. An empty
        /// GUID with no name skips every check and sets clientID to -1 and clientGUID to empty.
        /// </summary>
        public TzCommandError SetClient(Guid clientGUID_New, string clientName = null, bool askPassword = true, bool force = false)
        {
            int clientID_New = -1;
            // The previous client is saved only on the first switch, so clientID_Save and
            // clientGUID_Save keep the values from before the first change, however many switches
            // follow.
            if (!isClientIDChanged)
            {
                clientID_Save = clientID;
                clientGUID_Save = clientGUID;
            }
            TzDataRow clientRowNew = null;
            if (clientGUID_New == Guid.Empty && !string.IsNullOrEmpty(clientName))
            {
                // Name lookup goes through the cached client list, comparing each trimmed name
                // with TzIxtaVikHelper.EqualNoCase; the first match supplies the GUID used below.
                clientRowNew = sqlHelper.ClientCache.Clients.Find(x => { return TzIxtaVikHelper.EqualNoCase(x[TzClientFilter.Name].StringTrimValue, clientName); });
                if (clientRowNew == null)
                {
                    return TzCommandError.ClientNotFound;
                }
                clientGUID_New = clientRowNew[TzClientFilter.GUID].GuidValue;
            }
            if (clientGUID_New != Guid.Empty)
            {
                // A GUID that came from the name lookup is looked up in the cache again here,
                // which also yields the client's row ID.
                clientRowNew = sqlHelper.ClientCache[clientGUID_New];
                if (clientRowNew == null)
                {
                    return TzCommandError.ClientNotFound;
                }
                clientID_New = clientRowNew.ID;
            }
            if (clientGUID_New != Guid.Empty && askPassword)
            {
                // A result other than OK, including VerifyClientPassNotVerified after a challenge
                // was sent, ends the switch here.
                TzCommandError tzErr = VerifyClientPass(clientGUID_New);
                if (tzErr != TzCommandError.OK)
                {
                    return tzErr;
                }
            }
            
            //2021-07-21:RemoteDB--->>
            if (clientRowNew != null)
            {
                // Each client row names its database by DBID; when it differs from the one
                // sqlHelper is on, InitSQL reconnects to it before the client is changed. An
                // InitSQL failure is stored in the err field and returned.
                string dbid_New = clientRowNew[TzClientFrnFilter.DBID].StringTrimValue;
                if (dbid_New != sqlHelper.DBID)
                {
                    //switch database
                    err = sqlHelper.InitSQL(null, dbid_New, useSSPI: true, logMessages: true, isSystemSql: false, addAppName: false, writeLog: true, txt: null, forceFromGlobal: true);
                    if (err != TzCommandError.OK)
                    {
                        return err;
                    }
                }
            }
            //2021-07-21:<<---RemoteDB

            isClientIDChanged = true;
            clientID = clientID_New;
            clientGUID = clientGUID_New;

            // Every failing path has returned above, so the switch succeeded.
            return TzCommandError.OK;
        }

        /// <summary>
        /// Connects sqlHelper to the client's database, then reads ID, GUID, passkey, name and lock
        /// flag for clientGuid. Zero or several rows yield ClientNotFound. A client without a
        /// passkey passes; with a passkey it passes only when verifyClientPassKey already matches
        /// the stored key, otherwise a challenge is sent.
        /// </summary>
        public TzCommandError VerifyClientPass(Guid clientGuid)
        {
            ObbenixDB db = sqlHelper.FindDB(clientGuid);

            //2021-07-21:RemoteDB--->>
            TzCommandError tzErr = sqlHelper.InitSQL(db, null, useSSPI: true, logMessages: true, isSystemSql: false, addAppName: false, writeLog: true, txt: null, forceFromGlobal: true);
            if(tzErr!=TzCommandError.OK) 
            { 
                return tzErr;
            }
            //2021-07-21:<<---RemoteDB

            TzDBManager dbManagerVerify = sqlHelper.DBM;
            dbManagerVerify.Table = TzTable.Client;
            dbManagerVerify.SelFlt = dbManagerVerify.SelFlt.Empty
                | TzClientFilter.ID
                | TzClientFilter.GUID
                | TzClientFilter.PassKey
                | TzClientFilter.Name
                | TzClientFilter.Locked
                ;
            dbManagerVerify.Criteria.Add(TzClientFilter.GUID, TzSQLOperator.Equal, clientGuid);
            TzDataTable dtVerify = null;
            // A failed select returns its error, so tzErr is OK from here on; the no-passkey
            // branch at the end therefore returns OK.
            tzErr = dbManagerVerify.dbSelect(out dtVerify);
            if (tzErr != TzCommandError.OK)
            {
                return tzErr;
            }
            if (dtVerify.Rows.Count != 1)
            {
                return TzCommandError.ClientNotFound;
            }
            string clientName = dtVerify.Rows[0][TzClientFilter.Name].StringTrimValue;
            string passkey = dtVerify.Rows[0][TzClientFilter.PassKey].StringTrimValue;
            bool locked = dtVerify.Rows[0][TzClientFilter.Locked].BooleanValue;
            if (!string.IsNullOrEmpty(passkey))
            {
                // A client with a passkey is only challenged when the calling application is a
                // Obbenix client application or the client is locked. Any other caller gets OK
                // without a password.
                if (!TzTypesSettings.IsPelvaTorApplication(AppID) && !locked)
                {
                    return TzCommandError.OK;
                }
                //request a new password 
                if (!string.IsNullOrEmpty(verifyClientPassKey) && passkey == verifyClientPassKey)
                {
                    return TzCommandError.OK;
                }
                TzServer.LogMessage("TzNetClient.VerifyClientPass", string.Format("Timeout: {0}sec", TzTypesSettings.VerifyTimeout));
                // This method does not wait: it sends the challenge and returns
                // VerifyClientPassNotVerified (or NotSent), so the caller must call again once a
                // key has arrived.
                using (TzQuery queryMessage = CreateQuery(TzCommand.VerifyClientPass))
                {
                    queryMessage.QueryType = TzQueryType.Snd;
                    DataTable tableVerifyPass = queryMessage.DS.Tables.Add("Data");
                    tableVerifyPass.Columns.Add("client", typeof(string));
                    tableVerifyPass.Columns.Add("error", typeof(bool));
                    tableVerifyPass.Columns.Add("timeout", typeof(int));
                    DataRow drNewVerifyPass = tableVerifyPass.NewRow();
                    drNewVerifyPass["client"] = clientName;
                    // Evaluated before verifyClientPassKey is cleared below, so "error" is true
                    // when a key was already received and did not match. On the first attempt the
                    // key is null and "error" is false.
                    drNewVerifyPass["error"] = (verifyClientPassKey != null);
                    drNewVerifyPass["timeout"] = TzTypesSettings.VerifyTimeout;
                    tableVerifyPass.Rows.Add(drNewVerifyPass);

                    // The event is reset and the stale key dropped before sending, so a reply to
                    // this challenge is not mixed up with an earlier one.
                    verifyEvent.Reset();
                    verifyClientPassKey = null;
                    verifyCmd = queryMessage.Cmd;
                    if (!SendQuery(queryMessage))
                    {
                        return TzCommandError.VerifyClientPassNotSent;
                    }
                    return TzCommandError.VerifyClientPassNotVerified;
                }
            }
            else
            {
                return tzErr;
            }
        }

        /// <summary>
        /// Asks the remote side to confirm an import and blocks until verifyEvent is signalled or
        /// ImportConfirmationTimeout seconds pass. Returns false when the query cannot be sent or
        /// the wait times out; otherwise returns the bool held in verifyObject. "End" is logged on
        /// every exit through the finally block.
        /// </summary>
        public bool ConfirmImport()
        {
            TzServer.LogMessage("TzNetClient.ConfirmImport", string.Format("Timeout: {0}sec", TzTypesSettings.ImportConfirmationTimeout));
            try
            {
                using (TzQuery queryMessage = CreateQuery(TzCommand.ConfirmImport))
                {
                    queryMessage.QueryType = TzQueryType.Snd;
                    DataTable tableConfirmImport = queryMessage.DS.Tables.Add("Data");
                    tableConfirmImport.Columns.Add("timeout", typeof(int));
                    DataRow drNewConfirmImport = tableConfirmImport.NewRow();
                    drNewConfirmImport["timeout"] = TzTypesSettings.ImportConfirmationTimeout;
                    tableConfirmImport.Rows.Add(drNewConfirmImport);

                    verifyEvent.Reset();
                    verifyCmd = queryMessage.Cmd;
                    if (!SendQuery(queryMessage))
                    {
                        return false;
                    }
                    bool ret = false;
                    //while waiting, a TimerEx fires at half the net timeout to keep the TcpServerClient connection alive
                    TimerEx sendQueueTimer = null;
                    // The cast applies before the division: NetTimeout 60 gives (int)60000.0 / 2 =
                    // 30000 ms. A NetTimeout of 0 gives 0, and no timer is created.
                    int sendQueueTimerDueTimeInt32Max = (int)TimeSpan.FromSeconds(TzTypesSettings.NetTimeout).TotalMilliseconds / 2;
                    if (sendQueueTimerDueTimeInt32Max > 0)
                    {
                        sendQueueTimer = new TimerEx(OnReceiveTimer, sendQueueTimerDueTimeInt32Max, sendQueueTimerDueTimeInt32Max, null, null, false);
                    }
                    // A using block over a null reference is allowed in C#, so the no-timer case
                    // needs no separate branch; when present, the timer is disposed once the wait
                    // ends.
                    using (sendQueueTimer)
                    {
                        if (verifyEvent.WaitOne(TimeSpan.FromSeconds(TzTypesSettings.ImportConfirmationTimeout), false))
                        {
                            ret = (bool)verifyObject;
                        }
                    }
                    return ret;
                }
            }
            finally
            {
                TzServer.LogMessage("TzNetClient.ConfirmImport", "End");
            }
        }

        /// <summary>
        /// For an external, live connection, clears the login, then sends a LoginMessage with
        /// LoginMessageBanned when force is set and LoginMessageKick otherwise. An empty message
        /// falls back to the localized text of that code. Close runs in every case, including
        /// internal or dead connections.
        /// </summary>
        public void DropUser(string message, bool force = false)
        {
            if (!isInternal && isAlive)
            {
                TzCommandError tzErr = force ? TzCommandError.LoginMessageBanned : TzCommandError.LoginMessageKick;
                if (string.IsNullOrEmpty(message))
                {
                    message = TzLocalization.GetEnumText(tzErr);
                }
                IsLogined = false;
                SendMessage(message, tzErr);
            }
            Close();
        }

        /// <summary>
        /// Copies the current client, fiscal-year, VAT-period and report-language IDs from another
        /// connection.
        /// </summary>
        public void CopyCurrentDataFrom(TzNetClient netClient)
        {
            clientID = netClient.clientID;
            fiscalYearID = netClient.fiscalYearID;
            previousFiscalYearID = netClient.previousFiscalYearID;
            prePreviousFiscalYearID = netClient.prePreviousFiscalYearID;
            repLanguageID = netClient.repLanguageID;
            vatPeriodID = netClient.vatPeriodID;
        }
        #endregion Client methods

        string IDBInfo.Login
        {
            get
            {
                return login;
            }
        }

        string IDBInfo.DBID
        {
            get
            {
                return sqlHelper.DBID;
            }
        }

        /// <summary>
        /// Returns null when no sqlHelper exists yet; IsRemoteSQLServer and similar callers pass
        /// this straight into SqlCommand.
        /// </summary>
        public SqlConnection SQLConnection
        {
            get
            {
                if (sqlHelper != null)
                    return sqlHelper.SQLConnection;
                else
                    return null;
            }
        }

        public SqlTransaction SQLTransaction
        {
            get
            {
                if (sqlHelper != null)
                    return sqlHelper.SQLTransaction;
                else
                    return null;
            }
        }

        /// <summary>
        /// The setter only moves the stamp forward, except that DateTime.MinValue always resets it.
        /// For example, with 10:00 stored, setting 09:00 is ignored, setting 11:00 is kept, and
        /// setting MinValue clears it.
        /// </summary>
        public DateTime LastTimeStamp
        {
            get
            {
                return lastTimeStamp;
            }
            set
            {
                if (value > lastTimeStamp || value == DateTime.MinValue)
                {
                    lastTimeStamp = value;
                }
            }
        }

        /// <summary>
        /// Called by database code after running sqlCmd. On success the command is remembered in
        /// this.sqlCmd; on an exception it is cleared and the error is logged together with the
        /// command text. isAborted takes priority over every other outcome. SqlException numbers
        /// 8115 and 9002 are mapped to SQLMaxSize and SQLMaxLogSize, but only when State is above
        /// 0. For example, 8115 with State 1 gives SQLMaxSize, while the same number with State 0
        /// gives SQLError.
        /// </summary>
        public TzCommandError CheckState(SqlCommand sqlCmd, SqlException ex)
        {
            if (ex == null)
            {
                this.sqlCmd = sqlCmd;

                if (isAborted)
                {
                    return TzCommandError.AbortedDueToClose;
                }
                else
                {
                    return TzCommandError.OK;
                }
            }
            else
            {
                this.sqlCmd = null;

                TzServer.LogMessage("DBManager", ex.Message);
                TzServer.LogSQLMessage("DBManager", string.Format("SQL Exception: {0}{1}{2}", ex.Message, Environment.NewLine, TzDBMLogger.CreateCMDLog(sqlCmd)));

                if (isAborted)
                {
                    return TzCommandError.AbortedDueToClose;
                }

                if (ex.State > 0)
                {
                    if (ex.Number == 8115)
                    {
                        return TzCommandError.SQLMaxSize;
                    }
                    if (ex.Number == 9002)
                    {
                        return TzCommandError.SQLMaxLogSize;
                    }
                }
                return TzCommandError.SQLError;

            }
        }

        IEnumerable<TzDataRow> IDBInfo.UserClients
        {
            get
            {
                return sqlHelper.UserClientCache.UserClients;
            }
        }

        IEnumerable<TzDataRow> IDBInfo.Users
        {
            get
            {
                // The Select is deferred, so the account list is read when the caller enumerates,
                // not when the property is read.
                return sqlHelper.UserAccounts.Select(u => u.Row);
            }
        }

        /// <summary>
        /// Same Close that DropUser ends with, so disposing a connection closes it without sending
        /// any message.
        /// </summary>
        public void Dispose()
        {
            Close();
        }

        public event QueryEventHandler QueryProcessed;

        public event QueryEventHandler SystemQueryProcessed;

        #region IQueryManager interface

        string IQueryManager.BackupPath
        {
            get
            {
                return dbBackupRestorePath;
            }
            set
            {
                dbBackupRestorePath = value;
            }
        }

        string IQueryManager.LoginName
        {
            get
            {
                return userName;
            }
        }

        string IQueryManager.ServerAddress
        {
            get
            {
                return TzServer.Settings.Current.serverAddress;
            }
        }

        string IQueryManager.ServerInstance
        {
            get
            {
                return TzServer.Settings.Current.Name;
            }
        }

        /// <summary>
        /// Starts a query and returns without waiting. When Query hands back a pending item, the
        /// context and callback are stored on it. AutoDisposingDS is switched off so the readQuery
        /// DataSet outlives this call for the callback.
        /// </summary>
        void IQueryManager.SendQueryAsync(ISynchronizeInvoke context, TzQuery readQuery, Action<TzQuery> callback, bool unregister, bool withDelay, bool withInvoke)
        {
            TzQuery sendQuery = null;
            TzQueryItem queryItem;
            if (Query(readQuery, out sendQuery, null, out queryItem))
            {
                if (queryItem != null)
                {
                    readQuery.AutoDisposingDS = false;
                    queryItem.context = context;
                    queryItem.callback = callback;
                }
            }
        }

        TzCommandError IQueryManager.Query(TzQuery sendQuery)
        {
            // Routes through TZ_CI rather than this object, waits with events, and returns only
            // the result code; the result query is disposed before returning.
            using (TzQuery resultItem = ((IQueryManager)TZ_CI).ProcessQuery(sendQuery, true, null))
            {
                return resultItem.Result;
            }
        }

        /// <summary>
        /// Waits for the pending item with events on and no handler, then unblocks it. When Query
        /// returns false or gives no item, the sendQuery that Query produced (possibly null) is
        /// returned as is.
        /// </summary>
        TzQuery IQueryManager.ProcessQuery(TzQuery readQuery)
        {
            TzQuery sendQuery = null;
            TzQueryItem queryItem;
            if (Query(readQuery, out sendQuery, null, out queryItem))
            {
                if (queryItem != null)
                {
                    sendQuery = queryItem.WaitResult(true, null);
                    queryItem.UnBlock();
                }
            }
            return sendQuery;
        }


        /// <summary>
        /// Same flow as the overload above, but the handler goes both to Query and to WaitResult,
        /// and withEvents is chosen by the caller.
        /// </summary>
        TzQuery IQueryManager.ProcessQuery(TzQuery readQuery, bool withEvents, NullEventHandler handler)
        {
            TzQuery sendQuery = null;
            TzQueryItem queryItem;
            if (Query(readQuery, out sendQuery, handler, out queryItem))
            {
                if (queryItem != null)
                {
                    sendQuery = queryItem.WaitResult(withEvents, handler);
                    queryItem.UnBlock();
                }
            }
            return sendQuery;
        }


        #endregion IQueryManager interface

        #region IObbenixInstanceManager interface
        public string Instance
        {
            get
            {
                return TzServer.Settings.Current.Name;
            }
        }

        /// <summary>
        /// This property and the four below read the first entry of DBSettings.Databases and fall
        /// back to the TzTypesSettings defaults when the list is empty. Their setters do nothing in
        /// that case, so a value set with no configured database is lost.
        /// </summary>
        public string SqlInstance
        {
            get
            {
                if (instanceSettings.DBSettings.Databases.Count > 0)
                {
                    return instanceSettings.DBSettings.Databases[0].Instance;
                }
                else
                {
                    return TzTypesSettings.SqlInstance;
                }
            }
            set
            {
                if (instanceSettings.DBSettings.Databases.Count > 0)
                {
                    instanceSettings.DBSettings.Databases[0].Instance = value;
                }
            }
        }

        public string DataBase
        {
            get
            {
                if (instanceSettings.DBSettings.Databases.Count > 0)
                {
                    return instanceSettings.DBSettings.Databases[0].Database;
                }
                else
                {
                    return TzTypesSettings.DBName;
                }
            }
            set
            {
                if (instanceSettings.DBSettings.Databases.Count > 0)
                {
                    instanceSettings.DBSettings.Databases[0].Database = value;
                }
            }
        }

        public string SqlLogin
        {
            get
            {
                if (instanceSettings.DBSettings.Databases.Count > 0)
                {
                    return instanceSettings.DBSettings.Databases[0].Login;
                }
                else
                {
                    return TzTypesSettings.saUser;
                }
            }
            set
            {
                if (instanceSettings.DBSettings.Databases.Count > 0)
                {
                    instanceSettings.DBSettings.Databases[0].Login = value;
                }
            }
        }

        public string SqlPassword
        {
            get
            {
                if (instanceSettings.DBSettings.Databases.Count > 0)
                {
                    return instanceSettings.DBSettings.Databases[0].Password;
                }
                else
                {
                    return TzTypesSettings.saPassword;
                }
            }
            set
            {
                if (instanceSettings.DBSettings.Databases.Count > 0)
                {
                    instanceSettings.DBSettings.Databases[0].Password = value;
                }
            }
        }

        public bool SqlSSPI
        {
            get
            {
                if (instanceSettings.DBSettings.Databases.Count > 0)
                {
                    return instanceSettings.DBSettings.Databases[0].SSPI;
                }
                else
                {
                    return TzTypesSettings.useSSPI;
                }
            }
            set
            {
                if (instanceSettings.DBSettings.Databases.Count > 0)
                {
                    instanceSettings.DBSettings.Databases[0].SSPI = value;
                }
            }
        }

        /// <summary>
        /// Fills instances with the SQL Server instance names. Callers are serialized on
        /// cacheInstances, and the cache is used only when useCache is set and it is non-empty;
        /// otherwise the server list is enumerated again and the cache replaced. Exceptions turn
        /// into ExceptionNoMessage with the exception text in msg.
        /// </summary>
        public TzCommandError GetSqlInstances(List<string> instances, bool useCache, out string msg)
        {
            instances.Clear();
            TzCommandError tzErr = TzCommandError.OK;
            msg = null;
            try
            {
                lock (cacheInstances)
                {
                    if (useCache && cacheInstances.Count > 0)
                    {
                        instances.AddRange(cacheInstances);
                    }
                    else
                    {
                        using (TzSQLManager sqlManager = new TzSQLManager())
                        {
                            instances.AddRange(sqlManager.ListAvailableSQLServers());
                        }

                        foreach (string s in instances)
                        {
                            // The object is built only for its constructor and then dropped.
                            new ObbenixSQLServer() { Name = s }; //cache
                        }

                        cacheInstances.Clear();
                        cacheInstances.AddRange(instances);
                    }
                }
            }
            catch (Exception ex)
            {
                tzErr = TzCommandError.ExceptionNoMessage;
                msg = ex.Message;
            }
            finally
            {
                // Guarantees msg is set whenever the result is not OK, using the localized text of
                // the error code when no exception text exists.
                if (tzErr != TzCommandError.OK && msg == null)
                {
                    msg = TzLocalization.GetEnumText(tzErr);
                }
            }
            return tzErr;
        }

        /// <summary>
        /// Connects to db's instance, lists its databases and reports the data path and whether the
        /// server is local. Connect and CheckIsRemoteSqlServer signal failure by returning a
        /// non-null message, which becomes ExceptionNoMessage. Because msg is already set, the
        /// finally block leaves it unchanged.
        /// </summary>
        public TzCommandError GetSqlDatabases(ObbenixDB db, List<string> databases, bool obbenixOnly, out string dbPath, out bool? isLocal, out string msg)
        {
            databases.Clear();
            dbPath = string.Empty;
            isLocal = null;
            TzCommandError tzErr = TzCommandError.OK;
            msg = null;
            try
            {
                using (TzSQLManager sqlManager = new TzSQLManager())
                {
                    msg = sqlManager.Connect(db.Instance, db.SSPI, db.Login, db.Password);
                    if (msg != null)
                    {
                        tzErr = TzCommandError.ExceptionNoMessage;
                        return tzErr;
                    }
                    databases.AddRange(sqlManager.ListInstalledDatabases(obbenixOnly));
                    if (sqlHelper != null && sqlHelper.dbCache != null)
                    {
                        // Syncs sqlHelper.dbCache with the listing, matching IDs
                        // case-insensitively. Every listed database is added and struck off the
                        // set of IDs cached for this instance, and whatever remains is removed.
                        // For example, with A and B cached and B and C listed, C is added, B stays
                        // and A is removed.
                        HashSet<string> itemsToRemove = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                        List<string> l1 = sqlHelper.dbCache.GetDatabasesByInstance(db.Instance).Select(x => x.ID).ToList();
                        itemsToRemove.UnionWith(l1);
                        foreach (string s in databases)
                        {
                            ObbenixDB __db = new ObbenixDB(db, false, false);
                            __db.Database = s;
                            sqlHelper.dbCache.Add(__db);
                            if (itemsToRemove.Contains(__db.ID))
                            {
                                itemsToRemove.Remove(__db.ID);
                            }
                        }
                        if (itemsToRemove.Count > 0)
                        {
                            foreach (string s in itemsToRemove)
                            {
                                sqlHelper.dbCache.Remove(s);
                            }
                        }
                    }
                    bool remote = true;
                    msg = sqlManager.CheckIsRemoteSqlServer(out remote);
                    if (msg != null)
                    {
                        tzErr = TzCommandError.ExceptionNoMessage;
                        return tzErr;
                    }
                    dbPath = sqlManager.dbPath;
                    // isLocal stays null on every failure path and is set only after the remote
                    // check succeeds.
                    isLocal = !remote;
                    sqlManager.Disconnect();
                }
            }
            catch (Exception ex)
            {
                tzErr = TzCommandError.ExceptionNoMessage;
                msg = ex.Message;
            }
            finally
            {
                if (tzErr != TzCommandError.OK && msg == null)
                {
                    msg = TzLocalization.GetEnumText(tzErr);
                }
            }
            return tzErr;
        }
        #endregion IObbenixInstanceManager interface

        #region IErrorManager interface
        public List<ObbenixInstance> GetInstances()
        {
            return ObbenixInstanceHelper.GetInstances();
        }

        public string CheckInstanceName(string instanceName, out string msg)
        {
            return ObbenixInstanceHelper.CheckInstanceName(instanceName, out msg);
        }

        public void NewInstance(ObbenixInstance instance, out string msg)
        {
            ObbenixInstanceHelper.NewInstance(instance, out msg);
        }

        /// <summary>
        /// Refuses an empty name and the running instance before passing the call on. The check
        /// against the current name is an exact, case-sensitive comparison.
        /// </summary>
        public bool RemoveInstance(string instanceName, bool removeDB, bool removeFiles, out string msg)
        {
            if (string.IsNullOrEmpty(instanceName))
            {
                msg = TzLocalization.CreateText(260091, "Cannot remove default Obbenix Instance");
                return false;
            }
            else if (instanceName == TzServer.Settings.Current.Name)
            {
                msg = TzLocalization.CreateText(260092, "Cannot remove current Obbenix Instance. Reconnect to default Obbenix Instance first");
                return false;
            }
            else
            {
                return ObbenixInstanceHelper.RemoveInstance(instanceName, removeDB, removeFiles, out msg);
            }
        }

        public bool StartInstance(string instanceName, out string msg)
        {
            return ObbenixInstanceHelper.StartInstance(instanceName, out msg);
        }

        public bool StopInstance(string instanceName, out string msg)
        {
            // The instance's own name is compared without regard to case. Stopping itself is
            // queued on a thread-pool thread and reported as success at once, with msg null.
            if (StringComparer.OrdinalIgnoreCase.Compare(instanceName, TzTypesSettings.ServerInstance) == 0)
            {
                msg = null;
                //NO proper way to stop a service from the service itself! Anyway give 1 sec time to InstanceManager to send answer back...
                ThreadPool.QueueUserWorkItem(x =>
                {
                    // A thread-pool thread may already carry a name, and a name can be set only
                    // once, so it is assigned only when empty.
                    if(string.IsNullOrEmpty(Thread.CurrentThread.Name)) 
                    { 
                        Thread.CurrentThread.Name = "StopInstanceQueueUserWorkItemThread";
                    }
                    try
                    {
                        server2.Stop();
                        Thread.Sleep(1000);
                        Application.Exit();
                    }
                    catch (Exception ex)
                    {
                        TzServer.LogException("TzNetClient.StopInstance.Thread", ex);
                    }
                });
                return true;
            }
            else
            {
                return ObbenixInstanceHelper.StopInstance(instanceName, out msg);
            }
        }

        public bool EditInstance(string name, ref string aliasName, bool autoStart, out string msg)
        {
            return ObbenixInstanceHelper.EditInstance(name, ref aliasName, autoStart, out msg);
        }

        #endregion IErrorManager interface
    }
}
