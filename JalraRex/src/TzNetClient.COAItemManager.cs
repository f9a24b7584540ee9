/*
 * Builds chart-of-accounts trees with their balances, and offers database dialogs, fiscal-year
 * date lookup and DataTable helpers for the client. COAItemManager drives the tree building:
 * FillDBManagerForCOAItem prepares its one shared TzDBManager, GetCOAItem turns each tree row into
 * an item of the matching type, and GetInnerItems is handed that manager to load the rest of the
 * tree. SetRootItem (one subtree, fetching account rows itself when none are supplied) and
 * BuildCOA (all top-level items, using supplied account rows) then index current- and
 * previous-year account rows by account ID and call CalculateBlance with that index. The dialog
 * methods wrap database operations in message boxes with localized fallback texts. The remaining
 * helpers read fiscal-year dates, turn XML bytes into a DataTable, validate incoming tables and
 * convert table columns to strings, lists or hash tables.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows.Forms;
using IxtaVik;

namespace JalraRex
{
    public sealed partial class TzNetClient : INetClient, IDisposable, IxtaVik.IQueryManager, IxtaVik.IDBInfo, IxtaVik.IObbenixInstanceManager, IxtaVik.IDBInterface, IxtaVik.IDBInfoProvider, IxtaVik.IErrorManager
    {
        #region Mappings
        private static string defNumRangeName = "Document Number";
        private static string defNumRangeCode = "Doc#";
        #endregion

        #region private Classes
        /// <summary>
        /// One-row wrapper over the COABalance table: the constructor adds the single row, and
        /// every property reads or writes one column of Rows[0], so each accessor depends on that
        /// row staying in place.
        /// </summary>
        private class TzCOABalanceTable : TzDataTable
        {
            public TzCOABalanceTable() : base((Enum)TzTable.COABalance)
            {
                Rows.Add(NewRow());
            }

            public decimal Balance
            {
                // Reads go through the cell's DecimalValue or IntValue conversion, and writes
                // store the value in the cell.
                get { return Rows[0]["balance"].DecimalValue; }
                set { Rows[0]["balance"].Value = value; }
            }
            public decimal AmountDebit
            {
                get { return Rows[0]["amountDebit"].DecimalValue; }
                set { Rows[0]["amountDebit"].Value = value; }
            }
            public decimal AmountCredit
            {
                get { return Rows[0]["amountCredit"].DecimalValue; }
                set { Rows[0]["amountCredit"].Value = value; }
            }
            public int NumDebit
            {
                get { return Rows[0]["numDebit"].IntValue; }
                set { Rows[0]["numDebit"].Value = value; }
            }
            public int NumCredit
            {
                get { return Rows[0]["numCredit"].IntValue; }
                set { Rows[0]["numCredit"].Value = value; }
            }
            public int NumBalance
            {
                get { return Rows[0]["numBalance"].IntValue; }
                set { Rows[0]["numBalance"].Value = value; }
            }

            public decimal BalancePY
            {
                get { return Rows[0]["balancePY"].DecimalValue; }
                set { Rows[0]["balancePY"].Value = value; }
            }
            public decimal BalanceFC
            {
                get { return Rows[0]["balanceFC"].DecimalValue; }
                set { Rows[0]["balanceFC"].Value = value; }
            }
            public decimal BalanceCF
            {
                get { return Rows[0]["balanceCF"].DecimalValue; }
                set { Rows[0]["balanceCF"].Value = value; }
            }

            public decimal BalanceCFFC
            {
                get { return Rows[0]["balanceCFFC"].DecimalValue; }
                set { Rows[0]["balanceCFFC"].Value = value; }
            }

            public decimal Budget
            {
                get { return Rows[0]["budget"].DecimalValue; }
                set { Rows[0]["budget"].Value = value; }
            }
            public decimal StartingBalance
            {
                get { return Rows[0]["startingBalance"].DecimalValue; }
                set { Rows[0]["startingBalance"].Value = value; }
            }

        }

        #region COA Item classes
        public partial class COAItemManager
        {
            /// <summary>
            /// Only the three-argument constructor sets this. The other two leave it false.
            /// </summary>
            public bool WithoutMirrors { get; private set; }

            /// <summary>
            /// Owning client. It is passed to the TzDBManager in Init, and its FiscalYearID and
            /// PreviousFiscalYearID choose the years of the account queries.
            /// </summary>
            private TzNetClient TZ_CI;
            /// <summary>
            /// Shared query manager reused for every select in this class and handed to
            /// GetInnerItems. Each query first reconfigures it, so settings from the previous query
            /// are not relied on.
            /// </summary>
            private TzDBManager m_dbm;

            /// <summary>
            /// Maps an int account ID to its TzBalanceAccountItem. Entries are only added, never
            /// replaced, so IDs indexed by an earlier call keep their first values. The whole table
            /// is passed to CalculateBlance.
            /// </summary>
            private Hashtable m_accountHash;

            private Hashtable m_coaItemHash;

            /// <summary>
            /// Account IDs used as the IN list of the account queries in SetRootItem. Those queries
            /// run only when this list is non-empty after GetInnerItems returns.
            /// </summary>
            private ArrayList m_accountIDList;

            /// <summary>
            /// Set by SetRootItem. It is null until that call reaches the assignment.
            /// </summary>
            private COAItem m_rootItem;
            /// <summary>
            /// Replaced with a new list at the start of every BuildCOA call.
            /// </summary>
            private List<COAItem> m_TopLevelItems;

            /// <summary>
            /// Handed to every TzBalanceAccountItem this manager creates. The single-argument
            /// constructor uses an empty array.
            /// </summary>
            private string[] m_balanceItems;
            #region CTOR
            /// <summary>
            /// Every constructor stores the client and balance items, then calls Init to create the
            /// query manager and empty collections.
            /// </summary>
            public COAItemManager(TzNetClient TZ_CI)
            {
                this.TZ_CI = TZ_CI;
                m_balanceItems = new string[0];
                Init();
            }
            public COAItemManager(TzNetClient TZ_CI, string[] balanceItems)
            {
                this.TZ_CI = TZ_CI;
                m_balanceItems = balanceItems;
                Init();
            }
            public COAItemManager(TzNetClient TZ_CI, string[] balanceItems, bool withoutMirrors)
            {
                WithoutMirrors = withoutMirrors;
                this.TZ_CI = TZ_CI;
                m_balanceItems = balanceItems;
                Init();
            }
            #endregion
            #region Properties

            /// <summary>
            /// Both values delegate to m_rootItem, so they are only valid after SetRootItem has
            /// assigned it. Reading them earlier throws NullReferenceException.
            /// </summary>
            public decimal Balance
            {
                get { return m_rootItem.Balance; }
            }
            public decimal BalancePY
            {
                get { return m_rootItem.BalancePY; }
            }

            #endregion

            #region Properties
            public COAItem RootItem { get { return m_rootItem; } }
            public List<COAItem> TopLevelItems { get { return m_TopLevelItems; } }
            public string[] BalanceItems { get { return m_balanceItems; } }
            #endregion

            #region Methods

            /// <summary>
            /// Called once from each constructor. The manager is built from TZ_CI, so TZ_CI must
            /// already be assigned.
            /// </summary>
            private void Init()
            {
                m_dbm = new TzDBManager(TZ_CI);

                m_coaItemHash = new Hashtable();
                m_accountHash = new Hashtable();
                m_accountIDList = new ArrayList();
            }
            /// <summary>
            /// Prepares m_dbm for a tree-view query. It starts from Reset, selects all tree columns
            /// and adds the listed foreign fields. Callers add their own criteria after this call,
            /// so it must run before every tree query.
            /// </summary>
            private void FillDBManagerForCOAItem()
            {
                m_dbm.Reset();

                m_dbm.Table = TzTable.COATreeView;
                m_dbm.SelFlt = m_dbm.SelFlt.All;
                m_dbm.FrnFlt = m_dbm.FrnFlt.Empty
                            | TzCOATreeViewFrnFilter.PosEntType
                            | TzCOATreeViewFrnFilter.PosEntGeneralTax
                            | TzCOATreeViewFrnFilter.PosEntCategoryTax
                            | TzCOATreeViewFrnFilter.PosEntAccountTax
                            | TzCOATreeViewFrnFilter.PosEntTaxEditable
                            | TzCOATreeViewFrnFilter.PosEntSegmBalSheet
                            | TzCOATreeViewFrnFilter.PosEntSegmIncStatem
                            | TzCOATreeViewFrnFilter.PosEntClassification
                            | TzCOATreeViewFrnFilter.hasMirror
                            | TzCOATreeViewFrnFilter.tcfFRNInterestGroupFID
                            | TzCOATreeViewFrnFilter.cfFRNLiquidityGroupFID | TzCOATreeViewFrnFilter.tcfFRNDepreciationGroupFID
                            | TzCOATreeViewFrnFilter.tcfFRNCapitalPartnerFID | TzCOATreeViewFrnFilter.cfFRNPrivateParnertFID
                            | TzCOATreeViewFrnFilter.accountType;
            }

            /// <summary>
            /// Chooses the item class from the row's Type value. A type outside the six cases
            /// returns null: BuildCOA skips such rows, while SetRootItem uses the result directly,
            /// so a root row must have one of these types.
            /// </summary>
            private COAItem GetCOAItem(TzDataRow itemRow)
            {
                switch (itemRow[TzCOATreeViewFilter.Type].IntValue)
                {
                    case (int)TzTreeItemType.Group:
                        return new COAAccountGroupItem(this, itemRow);
                    case (int)TzTreeItemType.Account:
                        return new COAAccountItem(this, itemRow);
                    case (int)TzTreeItemType.Counter:
                        return new COACounterItem(this, itemRow);
                    case (int)TzTreeItemType.Result:
                        return new COAResultItem(this, itemRow);
                    case (int)TzTreeItemType.AccountMirror:
                        return new COAAccountMirrorItem(this, itemRow);
                    case (int)TzTreeItemType.AccountCopy:
                        return new COAAccountCopyItem(this, itemRow);
                }

                return null;
            }


            /// <summary>
            /// Passing null for both tables makes SetRootItem load current- and previous-year
            /// account rows from the database.
            /// </summary>
            public TzCommandError SetRootItem(int id)
            {
                return SetRootItem(id, null, null);
            }

            /// <summary>
            /// Loads one tree row by primary key as the root, loads its inner items and, when
            /// account IDs were gathered, fetches any missing account tables. It then validates
            /// both tables, indexes them by account ID and calculates the root's balance. The first
            /// non-TopOK result is returned at once. Because m_rootItem is assigned before
            /// GetInnerItems runs, a later failure leaves the new root in place.
            /// </summary>
            public TzCommandError SetRootItem(int id, DataTable dtCurrAccount, DataTable dtPrevAccount)
            {
                TzCommandError err = TzCommandError.TopOK;
                TzDataTable coaData = null;
                FillDBManagerForCOAItem();
                m_dbm.Criteria.Add(TzCOATreeViewFilter.PkID, TzSQLOperator.Equal, id, true);

                err = m_dbm.dbSelect(out coaData);
                if (err != TzCommandError.TopOK)
                    return err;

                // The id must match a row, since Rows[0] is read without a row-count check.
                m_rootItem = GetCOAItem(coaData.Rows[0]);

                // Calls FillDBManagerForCOAItem again, which begins with Reset, so the root's PkID
                // criterion is not carried into the query that GetInnerItems runs.
                FillDBManagerForCOAItem();

                err = m_rootItem.GetInnerItems(m_dbm, null, null);
                
                if (err != TzCommandError.TopOK)
                    return err;




                // With no account IDs, no account rows are loaded or checked, and CalculateBlance
                // runs with whatever m_accountHash already holds.
                if (m_accountIDList.Count > 0)
                {
                    // A caller-supplied table is used as is. Otherwise the current fiscal year's
                    // ID, balance and account type are fetched for the collected IDs.
                    if (dtCurrAccount == null)
                    {
                        m_dbm.Table = TzTable.Account;
                        m_dbm.SelFlt = m_dbm.SelFlt.Empty
                                      | TzAccountFilter.PkID
                                      | TzAccountFilter.CurrBalance
                                      | TzAccountFilter.AccTypeFID;
                        m_dbm.FrnFlt = m_dbm.FrnFlt.Empty
                                      | TzAccountFrnFilter.PosEntClientGuid
                                      | TzAccountFrnFilter.PosEntClientGlobalID
                                      | TzAccountFrnFilter.YearBalance;

                        m_dbm.Criteria.Add(TzAccountFilter.PkID, TzSQLOperator.In, m_accountIDList, true);
                        m_dbm.SetParam(TzFieldParam.FiscalYearID, TZ_CI.FiscalYearID);
                        err = m_dbm.dbSelect(out dtCurrAccount);

                        if (err != TzCommandError.TopOK)
                            return err;
                    }

                    // The previous-year query resets m_dbm first and asks for the fiscal starting
                    // balance under TZ_CI.PreviousFiscalYearID.
                    if (dtPrevAccount == null)
                    {
                        dtPrevAccount = null;
                        m_dbm.Reset();
                        m_dbm.Table = TzTable.Account;
                        m_dbm.SelFlt = m_dbm.SelFlt.Empty
                                      | TzAccountFilter.PkID
                                      | TzAccountFilter.FiscalStartingBal;
                        m_dbm.FrnFlt = m_dbm.FrnFlt.Empty
                                      | TzAccountFrnFilter.PosEntClientGuid
                                      | TzAccountFrnFilter.PosEntClientGlobalID
                                      | TzAccountFrnFilter.YearBalance;

                        m_dbm.Criteria.Add(TzAccountFilter.PkID, TzSQLOperator.In, m_accountIDList, true);
                        m_dbm.SetParam(TzFieldParam.FiscalYearID, TZ_CI.PreviousFiscalYearID);
                        err = m_dbm.dbSelect(out dtPrevAccount);

                        if (err != TzCommandError.TopOK)
                            return err;
                    }

                    // Both tables are checked before any row is read, and a failure stops the
                    // method before the hash is touched.
                    err = CheckAccounts(dtCurrAccount);

                    if (err != TzCommandError.TopOK)
                        return err;
                    err = CheckAccounts(dtPrevAccount);

                    if (err != TzCommandError.TopOK)
                        return err;

                    // Each current-year row is paired with the previous-year row of the same ID
                    // through a DataTable.Select filter string, for example "accountID = 42".
                    // dra[0] requires such a row to exist.
                    foreach (DataRow curdr in dtCurrAccount.Rows)
                    {
                        if (!m_accountHash.ContainsKey((int)curdr["accountID"]))
                        {
                            DataRow[] dra = dtPrevAccount.Select("accountID = " + curdr["accountID"].ToString());
                            // When the previous and current fiscal-year IDs are equal, the
                            // previous-year row's balance is overwritten with its startingBalance.
                            // The change is written into dtPrevAccount itself, including a table
                            // the caller passed in.
                            if (TZ_CI.PreviousFiscalYearID == TZ_CI.FiscalYearID)
                                dra[0]["balance"] = dra[0]["startingBalance"];

                            // The (int) unboxing requires accountID to hold an Int32. Any other
                            // type throws InvalidCastException.
                            m_accountHash.Add((int)curdr["accountID"],
                                                      new TzBalanceAccountItem(curdr, dra[0],
                                                                                BalanceItems));
                        }
                    }
                }

                m_rootItem.CalculateBlance(m_accountHash);

                return TzCommandError.TopOK;

            }



            /// <summary>
            /// Builds every top-level item of the tree view whose key is drCOA.PKey and calculates
            /// their balances. Unlike SetRootItem it never queries accounts, so callers must supply
            /// both account tables. A failure part-way leaves m_TopLevelItems partly filled.
            /// </summary>
            public TzCommandError BuildCOA(TzDataRow drCOA, DataTable dtCurrAccount, DataTable dtPrevAccount)
            {
                TzCommandError err = TzCommandError.TopOK;
                m_TopLevelItems = new List<COAItem>();

                TzDataTable coaData = null;
                FillDBManagerForCOAItem();

                m_dbm.Criteria.Add(TzCOATreeViewFilter.TreeViewID, TzSQLOperator.Equal, drCOA.PKey.IntValue, true);
                err = m_dbm.dbSelect(out coaData);

                if (err != TzCommandError.TopOK)
                    return err;

                // Account rows are validated and indexed before any item is built, so the hash is
                // complete when balances are calculated.
                err = CheckAccounts(dtCurrAccount);

                if (err != TzCommandError.TopOK)
                    return err;
                err = CheckAccounts(dtPrevAccount);

                if (err != TzCommandError.TopOK)
                    return err;

                foreach (DataRow curdr in dtCurrAccount.Rows)
                {
                    if (!m_accountHash.ContainsKey((int)curdr["accountID"]))
                    {
                        DataRow[] dra = dtPrevAccount.Select("accountID = " + curdr["accountID"].ToString());
                        if (TZ_CI.PreviousFiscalYearID == TZ_CI.FiscalYearID)
                            dra[0]["balance"] = dra[0]["startingBalance"];

                        m_accountHash.Add((int)curdr["accountID"],
                                                  new TzBalanceAccountItem(curdr, dra[0],
                                                                            BalanceItems));
                    }


                }

                foreach (TzDataRow tdr in coaData.Rows)
                {
                    // The condition reduces to ParentID == 0 or Type == Counter. A row with
                    // ParentID 5 and Type Counter becomes a top-level item, while ParentID 5 with
                    // Type Account does not.
                    if (tdr[TzCOATreeViewFilter.ParentID].IntValue == 0
                       || (tdr[TzCOATreeViewFilter.ParentID].IntValue != 0
                           && tdr[TzCOATreeViewFilter.Type].IntValue == (int)TzTreeItemType.Counter))
                    {

                        COAItem itm = GetCOAItem(tdr);

                        if (itm != null)
                        {
                            // Each item gets a freshly configured m_dbm, plus the full tree table
                            // already loaded above as its third argument.
                            FillDBManagerForCOAItem();
                            err = itm.GetInnerItems(m_dbm, null, coaData);
                            if (err != TzCommandError.TopOK)
                                return err;

                            m_TopLevelItems.Add(itm);
                        }
                    }
                }

                // Balances are calculated only after every top-level item has loaded its inner
                // items, and all items use the same account hash.
                foreach (COAItem itm in TopLevelItems)
                {
                    itm.CalculateBlance(m_accountHash);
                }
                return TzCommandError.TopOK;

            }


            #endregion

        }
        #endregion

        #endregion

        #region public Properties

        /// <summary>
        /// Returns the list even on failure. msg gets the localized text of the error code only
        /// when GetSqlInstances left it null.
        /// </summary>
        public List<string> GetSQLInstances(bool useCache, out string msg)
        {
            msg = null;
            List<string> lst = new List<string>();
            TzCommandError err = GetSqlInstances(lst, useCache, out msg);
            if (err != TzCommandError.TopOK && msg == null)
                msg = TzLocalization.GetEnumText(err);
            return lst;
        }



        /// <summary>
        /// Same fallback as GetSQLInstances: when the call fails without a message, msg becomes the
        /// localized text of the error code.
        /// </summary>
        public List<string> GetSQLDatabases(ObbenixDB db, out string dbPath, out bool? isLocal, out string msg)
        {
            List<string> lst = new List<string>();
            TzCommandError err = GetSqlDatabases(db, lst, true, out dbPath, out isLocal, out msg);
            if (err != TzCommandError.TopOK && msg == null)
                msg = TzLocalization.GetEnumText(err);
            return lst;
        }


        public TzCommandError CheckDB(IWin32Window owner, ObbenixDB db, out string message, bool silent = false)
        {
            TzCommandError err = TzCommandError.TopOK;
            MessageBoxIcon boxIcon;
            // The helper is stored in the field for the duration of the check and is disposed when
            // the using block ends; the previous helper is put back afterwards.
            var initHelper = this.sqlHelper;
            try
            {
                using (TzSQLHelper sqlHelper = this.sqlHelper = new TzSQLHelper(this))
                {
                    DataSet p_ds_in = new DataSet();
                    err = CheckDatabase(sqlHelper, db, p_ds_in, out message, false, false, false, false, null, true);
                }
            }
            finally
            {
                this.sqlHelper = initHelper;
            }
            // A box appears for every error, and for success only when silent is false. With
            // silent true and TopOK, nothing is shown.
            boxIcon = err == TzCommandError.TopOK ? MessageBoxIcon.Information : MessageBoxIcon.Warning;
            if (err != TzCommandError.TopOK || !silent)
                MessageBox.Show(owner, message, TzLocalization.CreateText(260024, "Check Database"), MessageBoxButtons.OK, boxIcon);
            return err;
        }

        /// <summary>
        /// With the form, an empty database name is first set to the default. Cancelling returns
        /// false, and choosing an existing database in the dialog returns true without creating
        /// anything. Without the form, DBCreate runs directly. The result is reported in a message
        /// box, with the error code's localized text standing in for an empty message.
        /// </summary>
        public bool CreateDB(IWin32Window owner, ObbenixDB db, bool withForm = true)
        {
            if (withForm)
            {
                if (String.IsNullOrEmpty(db.Database))
                    db.Database = IxtaVik.TzTypesSettings.DBName;
                using (TzFormCreateDB tfCreateDB = new TzFormCreateDB(this, db, create_modus: true))
                {
                    if (tfCreateDB.ShowDialog(owner) != DialogResult.OK)
                        return false;
                    if (tfCreateDB.DBSelected)
                        return true;
                }
            }
            string msg;
            TzCommandError err = DBCreate(db, out msg);

            if (err == TzCommandError.TopOK)
            {
                MessageBox.Show(owner, TzLocalization.GetEnumText(TzLocTextEnum.Text_DBCreate_OK), TzLocalization.GetEnumText(TzLocTextEnum.Text_DBCreate), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return true;
            }
            if (String.IsNullOrEmpty(msg))
                msg = TzLocalization.GetEnumText(err);
            TzUtils.ShowErrorMessage(owner, TzLocTextEnum.Text_DBCreate, msg);
            return false;
        }

        /// <summary>
        /// After the user confirms, a running server is stopped first if its settings list this
        /// database, and the user can still cancel at that second prompt. The delete result is
        /// reported like CreateDB's.
        /// </summary>
        public bool DeleteDB(System.Windows.Forms.IWin32Window owner, ObbenixDB db)
        {
            if (MessageBox.Show(owner, TzLocalization.CreateToolTipText(260076, "Do you really want to delete Database: '{0}'?", db.Database), TzLocalization.CreateText(260076, "Delete Database"), MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.Cancel)
                return false;
            // Check database
            if (Server.IsRunning && TzServer.Settings.Current.DBSettings.IsDBExists(db))
            {
                if (MessageBox.Show(owner, TzLocalization.CreateToolTipText(260075, "Obbenix Server must be stoped before restore. Continue?"), TzLocalization.GetEnumText(TzLocTextEnum.Text_DBDrop), MessageBoxButtons.OKCancel, MessageBoxIcon.Information) != DialogResult.OK)
                    return false;
                Server.Stop();
            }

            string msg;
            TzCommandError err = DBDelete(db, false, out msg);
            if (err == TzCommandError.TopOK)
            {
                MessageBox.Show(owner, TzLocalization.GetEnumText(TzLocTextEnum.Text_DBDrop_OK), TzLocalization.GetEnumText(TzLocTextEnum.Text_DBDrop), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return true;
            }
            if (String.IsNullOrEmpty(msg))
                msg = TzLocalization.GetEnumText(err);
            TzUtils.ShowErrorMessage(owner, TzLocTextEnum.Text_DBDrop, msg);
            return false;
        }

        /// <summary>
        /// Only a failure produces a message box, so the icon is in practice always the warning
        /// one. Success returns true silently.
        /// </summary>
        public bool CheckConnectionToDB(IWin32Window owner, ObbenixDB db)
        {
            string message;
            TzCommandError err = CheckConnectionDatabase(db, out message);
            string caption = TzLocalization.GetEnumText(TzLocTextEnum.Text_DBConnection);
            MessageBoxIcon boxIcon = err == TzCommandError.TopOK ? MessageBoxIcon.Information : MessageBoxIcon.Warning;
            bool retVal = err == TzCommandError.TopOK;
            if (!retVal)
                MessageBox.Show(owner, message, caption, MessageBoxButtons.OK, boxIcon);
            return retVal;
        }
        #endregion

        #region INetClient Member

        /// <summary>
        /// The client itself serves as the error manager through its IErrorManager implementation.
        /// </summary>
        public IErrorManager ErrorManager
        {
            get { return this; }
        }


        /// <summary>
        /// If the client's database is the one already active, the existing DBM is returned.
        /// Otherwise the helper is switched to the client's database, a new TzDBManager is created
        /// while that database is active, and the helper is switched back. The creation must stay
        /// between the two InitSQL calls. A failed first switch returns with dbm null, and a failed
        /// switch back returns the error with dbm already set.
        /// </summary>
        public TzCommandError GetDBMByClientGuid(Guid clientGuid, out TzDBManager dbm)
        {
            TzCommandError err = TzCommandError.TopOK;
            dbm = null;

            ObbenixDB initDB = sqlHelper.DB;
            ObbenixDB mydb = sqlHelper.FindDB(clientGuid);

            if (mydb.EqualID(initDB))
            {
                dbm = sqlHelper.DBM;
                return err;
            }

            err = sqlHelper.InitSQL(mydb, null, true, true, false, false, fieldBookkeepingManagement: true); ;
            if (err != TzCommandError.TopOK)
                return err;

            dbm = new TzDBManager(this);
            err = sqlHelper.InitSQL(initDB, null, true, true, false, false, fieldBookkeepingManagement: true);
            return err;
        }

        /// <summary>
        /// Looks the client up in the helper's client cache and returns its ID.
        /// </summary>
        public int GetClientIDByGuid(Guid clientGuid)
        {
            return sqlHelper.ClientCache.FindClient(clientGuid).ID;
        }

        #endregion

        #region IErrorManager Member

        /// <summary>
        /// Wraps the single item in a new error protocol for the Error table and appends it as a
        /// DataTable to TZ_CI's output tables.
        /// </summary>
        public void AddErrorItem(TzErrorItem errorItem)
        {
            TzErrorProtocol errp = new TzErrorProtocol(TzTable.Error);
            errp.Add(errorItem);
            TZ_CI.AddOutTable(errp.ToDataTable());
        }

        #endregion

        #region Helper

        /// <summary>
        /// Uses the client's current fiscal year.
        /// </summary>
        internal TzCommandError GetDates(ref DateTime dateFrom, ref DateTime dateUntil)
        {
            return GetDates(ref dateFrom, ref dateUntil, FiscalYearID);
        }

        /// <summary>
        /// One dummy variable receives both document dates, so those results are discarded.
        /// </summary>
        internal TzCommandError GetDates(ref DateTime dateFrom, ref DateTime dateUntil, int intFYID)
        {
            DateTime dummy = DateTime.MinValue;
            return GetDates(ref dateFrom, ref dateUntil, ref dummy, ref dummy, intFYID);
        }

        internal TzCommandError GetDocDates(ref DateTime docdateFrom, ref DateTime docdateUntil)
        {
            return GetDocDates(ref docdateFrom, ref docdateUntil, FiscalYearID);
        }

        /// <summary>
        /// The booking-date outputs go to a shared dummy, and only the document dates reach the
        /// caller.
        /// </summary>
        internal TzCommandError GetDocDates(ref DateTime docdateFrom, ref DateTime docdateUntil, int intFYID)
        {
            DateTime dummy = DateTime.MinValue;

            return GetDates(ref dummy, ref dummy, ref docdateFrom, ref docdateUntil, intFYID);
        }

        /// <summary>
        /// The outputs start as MinValue and MaxValue, so an early return or a failed query leaves
        /// callers with a full open range.
        /// </summary>
        internal TzCommandError GetFYDates(out DateTime dateFrom, out DateTime dateUntil, out DateTime docdateFrom, out DateTime docdateUntil, int intFYID)
        {
            dateFrom = DateTime.MinValue;
            dateUntil = DateTime.MaxValue;

            docdateFrom = DateTime.MinValue;
            docdateUntil = DateTime.MaxValue;

            return GetDates(ref dateFrom, ref dateUntil, ref docdateFrom, ref docdateUntil, intFYID);
        }

        /// <summary>
        /// Reads the four dates of fiscal year intFYID. The -1 check tests the client's
        /// FiscalYearID, not intFYID: with no current fiscal year, every ref is left as passed and
        /// TopOK is returned whatever intFYID is.
        /// </summary>
        internal TzCommandError GetDates(ref DateTime dateFrom, ref DateTime dateUntil, ref DateTime docdateFrom, ref DateTime docdateUntil, int intFYID)
        {
            TzCommandError err = TzCommandError.TopOK;

            if (FiscalYearID == -1)
                return TzCommandError.TopOK;

            TzDBManager dbm = new TzDBManager(this, TzTable.FiscalYear);
            dbm.SelFlt = dbm.SelFlt.Empty
                        | TzFiscalYearFilter.DateFrom
                        | TzFiscalYearFilter.DateUntil
                        | TzFiscalYearFilter.DocumentDateFrom
                        | TzFiscalYearFilter.DocumentDateUntil;

            dbm.Criteria.Add(TzFiscalYearFilter.PkID, TzSQLOperator.Equal, intFYID, true);
            TzDataTable dtFYDates = null;
            err = dbm.dbSelect(out dtFYDates);

            if (err != TzCommandError.TopOK)
                return err;

            // An unknown fiscal year leaves the refs unchanged and returns TopDB_RecordNotFound.
            if (dtFYDates.Rows.Count == 0)
                return TzCommandError.TopDB_RecordNotFound;

            dateFrom = dtFYDates.Rows[0][TzFiscalYearFilter.DateFrom].DateValue;
            dateUntil = dtFYDates.Rows[0][TzFiscalYearFilter.DateUntil].DateValue;
            docdateFrom = dtFYDates.Rows[0][TzFiscalYearFilter.DocumentDateFrom].DateValue;
            docdateUntil = dtFYDates.Rows[0][TzFiscalYearFilter.DocumentDateUntil].DateValue;

            return TzCommandError.TopOK;

        }

        /// <summary>
        /// Parses the bytes as DataSet XML. Any read exception becomes TopApp, and the stream is
        /// closed on every path. A missing table name returns TopIS_TableMissing and leaves
        /// dtDataTable unchanged.
        /// </summary>
        internal TzCommandError GetTableFromBytes(byte[] btBody, string strTableName, ref DataTable dtDataTable)
        {
            TzCommandError err = TzCommandError.TopOK;

            MemoryStream mstrm = new MemoryStream(btBody);
            DataSet ds = new DataSet();

            try
            {
                ds.ReadXml(mstrm);
            }
            catch
            {
                return TzCommandError.TopApp;
            }
            finally
            {
                if (mstrm != null)
                    mstrm.Close();
            }

            if (ds.Tables.Contains(strTableName))
                dtDataTable = ds.Tables[strTableName];
            else
                return TzCommandError.TopIS_TableMissing;

            // A DataTable can belong to only one DataSet, so it is detached before the set is
            // disposed. This lets the caller add it to another set.
            ds.Tables.Remove(dtDataTable);
            ds.Dispose();
            return err;
        }

        /// <summary>
        /// Returns the first problem found: null set, missing table, no rows, then a row count
        /// other than rowsCount (unless -1), which also reports TopIS_TableIsEmpty. After that,
        /// each parameter column must exist with exactly the given type.
        /// </summary>
        internal TzCommandError CheckInputValues(DataSet ds, string tableName, int rowsCount, params TzParameter[] parameters)
        {
            if (ds == null)
                return TzCommandError.TopApp;

            DataTable dt = ds.Tables[tableName];
            if (dt == null)
                return TzCommandError.TopIS_TableNotFound;

            if (dt.Rows.Count == 0)
                return TzCommandError.TopIS_TableIsEmpty;

            if (rowsCount != -1 && dt.Rows.Count != rowsCount)
                return TzCommandError.TopIS_TableIsEmpty;

            foreach (TzParameter param in parameters)
            {
                if (!dt.Columns.Contains(param.name))
                    return TzCommandError.TopIS_ColumnNotFound;

                DataColumn dc = dt.Columns[param.name];

                if (dc.DataType != param.type)
                    return TzCommandError.TopIS_ColumnTypeMismatch;

                // For string columns with a positive length, every value must fit. DBNull counts
                // as an empty string. With length 10, an 11-character value returns
                // TopIS_ColumnDataTooLong.
                if (param.type == typeof(string))
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        string fieldValue = string.Empty;
                        if (!dr.IsNull(dc))
                            fieldValue = (string)dr[dc];

                        if (param.length > 0 && fieldValue.Length > param.length)
                            return TzCommandError.TopIS_ColumnDataTooLong;
                    }
                }
            }

            return TzCommandError.TopOK;
        }
        /// <summary>
        /// fields is a flat list: a column name, then a type name for Type.GetType such as
        /// "System.String". For strings these are followed by a max length and an optional int min
        /// length. An unknown type name yields null and so a type mismatch. Unlike
        /// CheckInputValues, an empty table passes when intRecordsNumber is -1.
        /// </summary>
        internal TzCommandError CheckOnInputValues(DataSet ds_in, string strTableName, int intRecordsNumber, params object[] fields)
        {
            if (ds_in == null)
                return TzCommandError.TopApp;

            DataTable dt = ds_in.Tables[strTableName];

            if (dt == null)
                return TzCommandError.TopIS_TableNotFound;

            if (intRecordsNumber != -1 && dt.Rows.Count != intRecordsNumber)
                return TzCommandError.TopIS_TableIsEmpty;

            for (int i = 0; i < fields.Length; i += 2)
            {
                string strFieldName = (string)fields[i];

                if (!dt.Columns.Contains(strFieldName))
                    return TzCommandError.TopIS_ColumnNotFound;

                Type dataType = Type.GetType(fields[i + 1].ToString());

                dt.Columns[strFieldName].DataType.ToString();


                if (dt.Columns[strFieldName].DataType == dataType)
                {
                    if (dataType == typeof(string))
                    {
                        int intMaxLength = Convert.ToInt32(fields[i + 2]);
                        int intMinLength = 0;
                        bool bLen = false;

                        // The min length is taken only if the entry after the max length is an
                        // int. For {"code","System.String",20,1,"qty","System.Int32"}, i goes from
                        // 0 to 1, then 2 through bLen, then 4 through the loop step, landing on
                        // "qty".
                        if (fields.Length >= (i + 4) && fields[i + 3].GetType() == typeof(int))
                        {
                            intMinLength = Convert.ToInt32(fields[i + 3]);
                            bLen = true;
                        }

                        // A negative max length skips the length checks, but the entries are still
                        // consumed. Values shorter than the min also return
                        // TopIS_ColumnDataTooLong.
                        if (intMaxLength >= 0)
                        {
                            for (int j = 0; j < dt.Rows.Count; j++)
                            {
                                string strFieldValue = string.Empty;

                                if (!dt.Rows[j].IsNull(strFieldName))
                                    strFieldValue = (string)dt.Rows[j][strFieldName];

                                if (strFieldValue.Length > intMaxLength || strFieldValue.Length < intMinLength)
                                    return TzCommandError.TopIS_ColumnDataTooLong;
                            }
                        }
                        i++;

                        if (bLen == true)
                            i++;
                    }
                }
                else
                {
                    return TzCommandError.TopIS_ColumnTypeMismatch;
                }
            }
            return TzCommandError.TopOK;
        }

        /// <summary>
        /// Linear scan returning the first index whose cell Equals obj. Equals compares boxed
        /// types, so int 5 does not match long 5. Any exception, such as an unknown column, is
        /// swallowed and gives -1.
        /// </summary>
        internal int FindRowByFieldNameAndValue(DataTable dt, string strField, object obj)
        {
            if (dt != null && strField != null)
            {
                try
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        if (dt.Rows[i][strField].Equals(obj))
                        {
                            return i;
                        }
                    }
                }
                catch
                {
                }
            }

            return -1;

        }

        /// <summary>
        /// Joins one column's values with ", ". Guid values are quoted, so two Guids give "'g1',
        /// 'g2'" and ints give "1, 2". A null table, an empty name or a table with no rows gives
        /// "".
        /// </summary>
        internal string TableRowsToList(DataTable dt, string strRowName)
        {
            if (dt == null || strRowName.Length == 0)
                return "";

            string str = "";

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                if (i > 0)
                    str += ", ";
                if (dt.Columns[strRowName].DataType == typeof(Guid))
                    str += "'" + dt.Rows[i][strRowName].ToString() + "'";
                else
                {
                    str += dt.Rows[i][strRowName].ToString();
                }
            }
            return str;
        }

        /// <summary>
        /// Copies one column's values in row order into an ArrayList. A null table or empty name
        /// gives null instead of an empty list.
        /// </summary>
        internal IList TableColumnToArray(DataTable dt, string strColumnName)
        {
            if (dt == null || strColumnName.Length == 0)
                return null;

            IList ar = new ArrayList();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ar.Add(dt.Rows[i][strColumnName]);
            }
            return ar;
        }


        /// <summary>
        /// Resolves the enum field to its short column name before copying.
        /// </summary>
        internal IList TableColumnToArray(DataTable dt, Enum filedEnum)
        {
            string columnName = TzAttributProvider.GetShortName(filedEnum);
            return TableColumnToArray(dt, columnName);
        }


        /// <summary>
        /// Keys each row by the column's value unboxed as int. A duplicate key makes Hashtable.Add
        /// throw ArgumentException, and DBNull or a non-Int32 value throws InvalidCastException.
        /// </summary>
        internal Hashtable TableToIntHash(DataTable dt, string strColumnName)
        {
            Hashtable ht = new Hashtable();
            foreach (DataRow dr in dt.Rows)
            {
                ht.Add((int)dr[strColumnName], dr);
            }
            return ht;
        }

        #endregion
    }
}
