/*
 * Handles a user's choice of company on the server side and builds the data sent back for it.
 * ApplyUserClient picks the fiscal year and VAT period for the chosen company, writes them to the
 * user-client row and the user account, and then exports client, fiscal-year, VAT-period,
 * template, number-range, rights, license and current-selection tables into a DataSet.
 * GetGlobalClients drives the whole sequence: it checks the default company through
 * SetDefaultClient, calls SetClient, and then calls ApplyUserClient on ds_out.
 * SetPreviousFiscalYear derives the neighbouring fiscal-year IDs, and GetSAR, SetSAR and
 * SetDefaultSAR read and write the rights strings stored per user group. The methods share
 * instance state such as login, clientGUID, ClientID, fiscalYearID, vatPeriodID, err and
 * sqlHelper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using System.Runtime.Serialization.Json;
using IxtaVik;
using JalraRex.MasterDB;
using Dr = IxtaVik.TzDataRow;
using Dt = IxtaVik.TzDataTable;

namespace JalraRex
{
    public sealed partial class TzNetClient : IxtaVik.INetClient, IDisposable, IxtaVik.IQueryManager, IxtaVik.IDBInfo, IxtaVik.IObbenixInstanceManager, IxtaVik.IDBInterface, IxtaVik.IDBInfoProvider, IxtaVik.IErrorManager
    {
        /// <summary>
        /// Applies the chosen company to the login: resolves its fiscal year and VAT period, saves
        /// the last-login data, then fills ds when it is not null. Returns the first error hit; the
        /// user-client rows saved before that error are rolled back with the command's database work.
        /// </summary>
        internal IxtaVik.TzCommandError ApplyUserClient(DataSet ds, bool resetCurrFY = false)
        {
            // The shared manager from sqlHelper is used first for the user-client update and later
            // for the number-range select; its table and filters are set again before each use.
            var dbm = sqlHelper.DBM;
            UserAccount userAccount = null;
            Dr userClientRow = null;

            // An empty login skips all account and user-client work, but client data, the
            // fiscal-year neighbours, the license check and the export still run.
            if (!String.IsNullOrEmpty(login))
            {
                userAccount = sqlHelper.UserService.GetUser(login, false, true);
                if (userAccount == null)
                {
                    return TzCommandError.User_does_not_exist;
                }

                // Uses the same lookup that later lists all of the user's companies; an empty
                // result switches the export to the empty-table branch further down.
                noUserClients = (sqlHelper.UserClientCache.FindUserClients(login, Guid.Empty).Count == 0);

                // Only the last-login time is saved on the account, unless a user-client row is
                // updated below, in which case the current client is added to this filter.
                TzFilter fltSaveUserAccount = TzFilter.EmptyFilter | TzUserAccountFilter.LastLoginTime;

                userAccount.loginTime = loginTime;
                userAccount.syncTime = TzIxtaVikHelper.SqlDateTime(DateTime.Now);

                // The user-client row is touched only when a company is selected, the user has
                // user-client rows, and user clients are not hidden.
                if ((ClientID != -1) && (!noUserClients) && (!hideUserClients))
                {
                    // get user client data, update user client record and attach client fiscal year and vat period to it
                    Dr userClient = (from userClientRow2 in sqlHelper.UserClientCache.FindUserClients(login, clientGUID)
                                     orderby userClientRow2[TzUserClientFilter.LastLoginTime].DateTimeValue descending
                                     select userClientRow2).FirstOrDefault();

                    // With no user-client row for this company, fiscalYearID and vatPeriodID keep
                    // their earlier values, and the update below still runs with them.
                    if (userClient != null)
                    {
                        // The query is deferred, so each lookup below enumerates the cached fiscal
                        // years of this company again, ordered by start date.
                        var orderedFiscalYears = (from fy in sqlHelper.ClientCache.FiscalYears
                                                  where fy[TzFiscalYearFrnFilter.ClientGUID].GuidValue == clientGUID
                                                  orderby fy[TzFiscalYearFilter.StartDate].DateValue
                                                  select fy);

                        Dr fiscalYearRow = null;

                        // When resetCurrFY is true, the year stored on the row is ignored and the
                        // fallbacks below choose a year instead.
                        if (!resetCurrFY)
                        {
                            fiscalYearRow = (from fy in orderedFiscalYears
                                             where fy.ID == userClient[TzUserClientFilter.FiscalYearFID].IntValue
                                             select fy).FirstOrDefault();
                        }

                        if (fiscalYearRow == null)
                        {
                            // Takes the earliest year whose end date is after today: the year that
                            // contains today or, if today falls in a gap between years, the next
                            // year.
                            fiscalYearRow = (from fy in orderedFiscalYears
                                             where fy[TzFiscalYearFilter.EndDate].DateValue > DateTime.Today
                                             select fy).FirstOrDefault();
                        }

                        if (fiscalYearRow == null)
                        {
                            // When every year ended before today, the latest one is taken. If the
                            // company has no fiscal years this is null, and an error is returned.
                            fiscalYearRow = orderedFiscalYears.LastOrDefault();
                        }

                        if (fiscalYearRow == null)
                        {
                            return TzCommandError.Fiscal_year_not_found;
                        }

                        fiscalYearID = fiscalYearRow.ID;

                        // The day is clamped into the chosen year: today if it lies inside the
                        // year, otherwise the start date (year not yet begun) or the end date
                        // (year already ended).
                        DateTime selectedDate = DateTime.Today;

                        DateTime startDate = fiscalYearRow[TzFiscalYearFilter.StartDate].DateValue;
                        DateTime endDate = fiscalYearRow[TzFiscalYearFilter.EndDate].DateValue;
                        if (DateTime.Today <= startDate)
                        {
                            selectedDate = startDate;
                        }
                        else if (DateTime.Today >= endDate)
                        {
                            selectedDate = endDate;
                        }

                        // Both ends of the range are inclusive; if no VAT period covers
                        // selectedDate, vatPeriodID keeps its earlier value.
                        var vatPeriodRow = (from vp in sqlHelper.ClientCache.VATPeriods
                                            where vp[TzVATPeriodFrnFilter.ClientGUID].GuidValue == clientGUID
                                            orderby vp[TzVATPeriodFilter.StartDate].DateValue
                                            where selectedDate >= vp[TzVATPeriodFilter.StartDate].DateValue
                                                    && selectedDate <= vp[TzVATPeriodFrnFilter.EndDate].DateValue
                                            select vp).FirstOrDefault();

                        if (vatPeriodRow != null)
                        {
                            vatPeriodID = vatPeriodRow.ID;
                        }
                    }

                    dbm.Table = TzTable.UserClient;
                    dbm.AutoSetDBID = true;
                    dbm.SelFlt = dbm.SelFlt.All;
                    dbm.FrnFlt = dbm.FrnFlt.All;

                    // only update lastLoginTime or fiscalYearID and vatPeriodID individually
                    dbm.UpdFlt = dbm.UpdFlt.Empty | TzUserClientFilter.LastLoginTime | TzUserClientFilter.FiscalYearFID | TzUserClientFilter.VatPeriodFID;
                    dbm.DataRow[TzUserClientFilter.LastLoginTime].Value = TzIxtaVikHelper.SqlDateTime(DateTime.Now);
                    dbm.DataRow[TzUserClientFilter.FiscalYearFID].Value = fiscalYearID;
                    dbm.DataRow[TzUserClientFilter.VatPeriodFID].Value = vatPeriodID;

                    // The update targets the rows of this user and this company; with the ordering
                    // below, Rows[0] is the most recently used row.
                    dbm.Criteria.Add(TzUserClientFilter.UserFID, TzSQLOperator.EQ, UserID);
                    dbm.Criteria.Add(TzUserClientFilter.ClientFID, TzSQLOperator.EQ, ClientID);

                    dbm.Order.Add(TzUserClientFilter.LastLoginTime, SortOrder.Descending);
                    dbm.Order.Add(TzUserClientFilter.UserClientFID);

                    Dt dt = null;
                    // dt receives the updated rows, and their count decides the branch below.
                    err = dbm.dbUpdate(out dt);

                    if (err != TzCommandError.None)
                    {
                        return err;
                    }

                    // No user-client row matched this user and company, so the IDs are reset and
                    // the account is saved without the current-client field.
                    if (dt.Rows.Count == 0)
                    {
                        ResetIDs();
                    }
                    else
                    {
                        userClientRow = dt.Rows[0];
                        // The cache gets the updated row so that the later lookups (the company
                        // list and the recent-client list) see the new last-login time.
                        sqlHelper.UserClientCache.Refresh(userClientRow, false);

                        // The IDs are re-read from the stored row, so the session uses the values
                        // the database now holds.
                        fiscalYearID = userClientRow[TzUserClientFilter.FiscalYearFID].IntValue;
                        vatPeriodID = userClientRow[TzUserClientFilter.VatPeriodFID].IntValue;

                        repLanguageID = userClientRow[TzUserClientFilter.RepLanguageFID].IntValue;

                        // update user
                        userAccount.currClientGUID = clientGUID;
                        userAccount.useClientTime = TzIxtaVikHelper.SqlDateTime(DateTime.Now);

                        fltSaveUserAccount |= TzUserAccountFrnFilter.CurrentClient;
                    }
                }

                // Runs for any non-empty login; fltSaveUserAccount decides whether the current
                // client is saved along with the login time.
                err = sqlHelper.UserService.SaveUser(userAccount, fltSaveUserAccount, false);
                if (err != TzCommandError.None)
                {
                    return err;
                }
            }

            InitClientData();

            // The previous and next fiscal years are derived from the fiscalYearID settled above.
            err = SetPreviousFiscalYear();
            if (err != IxtaVik.TzCommandError.None)
            {
                return err;
            }

            // The license restriction is checked only when a company is selected.
            if (ClientID != -1)
            {
                // check restrictions on custom clients
                err = IxtaVik.TzLicenseServer.CheckCustomClientRestriction(this, IxtaVik.TzTypesSettings.GetCommonAppDirectories(), Login, ClientID, sqlHelper.UserClientCache.UserClients, sqlHelper.UserAccounts.Select(new Func<UserAccount, Dr>(u => u.Row)), sqlHelper.ClientCache.Clients);
                if (err != IxtaVik.TzCommandError.None)
                {
                    return err;
                }
            }

            // With a null ds, only the session state and the database rows change, and nothing is
            // exported.
            if (ds != null)
            {
                string clientConfigString = string.Empty;
                string userConfigString = string.Empty;
                string userClientConfigString = string.Empty;

                if (userAccount != null)
                {
                    // The account found for the current database is exported if there is one;
                    // otherwise the account loaded above is exported.
                    UserAccount dup = sqlHelper.FindUser(login, sqlHelper.DBID, userAccount);
                    if (dup == null)
                    {
                        dup = userAccount;
                    }

                    // Only the listed account columns go into the exported table.
                    ds.Tables.Add(dup.Row.ExportToDataTable(new IxtaVik.TzFilter(typeof(TzUserAccountFilter)).Empty
                        | TzUserAccountFilter.UserID | TzUserAccountFilter.Login | TzUserAccountFilter.Name | TzUserAccountFilter.ExpirationDate | TzUserAccountFilter.ExpirationInfiniteCheck
                        | TzUserAccountFilter.UserGroupFID | TzUserAccountFilter.SarCheck | TzUserAccountFilter.DBID
                        | TzUserAccountFilter.DBName | TzUserAccountFilter.SyncTime | TzUserAccountFilter.LastLoginClientTime
                        | TzUserAccountFilter.LastClientGUID | TzUserAccountFilter.LastClientTime
                        | TzUserAccountFilter.UseDefClientCheck | TzUserAccountFilter.ChangePassCheck | TzUserAccountFilter.UserType | TzUserAccountFilter.SarCheck2
                        | TzUserAccountFilter.LanguageFID | TzUserAccountFilter.Email | TzUserAccountFilter.Remarks
                        | TzUserAccountFrnFilter.UserGroupName));
                }

                // Without visible user clients, the client, fiscal-year and VAT-period tables are
                // added empty, and the UserClient table has only two columns, so the receiver
                // still gets these tables.
                if (noUserClients || hideUserClients)
                {
                    new IxtaVik.TzDataTable(TzTable.Client).ExportToDataSet(ds);
                    new IxtaVik.TzDataTable(TzTable.FiscalYear).ExportToDataSet(ds);
                    new IxtaVik.TzDataTable(TzTable.VatPeriod).ExportToDataSet(ds);

                    DataTable dt_UserClient = new IxtaVik.TzDataTable(TzTable.UserClient).Export(IxtaVik.TzFilter.EmptyFilter | TzUserClientFilter.ClientFID | TzUserClientFrnFilter.FiscalYearFID);
                    ds.Tables.Add(dt_UserClient);
                }
                else
                {
                    List<Dr> userClients = sqlHelper.UserClientCache.FindUserClients(Login, Guid.Empty);

                    Dt dt_Client = new IxtaVik.TzDataTable(TzTable.Client);
                    List<Guid> clientGUIDs = new List<Guid>();
                    foreach (Dr userClient in userClients)
                    {
                        // Rows with an empty client GUID are skipped, and so are rows whose
                        // company is not found in the client cache.
                        if (userClient[TzUserClientFrnFilter.ClientGUID].GuidValue != Guid.Empty)
                        {
                            var client = sqlHelper.ClientCache[userClient[TzUserClientFrnFilter.ClientGUID].GuidValue];
                            if (client != null)
                            {
                                // add additional fields
                                Dr dr = new IxtaVik.TzDataRow(client, false);
                                if (dr != null)
                                {
                                    dr[TzClientFrnFilter.UserGroupFID].Value = userClient[TzUserClientFilter.UserGroupFID].Value;
                                    dr[TzClientFrnFilter.UserCreationTimeCheck].Value = userClient[TzUserClientFilter.UserCreationTimeCheck].Value;
                                    dr[TzClientFrnFilter.UserCreationTime].Value = userClient[TzUserClientFilter.UserCreationTime].Value;
                                    dr[TzClientFrnFilter.UserGroupFIDCheck].Value = userClient[TzUserClientFilter.UserGroupFIDCheck].Value;
                                    dr[TzClientFrnFilter.LastLoginTimeCheck].Value = userClient[TzUserClientFilter.LastLoginTimeCheck].Value;
                                    dr[TzClientFrnFilter.RecentClientIndex].Value = userClient[TzUserClientFilter.RecentClientIndex].Value;
                                    // True when the client status is non-zero or any of the three
                                    // check flags is set; for example, status 0 with all checks
                                    // false gives false.
                                    dr[TzClientFrnFilter.RecentClientCon].Value = (dr[TzClientFilter.Status].IntValue != 0)
                                        || dr[TzClientFrnFilter.LastLoginTimeCheck].BooleanValue
                                        || dr[TzClientFrnFilter.UserCreationTimeCheck].BooleanValue
                                        || dr[TzClientFrnFilter.UserGroupFIDCheck].BooleanValue;

                                    // The collected GUIDs limit the fiscal years and VAT periods
                                    // exported below to the companies listed here.
                                    clientGUIDs.Add(dr[TzClientFilter.GUID].GuidValue);

                                    dt_Client.Rows.Add(dr);
                                }
                            }
                        }
                    }

                    DataTable dt = dt_Client.Export();
                    // sort
                    dt.DefaultView.Sort = "name, code";
                    dt = dt.DefaultView.ToTable();

                    ds.Tables.Add(dt);

                    // The login is compared trimmed and case-insensitively, the newest login comes
                    // first, and the list is capped at MaxRecentClients; for example, with a cap
                    // of 5 and 8 rows, the 5 most recent are kept.
                    List<Dr> orderedUserClientRows = (from r in sqlHelper.UserClientCache.UserClients
                                                      where IxtaVik.TzIxtaVikHelper.EqualNoCase(r[TzUserClientFrnFilter.Login].StringTrimValue, Login)
                                                      orderby r[TzUserClientFilter.LastLoginTime].DateTimeValue descending
                                                      select r).Take(TzServer.Settings.MaxRecentClients).ToList();

                    Dt dt_UserClients = new IxtaVik.TzDataTable(TzTable.UserClient);
                    orderedUserClientRows.ForEach(x => dt_UserClients.Rows.Add(x));

                    // Only the fiscal-year and client GUID columns are exported, in a table named
                    // RecentClient.
                    dt = dt_UserClients.Export(IxtaVik.TzFilter.EmptyFilter | TzUserClientFrnFilter.FiscalYearFID | TzUserClientFrnFilter.ClientGUID);
                    dt.TableName = "RecentClient";
                    ds.Tables.Add(dt);

                    List<Dr> userFYRows = (from item in sqlHelper.ClientCache.FiscalYears where clientGUIDs.Contains(item[TzFiscalYearFrnFilter.ClientGUID].GuidValue) select item).ToList();
                    // With no matching rows, an empty table with the fiscal-year schema is added,
                    // so the table is still present.
                    DataTable userFYDT = (userFYRows.Count > 0) ? (IxtaVik.TzDataTable.FromList(userFYRows).Export()) : ((Dr)new IxtaVik.TzFiscalYearDataRow()).CreateTableSchema();
                    ds.Tables.Add(userFYDT);

                    List<Dr> userVPRows = (from item in sqlHelper.ClientCache.VATPeriods where clientGUIDs.Contains(item[TzVATPeriodFrnFilter.ClientGUID].GuidValue) select item).ToList();
                    DataTable userVPDT = (userVPRows.Count > 0) ? (IxtaVik.TzDataTable.FromList(userVPRows).Export()) : ((Dr)new IxtaVik.TzVATPeriodDataRow()).CreateTableSchema();
                    ds.Tables.Add(userVPDT);

                    // The company-specific tables are added only with a selected company; any
                    // failure returns at once and leaves ds partly filled.
                    if (ClientID != -1)
                    {
                        err = OnAT.GetFiscalYearDefaults(this, ds);
                        if (err != IxtaVik.TzCommandError.None)
                        {
                            return err;
                        }

                        // template settings
                        Dt dt_TS = null;
                        err = GetTemplateSettings(TelbeNix.TzTemplateSettingsType.All, ref dt_TS);
                        if (err != IxtaVik.TzCommandError.None)
                        {
                            return err;
                        }
                        dt_TS.ExportToDataSet(ds);

                        err = GetTemplates(ds);
                        if (err != IxtaVik.TzCommandError.None)
                        {
                            return err;
                        }

                        // report languages
                        err = TzReportsManager.GetReportLanguages(this, ds);
                        if (err != IxtaVik.TzCommandError.None)
                        {
                            return err;
                        }

                        // number ranges
                        dbm.Table = TzTable.NumberRange;

                        dbm.SelFlt = dbm.SelFlt.All;
                        dbm.FrnFlt = dbm.FrnFlt.Empty | TzNumRangeFrnFilter.FiscalYearName;

                        dbm.Criteria.Add(TzNumRangeFilter.FiscalYearID, TzSQLOperator.EQ, FiscalYearID);

                        dbm.Order.Add(TzNumRangeFilter.NumberRangeID);

                        DataTable dt_NR = null;
                        err = dbm.dbSelect(out dt_NR);
                        if (err != IxtaVik.TzCommandError.None)
                        {
                            return err;
                        }
                        ds.Tables.Add(dt_NR);

                        // config
                        err = Utils.ConfigHelper.GetConfig(this, out clientConfigString, "", -1, false);
                        if (err != IxtaVik.TzCommandError.None)
                        {
                            return err;
                        }
                    }
                }

                // A single row holds the current rights as text.
                DataTable dt_SAR = ds.Tables.Add("SAR"); // can be used if user has no client
                dt_SAR.Columns.Add("SAR", typeof(string));
                DataRow dr_SAR = dt_SAR.NewRow();
                dr_SAR["SAR"] = SAR.SarToString();
                dt_SAR.Rows.Add(dr_SAR);

                // add license data on the parallel table
                DataTable dt_license = ds.Tables.Add("UserLicense");
                dt_license.Columns.Add("licenseString", typeof(string));
                dt_license.Rows.Add(dt_license.NewRow());
                dt_license.Rows[0]["licenseString"] = IxtaVik.TzLicenseManager.GetLicenseString(Login);
                IxtaVik.TzLicenseManager.AddErrorTable(Login, ds_out);

                if (userAccount != null)
                {
                    // Stored configurations are unzipped into strings; without an account or an
                    // updated user-client row, the matching string stays empty.
                    userConfigString = IxtaVik.TzUtils.UnZip(userAccount.config, true);
                }

                if (userClientRow != null)
                {
                    userClientConfigString = IxtaVik.TzUtils.UnZip(userClientRow[TzUserClientFilter.Config].BytesValue, true);
                }

                {
                    // add additional information

                    DataTable cur_dt = new DataTable("Current");

                    cur_dt.Columns.Add("currUserFID", typeof(int));
                    cur_dt.Columns.Add("currClientGUID", typeof(Guid));
                    cur_dt.Columns.Add("currClientFID", typeof(int));
                    cur_dt.Columns.Add("currFiscalYearFID", typeof(int));
                    cur_dt.Columns.Add("currVatPeriodFID", typeof(int));
                    cur_dt.Columns.Add("currRepLanguageFID", typeof(int));
                    cur_dt.Columns.Add("clientConfigString", typeof(string));
                    cur_dt.Columns.Add("userConfigString", typeof(string));
                    cur_dt.Columns.Add("userClientConfigString", typeof(string));

                    DataRow cur_dr = cur_dt.NewRow();

                    cur_dr["currUserFID"] = userID;
                    cur_dr["currClientGUID"] = clientGUID;
                    cur_dr["currClientFID"] = clientID;
                    cur_dr["currFiscalYearFID"] = FiscalYearID;
                    cur_dr["currVatPeriodFID"] = VatPeriodID;
                    cur_dr["currRepLanguageFID"] = RepLanguageID;
                    cur_dr["clientConfigString"] = clientConfigString;
                    cur_dr["userConfigString"] = userConfigString;
                    cur_dr["userClientConfigString"] = userClientConfigString;

                    cur_dt.Rows.Add(cur_dr);
                    ds.Tables.Add(cur_dt);
                }
            }

            // err is None here, because every assignment above returns early when it fails.
            return err;
        }

        /// <summary>
        /// Chooses the default company for userLogin (the current Login when null or empty) and
        /// stores it in the account's cached data. defClientGUID is kept if the user has a
        /// user-client row for it; otherwise it becomes the company of the most recently used row.
        /// With no user-client rows at all, the login's accounts are deleted and the current client
        /// is cleared. The account of the current database is also deleted when it has no
        /// user-client rows there.
        /// </summary>
        public TzCommandError SetDefaultClient(ref Guid defClientGUID, string userLogin = null)
        {
            TzCommandError err = TzCommandError.None;

            if (String.IsNullOrEmpty(userLogin))
            {
                userLogin = Login;
            }

            UserAccount userAccount = sqlHelper.UserService.GetUser(userLogin, false, true);
            if (userAccount == null)
            {
                return TzCommandError.User_does_not_exist;
            }

            // Sorted newest first, so index 0 below is the most recently used company.
            List<Dr> userClientsByUser = (from x in sqlHelper.UserClientCache.FindUserClients(userLogin, Guid.Empty)
                                          orderby x[TzUserClientFilter.LastLoginTime].DateTimeValue descending
                                          select x).ToList();

            if (userClientsByUser.Count == 0)
            {
                // delete all user accounts of user if there is no match with the existing clients
                List<UserAccount> duplicates = sqlHelper.GetDBUsersByLogin(userLogin, true);
                foreach (UserAccount userDup2 in duplicates)
                {
                    // Stops at the first failed deletion; accounts deleted before it stay deleted.
                    err = DeleteUserAccount(userDup2, false);
                    if (err != IxtaVik.TzCommandError.None)
                    {
                        return err;
                    }
                }

                // The account returned here gets its current client cleared before the cache
                // update at the end.
                userAccount = sqlHelper.DeleteUser(userLogin, null, duplicates, false);
                userAccount.currClientGUID = Guid.Empty;
            }
            else
            {
                // set clientGUID if there is matching client on the user account (otherwise select first record in list)
                if (sqlHelper.UserClientCache.FindUserClient(userLogin, defClientGUID) == null)
                {
                    defClientGUID = Guid.Empty;
                }

                // check user account whether it has a matching client
                if (!String.IsNullOrEmpty(sqlHelper.DBID))
                {
                    // The account in the current database is deleted when it has no user-client
                    // rows there, even though the user still has rows in other databases.
                    UserAccount userDup = sqlHelper.FindUser(userLogin, sqlHelper.DBID, null);
                    var userClientsByUserByDatabase = sqlHelper.UserClientCache.FindUserClients(userLogin, Guid.Empty, sqlHelper.DBID).ToList();

                    if (userDup != null && userClientsByUserByDatabase.Count == 0)
                    {
                        err = DeleteUserAccount(userDup, true);
                        if (err != IxtaVik.TzCommandError.None)
                        {
                            return err;
                        }
                    }
                }

                // if selected clientGUID is still not found, let's select from the ordered user client list
                if (defClientGUID == Guid.Empty)
                {
                    // For example, a requested GUID with no user-client row is set to Empty above
                    // and then replaced here by the most recent company.
                    defClientGUID = userClientsByUser[0][TzUserClientFrnFilter.ClientGUID].GuidValue;
                }

                userAccount.currClientGUID = defClientGUID;
            }

            // Both branches end here, so the cache gets either the cleared or the chosen current
            // client.
            sqlHelper.UserService.ProcessCacheData(userAccount, false, true, false);

            return err;
        }

        /// <summary>
        /// Finds the current fiscal year in the company's list, treated as ordered by start date,
        /// and sets the previous, pre-previous and next IDs. At the edges, the first year gives
        /// previous and pre-previous equal to the current year, the second year gives pre-previous
        /// equal to previous, and the last year leaves next at -1. For example, IDs 10, 11, 12 with
        /// current 11 give previous 10, pre-previous 10 and next 12. With no company, or a current
        /// ID not in the list, all three stay -1 and None is returned.
        /// </summary>
        internal TzCommandError SetPreviousFiscalYear()
        {
            // The three IDs are reset first, so stale values never survive a failed or empty
            // lookup.
            previousFiscalYearID = -1;
            prePreviousFiscalYearID = -1;
            nextFiscalYearID = -1;

            if (clientGUID == Guid.Empty)
            {
                return TzCommandError.None;
            }

            // order by FYStartDate
            var fyList = sqlHelper.ClientCache.GetData(clientGUID).FiscalYears;

            int count = fyList.Count;
            if (count == 0)
            {
                return TzCommandError.Fiscal_year_not_found;
            }

            // fyList is orderd
            for (int i = 0; i < count; i++)
            {
                if (fyList[i].ID == FiscalYearID)
                {
                    if (i > 0)
                    {
                        previousFiscalYearID = fyList[i - 1].ID;

                        if (i > 1)
                        {
                            prePreviousFiscalYearID = fyList[i - 2].ID;
                        }
                        else
                        {
                            prePreviousFiscalYearID = PreviousFiscalYearID;
                        }
                    }
                    else
                    {
                        previousFiscalYearID = FiscalYearID;
                        prePreviousFiscalYearID = FiscalYearID;
                    }

                    if (i + 1 < count)
                    {
                        nextFiscalYearID = fyList[i + 1].ID;
                    }

                    return TzCommandError.None;
                }
            }

            return TzCommandError.None;
        }

        /// <summary>
        /// Reads every group's rights, resets groups 1 to 3 to their preset rights, and writes each
        /// group back. Other groups are written back with the rights they were read with. It stops
        /// at the first failed write, and groups written before it keep their new rights; the
        /// shared err field carries the result.
        /// </summary>
        internal TzCommandError SetDefaultSAR()
        {
            List<IxtaVik.SaR> sarList;
            err = GetSAR(0, out sarList);
            if (err != IxtaVik.TzCommandError.None)
            {
                return err;
            }

            // SaR user/admin/etc rights
            foreach (IxtaVik.SaR s in sarList)
            {
                if (s.userGroupID == 1) // admin
                {
                    s.SetAdminRights();
                }
                else if (s.userGroupID == 2) // power user
                {
                    s.SetPowerUserRights();
                }
                else if (s.userGroupID == 3) // guest
                {
                    s.SetGuestRights();
                }


                err = SetSAR(s);
                if (err != IxtaVik.TzCommandError.None)
                {
                    return err;
                }
            }

            return err;
        }

        /// <summary>
        /// A positive userGroupID loads that group only; 0 or less loads all groups ordered by ID.
        /// Each row becomes a SaR with its group ID and the rights parsed from the sar text. A
        /// fresh manager is used, so the shared one keeps its settings. sarList is non-null even
        /// when the select fails.
        /// </summary>
        internal TzCommandError GetSAR(int userGroupID, out List<IxtaVik.SaR> sarList)
        {
            TzCommandError err = TzCommandError.None;
            TzDBManager dbm = new TzDBManager(this, false);

            sarList = new List<IxtaVik.SaR>();
            DataTable dt = null;
            dbm.Table = TzTable.UserGroup;

            dbm.SelFlt = dbm.SelFlt.Empty | TzUserGroupFilter.UserGroupID | TzUserGroupFilter.SAR;
            if (userGroupID > 0)
            {
                // only for desired
                dbm.Criteria.Add(TzUserGroupFilter.UserGroupID, TzSQLOperator.EQ, userGroupID);
            }
            else
            {
                // all
                dbm.Order.Add(TzUserGroupFilter.UserGroupID);
            }

            err = dbm.dbSelect(out dt);
            if (err != IxtaVik.TzCommandError.None)
            {
                return err;
            }

            foreach (DataRow row in dt.Rows)
            {
                IxtaVik.SaR sar = new IxtaVik.SaR();
                // The group ID column is read by name and cast to int, so the select must return
                // it as an integer.
                sar.userGroupID = (int)row["userGroupID"];
                sarList.Add(sar);

                string sarString = row["sar"].ToString();
                sar.StringToSar(sarString);
            }

            return err;
        }

        /// <summary>
        /// Writes only the SAR column of the group's row; a group ID of 0 or less is refused before
        /// any database work.
        /// </summary>
        internal TzCommandError SetSAR(IxtaVik.SaR sar)
        {
            TzCommandError err = TzCommandError.None;
            TzDBManager dbm = new TzDBManager(this, false);

            DataTable resT = null;

            if (sar.userGroupID <= 0)
            {
                return TzCommandError.Unable_to_get_usergroupid;
            }

            dbm.Table = TzTable.UserGroup;

            dbm.DataRow[TzUserGroupFilter.SAR].Value = sar.SarToString();
            dbm.UpdFlt = dbm.UpdFlt.Empty | TzUserGroupFilter.SAR;

            dbm.Criteria.Add(TzUserGroupFilter.UserGroupID, TzSQLOperator.EQ, sar.userGroupID);

            err = dbm.dbUpdate(out resT);
            return err;
        }

        /// <summary>
        /// Loads the account and compares the company of its user-client row with the account's
        /// current client; when they differ, SetDefaultClient picks a company first. Then SetClient
        /// and ApplyUserClient fill ds_out. If no sqlHelper exists, one is created here and
        /// disposed and cleared in finally, also on early returns.
        /// </summary>
        internal TzCommandError GetGlobalClients()
        {
            TzCommandError err = TzCommandError.None;

            bool dbSQLHelperOwner = (sqlHelper == null);
            if (dbSQLHelperOwner)
            {
                sqlHelper = new TzSQLHelper(this);
            }

            try
            {
                UserAccount userAccount = sqlHelper.UserService.GetUser(login, false, true);
                if (userAccount == null)
                {
                    return TzCommandError.User_does_not_exist;
                }

                Dr userClient = sqlHelper.FindUserClient(userAccount.login);

                Guid defaultClientGUID = Guid.Empty;
                if (userClient != null)
                {
                    defaultClientGUID = userClient[TzUserClientFrnFilter.ClientGUID].GuidValue;
                }

                if (defaultClientGUID != userAccount.currClientGUID)
                {
                    err = SetDefaultClient(ref defaultClientGUID, login);
                    if (err != IxtaVik.TzCommandError.None)
                    {
                        return err;
                    }
                    // The local account gets the chosen GUID, so SetClient below opens that
                    // company.
                    userAccount.currClientGUID = defaultClientGUID;
                }

                err = SetClient(userAccount.currClientGUID, null, true, false);
                if (err != IxtaVik.TzCommandError.None)
                {
                    return err;
                }

                err = ApplyUserClient(ds_out);
                if (err != IxtaVik.TzCommandError.None)
                {
                    return err;
                }
            }
            finally
            {
                // dispose sqlhelper if created here
                if (dbSQLHelperOwner && sqlHelper != null)
                {
                    sqlHelper.Dispose();
                    sqlHelper = null;
                }
            }

            return err;
        }
    }
}
