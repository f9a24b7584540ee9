/*
 * Handles the session commands that switch the current fiscal year and VAT period, and those that
 * read, import, rename and delete license data. Period switches look up rows through TzDBManager,
 * store the chosen IDs in the user-client record, refresh sqlHelper.UserClientCache, and update
 * the in-memory fiscalYearID and vatPeriodID fields. Results go back to the caller as DataTables
 * in ds_out, mostly through AddOutTable, and failures go back as TzCommandError codes.
 * InitNetClient sets the startup order: input check, admin rights, client lookup by name,
 * SetClient, InitClientData, then SetGlobalFiscalYear. License commands work on the shared
 * TzLicenseServer.LicenseInstance or on a per-company license file chosen by group name, and the
 * ones that change a company license refuse a name that maps to license.lic.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using JalraRex.MasterDB;
using IxtaVik;

namespace JalraRex
{
    // +++ Class +++++++++++++++++++++++++++++++
    #region TzNetClient
    public sealed partial class TzNetClient : INetClient
    {
        #region Internal funcs

        /// <summary>
        /// Switches the session to another fiscal year of the current client, chosen by ID or, when
        /// fiscalYearID_New is -1, by its start date. It then picks the VAT period that holds
        /// today's date, clamped into that year. The five period IDs are saved first so the finally
        /// block can restore them if err ends up holding an error. Outside internal calls it also
        /// writes the choice to the user-client record, lets OnAT.GetFiscalYearDefaults work on
        /// ds_out, and returns the year, VAT period and number-range tables.
        /// </summary>
        internal TzCommandError SetGlobalFiscalYear(int fiscalYearID_New, DateTime fyDateFrom)
        {
            int fiscalYearIDOld = fiscalYearID;
            int vatPeriodIDOld = vatPeriodID;
            int previousFiscalYearIDOld = previousFiscalYearID;
            int prePreviousFiscalYearIDOld = prePreviousFiscalYearID;
            int nextFiscalYearIDOld = nextFiscalYearID;
            // err is not declared in this method, so the assignments below go to the class member,
            // and the finally block reads that same value. A literal error code returned before
            // fiscalYearID changes needs no rollback.
            try
            {
                TzDBManager dbMngTmp = new TzDBManager(this, TzTable.FiscalYears);
                // Check fiscal year ...
                dbMngTmp.SelFlt = dbMngTmp.SelFlt.All;
                dbMngTmp.FrnFlt = dbMngTmp.FrnFlt.Empty | TzFiscalYearFrnFilter.Client;
                // Filtering on ClientFID stops an ID that belongs to another client from matching;
                // that case ends in NoClientFiscalYear.
                dbMngTmp.Criteria.Add(TzFiscalYearFilter.ClientFID, TzSQLOperator.Equal, this.ClientID);
                if (fiscalYearID_New == -1)
                {
                    dbMngTmp.Criteria.Add(TzFiscalYearFilter.DateFrom, TzSQLOperator.Equal, fyDateFrom);
                }
                else
                {
                    dbMngTmp.Criteria.Add(TzFiscalYearFilter.ID, TzSQLOperator.Equal, fiscalYearID_New);
                }
                dbMngTmp.Order.Add(TzFiscalYearFilter.DateFrom);
                TzDataTable sqlTable = null;
                err = dbMngTmp.dbSelect(out sqlTable);
                if (err != TzCommandError.NoError)
                {
                    return err;
                }
                if (sqlTable.Rows.Count == 0)
                {
                    return TzCommandError.NoClientFiscalYear;
                }
                // Fiscal year found
                CurrentView = null; // MUST set to null to relocate all views !!!
                // The new ID is stored before SetPreviousFiscalYear runs. From here on, any error
                // return is undone by the finally block.
                fiscalYearID = sqlTable.Rows[0].ID;
                err = SetPreviousFiscalYear();
                if (err != TzCommandError.NoError)
                {
                    return err;
                }
                // VatPeriod
                int vatPeriodId = this.VatPeriodID;

                // The year's DateFrom and DateTo bounds come from the client cache, matched by
                // client GUID and year ID, not from sqlTable.
                TzDataRow focusFYRow = sqlHelper.ClientCache.FiscalYears.Where(fy => fy[TzFiscalYearFrnFilter.Client].GuidValue == ClientGUID && fy.ID == FiscalYearID).FirstOrDefault();

                DateTime date = DateTime.Now.Date;

                DateTime dateFrom = focusFYRow[TzFiscalYearFilter.DateFrom].DateValue;
                DateTime dateTo = focusFYRow[TzFiscalYearFilter.DateTo].DateValue;

                // Clamps today into the year: a date before DateFrom becomes DateFrom, and a date
                // after DateTo becomes DateTo. So when the selected year lies wholly in the past,
                // the search below lands on the period that holds the year's last day.
                if (date < dateFrom)
                {
                    date = dateFrom;
                }
                else if (date > dateTo)
                {
                    date = dateTo;
                }

                // From this client's cached VAT periods, takes the one whose range holds the date,
                // with both ends inclusive. Ordering by DateFrom makes the earliest period win if
                // ranges overlap.
                TzDataRow focusVPRow = (from vp in sqlHelper.ClientCache.VATPeriods
                                        where vp[TzVATPeriodFrnFilter.Client].GuidValue == ClientGUID
                                        orderby vp[TzVATPeriodFilter.DateFrom].DateValue
                                        where date >= vp[TzVATPeriodFilter.DateFrom].DateValue
                                              && date <= vp[TzVATPeriodFrnFilter.DateTo].DateValue
                                        select vp).FirstOrDefault();

                if (focusVPRow != null)
                {
                    vatPeriodId = focusVPRow.ID;
                }

                // When isInternal is true, only fiscalYearID and whatever SetPreviousFiscalYear
                // sets have changed. The VAT period found above is not stored, nothing is written
                // to the database, and no table is added to ds_out.
                if (isInternal == false)
                {
                    // VatPeriod
                    dbMngTmp.Table = TzTable.VatPeriods;
                    dbMngTmp.SelFlt = dbMngTmp.SelFlt.All;
                    dbMngTmp.Criteria.Add(TzVATPeriodFilter.ID, TzSQLOperator.Equal, vatPeriodId);
                    DataTable vatPeriodTable = null;
                    // The chosen period is read back so its full row can be returned to the
                    // caller.
                    err = dbMngTmp.dbSelect(out vatPeriodTable);
                    if (err != TzCommandError.NoError)
                    {
                        return err;
                    }
                    // NumRanges
                    dbMngTmp.Table = TzTable.NumRanges;
                    dbMngTmp.SelFlt = dbMngTmp.SelFlt.All;
                    dbMngTmp.FrnFlt = dbMngTmp.FrnFlt.Empty | TzNumRangeFrnFilter.Country;
                    // Number ranges are loaded for the newly set fiscal year and sorted by Nr.
                    dbMngTmp.Criteria.Add(TzNumRangeFilter.FiscalYearFID, TzSQLOperator.Equal, fiscalYearID);
                    dbMngTmp.Order.Add(TzNumRangeFilter.Nr);
                    DataTable numRangeTable = null;
                    err = dbMngTmp.dbSelect(out numRangeTable);
                    if (err != TzCommandError.NoError)
                    {
                        return err;
                    }
                    // Update cache !
                    dbMngTmp.Table = TzTable.UserClientView;
                    dbMngTmp.AutoSetDBID = true;
                    dbMngTmp.SelFlt = dbMngTmp.SelFlt.All;
                    dbMngTmp.FrnFlt = dbMngTmp.FrnFlt.All;
                    // Only the current fiscal year, current VAT period and Action columns are
                    // written; Action gets the current time as an SQL date-time value.
                    dbMngTmp.UpdFlt = dbMngTmp.UpdFlt.Empty | TzUserClientFilter.CurrentFiscalYearFID | TzUserClientFilter.CurrentVATPeriodFID | TzUserClientFilter.Action;
                    dbMngTmp.DataRow[TzUserClientFilter.Action].Value = TzIxtaVikHelper.SqlDateTime(DateTime.Now);
                    dbMngTmp.DataRow[TzUserClientFilter.CurrentFiscalYearFID].Value = fiscalYearID;
                    dbMngTmp.DataRow[TzUserClientFilter.CurrentVATPeriodFID].Value = vatPeriodId;
                    // The user-client row is matched on both UserID and ClientID, so other users
                    // of the same client keep their own current periods.
                    dbMngTmp.Criteria.Add(TzUserClientFilter.UserFID, TzSQLOperator.Equal, this.UserID);
                    dbMngTmp.Criteria.Add(TzUserClientFilter.ClientFID, TzSQLOperator.Equal, this.ClientID);
                    TzDataTable updatedTable = null;
                    err = dbMngTmp.dbUpdate(out updatedTable);
                    if (err != TzCommandError.NoError)
                    {
                        return err;
                    }
                    // Rows[0] of the update result is pushed into UserClientCache so that cached
                    // reads see the new IDs. After this, vatPeriodID takes the found period.
                    TzDataRow updatedRow = updatedTable.Rows[0];
                    sqlHelper.UserClientCache.Refresh(updatedRow);
                    // Change VatPeriodID too
                    this.vatPeriodID = vatPeriodId;
                    // Create fiscalyears defaults  !!! MUST BE CALLED AFTER ALL TABLES ARE CHANGED !!!
                    err = OnAT.GetFiscalYearDefaults(this, ds_out);
                    // An error from the defaults step returns before any output table is added, so
                    // a failed switch returns no partial year, VAT period or number-range data.
                    // The finally block then restores vatPeriodID along with the year IDs.
                    if (err != TzCommandError.NoError)
                    {
                        return err;
                    }
                    // All is ok, add output tables
                    AddOutTable(sqlTable);
                    AddOutTable(vatPeriodTable);
                    AddOutTable(numRangeTable);
                }
                return err;
            }
            finally
            {
                // Any error left in err restores all five saved IDs, so a failed switch leaves the
                // session on its previous periods. Database and cache writes already made are not
                // undone here.
                if (err != TzCommandError.NoError)
                {
                    fiscalYearID = fiscalYearIDOld;
                    vatPeriodID = vatPeriodIDOld;
                    previousFiscalYearID = previousFiscalYearIDOld;
                    prePreviousFiscalYearID = prePreviousFiscalYearIDOld;
                    nextFiscalYearID = nextFiscalYearIDOld;
                }
            }
        }

        /// <summary>
        /// Makes another VAT period of the current client the session's current one, chosen by ID
        /// or, when vatPeriodID_New is -1, by its start date. The choice is written to the
        /// user-client record and cache before vatPeriodID changes. The caller gets the period row
        /// plus a one-row Current table with the unchanged fiscal year ID and the new VAT period
        /// ID.
        /// </summary>
        internal TzCommandError SetGlobalVatPeriod(int vatPeriodID_New, DateTime vatPeriodDateFrom)
        {
            TzDBManager dbMngTmp = new TzDBManager(this, false);
            TzCommandError err = TzCommandError.NoError;
            // Get VatPeriod and check it
            dbMngTmp.Table = TzTable.VatPeriods;
            dbMngTmp.SelFlt = dbMngTmp.SelFlt.All;
            if (vatPeriodID_New == -1)
            {
                dbMngTmp.Criteria.Add(TzVATPeriodFilter.DateFrom, TzSQLOperator.Equal, vatPeriodDateFrom);
            }
            else
            {
                dbMngTmp.Criteria.Add(TzVATPeriodFilter.ID, TzSQLOperator.Equal, vatPeriodID_New);
            }
            // The ClientFID criterion keeps other clients' periods out of the result, so a foreign
            // ID ends in NoVatPeriod; the check on the row below repeats the test.
            dbMngTmp.Criteria.Add(TzVATPeriodFilter.ClientFID, TzSQLOperator.Equal, ClientID);
            DataTable vatPeriodTable = null;
            err = dbMngTmp.dbSelect(out vatPeriodTable);
            if (err != TzCommandError.NoError)
            {
                return err;
            }
            if (vatPeriodTable.Rows.Count == 0)
            {
                return TzCommandError.NoVatPeriod;
            }
            // VatPeriod found, check it
            TzDataRow vpRow = new TzDataRow(vatPeriodTable.Rows[0]);
            if (vpRow[TzVATPeriodFilter.ClientFID].IntValue != ClientID)
            {
                return TzCommandError.VATPeriodBelongsToOthClnt;
            }
            // After a date lookup the argument is still -1, so it is replaced by the ID of the row
            // found; the update and the output below use this value.
            vatPeriodID_New = vpRow.ID;

            TzDataTable updatedTable;
            dbMngTmp.Table = TzTable.UserClientView;
            dbMngTmp.AutoSetDBID = true;
            dbMngTmp.SelFlt = dbMngTmp.SelFlt.All;
            dbMngTmp.FrnFlt = dbMngTmp.FrnFlt.All;
            // Only CurrentVATPeriodFID and the Action timestamp are written; the stored current
            // fiscal year is left unchanged.
            dbMngTmp.UpdFlt = dbMngTmp.UpdFlt.Empty | TzUserClientFilter.CurrentVATPeriodFID | TzUserClientFilter.Action;
            dbMngTmp.DataRow[TzUserClientFilter.Action].Value = TzIxtaVikHelper.SqlDateTime(DateTime.Now);
            dbMngTmp.DataRow[TzUserClientFilter.CurrentVATPeriodFID].Value = vatPeriodID_New;
            dbMngTmp.Criteria.Add(TzUserClientFilter.UserFID, TzSQLOperator.Equal, this.UserID);
            dbMngTmp.Criteria.Add(TzUserClientFilter.ClientFID, TzSQLOperator.Equal, this.ClientID);


            err = dbMngTmp.dbUpdate(out updatedTable);
            if (err != TzCommandError.NoError)
            {
                return err;
            }
            // The first updated row refreshes UserClientCache so that later cached reads see the
            // new VAT period.
            TzDataRow updatedRow = updatedTable.Rows[0];
            sqlHelper.UserClientCache.Refresh(updatedRow);

            // The Current table holds the fiscal year ID in use and the new VAT period ID as one
            // row with two int columns.
            DataTable tmpCurrent = new DataTable("Current");
            tmpCurrent.Columns.Add("currFiscalYearFID", typeof(int));
            tmpCurrent.Columns.Add("currVatPeriodFID", typeof(int));

            DataRow tmpCurrentRow = tmpCurrent.NewRow();
            tmpCurrentRow["currFiscalYearFID"] = FiscalYearID;
            tmpCurrentRow["currVatPeriodFID"] = vatPeriodID_New;
            tmpCurrent.Rows.Add(tmpCurrentRow);

            // The in-memory ID is set only after the update succeeded. Every earlier error returns
            // before any field changes, so no rollback is needed here.
            vatPeriodID = vatPeriodID_New;
            AddOutTable(vatPeriodTable);
            AddOutTable(tmpCurrent);
            return TzCommandError.NoError;
        }

        /// <summary>
        /// Adds the current client's templates, sorted by Text, to the given DataSet rather than to
        /// ds_out, provided the user may read templates. Without that right it returns NoError and
        /// leaves ds unchanged.
        /// </summary>
        internal TzCommandError GetTemplates(DataSet ds)
        {
            TzCommandError err = TzCommandError.NoError;
            if (Access(TzAccessArea.Templates, TzAccessMethod.Read) == true)
            {
                TzDBManager dbMngTmp = new TzDBManager(this, false);
                dbMngTmp.Table = TzTable.Templates;
                dbMngTmp.SelFlt = dbMngTmp.SelFlt.All;
                dbMngTmp.Criteria.Add(TzTemplateFilter.ClientFID, TzSQLOperator.Equal, this.ClientID);
                dbMngTmp.Order.Add(TzTemplateFilter.Text);
                DataTable sqlTable;
                err = dbMngTmp.dbSelect(out sqlTable);
                if (err != TzCommandError.NoError)
                {
                    return err;
                }
                ds.Tables.Add(sqlTable);

            }
            return err;
        }

        /// <summary>
        /// Sets up a new session from a Settings table in TZ_CI.ds_in that carries clientName and
        /// fiscalYearName. When a client name is given, the client is found by name, made current
        /// with SetClient and its data initialised. Its fiscal year, the named one or else the one
        /// with the latest DateFrom, is then made current through SetGlobalFiscalYear. A null or
        /// white-space clientName leaves the session without a client and still returns NoError.
        /// </summary>
        internal TzCommandError InitNetClient()
        {
            TzCommandError err = TzCommandError.UndefinedErr;
            // Clients should send ds_in like this
            err = CheckOnInputValues(TZ_CI.ds_in, "Settings",
                1,
                "clientName", "System.String", -1,
                "fiscalYearName", "System.String", -1);
            if (err != TzCommandError.NoError)
            {
                return err;
            }

            // Admin rights are set as soon as the Settings input passes its check, whether or not
            // a client name follows.
            this.TZ_CI.SAR.SetAdminRights();

            if (this.TZ_CI.ds_in.Tables["Settings"].Rows[0].IsNull("clientName") == false)
            {
                string initClientName = (string)this.TZ_CI.ds_in.Tables["Settings"].Rows[0]["clientName"];
                // A DBNull fiscalYearName becomes null, so the newest year is picked.
                string initFickalYearName = this.TZ_CI.ds_in.Tables["Settings"].Rows[0]["fiscalYearName"] as string;

                if (!string.IsNullOrWhiteSpace(initClientName))
                {
                    // Set the Client
                    Guid clientGuid;
                    err = this.GetClientID(initClientName, out clientGuid);
                    if (err != TzCommandError.NoError)
                    {
                        return err;
                    }
                    err = this.SetClient(clientGuid);
                    if (err != TzCommandError.NoError)
                    {
                        return err;
                    }
                    // The fiscal-year query runs only after SetClient and InitClientData, and it
                    // filters on this.clientID.
                    this.InitClientData();

                    TzDBManager dbMngTmp = new TzDBManager(this, false);
                    TzDataTable sqlTable = null;

                    dbMngTmp.Table = TzTable.FiscalYears;
                    // Only the ID column is selected. Ordering by DateFrom descending puts the
                    // newest year first, so Rows[0] is the client's latest fiscal year, or the
                    // latest year with the given name when one is set.
                    dbMngTmp.SelFlt = dbMngTmp.SelFlt.Empty | TzFiscalYearFilter.ID;
                    dbMngTmp.Criteria.Add(TzFiscalYearFilter.ClientFID, TzSQLOperator.Equal, this.clientID);
                    dbMngTmp.Order.Add(TzFiscalYearFilter.DateFrom, SortOrder.Descending);
                    if (!string.IsNullOrWhiteSpace(initFickalYearName))
                    {
                        dbMngTmp.Criteria.Add(TzFiscalYearFilter.Name, TzSQLOperator.Equal, initFickalYearName);
                    }
                    err = dbMngTmp.dbSelect(out sqlTable);
                    if (err != TzCommandError.NoError)
                    {
                        return err;
                    }
                    // An unknown fiscal year name leaves the table empty and is reported as
                    // NoClientFiscalYear. The ID is always passed, so DateTime.MinValue is not used.
                    if (sqlTable.Rows.Count == 0)
                    {
                        return TzCommandError.NoClientFiscalYear;
                    }
                    err = this.SetGlobalFiscalYear(sqlTable.Rows[0][TzFiscalYearFilter.ID].IntValue, DateTime.MinValue);
                    if (err != TzCommandError.NoError)
                    {
                        return err;
                    }
                }
            }
            return TzCommandError.NoError;
        }

        /// <summary>
        /// Resolves a client name to its GlobalUID through the client cache, comparing with
        /// EqualNoCase against each trimmed cached name. Two or more hits give ClientNameNotUnique
        /// and none gives ClientNameNotFound; in both cases clientGuid stays Guid.Empty.
        /// </summary>
        internal TzCommandError GetClientID(string clientName, out Guid clientGuid)
        {
            clientGuid = Guid.Empty;

            var matchingClients = sqlHelper.ClientCache.Clients.Where(c => c[TzClientFilter.Name].StringTrimValue.EqualNoCase(clientName)).ToList();

            if (matchingClients.Count > 1)
            {
                return TzCommandError.ClientNameNotUnique;
            }
            if (matchingClients.Count == 0)
            {
                return TzCommandError.ClientNameNotFound;
            }
            clientGuid = matchingClients[0][TzClientFilter.GlobalUID].GuidValue;

            return TzCommandError.NoError;
        }

        /// <summary>
        /// Builds a one-row LicenseInfo table with the license server's connection string, a
        /// license instance's XML and current installation code, and three user counts. The
        /// instance is the shared TzLicenseServer.LicenseInstance unless a company name is known,
        /// either from the input or, for an isUUL session, from the user's licenseName. In that
        /// case a separate instance is built on that company's license file.
        /// </summary>
        internal TzCommandError GetLicenseInfo()
        {
            string companyName = string.Empty;
            // A missing or invalid LicenseInfo input is not an error here; companyName simply
            // stays empty.
            if (CheckOnInputValues(ds_in, "LicenseInfo", 1, "companyName", "System.String", -1) == TzCommandError.NoError)
            {
                companyName = ds_in.Tables["LicenseInfo"].Rows[0]["companyName"].ToString().Trim();
            }
            // An isUUL session with no explicit company uses the license name stored on its own
            // user account.
            if (string.IsNullOrEmpty(companyName) && isUUL == true)
            {
                UserAccount user = sqlHelper.UserService.GetUser(Login, false, true);
                companyName = user.licenseName;
            }
            TzServerLicenseInstance licInstance = TzLicenseServer.LicenseInstance;
            if (!string.IsNullOrEmpty(companyName))
            {
                licInstance = new TzServerLicenseInstance(TzLicenseManager.GetFileNameByGroup(companyName));
            }
            // Init runs with the application password on whichever instance was chosen, before its
            // XML and installation code are read.
            licInstance.Init(TzLicenseServer.ApplicationSecurityPassword);

            // To avoid the circular reference error, we save data in DataTable instead of return LicenseInstance object here.
            DataTable dtLicenseInfo = new DataTable("LicenseInfo");
            dtLicenseInfo.Columns.Add("connectionString", typeof(string));
            dtLicenseInfo.Columns.Add("licenseXML", typeof(string));
            dtLicenseInfo.Columns.Add("currentinstallationcode", typeof(string));
            dtLicenseInfo.Columns.Add("obbenixUsersCount", typeof(int));
            dtLicenseInfo.Columns.Add("webUsersCount", typeof(int));
            dtLicenseInfo.Columns.Add("apiUsersCount", typeof(int));

            DataRow row = dtLicenseInfo.NewRow();
            dtLicenseInfo.Rows.Add(row);
            row["connectionString"] = TzLicenseServer.GetConnectionString();
            row["licenseXML"] = licInstance.LicenseXML;
            row["currentinstallationcode"] = licInstance.GetCurrentInstallationCode();

            // The three user counts come from a separately built TzLicenseInstance, not from
            // licInstance, each read from the license item stored under its TzLicenseItemType.
            TzLicenseInstance tmpLicenseInstance = new TzLicenseInstance(false, string.Empty);

            var licenseItemObbenix = tmpLicenseInstance.AllLicenseItems[TzLicenseItemType.AllowedUserAccounts] as TzUserAccountLicenseItem;
            row["obbenixUsersCount"] = ((TzLicenseItemBase)licenseItemObbenix).RestrictionCount;

            var licenseItemWeb = tmpLicenseInstance.AllLicenseItems[TzLicenseItemType.WebUserPackage] as TzWebUserPackage;
            row["webUsersCount"] = licenseItemWeb.TotalWebUserCount;

            var licenseItemApi = tmpLicenseInstance.AllLicenseItems[TzLicenseItemType.ApiUser] as TzApiUser;
            row["apiUsersCount"] = ((TzLicenseItemBase)licenseItemApi).RestrictionCount;

            // If ds_out already holds a LicenseInfo table, the new one is built but not added, so
            // the first table in a request is kept.
            if (!ds_out.Tables.Contains("LicenseInfo"))
            {
                AddOutTable(dtLicenseInfo);
            }
            // For a non-empty company name, the instance built above for it is finished with Done
            // after its data has been copied into the row.
            if (companyName != string.Empty)
            {
                licInstance.Done();
            }
            return TzCommandError.NoError;
        }

        /// <summary>
        /// Returns the CompanyLicense table for all company licenses. It also adds the LicenseInfo
        /// table unless ds_out already has one, and GetLicenseInfo builds it from the same ds_in.
        /// </summary>
        internal TzCommandError GetCompanyLincenses()
        {
            DataTable dtLicense = null;
            TzCommandError err = GetCompanyLincses(ref dtLicense);
            if (err != TzCommandError.NoError) { return err; }
            AddOutTable(dtLicense);
            if (!ds_out.Tables.Contains("LicenseInfo"))
            {
                err = GetLicenseInfo();
                if (err != TzCommandError.NoError)
                {
                    return err;
                }
            }
            return TzCommandError.NoError;
        }

        /// <summary>
        /// Fills dtLicense with one row per license that TzLicenseManager.GetCompanyLicenses
        /// returns for groupName; the empty default is passed through unchanged. Each row gives the
        /// user limit, how many active group-license accounts carry the license's name, and the
        /// difference as free seats. isActive is set in a second pass once every license code has
        /// been seen.
        /// </summary>
        internal TzCommandError GetCompanyLincses(ref DataTable dtLicense, string groupName = "")
        {
            dtLicense = new DataTable("CompanyLicense");
            dtLicense.Columns.Add("licenseName", typeof(string));
            dtLicense.Columns.Add("companyName", typeof(string));
            dtLicense.Columns.Add("usersCount", typeof(int));
            dtLicense.Columns.Add("usedUsers", typeof(int));
            dtLicense.Columns.Add("freeUsers", typeof(int));
            dtLicense.Columns.Add("licenseCode", typeof(string));
            dtLicense.Columns.Add("date", typeof(DateTime));
            dtLicense.Columns.Add("expirationDate", typeof(DateTime));
            dtLicense.Columns.Add("isActive", typeof(bool));

            // Accounts are filtered once, before the loop; only active accounts that use a group
            // license count as used seats.
            List<UserAccount> accounts = sqlHelper.UserAccounts.Where(x => x.useGroupLicense && !x.isInactive).ToList();
            List<string> getExpired = new List<string>();
            List<string> getOlder = new List<string>();

            foreach (TzLicenseInstance licInstance in TzLicenseManager.GetCompanyLicenses(groupName))
            {
                var obbenixLicense = licInstance.AllLicenseItems[TzLicenseItemType.AllowedUserAccounts] as ITzServerLicenseItem;
                // licName is the group name in lower case with each apostrophe doubled, and each
                // account's licenseName is compared against that form.
                string licName = licInstance.GroupName.ToLower().Replace("'", "''");
                DataRow row = dtLicense.NewRow();
                row["licenseName"] = licInstance.GroupName;
                row["licenseCode"] = licInstance.LicenseCode;
                row["companyName"] = licInstance.Company;
                row["usersCount"] = obbenixLicense.RestrictionCount;
                row["usedUsers"] = accounts.Count(x => TzIxtaVikHelper.EqualNoCase(licName, x.licenseName));
                // freeUsers is usersCount minus usedUsers. For example, a limit of 10 with 7
                // tagged accounts gives 3; more tagged accounts than the limit gives a negative
                // value.
                row["freeUsers"] = (int)row["usersCount"] - (int)row["usedUsers"];
                row["date"] = licInstance.LicenseDate;
                row["expirationDate"] = licInstance.ExpirationDate;
                dtLicense.Rows.Add(row);

                // getExpired records each license code the first time it appears, and getOlder
                // records each code seen again. For example, codes A, B, A give getExpired {A, B}
                // and getOlder {A}.
                if (getExpired.Contains(licInstance.LicenseCode))
                {
                    getOlder.Add(licInstance.LicenseCode);
                }
                else
                {
                    getExpired.Add(licInstance.LicenseCode);
                }
            }

            // A code in getOlder marks every row with that code inactive, including its first
            // occurrence, so in the A, B, A example both A rows get false and B gets true.
            foreach (DataRow row in dtLicense.Rows)
            {
                row["isActive"] = !getOlder.Contains(row["licenseCode"].ToString());
            }

            return TzCommandError.NoError;
        }


        /// <summary>
        /// Changes a license in one of two ways. When LicenseInfo has both companyName and
        /// newCompanyName, the company license file is renamed, accounts tagged with the old name
        /// are retagged, and nothing is imported. Otherwise licenseXML is imported into the shared
        /// server license, or into the company license named in the input or stored on an isUUL
        /// user's account. A failed import adds a LicenseError table.
        /// </summary>
        internal TzCommandError UpdateLicense()
        {
            TzCommandError err = TzCommandError.NoError;
            TzDBManager dbMngTmp = new TzDBManager(this, false);


            string companyName = string.Empty;
            TzServerLicenseInstance licInstance;
            string xml;
            int licReturn;

            if (CheckOnInputValues(ds_in, "LicenseInfo", 1, "companyName", "System.String", -1) == TzCommandError.NoError)
            {
                companyName = ds_in.Tables["LicenseInfo"].Rows[0]["companyName"].ToString().Trim();

                string license = TzLicenseManager.GetFileNameByGroup(companyName);

                // GetFileNameByGroup maps a company to its license file. A company mapping to
                // license.lic, compared trimmed and in lower case, is refused with
                // LicenseEditElement.
                if ("license.lic".ToLower().Trim() == license.ToLower().Trim())
                    return TzCommandError.LicenseEditElement;
                // Without a valid newCompanyName, control falls through to the XML import, still
                // using this companyName.
                if (CheckOnInputValues(ds_in, "LicenseInfo", 1, "newCompanyName", "System.String", -1) == TzCommandError.NoError)
                {
                    string newCompanyName = ds_in.Tables["LicenseInfo"].Rows[0]["newCompanyName"].ToString().Trim();

                    string file = TzLicenseManager.GetFileNameByGroup(newCompanyName);
                    if ("license.lic".ToLower().Trim() == file.ToLower().Trim())
                        return TzCommandError.LicenseEditElement;
                    // The file is renamed before the accounts are retagged; if the account update
                    // then fails, the error is returned with the file already renamed.
                    err = TzLicenseManager.RenameCompanyLicense(companyName, newCompanyName);
                    if (err != TzCommandError.NoError) { return err; }

                    dbMngTmp.Table = TzTable.UserAccounts;
                    dbMngTmp.DataRow[TzUserAccountFilter.LicenseName].Value = newCompanyName;
                    dbMngTmp.UpdFlt = dbMngTmp.UpdFlt.Empty | TzUserAccountFilter.LicenseName;
                    dbMngTmp.Criteria.Add(TzUserAccountFilter.LicenseName, TzSQLOperator.Equal, companyName);
                    err = dbMngTmp.dbUpdate();
                    if (err != TzCommandError.NoError) { return err; }
                    return TzCommandError.NoError;
                }
            }
            // licenseXML is required on every import path, including the one with a company name.
            err = CheckOnInputValues(ds_in, "LicenseInfo", 1, "licenseXML", "System.String", -1);
            if (err != TzCommandError.NoError)
            {
                return err;
            }
            // With no company in the input, an isUUL session reads its own account's LicenseName
            // from the database and gets the same license.lic check. Other sessions import into
            // the shared server instance.
            if (companyName == string.Empty && isUUL == true)
            {
                TzDataTable UUL;
                dbMngTmp.Table = TzTable.UserAccounts;
                dbMngTmp.SelFlt = dbMngTmp.SelFlt.Empty | TzUserAccountFilter.LicenseName;
                dbMngTmp.Criteria.Add(TzUserAccountFilter.ID, TzSQLOperator.Equal, UserID);
                err = dbMngTmp.dbSelect(out UUL);
                if (err != TzCommandError.NoError) { return err; }
                companyName = UUL.Rows[0][TzUserAccountFilter.LicenseName].StringTrimValue;
                string license = TzLicenseManager.GetFileNameByGroup(companyName);
                if ("license.lic".ToLower().Trim() == license.ToLower().Trim())
                    return TzCommandError.LicenseEditElement;
            }
            licInstance = TzLicenseServer.LicenseInstance;
            if (companyName != string.Empty)
            {
                licInstance = new TzServerLicenseInstance(TzLicenseManager.GetFileNameByGroup(companyName));
            }
            licInstance.Init(TzLicenseServer.ApplicationSecurityPassword);
            xml = ds_in.Tables["LicenseInfo"].Rows[0]["licenseXML"].ToString();
            // Any return value other than 0 is treated as a failed import and is copied into the
            // LicenseError table as errorCode, next to the server's error message.
            licReturn = licInstance.ImportXMLLicense(xml);
            if (licReturn != 0)
            {
                // This table is added straight to ds_out.Tables, not through AddOutTable.
                DataTable dt = ds_out.Tables.Add("LicenseError");
                dt.Columns.Add("errorCode", typeof(int));
                dt.Columns.Add("errorMessage", typeof(string));
                dt.Rows.Add(dt.NewRow());
                dt.Rows[0]["errorCode"] = licReturn;
                dt.Rows[0]["errorMessage"] = TzLicenseServer.GetErrorMessage();
                return TzCommandError.LicenseImportError;
            }
            // After a successful company import, that company's CompanyLicense rows are added to
            // the output.
            if (companyName != string.Empty)
            {
                DataTable dtLicense = null;
                err = GetCompanyLincses(ref dtLicense, companyName);
                if (err != TzCommandError.NoError) { return err; }
                AddOutTable(dtLicense);
            }

            return err;
        }

        /// <summary>
        /// Removes a company license, refusing with LicenseHasUsers while any active group-license
        /// account still carries that company name. The input name is trimmed and lower-cased
        /// before it is used for the file lookup, the count and the clear-up.
        /// </summary>
        internal TzCommandError DeleteCompanyLicense()
        {
            TzCommandError err = CheckOnInputValues(ds_in, "LicenseInfo", 1, "companyName", "System.String", -1);
            if (err != TzCommandError.NoError)
            {
                return err;
            }
            string company = ds_in.Tables["LicenseInfo"].Rows[0]["companyName"].ToString().Trim().ToLower();

            string license = TzLicenseManager.GetFileNameByGroup(company);

            if ("license.lic".ToLower().Trim() == license.ToLower().Trim())
                return TzCommandError.LicenseEditElement;
            TzDBManager dbMngTmp = new TzDBManager(this, false);
            TzServerLicenseInstance licInstance = TzLicenseServer.LicenseInstance;
            int count = 0;

            dbMngTmp.Table = TzTable.UserAccounts;
            dbMngTmp.Criteria.Add(TzUserAccountFilter.LicenseName, TzSQLOperator.Equal, company);
            dbMngTmp.Criteria.Add(TzUserAccountFilter.UseGroupLicence, TzSQLOperator.Equal, true);
            dbMngTmp.Criteria.Add(TzUserAccountFilter.IsInactive, TzSQLOperator.Equal, false);
            // The count covers only accounts matching all three criteria: the same license name,
            // group license in use, and account active.
            err = dbMngTmp.dbCount(out count);
            if (err != TzCommandError.NoError) { return err; }
            if (count > 0)
                return TzCommandError.LicenseHasUsers;

            // The license is removed before any account is touched. The update below then blanks
            // LicenseName on accounts still carrying the name, such as inactive accounts or ones
            // not using a group license.
            TzLicenseManager.RemoveCompanyLicense(company);

            dbMngTmp.Table = TzTable.UserAccounts;
            dbMngTmp.DataRow[TzUserAccountFilter.LicenseName].Value = string.Empty;
            dbMngTmp.UpdFlt = dbMngTmp.UpdFlt.Empty | TzUserAccountFilter.LicenseName;
            dbMngTmp.Criteria.Add(TzUserAccountFilter.LicenseName, TzSQLOperator.Equal, company);
            err = dbMngTmp.dbUpdate();

            return err;
        }

        /// <summary>
        /// Imports an emergency code for the logged-in user and returns the license XML in a
        /// one-row LicenseInfo table. While the server license status is Ok, the code is refused
        /// with LicenseOk. A nonzero result from ImportEmergency gives EmergencyImportError.
        /// </summary>
        internal TzCommandError SetEmergencyCode()
        {
            TzCommandError err = CheckOnInputValues(ds_in, "LicenseInfo", 1, "emergencyCode", "System.String", -1);
            if (err != TzCommandError.NoError)
            {
                return err;
            }
            if (TzLicenseServer.Status == TzLicenseStatus.Ok)
            {
                return TzCommandError.LicenseOk;
            }
            string emergencyCode = ds_in.Tables["LicenseInfo"].Rows[0]["emergencyCode"].ToString();
            if (TzLicenseServer.ImportEmergency(Login, emergencyCode) != 0)
            {
                return TzCommandError.EmergencyImportError;
            }
            DataTable dtLicenseInfo = new DataTable("LicenseInfo");
            dtLicenseInfo.Columns.Add("licenseXML", typeof(string));
            DataRow row = dtLicenseInfo.NewRow();
            dtLicenseInfo.Rows.Add(row);
            // The XML is read from the shared server instance after the emergency import has run.
            row["licenseXML"] = TzLicenseServer.LicenseInstance.LicenseXML;
            AddOutTable(dtLicenseInfo);
            return err;
        }

        #endregion
    }
    #endregion
}
