/*
 * Builds the filter and the data for the account statement report and its cost-center variant.
 * CreateFilter adds the statement's filter columns to the base filter row and gives each a
 * default. GetFilter adds any of these columns that are missing and sends the chart-of-accounts
 * and account tables to the filter screen. GetDataMember turns the filter into a list of account
 * IDs and passes it, with the date range and cost center, to OnAT.GetStatement, which fills
 * m_dataMember. The subclass supplies a cost-center code and its lookup table, and that code turns
 * on the cost-center branch of GetDataMember.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using IxtaVik;

namespace JalraRex
{
    /// <summary>
    /// Statement report whose accounts come either from a chart-of-accounts tree view sent in the
    /// request or from the code ranges, tree view and activity filters stored in the filter row.
    /// </summary>
    class TzAccountStatementReport : TzGLReport
    {
        internal override TzReportType Type { get { return TzReportType.AccountStatement; } }
        /// <summary>
        /// Every added column gets its default in row 0, so GetDataMember can cast each value
        /// without null checks. The dates come from SQLTransaction.GetDates, and the DateTime.Now
        /// values are only the starting values passed by ref.
        /// </summary>
        internal override TzCommandError CreateFilter(TzNetClient TZ_CI)
        {
            TzCommandError error = base.CreateFilter(TZ_CI);
            if (error != TzCommandError.NoError)
                return error;

            //get dates, do not use local machine time
            DateTime dateFrom = DateTime.Now;
            DateTime dateUntil = DateTime.Now;
            error = SQLTransaction.GetDates(TZ_CI, ref dateFrom, ref dateUntil);
            if (error != TzCommandError.NoError)
                return error;

            m_reportFilter.Columns.Add(SQLTransaction.pnDateFrom, typeof(DateTime));       //date from
            m_reportFilter.Columns.Add(SQLTransaction.pnDateUntil, typeof(DateTime));       //date until
            m_reportFilter.Columns.Add(SQLTransaction.pnNewPageOnAccount, typeof(Boolean)); // new page per account
            m_reportFilter.Columns.Add(SQLTransaction.pnIncludeEmpty, typeof(Boolean));     // include empty and balance zero accounts
            m_reportFilter.Columns.Add(SQLTransaction.pnSuppressDetail, typeof(Boolean));   // suppress detail
            m_reportFilter.Columns.Add(SQLTransaction.pnSuppressInvisible, typeof(Boolean));//suppress out of balance accounts
            m_reportFilter.Columns.Add(SQLTransaction.pnAccCodeFrom, typeof(String));       // account code from
            m_reportFilter.Columns.Add(SQLTransaction.pnAccCodeTo, typeof(String));       // account code to
            m_reportFilter.Columns.Add(SQLTransaction.pnIncludeInactive, typeof(Boolean));
            m_reportFilter.Columns.Add(SQLTransaction.pnCOAFID, typeof(Int32));             //COA
            m_reportFilter.Columns.Add(SQLTransaction.pnUseDCPresentation, typeof(Boolean));//use DC presentation

            m_reportFilter.Columns.Add(SQLTransaction.fl_includeCCPostings, typeof(Boolean));

            DataRow dr = m_reportFilter.Rows[0];
            dr[SQLTransaction.pnDateFrom] = dateFrom;
            dr[SQLTransaction.pnDateUntil] = dateUntil;
            dr[SQLTransaction.pnNewPageOnAccount] = true;
            dr[SQLTransaction.pnIncludeEmpty] = false;
            dr[SQLTransaction.pnSuppressDetail] = false;
            dr[SQLTransaction.pnSuppressInvisible] = true;
            dr[SQLTransaction.pnIncludeInactive] = false;
            dr[SQLTransaction.fl_includeCCPostings] = false;
            // -1 means no chart of accounts is chosen. GetFilter replaces it with the newest chart
            // when one exists, and GetDataMember skips the tree-view filter while it stays -1.
            dr[SQLTransaction.pnCOAFID] = -1;
            dr[SQLTransaction.pnUseDCPresentation] = false;
            // Empty bounds add no code criterion in GetDataMember, so by default no account is
            // excluded by code.
            dr[SQLTransaction.pnAccCodeFrom] = string.Empty;
            dr[SQLTransaction.pnAccCodeTo] = string.Empty;
            return TzCommandError.NoError;
        }

        /// <summary>
        /// Base statements return null, so GetDataMember skips the cost-center lookup and passes
        /// -1. The cost-center subclass returns the code stored in the filter row.
        /// </summary>
        internal virtual string CostCenterCode { get { return null; } }

        /// <summary>
        /// The account list has two sources: a tree view ID in the request's report-settings table,
        /// or the stored filter row. Both paths call OnAT.GetStatement with the same dates, cost
        /// center and filter, passing false on the tree-view path and true on the filter path. The
        /// resulting account list then goes to OnGetCustomDataMemeber.
        /// </summary>
        internal override TzCommandError GetDataMember(TzNetClient TZ_CI)
        {
            TzCommandError error = TzCommandError.General;
            DateTime dateFrom = (DateTime)m_reportFilter.Rows[0][SQLTransaction.pnDateFrom];
            DateTime dateUntil = (DateTime)m_reportFilter.Rows[0][SQLTransaction.pnDateUntil];
            bool includeCCPostings = (bool)FilterRow[SQLTransaction.fl_includeCCPostings];
            // Stays -1 when no cost-center code is set or when no cost center of this client
            // matches the code.
            int costCenterId = -1;

            TzDBManager DBMan = new TzDBManager(TZ_CI);
            IList accountList;
            if (!string.IsNullOrEmpty(CostCenterCode))
            {
                TzDataTable ccDataTable = null;
                //returns Cost Center according to specified filter
                DBMan.Table = TzTable.tbCostCenter;
                DBMan.SelFlt |= TzCostCenterFilter.ID;
                DBMan.Criteria.Add(TzCostCenterFilter.COCCode, TzSQLOperator.Equal, CostCenterCode, true);
                DBMan.Criteria.Add(TzCostCenterFilter.ClientID, TzSQLOperator.Equal, TZ_CI.ClientID, true);
                error = DBMan.dbSelect(out ccDataTable);
                if (error != TzCommandError.NoError)
                    return error;
                // With no matching row the ID stays -1 and the report still runs rather than
                // failing.
                if (ccDataTable.Rows.Count > 0)
                    costCenterId = ccDataTable.Rows[0].ID;
            }

            // This branch runs when CheckOnInputValues accepts the request's report-settings table
            // with these two typed columns. The stored code, chart and activity filters are then
            // ignored.
            if (SQLTransaction.CheckOnInputValues(TZ_CI.ds_in, SQLTransaction.tbRepSettings, 1,
                        new object[]
						    { 
                                "coaTreeViewID",            "System.Int32",
                                "isTyped",            "System.Boolean"
						    }
                    ) == TzCommandError.NoError)
            {
                int coTreeViewID = (int)TZ_CI.ds_in.Tables[SQLTransaction.tbRepSettings].Rows[0]["coaTreeViewID"];
                // IsTyped is set from the request only on this path.
                IsTyped = (bool)TZ_CI.ds_in.Tables[SQLTransaction.tbRepSettings].Rows[0]["isTyped"];

                TzNetClient.COAItemManager itemManager = new TzNetClient.COAItemManager(TZ_CI);
                error = itemManager.GetAccountIDList(coTreeViewID, out accountList);
                if (error != TzCommandError.NoError)
                    return error;

                error = OnAT.GetStatement(TZ_CI, 0, accountList, costCenterId, dateFrom, dateUntil, m_reportFilter, false, includeCCPostings, ref m_dataMember);

                if (error != TzCommandError.NoError)
                    return error;
            }
            else
            {
                //get user selected filter
                string[] accCodeFromList = TzUtils.DeserializeStrings(m_reportFilter.Rows[0][SQLTransaction.pnAccCodeFrom].ToString().Trim());
                string[] accCodeToList = TzUtils.DeserializeStrings(m_reportFilter.Rows[0][SQLTransaction.pnAccCodeTo].ToString().Trim());
                bool includeInactive = (bool)m_reportFilter.Rows[0][SQLTransaction.pnIncludeInactive];
                int COAFgFilter = (Int32)FilterRow[SQLTransaction.pnCOAFID];

                //get coa
                DataTable dtFilterTreeViewItems = null;
                // While this is -1, dtFilterTreeViewItems stays null and the tree-view filter
                // below is skipped.
                if (COAFgFilter != -1)
                {
                    DBMan.Table = TzTable.tbCOATreeView;
                    DBMan.SelFlt = TzCOATreeViewFilter.AccountFID;
                    DBMan.Criteria.Add(TzCOATreeViewFilter.COAFID, TzSQLOperator.Equal, COAFgFilter);
                    // Tree-view rows with AccountFID -1 are left out, and the distinct select
                    // yields each account ID once.
                    DBMan.Criteria.Add(TzCOATreeViewFilter.AccountFID, TzSQLOperator.NotEqual, -1);
                    error = DBMan.dbSelectDistinct(out dtFilterTreeViewItems);
                    if (error != TzCommandError.NoError)
                        return error;
                }

                //Make sure that every selected treeview item is account 
                //(in other cases AT will have no sense, it does not depend on automatic treeview update procedures)
                //if there is no filtering, run through all accounts
                //select accounts by code, may but may not be completely specified
                DataTable dtAccounts = null;
                DBMan.Table = TzTable.tbAccount;
                // Code, ID and the closed flag are selected for the filters below, and the balance
                // foreign field feeds the zero-balance check.
                DBMan.SelFlt = TzFilter.EmptyFilter | TzAccountFilter.Code | TzAccountFilter.ID | TzAccountFilter.IsClosed;
                DBMan.FrnFlt = TzAccountFrnFilter.Balance;
                DBMan.Criteria.Add(TzAccountFrnFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);

                // Tracks whether the single group around all code criteria is open, so BeginGroup
                // runs once and EndGroup runs only when a bound was added.
                bool groupNeeded = false;
                for (int i = 0; i < accCodeFromList.Length; i++)
                {
                    string accCodeFrom = accCodeFromList[i];
                    string accCodeTo = accCodeToList[i];
                    bool isFGF = !string.IsNullOrEmpty(accCodeFrom);
                    bool isFGT = !string.IsNullOrEmpty(accCodeTo);

                    // Or is set before each range's conditions, and And is set between a range's
                    // lower and upper bound. For example, ranges (100,199) and (500,empty) add
                    // code >= 100 and code <= 199, then after Or add code >= 500, all inside one
                    // group.
                    DBMan.Criteria.GroupOperator(TzSQLGroupOperator.Or);
                    if (isFGF)
                    {
                        // The group opens at the first non-empty bound, after And is set so the
                        // group as a whole joins the client criterion.
                        if (groupNeeded == false)
                        {
                            groupNeeded = true;
                            DBMan.Criteria.GroupOperator(TzSQLGroupOperator.And);
                            DBMan.Criteria.BeginGroup();
                        }
                        DBMan.Criteria.Add(TzAccountFrnFilter.fl_accountCode, TzSQLOperator.GreaterEqual, accCodeFrom);
                    }
                    if (isFGF)
                        DBMan.Criteria.GroupOperator(TzSQLGroupOperator.And);
                    if (isFGT)
                    {
                        if (groupNeeded == false)
                        {
                            groupNeeded = true;
                            DBMan.Criteria.GroupOperator(TzSQLGroupOperator.And);
                            DBMan.Criteria.BeginGroup();
                        }
                        DBMan.Criteria.Add(TzAccountFrnFilter.fl_accountCode, TzSQLOperator.LessEqual, accCodeTo);
                    }
                }
                // When every bound is empty no group is opened, and all of the client's accounts
                // are selected.
                if (groupNeeded)
                    DBMan.Criteria.EndGroup();

                DBMan.SetParam(TzFieldParam.FiscalYearParam, TZ_CI.FiscalYearID);
                error = DBMan.dbSelect(out dtAccounts);
                if (error != TzCommandError.NoError)
                    return error;

                //filter accounts as specified if required
                if (dtFilterTreeViewItems != null)
                {
                    ArrayList idAccounts = new ArrayList(SQLTransaction.TableColumnToArray(dtFilterTreeViewItems, TzCOATreeViewFilter.AccountFID));
                    // RemoveAt(i--) steps the index back, so the row that moves into slot i is
                    // checked as well.
                    for (int i = 0; i < dtAccounts.Rows.Count; i++)
                    {
                        if (!idAccounts.Contains((Int32)dtAccounts.Rows[i]["accountID"]))
                            dtAccounts.Rows.RemoveAt(i--);
                    }
                }

                //filter accounts by balance if required
                /* The below SQL is the key to speed up the Generate Account Statement function.
                 * Most of the time, the there are many accounts used in the posting, while the number of accounts 
                 * with balance is small. */
                if (!includeInactive)
                {
                    DataTable dtUsedAccounts = null;
                    IList accountIds = new ArrayList();
                    // Only closed accounts with a zero balance are candidates for removal; open
                    // accounts and accounts with a balance are always kept.
                    for (int i = 0; i < dtAccounts.Rows.Count; i++)
                    {
                        if ((bool)dtAccounts.Rows[i]["isClosed"] && (decimal)dtAccounts.Rows[i]["balance"] == 0m)
                            accountIds.Add((Int32)dtAccounts.Rows[i]["accountID"]);
                    }
                    if (accountIds.Count > 0)
                    {
                        bool isFiscalYear = true;
                        error = TransactionCommon.Posting.dbIsAccountsUsedInPostings(
                                                                                TZ_CI, 
                                                                                ref dtUsedAccounts, 
                                                                                ref isFiscalYear,
                                                                                accountIds,
                                                                                TZ_CI.FiscalYearID.ToString());

                        if (error != TzCommandError.NoError)
                            return error;

                        // Rows flagged isEmpty are candidates without postings in the fiscal year.
                        // Each one is found in dtAccounts by ID through Select and removed.
                        foreach (DataRow row in dtUsedAccounts.Rows)
                        {
                            if ((bool)row["isEmpty"])
                            {
                                DataRow[] rows = dtAccounts.Select("accountID = " + (int)row["accountID"]);
                                dtAccounts.Rows.Remove(rows[0]);
                            }
                        }
                    }
                }

                // The remaining IDs, in dtAccounts order, form the statement's account list.
                accountList = SQLTransaction.TableColumnToArray(dtAccounts, "accountID");
                if (error != TzCommandError.NoError)
                    return error;

                error = OnAT.GetStatement(TZ_CI, 0, accountList, costCenterId, dateFrom, dateUntil, m_reportFilter, true, includeCCPostings, ref m_dataMember);
                if (error != TzCommandError.NoError)
                    return error;
            }

            // Reached only after a successful GetStatement on either path; in this class it
            // returns NoError.
            return OnGetCustomDataMemeber(TZ_CI, accountList, dateFrom, dateUntil);
        }

        /// <summary>
        /// Hook for subclasses to add data after the statement is built. It receives the same
        /// account list and date range that GetStatement got.
        /// </summary>
        protected virtual TzCommandError OnGetCustomDataMemeber(TzNetClient TZ_CI, IList accountList, DateTime dateFrom, DateTime dateUntil)
        {
            return TzCommandError.NoError;
        }

        /// <summary>
        /// After the base filter is loaded, columns missing from it are added with the CreateFilter
        /// defaults, so GetDataMember can read them.
        /// </summary>
        internal override TzCommandError GetFilter(TzNetClient TZ_CI, DataTable dtFilter)
        {
            TzCommandError error = base.GetFilter(TZ_CI, dtFilter);
            if (error != TzCommandError.NoError)
                return error;

            if (!m_reportFilter.Columns.Contains(SQLTransaction.pnAccCodeFrom))
            {
                m_reportFilter.Columns.Add(SQLTransaction.pnAccCodeFrom, typeof(String));
                m_reportFilter.Rows[0][SQLTransaction.pnAccCodeFrom] = string.Empty;
            }
            if (!m_reportFilter.Columns.Contains(SQLTransaction.pnAccCodeTo))
            {
                m_reportFilter.Columns.Add(SQLTransaction.pnAccCodeTo, typeof(String));
                m_reportFilter.Rows[0][SQLTransaction.pnAccCodeTo] = string.Empty;
            }
            if (!m_reportFilter.Columns.Contains(SQLTransaction.pnIncludeInactive))
            {
                m_reportFilter.Columns.Add(SQLTransaction.pnIncludeInactive, typeof(Boolean));
                m_reportFilter.Rows[0][SQLTransaction.pnIncludeInactive] = false;
            }

            TzDBManager DBMan = new TzDBManager(TZ_CI);
            //account hierarchy
            DataTable accountTable = null;
            // The account hierarchy is read with -1 as the last argument and sent out for the
            // filter screen.
            error = OnAT.GetAccountTable(TZ_CI, ref accountTable, -1);
            if (error != TzCommandError.NoError)
                return error;

            DataTable treeViews = null;
            DBMan.Table = TzTable.tbCOA;
            DBMan.SelFlt = TzCOAFilter.All;
            DBMan.Criteria.Add(TzCOAFilter.ClientID, TzSQLOperator.Equal, TZ_CI.ClientID);
            // Descending creation date puts the newest chart first, and that is the chart chosen
            // as the default below.
            DBMan.Order.Add(TzCOAFilter.CreationDate, SortOrder.Descending);
            error = DBMan.dbSelect(out treeViews);
            if (error != TzCommandError.NoError)
                return error;
            // Only a filter still at -1 is changed. A chosen chart is kept, and with no charts at
            // all the value stays -1.
            if ((int)FilterRow[SQLTransaction.pnCOAFID] == -1)
            {
                if (treeViews.Rows.Count > 0)
                    FilterRow[SQLTransaction.pnCOAFID] = treeViews.Rows[0]["coaID"];
            }

            TzReportBase.AddOutReportFilterTable(TZ_CI, treeViews);
            TzReportBase.AddOutReportFilterTable(TZ_CI, accountTable);

            return TzCommandError.NoError;
        }
    }

    /// <summary>
    /// Statement for one cost center: the code stored in the filter row makes GetDataMember look up
    /// the cost center's ID and pass it to GetStatement.
    /// </summary>
    class TzCostCenterAccountStatementReport : TzAccountStatementReport
    {
        internal override TzReportType Type { get { return TzReportType.CostCenterAccountStatement; } }

        internal override TzCommandError CreateFilter(TzNetClient TZ_CI)
        {
            TzCommandError error = base.CreateFilter(TZ_CI);
            if (error != TzCommandError.NoError)
                return error;

            m_reportFilter.Columns.Add("costCenterCode", typeof(string));
            // An empty code keeps CostCenterCode empty, so the base GetDataMember skips the
            // cost-center lookup until a code is chosen.
            m_reportFilter.Rows[0]["costCenterCode"] = string.Empty;

            return TzCommandError.NoError;
        }

        internal override string CostCenterCode { get { return FilterRow["costCenterCode"].ToString(); } }

        internal override TzCommandError GetFilter(TzNetClient TZ_CI, DataTable dtFilter)
        {
            TzCommandError error = base.GetFilter(TZ_CI, dtFilter);
            if (error != TzCommandError.NoError)
                return error;

            FilterRow[SQLTransaction.fl_includeCCPostings] = true; //value for UI

            // Lists the client's cost centers that are not interim, not empty and not invisible,
            // so the filter screen can offer them for the code.
            TzDBManager DBMan = new TzDBManager(TZ_CI);
            DataTable tbCostCenter = null;
            DBMan.Table = TzTable.tbCostCenter;
            DBMan.SelFlt = TzCostCenterFilter.All;
            DBMan.Criteria.Add(TzCostCenterFilter.ClientID, TzSQLOperator.Equal, TZ_CI.ClientID);
            DBMan.Criteria.Add(TzCostCenterFilter.IsInterim, TzSQLOperator.Equal, false);
            DBMan.Criteria.Add(TzCostCenterFilter.IsEmpty, TzSQLOperator.Equal, false);
            DBMan.Criteria.Add(TzCostCenterFrnFilter.Invisible, TzSQLOperator.Equal, false);

            error = DBMan.dbSelect(out tbCostCenter);
            if (error != TzCommandError.NoError)
                return error;

            TzReportBase.AddOutReportFilterTable(TZ_CI, tbCostCenter);
            return TzCommandError.NoError;
        }
    }
}
