using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Security.Cryptography;

using TelbeNix;
using IxtaVik;
using JalraRex.Utils;

namespace JalraRex
{
    public sealed partial class TzNetClient : INetClient, IDisposable, IQueryManager, IDBInfo, IObbenixInstanceManager, IDBInterface, IDBInfoProvider, IErrorManager
    {
        /// <summary>
        /// Takes the client GUID from the first row of the input "Client" table, once
        /// CheckOnInputValues has accepted that table and its Guid-typed GUID column. It then picks
        /// that client's rows out of the cached user-client links and returns them as one output
        /// table of user names. No database query is run here, so the result is only as current as
        /// UserClientCache.
        /// </summary>
        internal TzCommandError bllGetAssignedUsers()
        {
            TzCommandError err = TzCommandError.Ok;
            if ((err = CheckOnInputValues(ds_in, "Client", 1, "GUID", "System.Guid")) != TzCommandError.Ok) return err;
            DataTable dtClient = ds_in.Tables["Client"];
            Guid clientGuid = (Guid) dtClient.Rows[0]["GUID"];

            // Matching compares GuidValue with the requested GUID. Sorting uses StringTrimValue,
            // so padded user names order the same as their trimmed text.
            List<TzDataRow> list = sqlHelper.UserClientCache.UserClients.Where (
                            x => x[TzUserClientFrnFilter.ClientGUID].GuidValue == clientGuid
                            ).OrderBy(x=>x[TzUserClientFrnFilter.UserName].StringTrimValue).ToList();
            // The matching cached rows are added to a new UserClient table so that it can be
            // exported with a column filter.
            TzDataTable dt = new TzDataTable (TzTable.UserClient);
            foreach(TzDataRow dr in list) dt.Rows.Add(dr);

            // The filter is EmptyFilter plus UserName alone, so the exported table is narrowed to
            // the user name of each link.
            AddOutTable (dt.Export(TzFilter.EmptyFilter | TzUserClientFrnFilter.UserName), null, true);

            return err;
        }
        /// <summary>
        /// The wizard's opening command hands all its work to GetDBStoragesAndClients and returns
        /// that call's error code unchanged.
        /// </summary>
        internal TzCommandError bllClientWizard()
        {
            return GetDBStoragesAndClients();
        }

        /// <summary>
        /// Validates the requested client GUID, closes out any client the session already has open,
        /// and checks the client's password. It then reads the client record and its countries,
        /// currencies, languages, fiscal-year range, MandaLink rows and default printer into
        /// separate output tables. Each step returns at its first non-Ok code, so later tables are
        /// never added after a failure. The err assigned here is the class's shared field, not a
        /// local.
        /// </summary>
        internal TzCommandError bllGetClient()
        {
            DataSet ds = this.ds_in;
            DataSet dsOut = this.ds_out;

            if ((err = CheckOnInputValues(ds, "Client", 1, "GUID", "System.Guid")) != TzCommandError.Ok) return err;
            DataTable dtClient = ds.Tables["Client"];
            Guid clientGuid = (Guid) dtClient.Rows[0]["GUID"];

            // When a client is already open, its config is saved inside a fresh SQL session on the
            // current database. That session is closed with DoneSQL only when a different client
            // is requested. When the same client is requested, the session stays as it is until
            // the InitSQL call below.
            if (this.ClientGUID != Guid.Empty)
            {
                err = sqlHelper.InitSQL(null, null, true, true, false, false, true, null, true, false, null, false, null);
                if (err != TzCommandError.Ok) return err;
                err = SaveClientConfig();
                if (err != TzCommandError.Ok) return err;
                if (this.ClientGUID != clientGuid)
                {
                    err = sqlHelper.DoneSQL(err, false);
                    if (err != TzCommandError.Ok) return err;
                }
            }

            int clientID = -1;
            // FindDB maps the GUID to its database and also returns the client's numeric id
            // through clientID. Every query below filters on that id.
            ObbenixDB db = sqlHelper.FindDB(clientGuid, out clientID, false);
            if (db == null)
            {
                return TzCommandError.ClientNotFound;
            }
            
            // A session on the client's own database is opened first, because VerifyClientPass and
            // every select below run against it.
            err = sqlHelper.InitSQL(db, null, true, false, false, false, true, null, true, false, null, false, null);
            if (err != TzCommandError.Ok) return err;

            // The password check comes before any client data is read, so a failed check returns
            // before any output table has been added.
            err = VerifyClientPass(clientGuid);
            if (err != TzCommandError.Ok) return err;
                
            #region Get Client Info
            TzDBManager dbm = new TzDBManager(this, TzTable.Client);
            // XOR against All removes Password and Logo from the selected columns, so neither
            // value reaches the output.
            dbm.SelFlt = dbm.SelFlt.All ^ TzClientFilter.Password ^ TzClientFilter.Logo;
            // The foreign filter adds the joined display fields to the client row: GUID, names,
            // code, number, and the code and name of each of the three currencies.
            dbm.FrnFlt = dbm.FrnFlt.Empty | (TzFilter.EmptyFilter | TzClientFrnFilter.Empty | TzClientFrnFilter.ClientGUID | TzClientFrnFilter.ClientName | TzClientFrnFilter.ShortName
            | TzClientFrnFilter.ClientCode | TzClientFrnFilter.DatCurrCode | TzClientFrnFilter.DatCurrName
            | TzClientFrnFilter.ClientNo | TzClientFrnFilter.FrgnCurrCode | TzClientFrnFilter.FrgnCurrName | TzClientFrnFilter.RepCurrCode | TzClientFrnFilter.RepCurrName);
            dbm.Criteria.Add(TzClientFilter.ID, TzSQLOperator.Equal, clientID);
            dbm.SetParam(TzFieldParam.UserID, TZ_CI.UserID);
            DataTable dt = null;
            err = dbm.dbSelect(out dt);
            if (err != TzCommandError.Ok) return err;
            #endregion Get Client Info

            #region Get Country Info
            // The same manager is reused for each table below. Each block sets the table, the
            // selected columns and a criterion on clientID.
            dbm.Table = TzTable.Country;
            dbm.SelFlt = dbm.SelFlt.All ^ TzCountryFilter.Instance;
            dbm.Criteria.Add(TzCountryFilter.Instance, TzSQLOperator.Equal, clientID);

            DataTable dtCountry = null;
            err = dbm.dbSelect(out dtCountry);
            if (err != TzCommandError.Ok) return err;
            #endregion Get Country Info

            #region Get Currency Info
            dbm.Table = TzTable.Currency;
            // Only ID, Code and Name are selected here, ordered by currency code.
            dbm.SelFlt = dbm.SelFlt.Empty | TzCurrencyFilter.ID | TzCurrencyFilter.Code | TzCurrencyFilter.Name;
            dbm.Criteria.Add(TzCurrencyFilter.Instance, TzSQLOperator.Equal, clientID);
            dbm.Order.Add(TzCurrencyFilter.Code);

            DataTable dtCurrency = null;
            err = dbm.dbSelect(out dtCurrency);
            if (err != TzCommandError.Ok) return err;
            #endregion Get Currency Info

            #region Get Language Info
            dbm.Table = TzTable.Language;
            dbm.SelFlt = dbm.SelFlt.All ^ TzLanguageFilter.Instance;
            dbm.Criteria.Add(TzLanguageFilter.Instance, TzSQLOperator.Equal, clientID);

            DataTable dtLanguage = null;
            err = dbm.dbSelect(out dtLanguage);
            if (err != TzCommandError.Ok) return err;
            #endregion Get Language Info

            #region Get FiscalYear Info
            dbm.Table = TzTable.FiscalYear;
            dbm.SelFlt = dbm.SelFlt.Empty | TzFiscalYearFilter.WorkDateFrom | TzFiscalYearFilter.WorkDateUntil;
            dbm.Criteria.Add(TzFiscalYearFilter.ClientFID, TzSQLOperator.Equal, clientID);
            // Fiscal years are read in ascending DateFrom order, so row 0 is the earliest year and
            // the last row is the latest one.
            dbm.Order.Add(TzFiscalYearFilter.DateFrom, System.Windows.Forms.SortOrder.Ascending);

            TzDataTable dtFiscalYears = null;
            err = dbm.dbSelect(out dtFiscalYears);
            if (err != TzCommandError.Ok) return err;
            // The code expects at least one fiscal-year row. With three years, maxidx is 2: the
            // work start is read from row 0 and the work end from row 2, so the range covers all
            // years together.
            int maxidx = dtFiscalYears.Rows.Count - 1;

            DateTime dateFrom = dtFiscalYears.Rows[0][TzFiscalYearFilter.WorkDateFrom].DateTimeValue;
            DateTime dateUntil = dtFiscalYears.Rows[maxidx][TzFiscalYearFilter.WorkDateUntil].DateTimeValue;

            // A single-row table reports that overall work-date range as docdateFrom and
            // docdateUntil.
            DataTable dtFYInfo = new DataTable("FiscalYearInfo");
            dtFYInfo.Columns.Add("docdateFrom", typeof(DateTime));
            dtFYInfo.Columns.Add("docdateUntil", typeof(DateTime));
            DataRow row = dtFYInfo.NewRow();
            row["docdateFrom"] = dateFrom;
            row["docdateUntil"] = dateUntil;
            dtFYInfo.Rows.Add(row);
            #endregion Get FiscalYear Info

            #region Get ManualDate Info
            dbm.Table = TzTable.MandaLink;
            dbm.SelFlt = dbm.SelFlt.All;
            dbm.Criteria.Add(TzMandaLinkFilter.Instance, TzSQLOperator.Equal, clientID);

            DataTable dtManualDates = null;
            err = dbm.dbSelect(out dtManualDates);
            if (err != TzCommandError.Ok) return err;
            #endregion Get ManualDate Info

            #region Get ClientConfigString Info
            string sClientConfigString = string.Empty;
            TzDataTable dtDefPrinter = null;
            dbm.Table = TzTable.Printer;
            dbm.SelFlt = dbm.SelFlt.Empty | TzIsDefaultFilter.IsDefault | TzIsDefaultFilter.PrinterName | TzIsDefaultFilter.PrinterConfigString
                | TzIsDefaultFilter.PaperBin | TzIsDefaultFilter.PaperSize | TzIsDefaultFilter.Orientation | TzIsDefaultFilter.Duplex | TzIsDefaultFilter.UsedInCalculation;
            dbm.Criteria.Add(TzIsDefaultFilter.Instance, TzSQLOperator.Equal, clientID);
            err = dbm.dbSelect(out dtDefPrinter);
            if (err != TzCommandError.Ok) return err;
            // The config string is extracted only when the client has printer rows. Otherwise it
            // stays an empty string, and the "Current" row still gets added.
            if (dtDefPrinter.Rows.Count > 0) sClientConfigString = ConfigHelper.ExtractConfigString(dtDefPrinter, "");
            // The one-row "Current" table carries the config string as a single column.
            DataTable dtClientItems = new DataTable("Current");
            dtClientItems.Columns.Add("clientConfigString", typeof(string));
            DataRow clientItemRow = dtClientItems.NewRow();
            clientItemRow["clientConfigString"] = sClientConfigString;
            dtClientItems.Rows.Add(clientItemRow);
            #endregion Get ClientConfigString Info

            
            // Output tables are added in this order. The printer table goes through the
            // AddOutTable overload without the null and true arguments used for every other table.
            AddOutTable(dt, null, true);
            AddOutTable(dtCountry, null, true);
            AddOutTable(dtCurrency, null, true);
            AddOutTable(dtLanguage, null, true);
            AddOutTable(dtFYInfo, null, true);
            AddOutTable(dtManualDates, null, true);
            AddOutTable(dtDefPrinter);
            AddOutTable(dtClientItems, null, true);

            return TzCommandError.Ok;
        }

        /// <summary>
        /// Creates a client from one of three sources. It can export an existing template client's
        /// data, read an XML setup string, or build a bare client from the input Client row plus
        /// one default fiscal year. Template-based data is then reset: client identity fields, a
        /// single fiscal year, trimmed VAT periods, number ranges, balances and user links. The
        /// result is imported into the database named by strCode.
        /// </summary>
        internal TzCommandError bllNewClient()
        {
            DataSet ds = this.ds_in;
            DataSet dsOut = this.ds_out;

            DataTable dt = null;
            TzCommandError err = TzCommandError.Ok;
            TzDataTable dataTable = new TzDataTable(TzTable.TemplateClient, ds_in);

            Guid templateClientGUID = Guid.Empty;
            int templateFiscalYearID = -1;
            string clientCode = "";
            string name = "New Client";
            // Without template input, the new fiscal year is the current calendar year. fyName is
            // the single year when both ends fall in the same year. Otherwise it joins both years
            // with a slash, so a year running from Y into Y+1 is named "Y/Y+1".
            DateTime dateFrom = new DateTime(DateTime.Now.Year, 1, 1);
            DateTime dateUntil = new DateTime(DateTime.Now.Year, 12, 31);
            string fyName = dateFrom.Year != dateUntil.Year ? dateFrom.Year.ToString() + "/" + dateUntil.Year.ToString() : dateFrom.Year.ToString();
            bool excludeSysTable = false;
            string strSetUp = null;
            string strCode = null;

            // A TemplateClient input row overrides every default above, after its listed columns
            // have passed CheckInputValues.
            if (dataTable.Rows.Count > 0)
            {
                if((err = TzDataManager.CheckInputValues(this, TzTable.TemplateClient, 1, TzFilter.EmptyFilter | TzTemplateClientFilter.ID | TzTemplateClientFilter.Name | TzTemplateClientFilter.TemplateClientID | TzTemplateClientFilter.DateFrom | TzTemplateClientFilter.DateUntil | TzTemplateClientFilter.ExcludeSysTable | TzTemplateClientFilter.SetUp | TzTemplateClientFilter.Code)) != TzCommandError.Ok) return err;
                TzDataRow dr = dataTable.Rows[0];
                templateClientGUID = dr[TzTemplateClientFilter.TemplateClientID].GuidValue;
                // The template fiscal year id stays -1 unless the template database yields a
                // fiscal year in the export branch.
                templateFiscalYearID = -1;
                clientCode = dr[TzTemplateClientFilter.ID].StringTrimValue;
                name = dr[TzTemplateClientFilter.Name].StringTrimValue;
                dateFrom = dr[TzTemplateClientFilter.DateFrom].DateValue;
                dateUntil = dr[TzTemplateClientFilter.DateUntil].DateValue;
                fyName = dateFrom.Year != dateUntil.Year ? dateFrom.Year.ToString() + "/" + dateUntil.Year.ToString() : dateFrom.Year.ToString();
                excludeSysTable = dr[TzTemplateClientFilter.ExcludeSysTable].BooleanValue;
                strSetUp = dr[TzTemplateClientFilter.SetUp].StringValue;
                strCode = dr[TzTemplateClientFilter.Code].StringValue;
            }
            else
            {

                // Without a template row, the input must hold a Client table with code and name.
                // It is copied because a DataTable that belongs to ds_in cannot also be added to
                // DsTypes later.
                if ((err = TzDataManager.CheckInputValues(this, TzTable.Client, 1, TzFilter.EmptyFilter | TzClientFilter.ClientCode | TzClientFilter.ClientName)) != TzCommandError.Ok) return err;
                dt = ds.Tables["Client"].Copy();
                // A plain client is made in the session's database (its client's, else its user's, else the instance's first).
                strCode = sqlHelper.GetDB()?.ID;
            }

            // An open client has its config saved and the session's temp table dropped. The
            // session is then closed in every case, unlike in bllGetClient, because the new client
            // is imported into its own database.
            if (this.ClientGUID != Guid.Empty)
            {
                err = sqlHelper.InitSQL(null, null, true, true, false, false, true, null, true, false, null, false, null);
                if (err != TzCommandError.Ok) return err;
                err = SaveClientConfig();
                if (err != TzCommandError.Ok) return err;

                err = sqlHelper.DBM.dbCheckAndDeleteTable(TzDBDataViewManager.GetTempTableName(this));
                if (err != TzCommandError.Ok) return err;
                err = sqlHelper.DoneSQL(err, false);
                if (err != TzCommandError.Ok) return err;
            }

            // System tables are included in the created data set only when excludeSysTable is
            // false. The data set is disposed once the import returns.
            using (DataSet DsTypes = TzTypesSettings.CreateDS(!excludeSysTable))
            {
                TzExportSettings exportSettings = new TzExportSettings();
                exportSettings.ExportKind = TzExportKind.Client;
                exportSettings.SystemDataState = System.Windows.Forms.CheckState.Unchecked;
                // This list of tables bounds both the export and the later import, and it is also
                // used to strip other tables from an XML setup.
                exportSettings.TableFilter = TzFilter.EmptyFilter | TzTable.PrintRange | TzTable.PrintType | TzTable.Client | TzTable.Printer |
                    TzTable.FiscalYear | TzTable.NumRange | TzTable.NumRangeType | TzTable.NumRangeStatus | TzTable.VATPeriod |
                    TzTable.Country | TzTable.Language | TzTable.Currency | TzTable.Menu | TzTable.VAT |
                    TzTable.BasicPaymentType | TzTable.BillingPeriodType | TzTable.Sums | TzTable.GlbBus |
                    TzTable.Factor | TzTable.LanguagePhrase | TzTable.CurrencyRate | TzTable.KostStelle | TzTable.KostTraeger |
                    TzTable.AccountCostSummary | TzTable.PostingTextState | TzTable.VersionInfo | TzTable.VATDetail | TzTable.VATPeriodMode |
                    TzTable.VATGroupDetail | TzTable.VATPeriodGroup | TzTable.ClientMemo | TzTable.PaymentMethod | TzTable.ActLangPhrase |
                    TzTable.BankAccount | TzTable.COA | TzTable.COATreeView | TzTable.AccountArea | TzTable.Account | TzTable.PaymentTerm | TzTable.PaymentTermDetail | TzTable.DocumentType | TzTable.UserClient;
                bool dbInProgress = false;
                TzImportSettings importSettings;
                ObbenixDB db;
                // The three branches fill DsTypes in different ways. dbInProgress marks the two
                // template-based sources whose rows must be reset before the import.
                if (excludeSysTable)
                {

                    int webClientID = -1;
                    ObbenixDB sourceDb = this.sqlHelper.DB;
                    // With no template GUID, the export reads from the session's current database
                    // and webClientID stays -1.
                    if (templateClientGUID != Guid.Empty)
                    {
                        sourceDb = this.sqlHelper.FindDB(templateClientGUID, out webClientID, false);
                    }

                    // The session is opened on the template's source database so that the
                    // fiscal-year lookup and the export both read from it.
                    err = sqlHelper.InitSQL(sourceDb, null, true, true, false, false, true, null, true, true, null, false, null);
                    if (err != TzCommandError.Ok) return err;

                    TzDBManager dbm = sqlHelper.DBM;
                    dbm.Table = TzTable.FiscalYear;
                    dbm.SelFlt = dbm.SelFlt.Empty | TzFiscalYearFilter.ID;
                    dbm.Criteria.Add(TzFiscalYearFilter.Instance, TzSQLOperator.Equal, webClientID);
                    // Descending DateFrom order puts the latest fiscal year in row 0, so its ID
                    // becomes the template fiscal year for the export.
                    dbm.Order.Add(TzFiscalYearFilter.DateFrom, System.Windows.Forms.SortOrder.Descending);

                    TzDataTable dtFiscalYears = null;
                    err = dbm.dbSelect(out dtFiscalYears);
                    if (err != TzCommandError.Ok) return err;
                    if (dtFiscalYears.Rows.Count > 0) templateFiscalYearID = dtFiscalYears.Rows[0].ID;

                    // Export fills DsTypes with the template client's data for that client id and
                    // fiscal year, with validation switched off.
                    err = new TzDataManager(this, false) { withValidation = false, clientID = webClientID, fiscalYearID = templateFiscalYearID }.Export(exportSettings, DsTypes);
                    if (err != TzCommandError.Ok) return err;
                    dbInProgress = true;
                }
                else if (!string.IsNullOrEmpty(strSetUp))
                {
                    using (StringReader sr = new StringReader(strSetUp))
                    {
                        TzXmlReader.ReadXml(DsTypes, sr);
                    }

                    // XOR of the full table set with the export filter gives the tables outside
                    // the filter. Each of them found in the XML is removed, so the setup cannot
                    // bring in other tables.
                    foreach(TzTable table in TzTableProvider.Instance.AllTableFilter ^ exportSettings.TableFilter)
                    {
                        TzTableInfo ti = TzTableProvider.Instance[table];
                        if(DsTypes.Tables.Contains(ti.TableName)) DsTypes.Tables.Remove(ti.TableName);
                    }
                    dbInProgress = true;
                }
                else
                {
                    // Bare path: the input Client copy replaces the type set's Client table, and
                    // one fiscal-year row is built from the default or template dates.
                    dbInProgress = false;
                    DsTypes.Tables.Remove("Client");
                    DsTypes.Tables.Add(dt);
                    // Its first fiscal year is the default one above, where its VAT period starts.
                    TzDataRow fiscalYearDataRow = new TzDataRow(TzTable.FiscalYear);
                    fiscalYearDataRow[TzFiscalYearFilter.Name].Value = fyName;
                    fiscalYearDataRow[TzFiscalYearFilter.DateFrom].Value = dateFrom;
                    fiscalYearDataRow[TzFiscalYearFilter.DateUntil].Value = dateUntil;
                    fiscalYearDataRow[TzFiscalYearFilter.WorkDateFrom].Value = dateFrom;
                    fiscalYearDataRow[TzFiscalYearFilter.WorkDateUntil].Value = dateUntil;
                    fiscalYearDataRow.ExportToDataRow(DsTypes.Tables[TzTableProvider.Instance.GetTableName(TzTable.FiscalYear)]);
                }

                if (dbInProgress)
                {
                    DataTable dtClient = null;
                    // The client, fiscal-year and VAT tables below are each rebuilt from existing
                    // rows: rows are read or copied, the table is cleared, and the wanted rows are
                    // exported back.
                    string tableName = TzTableProvider.Instance.GetTableName(TzTable.Client);
                    dtClient = DsTypes.Tables[tableName];
                    // Only the first client row is kept as the base. Identity fields come from the
                    // input, and paths, printer, users and fiscal-year dates are blanked or set to
                    // the SQL minimum.
                    TzDataRow drClient = new TzDataRow(dtClient.Rows[0], true);
                    drClient[TzClientFilter.ClientCode].Value = clientCode;
                    drClient[TzClientFilter.ClientName].Value = name;
                    drClient[TzClientFilter.IP].Value = string.Empty;
                    drClient[TzClientFilter.CatDir].Value = string.Empty;

                    drClient[TzClientFilter.CatDirServer].Value = string.Empty;
                    drClient[TzClientFilter.DefaultPrinter].Value = string.Empty;
                    drClient[TzClientFilter.AssignedUsers].Value = string.Empty;
                    drClient[TzClientFilter.FiscalyearDateFrom].Value = TzDataColumn.SqlMinDateTime;
                    drClient[TzClientFilter.FiscalyearDateUntil].Value = TzDataColumn.SqlMinDateTime;
                    drClient[TzClientFilter.LastVersionUpdate].Value = DateTime.Now;
                    // The version is set to the minimum, and creation and update times are set to
                    // now, so the imported client looks new.
                    drClient[TzClientFilter.ClientVersion].Value = TzVersion.MinVersion.ToString();
                    drClient[TzClientFilter.IsDocMultiMode].Value = false;
                    drClient[TzClientFilter.Program].Value = TzUtils.GetFileVersion();
                    drClient[TzClientFilter.CreateDate].Value = DateTime.Now;
                    dtClient.Clear();
                    drClient.ExportToDataRow(dtClient);

                    tableName = TzTableProvider.Instance.GetTableName(TzTable.FiscalYear);
                    dtClient = DsTypes.Tables[tableName];
                    // The first fiscal-year row is reused and given the new name, the date-only
                    // bounds, an open status and -1 as previous year.
                    TzDataRow fiscalYearDataRow = new TzDataRow(dtClient.Rows[0], true);
                    fiscalYearDataRow[TzFiscalYearFilter.Name].Value = fyName;
                    fiscalYearDataRow[TzFiscalYearFilter.DateFrom].Value = dateFrom.Date;
                    fiscalYearDataRow[TzFiscalYearFilter.DateUntil].Value = dateUntil.Date;
                    fiscalYearDataRow[TzFiscalYearFilter.WorkDateFrom].Value = dateFrom.Date;
                    fiscalYearDataRow[TzFiscalYearFilter.WorkDateUntil].Value = dateUntil.Date;
                    fiscalYearDataRow[TzFiscalYearFilter.IsClosed].Value = false;
                    fiscalYearDataRow[TzFiscalYearFilter.PrevFiscalYearID].Value = -1;

                    // Ids of every fiscal year after row 0 are collected before the table is
                    // cleared. Their number ranges are dropped further down, while row 0's ranges
                    // stay.
                    HashSet<int> fiscalYearIDList = new HashSet<int>();
                    for (int i = 1; i < dtClient.Rows.Count; i++)
                    {
                        fiscalYearIDList.Add((int) dtClient.Rows[i]["fiscalYearID"]);
                    }
                    dtClient.Clear();
                    fiscalYearDataRow.ExportToDataRow(dtClient);

                    tableName = TzTableProvider.Instance.GetTableName(TzTable.VATPeriod);
                    dtClient = DsTypes.Tables[tableName];
                    // VAT periods are sorted by start. Each period's DateUntil is set to the day
                    // before the next period's start. For example, starts on the 1st of months A
                    // and B make A end on the last day of month A. The last period keeps its own
                    // end.
                    DataRow[] rows = dtClient.Select("", "dateFrom ASC");
                    TzDataTable dtPeriod = new TzDataTable(TzTable.VATPeriod);
                    for (int i = 0; i < rows.Length; i++)
                    {
                        TzDataRow dr = new TzDataRow(rows[i], true);
                        dtPeriod.Rows.Add(dr);
                        if (i > 0)
                        {
                            TzDataCell dc = dtPeriod.Rows[i - 1][TzVATPeriodFrnFilter.DateUntil];
                            DateTime d = dr[TzVATPeriodFilter.DateFrom].DateValue;
                            dc.Value = d.AddDays(-1);
                        }
                    }

                    // A period is kept when the new start falls inside it, when the new range
                    // covers it, or when the new end is on or before its end. Periods that end
                    // before the new start fail all three tests and are dropped, and their ids are
                    // collected.
                    HashSet<int> vatPeriodGroupIDList = new HashSet<int>();
                    dtClient.Clear();
                    foreach (TzDataRow dr in dtPeriod.Rows)
                    {
                        DateTime dateFromDR = dr[TzVATPeriodFilter.DateFrom].DateValue;
                        DateTime dateUntilDR = dr[TzVATPeriodFrnFilter.DateUntil].DateValue;
                        if ((dateFrom >= dateFromDR && dateFrom <= dateUntilDR) ||
                            (dateFrom <= dateFromDR && dateUntil >= dateUntilDR) ||
                            (dateUntil <= dateUntilDR))
                        {
                            // The first kept period is pulled back to the new start when it begins
                            // later, so there is no gap before the first VAT period.
                            if (dtClient.Rows.Count == 0 && dateFrom < dateFromDR)
                            {
                                dr[TzVATPeriodFilter.DateFrom].Value = dateFrom;
                            }
                            dr.ExportToDataRow(dtClient);
                        }
                        else
                        {
                            vatPeriodGroupIDList.Add(dr.ID);
                        }
                    }
                    // When no period qualifies but some exist, the earliest one is kept anyway and
                    // starts at the new fiscal-year start.
                    if (dtClient.Rows.Count == 0 && dtPeriod.Rows.Count > 0)
                    {
                        TzDataRow dr = dtPeriod.Rows[0];
                        dr[TzVATPeriodFilter.DateFrom].Value = dateFrom;
                        dr.ExportToDataRow(dtClient);
                    }

                    tableName = TzTableProvider.Instance.GetTableName(TzTable.NumRange);
                    DataTable dtNumRange = DsTypes.Tables[tableName];
                    if (dtNumRange != null)
                    {
                        TzDataTable dtNumRangeV2 = new TzDataTable(dtNumRange);
                        dtNumRange.Clear();
                        foreach (TzDataRow tv in dtNumRangeV2.Rows)
                        {
                            // Number ranges tied to the dropped fiscal years are removed. Each
                            // kept range restarts with NextFreeNum equal to its From value.
                            if (!fiscalYearIDList.Contains(tv[TzNumRangeFilter.FiscalYear].IntValue))
                            {
                                tv[TzNumRangeFilter.NextFreeNum].Value = tv[TzNumRangeFilter.From].Value;
                                tv.ExportToDataRow(dtNumRange);
                            }
                        }
                    }

                    tableName = TzTableProvider.Instance.GetTableName(TzTable.Account);
                    dtClient = DsTypes.Tables[tableName];
                    if (dtClient != null)
                    {
                        TzDataTable dtAccountV2 = new TzDataTable(dtClient);
                        dtClient.Clear();
                        foreach (TzDataRow tv in dtAccountV2)
                        {
                            // Start and minimum balances are zeroed on every account, because no
                            // posting data is carried into the new client.
                            tv[TzAccountFilter.StartBal].Value = 0;
                            tv[TzAccountFilter.MinBal].Value = 0;
                            tv.ExportToDataRow(dtClient);
                        }
                    }

                    tableName = TzTableProvider.Instance.GetTableName(TzTable.UserClient);
                    dtClient = DsTypes.Tables[tableName];
                    if (dtClient != null)
                    {
                        // Only the first link row of the current user survives the filter. Every
                        // other user's links are cleared.
                        DataRow[] drangeV2 = dtClient.Select("userFID = " + TZ_CI.UserID);
                        dtClient.Clear();
                        if (drangeV2.Length > 0) dtClient.ImportRow(drangeV2[0]);
                    }

                    HashSet<int> vatPeriodDetailIDList = new HashSet<int>();
                    tableName = TzTableProvider.Instance.GetTableName(TzTable.VATPeriodGroup);
                    DataTable dtPeriodGroup = DsTypes.Tables[tableName];
                    // This runs only when VAT periods were dropped. Groups pointing to those
                    // periods are removed, and their ids are gathered so that the matching group
                    // details can be removed next.
                    if (dtPeriodGroup != null && vatPeriodGroupIDList.Count > 0)
                    {
                        TzDataTable dtPeriodGroupV2 = new TzDataTable(dtPeriodGroup);
                        dtPeriodGroup.Clear();
                        foreach (TzDataRow tv in dtPeriodGroupV2)
                        {
                            if (vatPeriodGroupIDList.Contains(tv[TzVATPeriodGroupFilter.VATPeriodFID].IntValue))
                            {
                                vatPeriodDetailIDList.Add(tv.ID);
                            }
                            else
                            {
                                tv.ExportToDataRow(dtPeriodGroup);
                            }
                        }
                    }
                    tableName = TzTableProvider.Instance.GetTableName(TzTable.VATGroupDetail);
                    DataTable dtVATGroupDetail = DsTypes.Tables[tableName];
                    if (dtVATGroupDetail != null && vatPeriodDetailIDList.Count > 0)
                    {
                        TzDataTable dtVATGroupDetailV2 = new TzDataTable(dtVATGroupDetail);
                        dtVATGroupDetail.Clear();
                        foreach (TzDataRow tv in dtVATGroupDetailV2)
                        {
                            if (!vatPeriodDetailIDList.Contains(tv[TzVATGroupDetailFilter.VATPeriodGroupFID].IntValue))
                            {
                                tv.ExportToDataRow(dtVATGroupDetail);
                            }
                        }
                    }
                }

                // The import uses the same table filter as the export, with no confirmation, and
                // it continues past errors.
                importSettings = new TzImportSettings();
                importSettings.TableFilter = exportSettings.TableFilter;
                importSettings.ImportKind = TzImportKind.Client;
                importSettings.withConfirmation = false;
                importSettings.ignoreErrors = true;

                // The target database is looked up in the cache by strCode. When the cache has no
                // entry, it is built from that id and takes its credentials from the server cached
                // for its instance.
                db = sqlHelper.dbCache[strCode];
                if (db == null)
                {
                    db = ObbenixDB.FromID(strCode, false);
                    db.GetCredentialsFrom(this.sqlHelper.serverCache[db.Instance]);
                }
                // Guid.Empty is passed as the last argument, and the import's error code is
                // returned as this command's result.
                err = ImportClient(DsTypes, db, importSettings, Guid.Empty);
                return err;
            }
        }
        
    }
}
