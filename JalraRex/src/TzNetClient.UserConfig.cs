/*
 * Implements the user-related request handlers of the network client: assigning users to clients,
 * deleting user accounts and user groups, saving compressed user and user-client settings,
 * creating per-user fiscal year rows, and storing or reading X.509 certificates. Handlers read
 * their request from ds_in and put results in ds_out through AddOutTable. Database work goes
 * through sqlHelper, whose DBM and caches act on the database most recently selected by InitSQL,
 * so that call must come before any per-database query. Every method reports a TzCommandError and
 * stops at the first step that does not return bllNoError.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Data.SqlServerCe;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.IO.Compression;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using IxtaVik;
using TelbeNix;
using ZenveRa;
using JalraRex.MasterDB;

#region NetClient implementation

namespace JalraRex
{
    public sealed partial class TzNetClient : IxtaVik.INetClient, IDisposable, IxtaVik.IQueryManager, IxtaVik.IDBInfo, IxtaVik.IObbenixInstanceManager, IxtaVik.IDBInterface, IxtaVik.IDBInfoProvider, IxtaVik.IErrorManager
    {
        #region BLL

        //Set Used Client for all User

        internal TzCommandError bllSetUsedClient(DataSet ds, List<INetClient> netClients = null)
        {
            // Each UserClient row in the request asks for one user to be attached to or detached
            // from one client; an empty table is a successful no-op.
            TzDataTable dtUserClients = new TzDataTable(TzTable.UserClient, ds);
            if (dtUserClients.Rows.Count == 0)
                return TzCommandError.bllNoError;

            // The comparer makes login keys case-insensitive. Only the first client GUID seen for
            // a login is kept, and it is later passed to SetDefaultClient.
            Dictionary<string, Guid> updatedLogins = new Dictionary<string, Guid>(StringComparer.OrdinalIgnoreCase);
            foreach (TzDataRow drUserClient in dtUserClients.Rows)
            {
                string strUserLogin = drUserClient[TzUserClientFrnFilter.userLogin].StringTrimValue;
                bool useParentClientGroupData = drUserClient[TzUserClientFrnFilter.useParentClientGroupData].BooleanValue;
                Guid nClientGUID = drUserClient[TzUserClientFrnFilter.clientGUID].GuidValue;
                // The client must already be in the client cache; one unknown GUID stops the whole
                // batch, and rows handled before it stay changed.
                TzDataRow drClient = sqlHelper.ClientCache[nClientGUID];
                if (drClient == null)
                {
                    TzServer.LogMessage(null, String.Format("Client GUID={0} not found", nClientGUID));
                    return TzCommandError.bllProblemWithUser;
                }
                if (updatedLogins.ContainsKey(strUserLogin) == false)
                    updatedLogins.Add(strUserLogin, nClientGUID);

                // The cached client row's ID is the client's key inside its own database, which is
                // why it is used as clientID in the deletes and inserts below.
                int nOldClientID = drClient.ID;
                string strDbName = drClient[TzClientFrnFilter.dbName].StringTrimValue;
                ObbenixDB databaseSettings = InstanceSettings.DBSettings[strDbName];


                // Switches sqlHelper to the client's database, so the lookups, deletes and inserts
                // that follow act on that database.
                err = sqlHelper.InitSQL(databaseSettings, null);
                if (err != TzCommandError.bllNoError)
                    return err;

                // The user is looked up first in the client's database. If it is missing there, a
                // row that keeps the parent group's data may create it, while any other row falls
                // back to the lookup that takes only the login.
                UserAccount ua = sqlHelper.FindUser(strUserLogin, strDbName, null);
                if (ua == null)
                {
                    if (useParentClientGroupData == false)
                        ua = sqlHelper.FindUser(strUserLogin);
                    else
                    {
                        err = sqlHelper.GetUserOrCreate(strUserLogin, strDbName, out ua);
                        if (err != TzCommandError.bllNoError)
                            return err;
                    }
                }
                if (ua == null)
                {
                    TzServer.LogMessage(null, String.Format("User login={0} not found", strUserLogin));
                    return TzCommandError.bllProblemWithUser;
                }                

                // Rows are sorted newest first by dateOfLastUse, but more than one matching row is
                // treated as an error, so in practice the list has zero or one entry.
                List<TzDataRow> userClients = new List<TzDataRow>
                    (sqlHelper.UserClientCache.FindUserClients(strUserLogin, nClientGUID, strDbName).OrderByDescending(x => x[TzUserClientFilter.dateOfLastUse].DateTimeValue));
                if (userClients.Count > 1)
                {
                    TzServer.LogMessage(null, String.Format("UserClient duplicated rows. Count={0}, User={1}, Client GUID={2}", userClients.Count, strUserLogin, nClientGUID));
                    return TzCommandError.bllUnknownError;
                }
                // With an existing link, a row that keeps the parent group's data needs no change.
                // Any other row removes the link and its fiscal year rows, so it acts as a detach.
                if(userClients.Count == 1)
                {
                    int nUserClientID = userClients[0].ID;

                    if (useParentClientGroupData == true)
                        continue;
                    // The UserClient row is deleted by its ID first. The same manager is then
                    // pointed at UserFiscalYear to remove that user's rows for the old client ID.
                    TzDBManager dbm1 = sqlHelper.DBM;
                    dbm1.Table = TzTable.UserClient;
                    dbm1.Criteria.Add(TzUserClientFilter.userClientID, TzSQLOperator.Equal, nUserClientID);
                    err = dbm1.dbDelete();
                    if (err != TzCommandError.bllNoError)
                        return err;

                    dbm1.Table = TzTable.UserFiscalYear;
                    dbm1.Criteria.Add(TzUserFiscalYearFrnFilter.userLogin, TzSQLOperator.Equal, strUserLogin);
                    dbm1.Criteria.Add(TzUserFiscalYearFrnFilter.clientID, TzSQLOperator.Equal, nOldClientID);
                    err = dbm1.dbDelete();
                    if (err != TzCommandError.bllNoError)
                        return err;
                    // The cache is refreshed with the removed row and the flag set to true,
                    // keeping UserClientCache in step with the delete.
                    sqlHelper.UserClientCache.Refresh(userClients[0], true);
                    // After a detach, CheckClientFeatures below receives Guid.Empty instead of the
                    // removed client's GUID.
                    nClientGUID = Guid.Empty;
                }
                else
                {
                    // With no existing link, only a row that keeps the parent group's data creates
                    // one; any other row has nothing to remove and is skipped.
                    if(useParentClientGroupData == false)
                        continue;

                    if (ua == null)
                        return TzCommandError.bllProblemWithUser;

                    int nFiscalYearID = -1;
                    int nVATPeriodID = -1;
                    int nIsDefault = -1;

                    // The default fiscal year is the earliest-starting year of this client whose
                    // end date is after today. If all years have ended, the latest-starting year
                    // is used. For example, with three years where only the last is still open,
                    // the last one is picked; with all three closed, the last is picked too.
                    var fiscalYears = sqlHelper.ClientCache.FiscalYears.Where(fy => fy[TzFiscalYearFrnFilter.clientGUID].GuidValue == nClientGUID);
                    var fiscalYearsDate = fiscalYears.OrderBy(fy => fy[TzFiscalYearFilter.startDate].DateValue);
                    var currentFiscalYearDate = fiscalYearsDate.Where(fy => fy[TzFiscalYearFilter.endDate].DateValue > DateTime.Today);
                    TzDataRow drDefaultFiscalYear = currentFiscalYearDate.FirstOrDefault();
                    if (drDefaultFiscalYear == null)
                        drDefaultFiscalYear = fiscalYearsDate.LastOrDefault();
                    if (drDefaultFiscalYear == null)
                    {
                        TzServer.LogMessage(null, String.Format("FiscalYear not found for Client GUID={0}", nClientGUID));
                        return TzCommandError.bllUnknownError;
                    }

                    nFiscalYearID = drDefaultFiscalYear.ID;
                    // Today is clamped into the chosen fiscal year. If the year starts in the
                    // future, calcDate becomes its start date; if it has already ended, calcDate
                    // becomes its end date.
                    DateTime calcDate = DateTime.Today;
                    DateTime ActiveFiscalYearStartDate = drDefaultFiscalYear[TzFiscalYearFilter.startDate].DateValue;
                    DateTime ActiveFiscalYearEndDate = drDefaultFiscalYear[TzFiscalYearFilter.endDate].DateValue;
                    if (DateTime.Today <= ActiveFiscalYearStartDate)
                        calcDate = ActiveFiscalYearStartDate;
                    else if (DateTime.Today >= ActiveFiscalYearEndDate)
                        calcDate = ActiveFiscalYearEndDate;

                    var vatPeriods = sqlHelper.ClientCache.VATPeriods.Where(vp => vp[TzVATPeriodFrnFilter.clientGUID].GuidValue == nClientGUID);
                    var vatPeriodsDate = vatPeriods.OrderBy(vp => vp[TzVATPeriodFilter.startDate].DateValue);
                    // The VAT period is the earliest-starting period of this client whose start
                    // and end dates both include calcDate. If none matches, nVATPeriodID stays -1
                    // and -1 is stored in the new link.
                    var currentVATPeriodDate = vatPeriodsDate.Where(vp => calcDate >= vp[TzVATPeriodFilter.startDate].DateValue && calcDate <= vp[TzVATPeriodFrnFilter.endDate].DateValue);
                    TzDataRow drVATPeriod = currentVATPeriodDate.FirstOrDefault();
                    if (drVATPeriod != null)
                        nVATPeriodID = drVATPeriod.ID;

                    // Every fiscal year of the client, not just the default one, gets
                    // UserFiscalYear rows through CreateUserFiscalYear_by_FiscalYear.
                    foreach (TzDataRow drFiscalYear in fiscalYearsDate)
                    {
                        int nIDLoc = -1;
                        err = CreateUserFiscalYear_by_FiscalYear(drFiscalYear.ID, out nIDLoc);
                        if (err != TzCommandError.bllNoError)
                            return err;
                    }

                    // The config row marked as default for the old client ID supplies
                    // defaultConfigID. A database without such a row is an error, and the link is
                    // not created.
                    TzDBManager dbm = sqlHelper.DBM;
                    dbm.Table = TzTable.Config;
                    dbm.SelFlt = dbm.SelFlt.Empty | TzIsDefaultFilter.isDefault;
                    dbm.Criteria.Add(TzIsDefaultFilter.clientID, TzSQLOperator.Equal, nOldClientID);
                    TzDataTable dt = null;
                    err = dbm.dbSelect(out dt);
                    if (err != TzCommandError.bllNoError)
                        return err;
                    if (dt.Rows.Count == 0)
                    {
                        TzServer.LogMessage(null, String.Format("IsDefault not exist in database '{0}'", strDbName));
                        return TzCommandError.bllUnknownError;
                    }
                    nIsDefault = dt.Rows[0][TzIsDefaultFilter.isDefault].IntValue;
                    dbm.Table = TzTable.UserClient;
                    // AutoSetDBID lets the manager fill in the new row's key. SqlDateTime.MinValue
                    // is the smallest datetime SQL Server accepts, so the new link sorts as least
                    // recently used.
                    dbm.AutoSetDBID = true;
                    dbm.DataRow[TzUserClientFilter.userID].Value = ua.userID;
                    dbm.DataRow[TzUserClientFilter.clientID].Value = nOldClientID;
                    dbm.DataRow[TzUserClientFilter.defaultFiscalYearID].Value = nFiscalYearID;
                    dbm.DataRow[TzUserClientFilter.defaultVATPeriodID].Value = nVATPeriodID;
                    dbm.DataRow[TzUserClientFilter.defaultConfigID].Value = nIsDefault;
                    dbm.DataRow[TzUserClientFilter.dateOfLastUse].Value = SqlDateTime.MinValue.Value;
                    dbm.SelFlt = dbm.SelFlt.All;
                    dbm.FrnFlt = dbm.FrnFlt.All;
                    TzDataTable dtUserClient = null;
                    err = dbm.dbInsert(out dtUserClient);
                    if (err != TzCommandError.bllNoError)
                        return err;

                    // The inserted row is added to UserClientCache with the flag set to false, the
                    // counterpart of the refresh after a delete.
                    sqlHelper.UserClientCache.Refresh(dtUserClient.Rows[0], false);   
                }

                // A feature check failure is only logged and then cleared, so it never fails the
                // request.
                err = CheckClientFeatures(ua.licenseName, sqlHelper, nClientGUID);
                if (err != TzCommandError.bllNoError)
                {
                    TzServer.LogMessage(null, "CheckClientFeatures err: " + err);
                    err = TzCommandError.bllNoError;
                }
            }

            // The second pass runs once per distinct login after all rows are applied. It sets the
            // default client and then refreshes every connected session of that user.
            foreach (string strUserLogin in updatedLogins.Keys)
            {
                Guid nClientGUID = updatedLogins[strUserLogin];
                err = SetDefaultClient(ref nClientGUID, strUserLogin);
                if (err != TzCommandError.bllNoError)
                {
                    TzServer.LogMessage(null, "SetDefaultClient err: " + err);
                    err = TzCommandError.bllNoError;
                }

                // When a collecting list is passed in, matching sessions are only gathered for the
                // caller to notify. Otherwise each session is sent the global client list at once.
                foreach (INetClient client in Server.FindAllClientsByUserID(strUserLogin))
                {
                    if (netClients != null)
                        netClients.Add(client);
                    else
                        client.SendGlobalClients(TZ_CI); // refresh
                }

            }
            return TzCommandError.bllNoError;
        }

        /// <summary>
        /// Deletes a user from every database it exists in and then from the master data, returning
        /// the deleted master row without its sensitive columns.
        /// </summary>
        internal TzCommandError bllDeleteUserAccount()
        {
            TzCommandError err;
            // The input must carry a UserAccount table with a string login column; only the first
            // row's login is used.
            if ((err = CheckOnInputValues(ds_in, "UserAccount", 1,
               "login", "System.String", -1)) != TzCommandError.bllNoError)
                return err;

            var userTable = ds_in.Tables["UserAccount"];
            string strLogin = (string)userTable.Rows[0]["login"];
            var refUser = sqlHelper.UserService.GetUser(strLogin);
            if (refUser == null)
                return TzCommandError.bllProblemWithUser;

            //check exists another active adm user
            if (refUser.IsAdmin && sqlHelper.UserAccounts.FindAll(x => !x.IsLogin(strLogin) && x.IsAdmin
              && !x.isInactive && x.useGroupLicense == false).Count == 0)
                return TzCommandError.bllDeleteUserLastError;

            // A user with a live session cannot be deleted.
            if (Server2.CheckIsLogined(strLogin))
                return TzCommandError.bllDeleteUserLockedError;

            // Each per-database account is removed first; the master record is deleted only after
            // all of them succeed.
            var uaList = sqlHelper.GetDBUsersByLogin(strLogin);
            foreach (var ua in uaList)
            {
                err = DeleteUserAccount(ua, false);
                if (err != TzCommandError.bllNoError)
                    return err;
            }
            refUser = sqlHelper.DeleteUser(strLogin, null, uaList, true);

            // XOR with a filter that includes these columns removes them, so password, group name,
            // config and certificate are not sent back.
            AddOutTable(
                refUser.Row.ExportToDataTable(
                    refUser.Row.TableInfo.FilterPrimary.All
                    ^ TzUserAccountFilter.password
                    ^ TzUserAccountFilter.userGroupName
                    ^ TzUserAccountFilter.config
                    ^ TzUserAccountFilter.certificate));

            return TzCommandError.bllNoError;
        }

        /// <summary>
        /// Deletes a user group from each database that holds it and then from the master data, but
        /// only for a non-system group with no members.
        /// </summary>
        internal TzCommandError bllDeleteUserGroup()
        {
            TzCommandError err = TzCommandError.bllNoError;

            TzTable nTable = TzTable.UserGroup;
            // The request must contain exactly the userGroupName column in the UserGroup table.
            err = TzDataManager.CheckInputValues(this, nTable, 1, TzFilter.EmptyFilter | TzUserGroupFilter.userGroupName);
            if (err != TzCommandError.bllNoError)
                return err;

            TzDataRow dr = new TzDataRow(GetDataTableIn(nTable).Rows[0]);
            string strUserGroupName = dr[TzUserGroupFilter.userGroupName].StringTrimValue;            
            var refUserGroup = sqlHelper.UserGroupService.GetUserGroup(strUserGroupName);

            if (refUserGroup == null)
                return TzCommandError.bllProblemWithUser;

            if (refUserGroup.isSystem)
                return TzCommandError.bllCannotDeleteCommonGroupError;

            // Any account still assigned to the group, matched without regard to case, blocks the
            // delete.
            if (sqlHelper.UserAccounts.Where(x => x.userGroupName.EqualNoCase(strUserGroupName)).ToList().Count > 0)
                return TzCommandError.bllDeleteUserGroupLastError;

            var uspList = sqlHelper.GetDBUserGroupsByName(strUserGroupName);
            foreach (var ugp in uspList)
            {
                // Each per-database copy of the group is deleted in its own database, so InitSQL
                // must switch databases before the delete.
                ObbenixDB currentDBInfo = InstanceSettings.DBSettings[ugp.dbID];
                if ((err = sqlHelper.InitSQL(currentDBInfo, null)) != TzCommandError.bllNoError)
                    return err;

                TzDBManager pm = sqlHelper.DBM;
                pm.Table = TzTable.UserGroup;
                pm.Criteria.Add(TzUserGroupFilter.userGroupID, TzSQLOperator.Equal, ugp.userGroupID);
                err = pm.dbDelete();
                if (err != TzCommandError.bllNoError)
                    return err;

                // TzRemover is given the deleted row and writes its results into ds_out; a failure
                // stops the loop, and databases already handled stay changed.
                err = new TzRemover(ugp.Row.ExportToDataTable()).Remove(this, ds_out);

                if (err != TzCommandError.bllNoError)
                    return err;
            }
            sqlHelper.UserGroupService.DeleteUserGroup(refUserGroup);
            AddOutTable(refUserGroup.Row.ExportToDataTable());
            return TzCommandError.bllNoError;
        }

        /// <summary>
        /// User config is saved before user-client config; the second step runs only if the first
        /// succeeds.
        /// </summary>
        internal TzCommandError bllSaveUserConfig()
        {
            var err = SaveUserConfig();
            if (err != TzCommandError.bllNoError)
                return err;

            err = SaveUserClientConfig();
            if (err != TzCommandError.bllNoError)
                return err;

            return err;
        }

        /// <summary>
        /// Both settings are optional. When the input check fails, the method returns bllNoError
        /// without saving anything.
        /// </summary>
        internal TzCommandError SaveUserConfig()
        {
            TzCommandError err = TzCommandError.bllNoError;

            DataSet ds_i = ds_in;
            DataSet ds_o = ds_out;
            if (CheckOnInputValues(ds_i, "User", 1, "userConfigString", "System.String", -1) == TzCommandError.bllNoError)
            {
                var reqTbl = ds_i.Tables["User"];
                
                string strUserConfigString = (string)reqTbl.Rows[0]["userConfigString"];

                // Acts on the session's own login, not on a login taken from the request.
                var refUser = sqlHelper.UserService.GetUser(login);
                if (refUser == null)
                    return TzCommandError.bllUserAccountNotFoundError;

                // The settings string is stored compressed, and only the config column is written
                // back.
                refUser.config = TzUtils.Zip(strUserConfigString);
                err = sqlHelper.UserService.SaveUser(refUser, TzFilter.EmptyFilter | TzUserAccountFilter.config, false);
                return err;
            }
            return err;
        }

        /// <summary>
        /// Saves the panel settings of the current user for the current client; with no client
        /// selected there is nothing to save.
        /// </summary>
        internal TzCommandError SaveUserClientConfig()
        {
            TzCommandError err = TzCommandError.bllNoError;
            if (clientGUID == Guid.Empty)
                return err;

            TzDBManager dbm = new TzDBManager(this, false);

            DataSet ds_i = ds_in;
            DataSet ds_o = ds_out;
            if (CheckOnInputValues(ds_i, "User", 1, "userClientConfigString", "System.String", -1) == TzCommandError.bllNoError)
            {
                var reqTbl = ds_i.Tables["User"];

                string strUserClientConfigString = (string)reqTbl.Rows[0]["userClientConfigString"];
                // The compressed bytes go to two places: the cached master UserClient row, when
                // one exists, and the UserClient row in the current database.
                byte[] buf = TzUtils.Zip(strUserClientConfigString);

                // find and write in Master
                var userClientItem = sqlHelper.FindUserClient(Login, ClientGUID);
                if (userClientItem != null)
                   userClientItem[TzUserClientFilter.panelSettings].Value = buf;
                DataTable dt = null;
                dbm.Table = TzTable.UserClient;
                // Only panelSettings is updated, on the row that matches the session's UserID and
                // ClientID, with a 30-second command timeout.
                dbm.CommandTimeout = 30;
                dbm.DataRow[TzUserClientFilter.panelSettings].Value = buf;
                dbm.UpdFlt = dbm.UpdFlt.Empty | TzUserClientFilter.panelSettings;
                dbm.Criteria.Add(TzUserClientFilter.userID, TzSQLOperator.Equal, UserID);
                dbm.Criteria.Add(TzUserClientFilter.clientID, TzSQLOperator.Equal, ClientID);
                err = dbm.dbUpdate(out dt);
                return err;
            }
            return err;
        }

        /// <summary>
        /// Makes sure every user linked to the fiscal year's client has a UserFiscalYear row for
        /// that year. The ID is returned only for the current user's row, and is -1 otherwise.
        /// </summary>
        internal TzCommandError CreateUserFiscalYear_by_FiscalYear(int fiscalYearID, out int userFiscalYearID)
        {
            TzCommandError err = TzCommandError.bllNoError;
            TzDBManager dbm = new TzDBManager(this, false);

            userFiscalYearID = -1;
            TzDataTable dt = null;
            // Reads the fiscal year's isDefault value and its client key. The code reads Rows[0]
            // straight away, so the fiscal year ID must exist.
            dbm.Table = TzTable.FiscalYear;
            dbm.SelFlt = dbm.SelFlt.Empty | TzFiscalYearFilter.isDefault | TzFiscalYearFilter.ClientFID;
            dbm.Criteria.Add(TzFiscalYearFilter.fiscalYearID, TzSQLOperator.Equal, fiscalYearID);
            err = dbm.dbSelect(out dt);
            if (err != TzCommandError.bllNoError)
                return err;
            int isDefault = dt.Rows[0][TzFiscalYearFilter.isDefault].IntValue;

            TzDataTable dtUserClient = null;
            dbm.Table = TzTable.UserClient;
            dbm.SelFlt = dbm.SelFlt.Empty | TzUserClientFilter.userID;
            // Every UserClient row of the fiscal year's client is visited, not only the current
            // user's row.
            dbm.Criteria.Add(TzUserClientFilter.clientID, TzSQLOperator.Equal, dt.Rows[0][TzFiscalYearFilter.ClientFID].IntValue);
            err = dbm.dbSelect(out dtUserClient);
            if (err != TzCommandError.bllNoError)
                return err;
            foreach (TzDataRow drUserClient in dtUserClient.Rows)
            {
                int userID_Loc = drUserClient[TzUserClientFilter.userID].IntValue;

                dbm.Table = TzTable.UserFiscalYear;
                dbm.SelFlt = dbm.SelFlt.Empty | TzUserFiscalYearFilter.userFiscalYearID;
                dbm.Criteria.Add(TzUserFiscalYearFilter.userClientID, TzSQLOperator.Equal, userID_Loc);
                dbm.Criteria.Add(TzUserFiscalYearFilter.fiscalYearID, TzSQLOperator.Equal, fiscalYearID);
                
                TzDataTable dt2 = null;
                err = dbm.dbSelect(out dt2);
                if (err != TzCommandError.bllNoError)
                    return err;
                // A row is inserted only when none exists, so running this again does not create
                // duplicates. Every consistency flag and bookingPossible on the new row start with
                // the fiscal year's isDefault value.
                if (dt2.Rows.Count == 0)
                {
                    dt2 = null;
                    dbm.Table = TzTable.UserFiscalYear;
                    dbm.SelFlt = dbm.SelFlt.Empty | TzUserFiscalYearFilter.userFiscalYearID;
                    dbm.DataRow[TzUserFiscalYearFilter.fiscalYearID].Value = fiscalYearID;
                    dbm.DataRow[TzUserFiscalYearFilter.userClientID].Value = userID_Loc;
                    dbm.DataRow[TzUserFiscalYearFilter.openingBalanceConsistent].Value = isDefault;
                    dbm.DataRow[TzUserFiscalYearFilter.midYearExpenseConsistent].Value = isDefault;
                    dbm.DataRow[TzUserFiscalYearFilter.profitLossAllocationConsistent].Value = isDefault;
                    dbm.DataRow[TzUserFiscalYearFilter.yearEndApportionmentConsistent].Value = isDefault;
                    dbm.DataRow[TzUserFiscalYearFilter.depreciationConsistent].Value = isDefault;
                    dbm.DataRow[TzUserFiscalYearFilter.closingBalanceConsistent].Value = isDefault;
                    dbm.DataRow[TzUserFiscalYearFilter.financialReportConsistent].Value = isDefault;
                    dbm.DataRow[TzUserFiscalYearFilter.statisticReportConsistent].Value = isDefault;
                    dbm.DataRow[TzUserFiscalYearFilter.bookingPossible].Value = isDefault;
                    err = dbm.dbInsert(out dt2);
                    if (err != TzCommandError.bllNoError)
                        return err;
                }
                // dt2 holds either the existing row found by the select or the row just inserted,
                // so its first ID is the one returned.
                if (userID_Loc == UserID)
                    userFiscalYearID = dt2.Rows[0].ID;
            }
            return err;
        }

        /// <summary>
        /// Stores or clears a certificate for either a user or the system administrator; an empty
        /// certificate buffer leaves the thumbprint empty and so clears the link.
        /// </summary>
        internal TzCommandError bllSetUserCertificate()
        {
            err = TzDataManager.CheckInputValues(this, TzTable.User, 1,
                TzFilter.EmptyFilter | TzUserAccountFilter.userLogin | TzUserAccountFrnFilter.certificate | TzUserAccountFrnFilter.isSystemAdminCertificate);
            if (err != TzCommandError.bllNoError)
                return err;

            var userTable = new TzDataTable(TzTable.User, ds_in);
            string strLogin = userTable.Rows[0][TzUserAccountFilter.userLogin].StringTrimValue;
            bool isSystemAdminCertificate = userTable.Rows[0][TzUserAccountFrnFilter.isSystemAdminCertificate].BooleanValue;
            byte[] buffer = userTable.Rows[0][TzUserAccountFrnFilter.certificate].BytesValue;
            X509Certificate2 certInfo = null;
            string certThumbprint = string.Empty;

            // The thumbprint comes from the parsed certificate; the raw bytes are not stored with
            // the user, only the thumbprint.
            if(buffer != null && buffer.Length > 0)
            {
                certInfo = new X509Certificate2(buffer);
                certThumbprint = certInfo.Thumbprint;
            }

            // With the system-admin flag set, the thumbprint goes to the instance settings and no
            // user record is changed.
            if (isSystemAdminCertificate)
            {
                var instanceSettings = TzServer.Settings.Current;
                instanceSettings.SysCertThumbprint = certThumbprint;
                TzServer.Settings.SaveInstance(instanceSettings);
            }
            else
            {
                var refUser = sqlHelper.UserService.GetUser(strLogin);
                if (refUser == null)
                    return TzCommandError.bllUserNotFound;

                // Two users may not share a certificate. The check runs only when a certificate
                // was given, so clearing never conflicts.
                if (certInfo != null && sqlHelper.UserAccounts.Any(x => !x.IsLogin(strLogin) && x.certThumbprint == certThumbprint))
                    return TzCommandError.bllCertificateExistsError;

                refUser.certThumbprint = certThumbprint;
                err = sqlHelper.UserService.SaveUser(refUser, TzFilter.EmptyFilter | TzUserAccountFilter.certThumbprint, true);
                if (err != TzCommandError.bllNoError)
                    return err;
            }

            // save cert
            if(certInfo != null)
            {
                // The certificate is added to the local machine's personal store unless it is
                // already there. Because validOnly is true in the search, only certificates that
                // pass validation count as already present.
                X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
                store.Open(OpenFlags.ReadWrite);
                if (store.Certificates.Find(X509FindType.FindByThumbprint, certThumbprint, true).Count == 0)
                    store.Add(certInfo);
                store.Close();
            }

            return err;
        }

        /// <summary>
        /// Returns the stored certificate bytes for a user or the system administrator by putting
        /// them into the request row and sending that row back.
        /// </summary>
        internal TzCommandError bllGetUserCertificate()
        {
            TzCommandError error = TzCommandError.bllUnknownError;
            error = TzDataManager.CheckInputValues(this, TzTable.User, 1, TzFilter.EmptyFilter);
            if (error != TzCommandError.bllNoError)
                return error;

            var userTable = new TzDataTable(TzTable.User, ds_in);
            var user = userTable.Rows[0];
            string strLogin = user[TzUserAccountFilter.userLogin].StringTrimValue;
            bool isSystemAdminCertificate = user[TzUserAccountFrnFilter.isSystemAdminCertificate].BooleanValue;

            string certThumbprint = null;
            UserAccount refUser = null;
            // The thumbprint comes from instance settings or the user record. An unknown user
            // gives an empty thumbprint and so the certificate error.
            if (isSystemAdminCertificate)
                certThumbprint = TzServer.Settings.Current.SysCertThumbprint;
            else
            {
                refUser = sqlHelper.FindUser(strLogin);
                certThumbprint = refUser == null ? string.Empty : refUser.certThumbprint;
            }

            if(string.IsNullOrEmpty(certThumbprint))
                return TzCommandError.bllProblemWithCertificate;

            X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadOnly);
            // Searching with validOnly set to false also finds expired or untrusted certificates.
            // Only the first match is returned.
            X509Certificate2Collection cert1 = store.Certificates.Find(X509FindType.FindByThumbprint, certThumbprint, false);
            if (cert1.Count == 0)
            {
                store.Close();
                return TzCommandError.bllProblemWithCertificate;
            }

            // The raw certificate bytes are written into the input row, and that same table is
            // returned as the output.
            user[TzUserAccountFrnFilter.certificate].Value = (cert1[0].RawData);
            store.Close();

            TZ_CI.AddOutTable(userTable);
            return TzCommandError.bllNoError;
        }

        /// <summary>
        /// Reads the group key of one user from the current database. A missing user is not an
        /// error: userGroupFID stays -1.
        /// </summary>
        internal TzCommandError GetUserGroup(int userID, out int userGroupFID)
        {
            userGroupFID = -1;
            TzCommandError err = TzCommandError.bllNoError;

            TzDBManager dbm = new TzDBManager(this, false);
            dbm.Table = TzTable.User;
            dbm.SelFlt = dbm.SelFlt.Empty | TzUserAccountFilter.userGroupFID;
            dbm.Criteria.Add(TzUserAccountFilter.userID, TzSQLOperator.Equal, userID);
            TzDataTable dt = null;
            err = dbm.dbSelect(out dt);
            if (err != TzCommandError.bllNoError)
                return err;

            // Anything other than exactly one row, including no row, leaves userGroupFID at -1 and
            // still reports success.
            if (dt.Rows.Count != 1)
                return TzCommandError.bllNoError;

            userGroupFID = dt.Rows[0][TzUserAccountFilter.userGroupFID].IntValue;
            return err;
        }
        #endregion
    }

}
#endregion
