/*
 * Imports and exports a client's accounting data table by table, using one manager object per
 * table kind that the constructor builds into a hashtable keyed by the table enum. Import reclaims
 * session state through Reset, can fill defaults from a template client and pre-validate the
 * input, and widens the user's table choice into a working filter of dependent tables. It then
 * runs each manager's PreImport, Import and PostImport in filter order and calls EndImport on all
 * of them only after every table has passed. Export follows the same filter and then trims the
 * output. The managers share the single dbm query builder, the ds_CashRows row cache, their
 * old-to-new ID maps and a stack of SQL save points that records ID mappings so a rollback can
 * remove them.
 */
using System;
using System.Windows.Forms;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using IxtaVik;
using TelbeNix;

namespace JalraRex
{
    partial class TzDataManager
    {
        #region private

        /// <summary>
        /// Overwritten by the constructor, whose parameter defaults to false. When true, Import
        /// skips the progress reporting, the Statistics table and the post-import client handling,
        /// and FindIDCore may query the database for IDs that have no mapping.
        /// </summary>
        private bool isLocal = true;
        /// <summary>
        /// Set by GetFYDates to whether the earliest fiscal year of the client, by begin date, is
        /// the one in fiscalYearID. It stays true when the client has no fiscal years.
        /// </summary>
        private bool isFirstFY = true;        
        /// <summary>
        /// Set by each Import call. New always treats the data as a new client; Normal does so only
        /// when a Client row is supplied and chosen.
        /// </summary>
        private TzImportKind importKind = TzImportKind.Normal;
        /// <summary>
        /// Set by Export from its settings. Custom makes validation drop the dependent tables of
        /// Party, Transaction and Invoice when those tables are not exported.
        /// </summary>
        private TzExportKind exportKind = TzExportKind.Custom;

        /// <summary>
        /// The DataSet handed to the last Import, exposed to the managers through DS_IN.
        /// </summary>
        private DataSet ds_in;
        /// <summary>
        /// Cleared by Reset and set by Export, so it is null during an Import.
        /// </summary>
        private DataSet ds_out;
        /// <summary>
        /// Holds one table per entry of AvaliableTableFilter, shaped like that table's row. FindRow
        /// fills it from database hits, and each Import clears it.
        /// </summary>
        private DataSet ds_CashRows;
        
        /// <summary>
        /// The session that owns this manager. Reset reads the client, the fiscal year and the user
        /// from it.
        /// </summary>
        private TzNetClient clientInfo;
        private SaR sar;
        /// <summary>
        /// Computed by Import; it decides whether defaults are loaded, whether UserClient and
        /// IsDefault join the working filter, and what happens after the import.
        /// </summary>
        private bool isNewClient;
        /// <summary>
        /// When set, Import also notifies every session that has the imported client open, not only
        /// those returned by the user assignment.
        /// </summary>
        internal bool isSendGlobalDataNeeded;
        /// <summary>
        /// Maps each TzTable of AvaliableTableFilter to its manager. Tables without a case in the
        /// constructor's switch, such as ClientParameter, Model and Counter, map to null, so
        /// GetManager returns null and Import and Export skip them.
        /// </summary>
        private Hashtable hashManagers;
        /// <summary>
        /// The manager whose import is running. The import loop assigns it under syncObject so that
        /// ProgressManager, reading it under the same lock, sees a consistent value.
        /// </summary>
        private TzBaseManager currManager;

        /// <summary>
        /// Set by GetFYDates to the begin and end dates of the session's fiscal year. Unlike
        /// dateEnd, FYEnd is the year's own last day and is not moved forward.
        /// </summary>
        internal DateTime FYBegin = DateTime.MinValue;
        internal DateTime FYEnd = DateTime.MaxValue;

        /// <summary>
        /// Set by GetFYDates to the span of all the client's fiscal years. The end is exclusive,
        /// one day past the last year's end date, so a date d is inside when dateBegin &lt;= d &lt;
        /// dateEnd.
        /// </summary>
        private DateTime dateBegin = DateTime.MinValue;
        private DateTime dateEnd = DateTime.MaxValue;

        /// <summary>
        /// The same span as dateBegin and dateEnd, built from the fiscal years' document date
        /// columns, with the end exclusive as well.
        /// </summary>
        private DateTime docDateBegin = DateTime.MinValue;
        private DateTime docDateEnd = DateTime.MaxValue;

        /// <summary>
        /// The full expanded filter from CreateWorkFilter after the system-table adjustment. It is
        /// not limited to AvaliableTableFilter, so it can still hold tables such as Invoice or
        /// Attachment.
        /// </summary>
        private TzFilter tableFilter;
        /// <summary>
        /// The locked working filters that Import and Export iterate, holding only tables of
        /// AvaliableTableFilter.
        /// </summary>
        private TzFilter importFilter;
        private TzFilter exportFilter;

        internal bool checkLicense = true;
        /// <summary>
        /// Switches on pre-validation in Import (on the server only), the validation exporter in
        /// Export, and the validation foreign-key filter in FindData.
        /// </summary>
        internal bool withValidation = true;

        /// <summary>
        /// Reset fills these from the session, or from defaultClientGUID when that is set. A value
        /// of -1 or Guid.Empty means nothing has been loaded yet.
        /// </summary>
        internal int clientID = -1;
        internal Guid clientGUID = Guid.Empty;
        /// <summary>
        /// When not empty, Reset targets this client instead of the session's own and switches the
        /// SQL helper to that client's database. Reset throws if the switch fails.
        /// </summary>
        internal Guid defaultClientGUID = Guid.Empty;
        internal string clientName = string.Empty;
        internal int fiscalYearID = -1;
        internal int vatPeriodID = -1;
        internal int reportLanguageID = -1;
        internal int userID = -1;

        internal bool VATSimplified = false;
        internal bool? addMissingCCPosting = null;
        internal int AddressNum;
        internal int ReceivablesNum;
        internal int PayablesNum;
        internal bool isGLImport = false;

        /// <summary>
        /// A copy of the filter as passed to Import, taken before pre-validation adds the tables
        /// present in the DataSet.
        /// </summary>
        internal TzFilter importUserFilter;
        internal TzFilter exportUserFilter;
        internal bool replaceBookingText;
        internal decimal defAutoDiscountAmount;
        internal decimal defNoReminderAmount;
        internal bool updateDailyRate;
        internal bool controlMDISO;
        internal bool ignoreErrors;
        internal bool isMigration;
        internal bool isRestore;
        internal bool withConfirmation;
        internal bool withExportValidation;
        internal bool isUpdateDefaults;
        internal bool isAnonymized;
        /// <summary>
        /// Only Cancel aborts Import when a manager reports errors. Continue and Break leave the
        /// import running.
        /// </summary>
        internal ErrorHandling errHandling;
        internal bool isClientVerify;
        internal TzImporterActionEnum dvAction;
        /// <summary>
        /// AlertErrorProtocol is true only while this is null.
        /// </summary>
        internal TzErrorProtocol notAlertedErrors;
        internal TzDocHandlingKind docHandlingKind;
        internal TzExportDataFilter exportDataFilter;
        /// <summary>
        /// Created by Import whenever pre-validation runs, and left from the previous call
        /// otherwise.
        /// </summary>
        internal TzPreValidator validator;
        /// <summary>
        /// Import sets this to true when any manager reports errors, and no code here sets it back
        /// to false.
        /// </summary>
        internal bool ExistErrors;

        /// <summary>
        /// The default foreign keys start at -1, which marks no value. The payment type and budget
        /// period fields below start at the fixed values noted beside them.
        /// </summary>
        internal int defCountryFID = -1;
        internal int defLanguageFID = -1;
        internal int defCurrencyFID = -1;
        internal int defBankAccountFID = -1;
        internal int defDebtorPaymentTermFID = -1;
        internal int defCreditorPaymentTermFID = -1;
        internal int defCreditPaymentTypeFID = 1; // DC_CREDIT
        internal int defDebitPaymentTypeFID = 5; // DC_DEBIT
        internal int defBudgetPeriodFID = 2; // MONTH 
        internal int defDebtorDiscountAccountFID = -1;
        internal int defCreditorDiscountAccountFID = -1;
        internal int defDebtorWriteOffAccountFID = -1;
        internal int defCreditorWriteOffAccountFID = -1;
        internal int defFeeAccountFID = -1;
        internal int defDebtorAccountFID = -1;
        internal int defCreditorAccountFID = -1;
        internal int defAccrualAccountFID = -1;
        internal int defDeferralAccountFID = -1;
        internal int defRoundDifferenceAccountFID = -1;
        internal int defShippingAccountFID = -1;
        internal int defChargeAccountFID = -1;
        internal int defDiscountAccountFID = -1;
        
        internal int defRepLanguageFID = -1;
        internal int defPartyCountryFID = -1;
        internal int defPartyLanguageFID = -1;
        internal int updateNumRangeFID = -1;
        /// <summary>
        /// The running numbers start at 1 and the free-form numbers start empty.
        /// </summary>
        internal int currPartyNum = 1;
        internal int currSalesInvoiceNum = 1;
        internal int currPurchaseInvoiceNum = 1;
        internal string currSalesInvoiceFreeNum = string.Empty;
        internal string currPurchaseInvoiceFreeNum = string.Empty;
        internal int currReminderNum = 1;

        /// <summary>
        /// Set by Export. A MandaLink export inserts them as the client's first check row when none
        /// exists yet.
        /// </summary>
        internal DateTime mandalinkDocDate = DateTime.MinValue;
        internal DateTime mandalinkModifyDate = DateTime.MinValue;
        /// <summary>
        /// When a new client is imported and this is set, Import prepares the incoming DataSet from
        /// this template client's defaults before validating it.
        /// </summary>
        internal Guid templateClientGuid = Guid.Empty;

        /// <summary>
        /// The one query builder shared by all lookups here and exposed to the managers. Reset
        /// replaces it and turns licence checks off. Each use sets Table, and where needed SelFlt,
        /// Criteria and Order, just before its call.
        /// </summary>
        internal TzDBManager dbm;
        internal bool withReporting = true;
        internal bool withUserData = true;
        internal bool withErrorProtocol = true;
        /// <summary>
        /// Read by CreateWorkFilter: Checked adds the system tables, Unchecked removes them, and
        /// Indeterminate leaves the chosen tables unchanged.
        /// </summary>
        internal CheckState systemDataState = CheckState.Indeterminate;
        /// <summary>
        /// The constructor replaces this with the session's localized text, keeping this value as
        /// the fallback.
        /// </summary>
        internal string strAnonymized = "Anonymized";

        /// <summary>
        /// Records an ID mapping against the innermost open save point so that RollbackPoint can
        /// later remove it from the manager's ID map. With no open save point nothing is recorded.
        /// The list always exists, because SavePoint creates it before it pushes the name.
        /// </summary>
        internal void AddPointData(TzTableManager manager, object ID)
        {
            int count = points.Count;
            if (count > 0)
            {
                string pointName = points[count - 1];
                (pointListHash[pointName] as List<PointData>).Add(new PointData(manager, ID));
            }
        }

        /// <summary>
        /// One mapping to undo: the manager that holds it and the old ID key in that manager's IDs
        /// map.
        /// </summary>
        internal class PointData
        {
            internal TzTableManager manager;
            internal object ID;

            public PointData(TzTableManager manager, object ID)
            {
                this.manager = manager;
                this.ID = ID;
            }
        }

        /// <summary>
        /// Import reads these values only when a manager reports errors; Cancel turns them into
        /// TzCommandError.Canceled.
        /// </summary>
        public enum ErrorHandling
        {
            Continue = 0,
            Cancel = 1,
            Break = 2,
        }

        /// <summary>
        /// Maps each save point name to the list of ID mappings recorded while it is open.
        /// </summary>
        private Hashtable pointListHash = new Hashtable();
        /// <summary>
        /// The save point stack, innermost last. It is removed from by name, which drops the first
        /// entry with that name.
        /// </summary>
        private List<string> points = new List<string>();
        private TzEventLocker lockTimer = new TzEventLocker(true);
        /// <summary>
        /// Guards currManager between the import loop and ProgressManager.
        /// </summary>
        private object syncObject = new object();

        #endregion

        #region internal

        /// <summary>
        /// Builds every table manager and cache table once per instance. Reset runs after
        /// clientInfo is assigned because it reads the session through TZ_CI.
        /// </summary>
        internal TzDataManager(TzNetClient TZ_CI, bool isLocal = false)
        {
            this.isLocal = isLocal;
            clientInfo = TZ_CI;
            Reset();
            hashManagers = new Hashtable();
            exportDataFilter = new TzExportDataFilter();
            ds_CashRows = new DataSet();
            // add items
            foreach (TzTable table in AvaliableTableFilter)
            {
                // Table kinds that have no case below keep a null manager, but they still get a
                // hashtable entry and a cache table.
                TzBaseManager manager = null;
                switch (table)
                {
                    case TzTable.Account:
                        manager = new TzAccountManager();
                        break;
                    case TzTable.AccountArea:
                        manager = new TzAccountAreaManager();
                        break;
                    case TzTable.Assignment:
                        manager = new TzAssignmentManager();
                        break;
                    case TzTable.AutoText:
                        manager = new TzAutoTextManager();
                        break;
                    case TzTable.Bank:
                        manager = new TzBankManager();
                        break;
                    case TzTable.BankAccount:
                        manager = new TzBankAccountManager();
                        break;
                    case TzTable.BankConnectionSettings:
                        manager = new TzBankConnectionSettingsManager();
                        break;
                    case TzTable.Budget:
                        manager = new TzBudgetManager();
                        break;
                    case TzTable.BudgetPeriod:
                        manager = new TzBudgetPeriodManager();
                        break;
                    case TzTable.Client:
                        manager = new TzClientManager();
                        break;
                    case TzTable.COA:
                        manager = new TzCOAManager();
                        break;
                    case TzTable.COAGridColumn:
                        manager = new TzCOAGridColumnManager();
                        break;
                    case TzTable.COAView:
                        manager = new TzCOAViewManager();
                        break;
                    case TzTable.COATreeView:
                        manager = new TzCOATreeViewManager();
                        break;
                    case TzTable.COATreeViewState:
                        manager = new TzCOATreeViewStateManager();
                        break;
                    case TzTable.FRTree:
                        manager = new TzFRTreeManager();
                        break;
                    case TzTable.FRTreeView:
                        manager = new TzFRTreeViewManager();
                        break;
                    case TzTable.FRFormulaItem:
                        manager = new TzFRFormulaItemManager();
                        break;
                    case TzTable.FRGroupItem:
                        manager = new TzFRGroupItemManager();
                        break;
                    case TzTable.Country:
                        manager = new TzCountryManager();
                        break;
                    case TzTable.CostCenter:
                        manager = new TzCostCenterManager();
                        break;
                    case TzTable.CostCenterMethod:
                        manager = new TzCostCenterMethodManager();
                        break;
                    case TzTable.CounterDetail:
                        manager = new TzCounterDetailManager();
                        break;
                    case TzTable.Creditor:
                        manager = new TzCreditorManager();
                        break;
                    case TzTable.Currency:
                        manager = new TzCurrencyManager();
                        break;
                    case TzTable.CurrencyRate:
                        manager = new TzCurrencyRateManager();
                        break;
                    case TzTable.DataView:
                        manager = new TzDataViewManager();
                        break;
                    case TzTable.Debtor:
                        manager = new TzDebtorManager();
                        break;
                    case TzTable.DefaultText:
                        manager = new TzDefaultTextManager();
                        break;
                    case TzTable.Depreciation:
                        manager = new TzDepreciationManager();
                        break;
                    case TzTable.ESRDetail:
                        manager = new TzESRDetailManager();
                        break;
                    case TzTable.FiscalYear:
                        manager = new TzFiscalYearManager();
                        break;
                    case TzTable.Interest:
                        manager = new TzInterestManager();
                        break;
                    case TzTable.InterestRate:
                        manager = new TzInterestRateManager();
                        break;
                    case TzTable.IsDefault:
                        manager = new TzIsDefaultManager();
                        break;
                    case TzTable.Language:
                        manager = new TzLanguageManager();
                        break;
                    case TzTable.NumRange:
                        manager = new TzNumRangeManager();
                        break;
                    case TzTable.Partner:
                        manager = new TzPartnerManager();
                        break;
                    case TzTable.Party:
                        manager = new TzPartyManager();
                        break;
                    case TzTable.PayMethod:
                        manager = new TzPayMethodManager();
                        break;
                    case TzTable.PayTerm:
                        manager = new TzPayTermManager();
                        break;
                    case TzTable.PayTermDetail:
                        manager = new TzPayTermDetailManager();
                        break;
                    case TzTable.Person:
                        manager = new TzPersonManager();
                        break;
                    case TzTable.PartyProduct:
                        manager = new TzPartyProductManager();
                        break;
                    case TzTable.PaymentOrder:
                        manager = new TzPaymentOrderManager();
                        break;
                    case TzTable.StandingOrder:
                        manager = new TzStandingOrderManager();
                        break;
                    case TzTable.RecurrentTransaction:
                        manager = new TzRecurrentTransactionManager();
                        break;
                    case TzTable.RecurrentTransactionLink:
                        manager = new TzRecurrentTransactionLinkManager();
                        break;
                    case TzTable.Reminder:
                        manager = new TzReminderManager();
                        break;
                    case TzTable.ReminderDetail:
                        manager = new TzReminderDetailManager();
                        break;
                    case TzTable.ReminderFee:
                        manager = new TzReminderFeeManager();
                        break;
                    case TzTable.ReminderMessage:
                        manager = new TzReminderMessageManager();
                        break;
                    case TzTable.ReminderMessageTitle:
                        manager = new TzReminderMessageTitleManager();
                        break;
                    case TzTable.RepLanguage:
                        manager = new TzRepLanguageManager();
                        break;
                    case TzTable.Report:
                        manager = new TzReportManager();
                        break;
                    case TzTable.ReportBody:
                        manager = new TzReportBodyManager();
                        break;
                    case TzTable.ReportFilter:
                        manager = new TzReportFilterManager();
                        break;
                    case TzTable.ReportFilterBody:
                        manager = new TzReportFilterBodyManager();
                        break;
                    case TzTable.ReportString:
                        manager = new TzReportStringManager();
                        break;
                    case TzTable.ReportTitle:
                        manager = new TzReportTitleManager();
                        break;
                    case TzTable.ReportTransaction:
                        manager = new TzReportTransactionManager();
                        break;
                    case TzTable.Template:
                        manager = new TzTemplateManager();
                        break;
                    case TzTable.TemplateSettings:
                        manager = new TzTemplateSettingsManager();
                        break;
                    case TzTable.TemplateRecord:
                        manager = new TzTemplateRecordManager();
                        break;
                    case TzTable.Transaction:
                        manager = new TzTransactionManager();
                        break;
                    case TzTable.UserAccount:
                        manager = new TzUserAccountManager();
                        break;
                    case TzTable.UserClient:
                        manager = new TzUserClientManager();
                        break;
                    case TzTable.UserFiscalYear:
                        manager = new TzUserFiscalYearManager();
                        break;
                    case TzTable.UserGroup:
                        manager = new TzUserGroupManager();
                        break;
                    case TzTable.VAT:
                        manager = new TzVATManager();
                        break;
                    case TzTable.VATGroup:
                        manager = new TzVATGroupManager();
                        break;
                    case TzTable.VATGroupDetail:
                        manager = new TzVATGroupDetailManager();
                        break;
                    case TzTable.VATPeriod:
                        manager = new TzVATPeriodManager();
                        break;
                    case TzTable.VATPeriodGroup:
                        manager = new TzVATPeriodGroupManager();
                        break;
                    case TzTable.VATRate:
                        manager = new TzVATRateManager();
                        break;
                    case TzTable.ZIP:
                        manager = new TzZIPManager();
                        break;
                }
                // Managers reach shared state such as dbm, the filters and the ID lookups through
                // this back reference.
                if (manager != null)
                    manager.DataManager = this;
                // Hashtable.Add throws on a duplicate key, so each table may appear only once in
                // AvaliableTableFilter.
                hashManagers.Add(table, manager);
                // create cash datatables
                DataTable dt = new TzDataRow(table).ExportToDataTable();
                // Only the server side gives the cache tables a primary key, taken from the
                // manager's key columns; table kinds without a TzTableManager get none.
                if (!isLocal && manager is TzTableManager)
                    dt.PrimaryKey = (manager as TzTableManager).KeyColumns;
                
                ds_CashRows.Tables.Add(dt);
            }            
            strAnonymized = TZ_CI.GetLocalizationString(STR.STR_160171, "Anonymized");
        }

        /// <summary>
        /// Cuts the UserAccount table down to the accounts that some other table of DefTableFilter
        /// references through a userFID column, and the UserGroup table down to the groups of the
        /// kept accounts. With no UserAccount table no groups can be collected, so every UserGroup
        /// row is removed.
        /// </summary>
        static public void RemoveNotLinkedUserData(DataSet ds, int clientID, int userID)
        {
            List<int> userFIDs = new List<int>();
            List<int> userGroupFIDs = new List<int>();
            
            DataTable dtUserClient = ds.Tables[TzTableProvider.Instance[TzTable.UserAccount].TableName];
            if (dtUserClient != null)
            {
                // The wrapper is taken before the clear and is the source of the rows re-exported
                // below.
                TzDataTable dt = new TzDataTable(dtUserClient);
                dtUserClient.Rows.Clear();
                // Maps account ID to row index. Dictionary.Add throws on a repeated ID, so account
                // IDs must be unique.
                Dictionary<int, int> listRows = new Dictionary<int, int>();
                for (int i = 0; i < dt.Rows.Count; i++ )
                    listRows.Add(dt.Rows[i].ID, i);

                foreach (TzTable table in TzDataManager.DefTableFilter)
                {
                    if (table == TzTable.UserAccount)
                        continue;
                    TzTableInfo ti = TzTableProvider.Instance[table];

                    // Tables whose schema has no userFID field are skipped before the DataSet is
                    // checked.
                    if (!ti.AllStringEnum.ContainsKey("userFID"))
                        continue;

                    DataTable dtTable = ds.Tables[ti.TableName];
                    if (dtTable == null || dtTable.Rows.Count == 0 || !dtTable.Columns.Contains("userFID"))
                        continue;

                    for (int i = 0; i < dtTable.Rows.Count; i++)
                    {
                        // A userFID of -1 means no user. Each user ID is handled once, and the
                        // account row is re-exported only on its first reference.
                        int userFID = (int)dtTable.Rows[i]["userFID"];
                        if (userFID == -1 || userFIDs.Contains(userFID))
                            continue;

                        userFIDs.Add(userFID);
                        if (listRows.ContainsKey(userFID))
                        {
                            TzDataRow dr = dt.Rows[listRows[userFID]];
                            dr.ExportToDataRow(dtUserClient);
                            // Removing the entry means a later reference to the same user cannot
                            // export the row twice.
                            listRows.Remove(userFID);
                            // Example: accounts 3 and 7 referenced, both in group 2; userGroupFIDs
                            // ends as {2}, and only group 2 survives below.
                            int userGroupFID = dr[TzUserAccountFilter.UserGroupFID].IntValue;
                            if (!userGroupFIDs.Contains(userGroupFID))
                                userGroupFIDs.Add(userGroupFID);
                        }    
                    }
                }
            }

            DataTable dtUserGroup = ds.Tables[TzTableProvider.Instance[TzTable.UserGroup].TableName];
            if(dtUserGroup != null)
            {
                // No referenced user means no group is kept, so the table is emptied and the
                // method returns.
                if (userGroupFIDs.Count == 0)
                {
                    dtUserGroup.Rows.Clear();
                    return;
                }
                TzDataTable dt = new TzDataTable(dtUserGroup);
                dtUserGroup.Rows.Clear();
                foreach(TzDataRow row in dt.Rows)
                {
                    if (userGroupFIDs.Contains(row.ID))
                        row.ExportToDataRow(dtUserGroup);
                }
            }
        }

        #endregion

        #region internal properties

        internal SaR SaR { get { return sar; } }
        internal DataSet DS_IN { get { return ds_in; } }
        internal DataSet DS_OUT { get { return ds_out; } }

        internal TzNetClient TZ_CI { get { return clientInfo; } }
        internal TzExportDataFilter ExportDataFilter { get { return exportDataFilter; } }
        internal TzImportKind ImportKind { get { return importKind; } }
        internal TzExportKind ExportKind { get { return exportKind; } }

        internal bool IsNewClient { get { return isNewClient; } }
        internal bool IsLocal { get { return isLocal; } }
        internal bool IsFirstFY { get { return isFirstFY; } }

        internal DateTime DateBegin { get { return dateBegin; } }
        internal DateTime DateEnd { get { return dateEnd; } }

        internal DateTime DocDateBegin { get { return docDateBegin; } }
        internal DateTime DocDateEnd { get { return docDateEnd; } }

        internal TzFilter ImportFilter { get { return importFilter; } }
        internal TzFilter ExportFilter { get { return exportFilter; } }

        internal TzFilter TableFilter
        {
            get { return tableFilter; }
            set { tableFilter = value; }
        }

        /// <summary>
        /// True when no protocol object is collecting the errors that are not alerted.
        /// </summary>
        internal bool AlertErrorProtocol { get { return notAlertedErrors == null; } }

        /// <summary>
        /// The tables this class handles. The constructor builds a manager and a cache table for
        /// each, and CreateWorkFilter's final pass keeps only these, so a table left out here is
        /// never imported or exported by this class.
        /// </summary>
        static public TzFilter AvaliableTableFilter
        {
            get {
                return TzFilter.EmptyFilter
                                         | TzTable.UserGroup
                                         | TzTable.UserAccount
                                         | TzTable.Client
                                         | TzTable.IsDefault
                                         | TzTable.RepLanguage
                                         | TzTable.FiscalYear
                                         | TzTable.NumRange
                                         | TzTable.DefaultText
                                         | TzTable.ESRDetail
                                         | TzTable.VATPeriod
                                         | TzTable.VATGroup
                                         | TzTable.VATPeriodGroup
                                         | TzTable.Country
                                         | TzTable.Language
                                         | TzTable.Currency
                                         | TzTable.CurrencyRate
                                         | TzTable.Bank
                                         | TzTable.Depreciation
                                         | TzTable.Partner
                                         | TzTable.ReminderFee
                                         | TzTable.CostCenter
                                         | TzTable.CostCenterMethod
                                         | TzTable.AccountArea
                                         | TzTable.Interest
                                         | TzTable.InterestRate
                                         | TzTable.PayTerm
                                         | TzTable.PayTermDetail
                                         | TzTable.BankConnectionSettings
                                         | TzTable.VAT
                                         | TzTable.VATRate
                                         | TzTable.VATGroupDetail
                                         | TzTable.COA
                                         | TzTable.COAView
                                         | TzTable.COATreeView
                                         | TzTable.COATreeViewState
                                         | TzTable.CounterDetail
                                         | TzTable.Account
                                         | TzTable.BankAccount
                                         | TzTable.Assignment
                                         | TzTable.FRTree
                                         | TzTable.FRTreeView
                                         | TzTable.FRFormulaItem
                                         | TzTable.FRGroupItem
                                         | TzTable.Budget
                                         | TzTable.BudgetPeriod
                                         | TzTable.Party
                                         | TzTable.PayMethod
                                         | TzTable.Debtor
                                         | TzTable.Creditor
                                         | TzTable.Person
                                         | TzTable.PartyProduct
                                         | TzTable.Transaction
                                         | TzTable.Reminder
                                         | TzTable.ReminderDetail
                                         | TzTable.ReminderMessage
                                         | TzTable.ReminderMessageTitle
                                         | TzTable.PaymentOrder
                                         | TzTable.Report
                                         | TzTable.ReportBody
                                         | TzTable.ReportFilter
                                         | TzTable.ReportFilterBody
                                         | TzTable.ReportString
                                         | TzTable.ReportTitle
                                         | TzTable.ReportTransaction
                                         | TzTable.RecurrentTransaction
                                         | TzTable.RecurrentTransactionLink
                                         | TzTable.StandingOrder
                                         | TzTable.Template
                                         | TzTable.TemplateRecord
                                         | TzTable.AutoText
                                         | TzTable.COAGridColumn
                                         | TzTable.DataView
                                         | TzTable.ClientParameter
                                         | TzTable.Model
                                         | TzTable.Counter
                                         | TzTable.ZIP
                                         | TzTable.UserClient
                                         | TzTable.UserFiscalYear
                                         | TzTable.TemplateSettings;
            }
        }

        /// <summary>
        /// Adds tables that have no manager here. RemoveNotLinkedUserData scans this wider set for
        /// userFID references.
        /// </summary>
        static public TzFilter DefTableFilter
        {
            get
            {
                return TzDataManager.AvaliableTableFilter
                                     | TzTable.Attachment
                                     | TzTable.Invoice
                                     | TzTable.InvoiceModel
                                     | TzTable.InvoiceModelDetail
                                     | TzTable.Material
                                     | TzTable.Payment
                                     | TzTable.PaymentRun
                                     | TzTable.BalanceCarry;
            }
        }

        /// <summary>
        /// The tables that systemDataState adds or removes; currently only ZIP.
        /// </summary>
        static public TzFilter SystemTableFilter
        {
            get
            {
                return TzFilter.EmptyFilter | TzTable.ZIP;
            }
        }

        #endregion

        #region internal methods

        /// <summary>
        /// Resolves the table name from the enum and delegates to the overload that takes the name.
        /// </summary>
        static public TzCommandError CheckInputValues(INetClient TZ_CI, Enum table, int rowsCount, TzFilter fieldFilter)
        {
            string tableName = TzTableProvider.Instance.GetTableName(table);
            return CheckInputValues(TZ_CI, table, tableName, rowsCount, fieldFilter);
        }
        
        /// <summary>
        /// Checks that a table of the session's input DataSet exists and matches the schema for the
        /// fields in fieldFilter. The row count must match when rowsCount &gt; 0; zero or less
        /// skips that check. Every column's presence and type is checked before any value, and the
        /// first failure is returned.
        /// </summary>
        static public TzCommandError CheckInputValues(INetClient TZ_CI, Enum table, string tableName, int rowsCount, TzFilter fieldFilter)
        {
            DataTable dt = TZ_CI.ds_in.Tables[tableName];
            if (dt == null)
                return TzCommandError.CheckInput_TableNotFound;
            if (rowsCount > 0 && dt.Rows.Count != rowsCount)
                return TzCommandError.CheckInput_RowsCountNotMatch;

            // An empty row of the table supplies each field's name, type and length limits.
            TzDataRow tdr = new TzDataRow(table);
            foreach (Enum value in fieldFilter)
            {
                string name = tdr[value].Name;
                Type type = tdr[value].Type;

                if (!dt.Columns.Contains(name))
                    return TzCommandError.CheckInput_ColumnNotFound;

                if (dt.Columns[name].DataType != type)
                    return TzCommandError.CheckInput_ColumnTypeNotMatch;
            }
            foreach (DataRow dr in dt.Rows)
            {
                foreach (Enum itemEnum in fieldFilter)
                {
                    string name = tdr[itemEnum].Name;
                    // String fields are trimmed and measured, and null counts as an empty string,
                    // so a null fails only when minSymbols > 0. A limit of 0 disables that bound.
                    // Example: min 1, max 10; "  ab  " trims to length 2 and passes, while 11
                    // characters fail.
                    if (tdr[itemEnum].Type == typeof(string))
                    {
                        int minSym = tdr[itemEnum].minSymbols;
                        int maxSym = tdr[itemEnum].maxSymbols;
                        string val = string.Empty;
                        if (!dr.IsNull(name))
                            val = ((string)dr[name]).Trim();
                        int valSym = val.Length;
                        if ((minSym > 0 && valSym < minSym) || (maxSym > 0 && valSym > maxSym))
                            return TzCommandError.CheckInput_ColumnStringSymbols;
                    }
                    else if (dr.IsNull(name))
                        return TzCommandError.CheckInput_ColumnValNull;
                }
            }
            
            return TzCommandError.OK;
        }

        /// <summary>
        /// A lighter check by column name: it tests only presence and non-null values, with no type
        /// or length check. rowsCount works as in the overload above.
        /// </summary>
        static public TzCommandError CheckInputValues(INetClient TZ_CI, string tableName, int rowsCount, params string[] columns)
        {
            DataTable dt = TZ_CI.ds_in.Tables[tableName];
            if (dt == null)
                return TzCommandError.CheckInput_TableNotFound;
            if (rowsCount > 0 && dt.Rows.Count != rowsCount)
                return TzCommandError.CheckInput_RowsCountNotMatch;

            foreach (string column in columns)
            {
                if (!dt.Columns.Contains(column))
                    return TzCommandError.CheckInput_ColumnNotFound;
            }
            foreach (DataRow dr in dt.Rows)
            {
                foreach (string name in columns)
                {
                    if (dr.IsNull(name))
                        return TzCommandError.CheckInput_ColumnValNull;
                }
            }

            return TzCommandError.OK;
        }

        /// <summary>
        /// Checks the trimmed length of each string field in the table's primary filter against its
        /// limits, with 0 meaning no limit. Other fields and nulls are not checked here.
        /// </summary>
        static public TzCommandError CheckRow(TzDataRow row)
        {
            foreach (Enum filterEnum in row.TableInfo.FilterPrimary)
            {
                if (row[filterEnum].Type == typeof(string))
                {
                    int minSym = row[filterEnum].minSymbols;
                    int maxSym = row[filterEnum].maxSymbols;
                    int valSym = row[filterEnum].StringTrimValue.Length;
                    if ((minSym > 0 && valSym < minSym) || (maxSym > 0 && valSym > maxSym))
                        return TzCommandError.CheckInput_ColumnStringSymbols;
                }
            }
            return TzCommandError.OK;
        }

        /// <summary>
        /// Returns null both for tables without a hashtable entry and for entries stored as null.
        /// </summary>
        internal TzBaseManager GetManager(TzTable tableEnum)
        {
            object obj = hashManagers[tableEnum];
            if (obj != null)
                return (TzBaseManager)obj;
            return null;
        }

        /// <summary>
        /// Expands the chosen tables with the tables they depend on. It stores the expansion,
        /// adjusted for system tables, in tableFilter, and returns a locked copy limited to
        /// AvaliableTableFilter. Each rule sees what the earlier rules added, but not what later
        /// ones add. Export also calls this, so the IsNewClient rule there uses the value left by
        /// the last Import.
        /// </summary>
        private TzFilter CreateWorkFilter(TzFilter filter)
        {
            TzFilter WF = new TzFilter(filter);

            // A new client needs its user assignments and its default records imported along with
            // it.
            if (IsNewClient)
                WF = WF | TzTable.UserClient
                    | TzTable.IsDefault;

            if (WF.Contains(TzTable.BankAccount))
                WF |= TzTable.BankConnectionSettings;

            if (WF.Contains(TzTable.COA))
                WF |= TzTable.COAView;

            // A fiscal year's default number range is set by the number ranges' import (the year's
            // own is reset on insert), which gives a year without one the default range.
            if (WF.Contains(TzTable.FiscalYear))
                WF |= TzTable.NumRange;

            if (WF.Contains(TzTable.PayTerm))
                WF |= TzTable.PayTermDetail;

            if (WF.Contains(TzTable.Interest))
                WF |= TzTable.InterestRate;

            // These two rules make either FRTreeView or FRFormulaItem bring in both tables.
            if (WF.Contains(TzTable.FRTreeView))
                WF |= TzTable.FRFormulaItem;

            if (WF.Contains(TzTable.FRFormulaItem))
                WF |= TzTable.FRTreeView;

            // Example: VATRate alone adds VAT and VATPeriod, the VAT rule then has nothing new to
            // add, and the VATPeriod rule adds VATGroup and VATPeriodGroup.
            if (WF.Contains(TzTable.VATRate))
                WF = WF | TzTable.VAT | TzTable.VATPeriod;
            if (WF.Contains(TzTable.VAT))
                WF = WF | TzTable.VATRate | TzTable.VATPeriod;
            if (WF.Contains(TzTable.VATPeriod))
                WF = WF | TzTable.VATGroup | TzTable.VATPeriodGroup;

            // Invoice tables pull in Transaction and Attachment; the Attachment rule below then
            // adds UserAccount.
            if (WF.Contains(TzTable.InvoiceModel)
                    || WF.Contains(TzTable.InvoiceModelDetail)
                    || WF.Contains(TzTable.Invoice))
                WF = WF | TzTable.Transaction
                    | TzTable.Attachment;

            if (WF.Contains(TzTable.InvoiceModelDetail))
                WF |= TzTable.PaymentOrder;
            
            // Party, Debtor or Creditor brings in Person, but Party alone does not bring in Debtor
            // or Creditor.
            if (WF.Contains(TzTable.Party) || WF.Contains(TzTable.Debtor) || WF.Contains(TzTable.Creditor))
                WF |= TzTable.Person;
            if (WF.Contains(TzTable.Creditor))
                WF |= TzTable.PartyProduct;

            if (WF.Contains(TzTable.Attachment))
                WF = WF | TzTable.Transaction | TzTable.UserAccount;

            if (WF.Contains(TzTable.Transaction))
                WF = WF | TzTable.Attachment | TzTable.UserAccount;

            if (WF.Contains(TzTable.Reminder))
                WF |= TzTable.ReminderDetail;

            // The link table is added only when both of its sides are present.
            if (WF.Contains(TzTable.Transaction) && WF.Contains(TzTable.RecurrentTransaction))
                WF |= TzTable.RecurrentTransactionLink;

            // Saved before the system-table adjustment and before the final pass, so it can still
            // hold tables outside AvaliableTableFilter.
            tableFilter = new TzFilter(WF);

            switch(systemDataState)
            {
                case CheckState.Unchecked:
                    // Unchecked removes the system tables (added first, so the XOR clears them
                    // whether or not the user chose them). Indeterminate leaves the user's choice unchanged.
                    tableFilter = (tableFilter | SystemTableFilter) ^ SystemTableFilter;
                    break;
                case CheckState.Checked:
                    tableFilter |= SystemTableFilter;
                    break;
                default:
                    break;
            }

            // Only tables of AvaliableTableFilter survive. Invoice, Attachment and the other
            // DefTableFilter additions stay in tableFilter but are dropped from the working
            // filter.
            WF = TzFilter.EmptyFilter;
            foreach (TzTable item in AvaliableTableFilter)
            {
                if (tableFilter.Contains(item))
                    WF |= item;
            }
            WF.Lock();
            return WF;
        }

        /// <summary>
        /// Maps an incoming ID to its stored ID. Invoices are looked up first in the transaction
        /// manager's invoice hash. Otherwise the table manager's IDs map is used, with a fallback
        /// to a database lookup by primary key that is scoped to the client. The result is true
        /// only for a mapping or for exactly one matching row, and a database error returns false
        /// with ID_New unchanged.
        /// </summary>
        private bool FindIDCore(TzTable tableEnum, object ID, ref object ID_New, bool allowDB_IDs)
        {
            bool result;
            
            if (tableEnum == TzTable.Invoice)
            {
                // Invoice has no manager entry, so a miss in this hash goes on to the branch that
                // runs only on the local side.
                TzTransactionManager man = (TzTransactionManager)GetManager(TzTable.Transaction);
                object newID = man.hashInvoices[ID];
                if (newID != null)
                {
                    ID_New = newID;
                    return true;
                }
            }

            result = false;
            TzTableManager manager = (TzTableManager)GetManager(tableEnum);
            if (manager != null)
            {
                object newID = manager.IDs[ID];
                if (newID != null)
                {
                    ID_New = newID;
                    result = true;
                }
                else 
                {
                    // The database fallback runs locally, during client verification, or when the
                    // caller allows it. Only the primary key is selected, so column 0 is the
                    // stored ID.
                    if ((IsLocal || isClientVerify) || allowDB_IDs)
                    {
                        this.dbm.Table = tableEnum;
                        this.dbm.SelFlt = dbm.SelFlt.Empty | this.dbm.DataRow.PKeyEnum;
                        this.dbm.Criteria.Add(this.dbm.DataRow.PKeyEnum, TzSQLOperator.EqualsTo, ID, true);
                        if (manager.isHaveClientFID)
                            this.dbm.Criteria.Add(manager.enumClientFID, TzSQLOperator.EqualsTo, this.clientID, true);
                        DataTable dt = null;
                        TzCommandError err = this.dbm.dbSelect(out dt);
                        if (err != TzCommandError.OK)
                            return result;
                        result = dt.Rows.Count == 1;
                        if (result)
                        {
                            ID_New = dt.Rows[0][0];
                            // The hit is cached in the manager's map, so the next lookup of the
                            // same ID needs no query. Example: ID 42, not yet mapped, is found,
                            // and 42→42 is recorded.
                            manager.AddElement(ID, ID_New);
                        }
                    }
                }
            }
            else if (IsLocal)
            {
                // Without a manager the lookup is local only, its client condition is used only if
                // the row has a clientFID column, and nothing is cached.
                this.dbm.Table = tableEnum;
                this.dbm.SelFlt = dbm.SelFlt.Empty | this.dbm.DataRow.PKeyEnum;
                this.dbm.Criteria.Add(this.dbm.DataRow.PKeyEnum, TzSQLOperator.EqualsTo, ID, true);
                if (this.dbm.DataRow.Contains("clientFID"))
                    this.dbm.Criteria.Add(this.dbm.DataRow["clientFID"].Enum, TzSQLOperator.EqualsTo, this.clientID, true);

                DataTable dt = null;
                TzCommandError err = this.dbm.dbSelect(out dt);
                if (err != TzCommandError.OK)
                    return result;
                result = dt.Rows.Count == 1;
                if (result)
                    ID_New = dt.Rows[0][0];
            }
            
            return result;
        }

        /// <summary>
        /// Runs a full import of ds for the tables in filter. The steps are: Reset, new-client
        /// detection, optional template defaults and pre-validation, loading defaults, building the
        /// working filter, running each manager in order, deciding on errors, EndImport on every
        /// manager, and, on the server, user assignment, the client switch and client notification.
        /// Any failing step returns its error at once, and managers already run get no EndImport.
        /// </summary>
        internal TzCommandError Import(TzImportKind importKind, TzFilter filter, DataSet ds, bool isNewDB = false)
        {
            // Reset must come first: it reloads the client IDs and the shared dbm that every later
            // step uses.
            Reset();

            TzQueryAttachment att = TZ_CI.readQuery.Attachments["clientDocs"];
            if (att != null)
            {
                att.removable = true;
            }
            TzCommandError err = TzCommandError.OK;

            this.importKind = importKind;

            this.importUserFilter = new TzFilter(filter);

            // Example: a Normal import with one Client row but a filter without Client is treated
            // as an import into the existing client.
            isNewClient = (importKind == TzImportKind.New) || ((importKind == TzImportKind.Normal)
                            && ds.Tables.Contains("Client") && ds.Tables["Client"].Rows.Count > 0
                            && filter.Contains(TzTable.Client));

            if (IsNewClient && this.templateClientGuid != Guid.Empty)
            {
                TzDefaultsManager manager = new TzDefaultsManager(TZ_CI);
                err = manager.PrepareDefaults(templateClientGuid, Guid.Empty, ds);
                if (err != TzCommandError.OK)
                    return err;

                // Debug dumps of the DataSet are best effort, and write failures are ignored.
                if(TzTypesSettings.isDebugMode)
                {
                    try
                    {
                        ds.WriteXml(TzTypesSettings.GetTempFileFullPath("DefValidationDS.xml", true));
                    }
                    catch
                    { }
                }
            }

            // Pre-validation runs only on the server. It is triggered when any known table lacks
            // its key column or carries a column of that table's validation filter.
            if (this.withValidation && !this.isLocal)
            {
                bool toExportPreValidation = false;
                foreach (DataTable table in ds.Tables)
                {
                    TzTableInfo info = TzTableProvider.Instance[table.TableName];
                    if (info == null)
                        continue;

                    if (!table.Columns.Contains(info.settingsAttribute.KeyEnumName))
                    {
                        toExportPreValidation = true;
                        break;
                    }

                    foreach(DataColumn column in table.Columns)
                    {
                        if (info.AllStringEnum.ContainsKey(column.ColumnName))
                        {
                            Enum enm = info.AllStringEnum[column.ColumnName];
                            if (info.FilterValidation.Contains(enm))
                            {
                                toExportPreValidation = true;
                                break;
                            }
                        }
                    }

                    if (toExportPreValidation)
                        break;
                }

                // A new client is validated against an empty client GUID, because it does not
                // exist in the database yet.
                if (toExportPreValidation  && TzPreValidator.IsValidatable(ds))
                {
                    if (isNewClient)
                        this.validator = new TzPreValidator(this.TZ_CI, Guid.Empty, -1, -1, filter);
                    else
                        this.validator = new TzPreValidator(this.TZ_CI, TZ_CI.ClientGUID, -1, -1, filter);
                    err = validator.Validate(ds);
                    if (err != TzCommandError.OK)
                        return err;

                    // After validation every known table present in ds joins the filter, so tables
                    // the validator brings in are imported as well; importUserFilter keeps the
                    // original choice.
                    foreach (DataTable table in ds.Tables)
                    {
                        string tableName = table.TableName;
                        TzTableInfo info = TzTableProvider.Instance[tableName];
                        if (info != null)
                            filter |= info.Table;
                    }

                    if (TzTypesSettings.isDebugMode)
                    {
                        try
                        {
                            ds.WriteXml(TzTypesSettings.GetTempFileFullPath("ValidationDS.xml", true));
                        }
                        catch
                        { }
                    }
                }
            }

            // Only an existing client has stored defaults to load. A new client gets its defaults
            // from the imported IsDefault table, which CreateWorkFilter adds.
            if (!IsNewClient)
            {
                err = ((TzIsDefaultManager)GetManager(TzTable.IsDefault)).GetDefaults();
                if (err != TzCommandError.OK)
                    return err;
            }

            // Rows cached during a previous import are dropped so that FindRow cannot return stale
            // rows.
            this.ds_CashRows.Clear();
            this.ds_in = ds;

            if (!IsLocal)
            {
                // The output always gets a fresh Statistics table holding one blank row.
                if(TZ_CI.ds_out.Tables.Contains("Statistics"))
                    TZ_CI.ds_out.Tables.Remove("Statistics");
                DataTable dt = TZ_CI.ds_out.Tables.Add("Statistics");
                DataRow row = dt.NewRow();
                dt.Rows.Add(row);
            }

            importFilter = CreateWorkFilter(filter);

            // During client verification the client's invoice balances are deleted before the
            // import, and UpdateClientBalance rebuilds them after all managers have run.
            if (this.isClientVerify)
            {
                this.dbm.Table = TzTable.InvoiceBalance;
                this.dbm.Criteria.Add(TzInvoiceBalanceFrnFilter.ClientFID, TzSQLOperator.EqualsTo, this.clientID, true);
                err = this.dbm.dbDelete();
                if (err != TzCommandError.OK)
                    return err;
            }

            // Each manager may stand for several tables through GetTables, and all of them are
            // announced in the start query.
            List<TzTable> importList = new List<TzTable>();
            foreach (TzTable table in importFilter)
            {
                currManager = GetManager(table);
                if (currManager != null)
                    importList.AddRange(currManager.GetTables());
            }

            if (!IsLocal && this.withReporting)
            {
                using (TzQuery query = TZ_CI.CreateQuery())
                {
                    query.QueryType = TzQueryType.Naked;
                    query.Cmd = TzCommand.bllImportStart;
                    DataTable mngDT = query.DS.Tables.Add("Manager");
                    mngDT.Columns.Add("table", typeof(int));
                    foreach (TzTable table in importList)
                    {
                        DataRow mngRow = mngDT.NewRow();
                        mngRow["table"] = table;
                        mngDT.Rows.Add(mngRow);
                    }

                    if (!TZ_CI.SendQuery(query))
                        query.AutoDisposingDS = true;
                }
            }

            // Main loop. Managers run in working-filter order, and PreImport, Import and
            // PostImport stop at the first step that fails. StopManager receives that error.
            List<TzBaseManager> listImported = new List<TzBaseManager>();
            foreach (TzTable table in importFilter)
            {
                // The lock keeps ProgressManager from reading currManager while it is being
                // reassigned.
                lock (this.syncObject)
                {
                    currManager = GetManager(table);
                }
                if (currManager != null)
                {
                    listImported.Add(currManager);
                    if (!IsLocal && this.withReporting)
                    {
                        currManager.StartManager();
                    }
                    err = currManager.PreImport();
                    if (err == TzCommandError.OK)
                    {
                        err = currManager.Import();
                        if (err == TzCommandError.OK)
                        {
                            err = currManager.PostImport();
                        }
                    }
                    if (!IsLocal && this.withReporting)
                    {
                        currManager.StopManager(err);
                    }
                    // Only Cancel turns manager-level errors into an abort; Continue and Break
                    // both go on with the next table, the errors kept for the check after the last.
                    if (currManager.isExistErrors)
                    {
                        ExistErrors = true;
                        switch (errHandling)
                        {
                            case ErrorHandling.Continue:
                                break;
                            case ErrorHandling.Cancel:
                                err = TzCommandError.Canceled;
                                break;
                            case ErrorHandling.Break:
                                break;
                            default:
                                break;
                        }
                    }
                    // Any non-OK result, from a manager step or from Cancel, ends the import here.
                    if (err != TzCommandError.OK)
                        return err;
                }
            }

            if (this.isClientVerify)
            {
                bool dummy;
                TzBalanceRecalculator br = new TzBalanceRecalculator(TZ_CI);
                err = br.UpdateClientBalance(this.clientID, out dummy);
                if (err != TzCommandError.OK)
                    return err;
            }

            // Errors from managers are accepted only when the user confirms them or, without
            // confirmation, when ignoreErrors is set; otherwise the import fails with
            // ExistsImportErrors. When confirmation is used, ignoreErrors is not consulted.
            if (ExistErrors)
            {
                if (this.withConfirmation)
                {
                    bool confirmed = TZ_CI.ConfirmImport();
                    if (!confirmed)
                    {
                        err = TzCommandError.Canceled;
                        return err;
                    }
                }
                else if (!this.ignoreErrors)
                {
                    err = TzCommandError.ExistsImportErrors;
                    return err;
                }
            }

            TzNetClient cInfo = TZ_CI;
            // EndImport runs only after every manager has finished and any errors have been
            // accepted, and it runs in the same order as the import.
            foreach (TzBaseManager manager in listImported)
            {
                manager.EndImport();
            }

            if (!IsLocal)
            {
                // Collects the sessions to notify through SendGlobalClients at the end.
                List<INetClient> usedClientList = new List<INetClient>();

                if (IsNewClient)
                {
                    if (!this.isRestore && !this.isMigration)
                    {
                        // && binds tighter than ||: the list is the active auto-assign accounts
                        // plus the current login's account when it is not a system login, whether
                        // or not that account is inactive.
                        List<MasterDB.UserAccount> userAccounts = cInfo.sqlHelper.UserAccounts.Where(u => u.isAutoAssign && !u.isInactive || !TZ_CI.IsSysLogin && TzIxtaVikHelper.EqualNoCase(u.login, TZ_CI.Login)).ToList();

                        if (userAccounts.Count > 0)
                        {
                            using (DataSet ds2 = new DataSet())
                            {
                                DataTable dt2 = ds2.Tables.Add("UserClient");
                                dt2.Columns.Add("userLogin", typeof(string));
                                dt2.Columns.Add("userGroupName", typeof(string));
                                dt2.Columns.Add("clientGUID", typeof(Guid));
                                foreach (MasterDB.UserAccount userAccount in userAccounts)
                                {
                                    dt2.Rows.Add(userAccount.login, userAccount.userGroupName, this.clientGUID);
                                }

                                // A failure to assign users is logged and cleared, so it does not
                                // fail an import that has already been written.
                                err = cInfo.bllSetUsedClient(ds2, usedClientList);
                                if (err != TzCommandError.OK)
                                {
                                    TzServer.LogMessage(null, "Import - bllSetUsedClient err: " + err);
                                    err = TzCommandError.OK;
                                }
                            }
                        }

                        // Restore and migration skip this; otherwise the new client's full row is
                        // added to the output.
                        this.dbm.Table = TzTable.Client;
                        this.dbm.SelFlt = this.dbm.SelFlt.All;
                        this.dbm.Criteria.Add(TzClientFilter.ClientGUID, TzSQLOperator.EqualsTo, this.clientGUID, true);
                        TzDataTable clientTable = null;
                        err = this.dbm.dbSelect(out clientTable);
                        if (err != TzCommandError.OK)
                            return err;
                        TZ_CI.AddOutTable(clientTable);
                    }

                    // Switching the session to the new client is best effort: errors are logged
                    // and reset to OK; a refused switch (the licence check) leaves the session on
                    // its own client.
                    if (this.userID != -1)
                    {
                        // The session's own client is captured before the switch so that a failed
                        // step can return to it.
                        Guid guid = this.clientGUID, ownClientGUID = cInfo.ClientGUID;
                        err = cInfo.SetDefaultClient(ref guid, TZ_CI.Login);
                        if (err == TzCommandError.OK)
                        {
                            err = cInfo.SetClient(this.clientGUID, null, true, true);
                            if (err == TzCommandError.OK)
                            {
                                err = cInfo.ApplyUserClient(null, true);
                            }
                        }
                        if (err != TzCommandError.OK)
                        {
                            TzServer.LogMessage(null, "Import - err: " + err);
                            if (cInfo.ClientGUID != ownClientGUID && cInfo.SetClient(ownClientGUID, null, false, true) == TzCommandError.OK)
                                cInfo.ApplyUserClient(null);
                            err = TzCommandError.OK;
                        }

                    }
                }
                else 
                {
                    // For an existing client, the last-change time stamp is updated; a failure
                    // here fails the import.
                    err = TZ_CI.UpdateLastTimeStamp();
                    if (err != TzCommandError.OK)
                        return err;
                }

                if (this.isSendGlobalDataNeeded)
                {
                    // The sessions are added without duplicates, so each session is notified once.
                    foreach (INetClient client in cInfo.Server2.FindClientsByClientGUID(this.clientGUID))
                    {
                        if (!usedClientList.Contains(client))
                            usedClientList.Add(client);
                    }
                }

                foreach (INetClient client in usedClientList)
                {
                    client.SendGlobalClients(TZ_CI);
                }

                // Tells the caller whether a new client was created and under which GUID.
                DataTable dtResult = new DataTable("ImportInfo");
                dtResult.Columns.Add("isNewClient", typeof(bool));
                dtResult.Columns.Add("clientGUID", typeof(Guid));
                DataRow drResult = dtResult.NewRow();
                drResult["isNewClient"] = IsNewClient;
                drResult["clientGUID"] = clientGUID;
                dtResult.Rows.Add(drResult);
                TZ_CI.AddOutTable(dtResult, null, true);
            }

            return err;
        }

        /// <summary>
        /// Exports the tables of settings.TableFilter, widened by CreateWorkFilter, into ds through
        /// each manager's Export. MandaLink tracking, the validation export, user trimming and the
        /// info tables follow. The first error returns at once.
        /// </summary>
        internal TzCommandError Export(TzExportSettings settings, DataSet ds)
        {
            TzCommandError err = TzCommandError.OK;

            this.exportUserFilter = new TzFilter(settings.TableFilter);
            this.mandalinkDocDate = settings.MandalinkDocDate;
            this.mandalinkModifyDate = settings.MandalinkModifyDate;
            this.exportKind = settings.ExportKind;
            this.systemDataState = settings.SystemDataState;
            this.withUserData = settings.WithUserData;
            this.isAnonymized = settings.IsAnonymized;

            this.ds_out = ds;

            // The working filter must be built after systemDataState is copied from the settings,
            // because CreateWorkFilter reads it.
            exportFilter = CreateWorkFilter(settings.TableFilter);
            // The exported tables take the place of the empty ones of a typed DataSet (TzTypesSettings.CreateDS).
            foreach (DataTable empty in ds.Tables.Cast<DataTable>().Where(t => t.Rows.Count == 0 && TzTableProvider.Instance.Find(t.TableName) != null).ToList())
                ds.Tables.Remove(empty);
            if (clientID != -1)
            {
                dbm.Table = TzTable.Client;
                dbm.SelFlt = dbm.SelFlt.Empty | TzClientFilter.GUID | TzClientFilter.Version;
                dbm.Criteria.Add(TzClientFilter.ClientID, TzSQLOperator.EqualsTo, clientID, true);
                TzDataTable dt = null;
                err = dbm.dbSelect(out dt);
                if (err != TzCommandError.OK)
                    return err;
                TzDataRow dr = dt.Rows[0];
                TzVersion clVersion = new TzVersion(dr[TzClientFilter.Version].StringTrimValue);
            }

            // Managers export in working-filter order, and table kinds with a null manager are
            // skipped.
            foreach (TzTable table in exportFilter)
            {
                TzBaseManager manager = GetManager(table);
                if (manager != null)
                {
                    err = manager.Export();
                    if (err != TzCommandError.OK)
                        return err;
                }
            }

            // The tracking row is inserted only when the client has none and a modify date was
            // given; an existing row is left unchanged here.
            if (settings.ExportKind == TzExportKind.MandaLink)
            {
                this.dbm.Table = TzTable.MandaLink;
                this.dbm.Criteria.Add(TzMandaLinkFilter.ClientFID, TzSQLOperator.EqualsTo, this.TZ_CI.ClientID, true);
                int count = 0;
                err = dbm.dbCount(out count);
                if (err != TzCommandError.OK)
                    return err;

                if (count == 0 && this.mandalinkModifyDate != DateTime.MinValue)
                {
                    this.dbm.Table = TzTable.MandaLink;
                    this.dbm.DataRow[TzMandaLinkFilter.ClientFID].Value = this.TZ_CI.ClientID;
                    this.dbm.DataRow[TzMandaLinkFilter.LastDocDateCheck].Value = this.mandalinkDocDate;
                    this.dbm.DataRow[TzMandaLinkFilter.LastModifyDateCheck].Value = this.mandalinkModifyDate;
                    err = dbm.dbInsert();
                    if (err != TzCommandError.OK)
                        return err;            
                }
            }

            if (this.withValidation)
            {
                // Party exports are validated against the session's fiscal year and VAT period,
                // and other kinds pass -1 for both.
                TzValidationExporter validationExporter = new TzValidationExporter(TZ_CI, TZ_CI.ClientGUID, settings.ExportKind == TzExportKind.Party ? TZ_CI.FiscalYearID : -1, settings.ExportKind == TzExportKind.Party ? TZ_CI.VatPeriodID : -1);
                TzFilter excludeFilter = TzFilter.EmptyFilter;
                // Custom exports drop the dependent tables of Party, Transaction and Invoice when
                // the parent table is not in the working filter.
                if(this.exportKind == TzExportKind.Custom)
                {
                    if(!this.exportFilter.Contains(TzTable.Party))
                        excludeFilter |= TzFilter.EmptyFilter | TzTable.Debtor | TzTable.Creditor | TzTable.PayMethod | TzTable.PartyProduct;
                    if(!this.exportFilter.Contains(TzTable.Transaction))
                        excludeFilter |= TzFilter.EmptyFilter | TzTable.Transaction | TzTable.Attachment | TzTable.Invoice | TzTable.InvoiceModel | TzTable.TransactionDocument
                                        | TzTable.InvoiceModelDetail | TzTable.PaymentOrder | TzTable.PaymentOrderDetail | TzTable.PaymentOrderFile | TzTable.PaymentOrderLink;
                    if(!this.exportFilter.Contains(TzTable.Invoice))
                        excludeFilter |= TzFilter.EmptyFilter | TzTable.Invoice;
                }
                // The validation exporter receives the user's raw table choice, not the widened
                // working filter.
                err = validationExporter.Export(settings.TableFilter, ds, excludeFilter);
                if (err != TzCommandError.OK)
                    return err;

                // The excluded tables are removed from the output after the validation export has
                // run.
                foreach (TzTable tableEnum in excludeFilter)
                {
                    TzTableInfo info = TzTableProvider.Instance[tableEnum];
                    if (ds.Tables.Contains(info.TableName))
                        ds.Tables.Remove(info.TableName);
                }
            }

            // Accounts and groups that no exported row references are removed from the output.
            TzDataManager.RemoveNotLinkedUserData(ds, this.clientID, this.userID);

            if (exportKind == TzExportKind.CompleteSystem)
            {
                DataTable dtInfo = new DataTable("Info");
                dtInfo.Columns.Add("productVersion", typeof(string));
                dtInfo.Columns.Add("fileVersion", typeof(string));
                dtInfo.Columns.Add("assemblyVersion", typeof(string));
                dtInfo.Columns.Add("setupKind", typeof(string));
                DataRow drInfo = dtInfo.NewRow();
                drInfo["productVersion"] = TzTypesSettings.ProductVersion;
                drInfo["fileVersion"] = TzUtils.GetFileVersion();
                drInfo["assemblyVersion"] = TzUtils.GetAssemblyVersion();
                drInfo["setupKind"] = TzTypesSettings.SetupKind;
                dtInfo.Rows.Add(drInfo);
                ds.Tables.Add(dtInfo);
            }

            // DS_OUT is ds here, so the marker table goes into the same output.
            if (isMigration)
                DS_OUT.Tables.Add("Migration");

            return err;
        }

        /// <summary>
        /// Reloads per-session state before each import. Building a new dbm also discards any
        /// table, criteria or order left from earlier queries.
        /// </summary>
        internal void Reset()
        {
            ds_out = null;
            this.sar = TZ_CI.SAR;

            // Without a default client, the session's client, fiscal year, VAT period and report
            // language are taken. With one, only the client ID and GUID change, and the client
            // database is switched to it.
            if (this.defaultClientGUID == Guid.Empty)
            {
                this.clientID = TZ_CI.ClientID;
                this.clientGUID = TZ_CI.ClientGUID;
                this.fiscalYearID = TZ_CI.FiscalYearID;
                this.vatPeriodID = TZ_CI.VatPeriodID;
                this.reportLanguageID = TZ_CI.RepLanguageID;
            }
            else
            {
                this.clientGUID = this.defaultClientGUID;
                this.clientID = TZ_CI.sqlHelper.ClientCache.FindClient(this.clientGUID).ID;
                TzCommandError err = TZ_CI.sqlHelper.SetClientDB(this.clientGUID);
                if (err != TzCommandError.OK)
                    throw new Exception("TzDataManager.Reset err: " + err);
            }
            this.userID = TZ_CI.UserID;
            this.dbm = new TzDBManager(TZ_CI, false);
            this.dbm.CheckLicense = false;
            this.dbm.AutoResetCheckLicense = false;
        }

        /// <summary>
        /// Imports a single row through the full Import path, limited to that row's table. It then
        /// refreshes the caller's row from the manager's LastData, so the row reflects what was
        /// stored. Import's Reset and the other per-call steps still run.
        /// </summary>
        internal TzCommandError ImportLocalRow(TzDataRow row)
        {
            TzCommandError err = TzCommandError.OK;
            DataSet ds = new DataSet();
            ds.Tables.Add(row.ExportToDataTable());
            err = Import(TzImportKind.Normal, TzFilter.EmptyFilter | row.TableEnum, ds);
            if (err != TzCommandError.OK)
                return err;
            TzTableManager man = (TzTableManager)GetManager(row.TableEnum);
            DataTable dt = null;
            err = man.LastData(ref dt);
            if (err != TzCommandError.OK)
                return err;
            // Only the first row of LastData is read back into the caller's row.
            row.Import(dt.Rows[0]);
            return err;
        }

        /// <summary>
        /// Reads all of the client's fiscal years, ordered by begin date, and fills the span fields
        /// and the current year's dates. Example: with years Y1 and Y2, dateBegin is Y1's begin
        /// date and dateEnd is the day after Y2's end date. When the client has no fiscal year,
        /// every field keeps its previous value.
        /// </summary>
        internal TzCommandError GetFYDates()
        {
            TzCommandError err = TzCommandError.OK;

            this.dbm.Table = TzTable.FiscalYear;
            this.dbm.SelFlt = this.dbm.SelFlt.All;
            this.dbm.Criteria.Add(TzFiscalYearFilter.ClientFID, TzSQLOperator.EqualsTo, clientID, true);
            this.dbm.Order.Add(TzFiscalYearFilter.FYDateBegin);
            TzDataTable dtFYs = null;
            err = this.dbm.dbSelect(out dtFYs);
            if (err != TzCommandError.OK)
                return err;

            int count = dtFYs.Rows.Count;

            if (count > 0)
            {
                // isFirstFY compares with fiscalYearID from Reset, while the loop below matches
                // the session's TZ_CI.FiscalYearID.
                isFirstFY = dtFYs.Rows[0].ID == fiscalYearID;
                dateBegin = dtFYs.Rows[0][TzFiscalYearFilter.FYDateBegin].DateValue;
                dateEnd = dtFYs.Rows[count- 1][TzFiscalYearFilter.FYDateEnd].DateValue.AddDays(1);
                docDateBegin = dtFYs.Rows[0][TzFiscalYearFilter.DocDateBegin].DateValue;
                docDateEnd = dtFYs.Rows[count - 1][TzFiscalYearFilter.DocDateEnd].DateValue.AddDays(1);
                foreach (TzDataRow row in dtFYs.Rows)
                {
                    if (row.ID == TZ_CI.FiscalYearID)
                    {
                        FYBegin = row[TzFiscalYearFilter.FYDateBegin].DateValue;
                        FYEnd = row[TzFiscalYearFilter.FYDateEnd].DateValue;
                        break;
                    }
                }
            }

            return err;
        }

        /// <summary>
        /// These overloads wrap FindIDCore and cast the object it finds. The first two never allow
        /// the database fallback by themselves; it still runs locally or during client
        /// verification.
        /// </summary>
        internal bool FindID(TzTable tableEnum, Guid ID, ref Guid ID_New)
        {
            object newID = null;
            bool result = FindIDCore(tableEnum, ID, ref newID, false);
            if (result)
                ID_New = (Guid)newID;
            return result;
        }

        internal bool FindID(TzTable tableEnum, int ID, ref int ID_New)
        {
            object newID = null;
            bool result = FindIDCore(tableEnum, ID, ref newID, false);
            if (result)
                ID_New = (int)newID;
            return result;
        }

        internal bool FindID(TzTable tableEnum, int ID, ref int ID_New, bool withDB_IDs)
        {
            object newID = null;
            bool result = FindIDCore(tableEnum, ID, ref newID, withDB_IDs);
            if (result)
                ID_New = (int)newID;
            return result;
        }

        /// <summary>
        /// Wraps the DataTable overload with no parameters, no extra foreign filter and no primary
        /// key, and returns the rows as a TzDataTable.
        /// </summary>
        internal TzCommandError FindData(ref TzDataTable dt, TzTable tableEnum, Enum enumClientFID, 
                                    TzCriteria criteria, TzOrder order = null)
        {
            DataTable rdt = null;
            TzCommandError err = FindData(ref rdt, tableEnum, enumClientFID, criteria, order, null, null, false);
            if (err != TzCommandError.OK)
                return err;
            dt = new TzDataTable(rdt);
            return err;
        }

        /// <summary>
        /// Selects every column of tableEnum matching criteria. enumClientFID, when given, adds a
        /// condition on the current client. With validation on, the table's validation filter
        /// becomes the foreign filter, and frnFilter is added to it. A failure to set the primary
        /// key is logged and does not change the returned result.
        /// </summary>
        internal TzCommandError FindData(ref DataTable dt, TzTable tableEnum, Enum enumClientFID, 
                                    TzCriteria criteria, TzOrder order = null, 
                                    Dictionary<TzFieldParam, object> dbmParams = null, 
                                    TzFilter frnFilter = null, 
                                    bool setPrimaryKey = false)
        {
            TzCommandError err = TzCommandError.OK;
            
            this.dbm.Table = tableEnum;
            this.dbm.SelFlt = this.dbm.SelFlt.All;
            if (this.withValidation)
            {
                TzTableInfo ti = TzTableProvider.Instance[tableEnum];
                this.dbm.FrnFlt = this.dbm.FrnFlt.Empty | ti.FilterValidation;
            }
            if (frnFilter != null)
                this.dbm.FrnFlt |= frnFilter;
            // The caller's criteria object becomes dbm's criteria, and the client condition is
            // added to it.
            this.dbm.Criteria = criteria;
            if (enumClientFID != null)
                this.dbm.Criteria.Add(enumClientFID, TzSQLOperator.EqualsTo, this.clientID, true);
            if (dbmParams != null)
            {
                foreach (TzFieldParam key in dbmParams.Keys)
                {
                    this.dbm.SetParam(key, dbmParams[key]);
                }
            }
            this.dbm.Order = order;
            err = this.dbm.dbSelect(out dt);
            if (err == TzCommandError.OK && setPrimaryKey)
            {
                try
                {
                    dt.PrimaryKey = new DataColumn[] { dt.Columns[TzTableProvider.Instance[tableEnum].IDColumnName] };
                }
                catch(Exception ex)
                {
                    TzServer.LogException("TzDataManager.FindData", ex, true);
                }
            }
            return err;
        }

        /// <summary> Returns row datacache</summary>
        internal TzDataRow FindRow(TzTable tableEnum, int oldID)
        {
            // Turns an old ID into the stored ID through the manager's map and then looks the row
            // up by primary key. It returns null when no mapping exists.
            TzTableManager manager = (TzTableManager)GetManager(tableEnum);
            if((manager != null) && manager.IDs.ContainsKey(oldID))
            {
                int newID = (int)manager.IDs[oldID];
                return FindRow(tableEnum, manager.PKeyEnum, newID);
            }
            return null;
        }

        /// <summary>
        /// Looks in the row cache first and falls back to the database, adding the fetched row to
        /// the cache. Only exactly one cached match is used; zero or several go to the database,
        /// where the first row wins. A failed query leaves dt null, so the method returns null.
        /// </summary>
        internal TzDataRow FindRow(TzTable tableEnum, Enum findFID, object value)
        {
            TzTableInfo ti = TzTableProvider.Instance[tableEnum];
            DataTable dtCash = ds_CashRows.Tables[ti.TableName];
            if (dtCash != null && dtCash.Rows.Count > 0)
            {
                TzDataColumn tdc = TzTableProvider.Instance[tableEnum][findFID];
                string where = string.Empty;
                // The cache filter string quotes GUIDs and adds other values as text. Example: a
                // field "accountFID" with value 42 gives "accountFID = 42".
                switch (tdc.FieldType)
                {
                    case TzFieldType.GUID:
                        where = tdc.Name + " = '" + (Guid)value + "'";
                        break;
                    default:
                        where = tdc.Name + " = " + value;
                        break;
                }
                DataRow[] rows = dtCash.Select(where, string.Empty, DataViewRowState.CurrentRows);
                if ((rows != null) && (rows.Length == 1))
                {    
                    return new TzDataRow(rows[0]);
                }
            }
            
            // Tables with a clientFID column are searched only within the current client.
            Enum clientFID = null;
            TzDataColumn column = ti["clientFID"];
            if (column != null)
                clientFID = column.Enum;
            DataTable dt = null;
            // select from db
            this.FindData(ref dt, tableEnum, clientFID, new TzCriteria(findFID, TzSQLOperator.EqualsTo, value), null);
            if (dt != null && dt.Rows.Count != 0)
            {
                DataRow dr = dt.Rows[0];
                dtCash.ImportRow(dr);
                return new TzDataRow(dr);
            }
            return null;
        }

        /// <summary>
        /// Counts the matching rows, within the current client where the table has clientFID. A
        /// dbCount error leaves count at 0, so the method returns false.
        /// </summary>
        internal bool ExistRow(TzTable tableEnum, Enum findFID, object value)
        {
            TzTableInfo ti = TzTableProvider.Instance[tableEnum];
            TzDataColumn column = ti["clientFID"];
            this.dbm.Table = tableEnum;
            this.dbm.Criteria = new TzCriteria(findFID, TzSQLOperator.EqualsTo, value);
            if (column != null)
                this.dbm.Criteria.Add(column.Enum, TzSQLOperator.EqualsTo, this.clientID, true);
            int count = 0;
            this.dbm.dbCount(out count);
            return count > 0;
        }

        /// <summary>
        /// Opens a named SQL save point and pushes it onto the stack. Reusing a name clears the
        /// mappings recorded for it earlier.
        /// </summary>
        internal void SavePoint(string pointName)
        {
            if (!pointListHash.ContainsKey(pointName))
                pointListHash.Add(pointName, new List<PointData>());
            points.Add(pointName);
            (pointListHash[pointName] as List<PointData>).Clear();
            TZ_CI.SQLTransaction.Save(pointName);
        }

        /// <summary>
        /// Rolls back to the named save point and removes from the managers' ID maps every mapping
        /// recorded since then, including those passed up by CommitPoint from inner points. This
        /// keeps the maps in line with the database.
        /// </summary>
        internal void RollbackPoint(string pointName)
        {
            points.Remove(pointName);
            List<PointData> list = pointListHash[pointName] as List<PointData>;
            foreach(PointData row in list)
            {
                row.manager.IDs.Remove(row.ID);
            }
            list.Clear();
            TZ_CI.SQLTransaction.Rollback(pointName);
        }

        /// <summary>
        /// Keeps the database work since the save point; its ID mappings pass to the enclosing open
        /// save point, if any, so that one's rollback still drops them. No SQL call is made here.
        /// </summary>
        internal void CommitPoint(string pointName)
        {
            // Example: stack [A, B] and B committed; B's mappings join A's list, so rolling back A
            // drops them too. With no enclosing point they stop being tracked but stay in the
            // managers.
            points.Remove(pointName);
            List<PointData> list = pointListHash[pointName] as List<PointData>;
            if (points.Count > 0)
                (pointListHash[points[points.Count - 1]] as List<PointData>).AddRange(list);
            list.Clear();
        }

        /// <summary>
        /// Reports progress for the running manager at most once per its period in milliseconds,
        /// measured from its time field. Example: period 500 and 700 ms elapsed, so it reports.
        /// This runs only on the server with reporting on.
        /// </summary>
        internal void ProgressManager()
        {
            if (!IsLocal && this.withReporting)
            {
                lock (this.syncObject)
                {
                    if (currManager != null)
                    {
                        if (DateTime.Now.Subtract(currManager.time).TotalMilliseconds > currManager.period)
                            currManager.ProgressManager();
                    }
                }
            }
        }

        #endregion
    }
}
