/*
 * Builds a per-partner capital statement. For the chosen partner, or every partner of the client,
 * it lists the accounts assigned to that partner's capital and private account groups, with
 * balances for the current and previous fiscal-year periods. GetDataMember reads the dates and
 * partner ID that CreateFilter puts into FilterRow, so the filter must exist before it runs.
 * GetFilter only supplies partner and previous-fiscal-year tables for the filter. GetDataMember
 * gathers account IDs from the assignments and fetches all balances in one call per period. It
 * then writes rows into m_dataMember partner by partner, each block closed by a total line
 * labelled from the profit node.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;

using IxtaVik;

namespace JalraRex
{
    /// <summary>
    /// Report pro PN Kapitalkonten
    /// </summary>
    internal class TzCapitalStatementReport : TzOtherBaseReport
    {
        internal override TzReportType Type
        {
            get { return TzReportType.CapitalStatement; }
        }

        /// <summary>
        /// Vytvoří tabulku filtru reportu pro výchozí hodnoty.
        /// </summary>
        /// <param name="TZ_CI">Síťový klient.</param>
        /// <returns>Chybový kód</returns>
        internal override TzCommandError CreateFilter(TzNetClient TZ_CI)
        {
            // Base columns and the filter row are set up first, and the columns below extend the
            // same m_reportFilter table, so an early return leaves the table without them.
            TzCommandError error = base.CreateFilter(TZ_CI);

            if (error != TzCommandError.NoError)
                return error;

            m_reportFilter.Columns.Add("dateFrom", typeof(DateTime));
            m_reportFilter.Columns.Add("dateUntil", typeof(DateTime));
            m_reportFilter.Columns.Add("prevDateFrom", typeof(DateTime));
            m_reportFilter.Columns.Add("prevDateUntil", typeof(DateTime));
            m_reportFilter.Columns.Add("partnerFID", typeof(int));
            m_reportFilter.Columns.Add("inclAccountCode", typeof(bool));

            // These starting values are only what GetDates receives through ref; the filter row
            // stores whatever the variables hold after the calls.
            DateTime dateFrom = DateTime.Now;
            DateTime dateUntil = DateTime.Now;
            DateTime prevDateFrom = DateTime.Now;
            DateTime prevDateUntil = DateTime.Now;

            error = SQLTransaction.GetDates(TZ_CI, ref dateFrom, ref dateUntil, TZ_CI.FiscalYearID);

            if (error != TzCommandError.NoError)
                return error;

            // The previous period is read through PreviousFiscalYearID and gives prevBalance its
            // date range.
            error = SQLTransaction.GetDates(TZ_CI, ref prevDateFrom, ref prevDateUntil, TZ_CI.PreviousFiscalYearID);

            if (error != TzCommandError.NoError)
                return error;

            FilterRow["dateFrom"] = dateFrom;
            FilterRow["dateUntil"] = dateUntil;
            FilterRow["prevDateFrom"] = prevDateFrom;
            FilterRow["prevDateUntil"] = prevDateUntil;
            // -1 means no partner is chosen; GetDataMember then adds no PartnerID criterion and
            // reports every partner of the client.
            FilterRow["partnerFID"] = -1;
            FilterRow["inclAccountCode"] = true;

            return TzCommandError.NoError;
        }

        /// <summary>
        /// Získání filtru.
        /// </summary>
        /// <param name="TZ_CI">Síťový klient.</param>
        /// <param name="dtFilter">Tabulka filtru</param>
        /// <returns>Chybový kód</returns>
        internal override TzCommandError GetFilter(TzNetClient TZ_CI, DataTable dtFilter)
        {
            TzCommandError error = base.GetFilter(TZ_CI, dtFilter);

            if (error != TzCommandError.NoError)
                return error;

            // Every partner of the current client, with all columns, is sent out as a filter
            // table.
            TzDBManager dbm = new TzDBManager(TZ_CI);
            DataTable dtPartners = null;
            dbm.Table = TzTable.Partner;
            dbm.SelFlt = dbm.SelFlt.All;
            dbm.Criteria.Add(TzPartnerFilter.ClientID, TzSQLOperator.Equal, TZ_CI.ClientID);
            error = dbm.dbSelect(out dtPartners);

            if (error != TzCommandError.NoError)
                return error;

            DataTable dtPrevFiscalYears = null;
            dbm.Table = TzTable.FiscalYear;
            // Only code and name of the previous fiscal year are selected, and the table is
            // renamed PreviousFY before it is added to the output filter tables.
            dbm.SelFlt = dbm.SelFlt.Empty | TzFiscalYearFilter.Code | TzFiscalYearFilter.Name;
            dbm.Criteria.Add(TzFiscalYearFilter.FiscalYearID, TzSQLOperator.Equal, TZ_CI.PreviousFiscalYearID);
            error = dbm.dbSelect(out dtPrevFiscalYears);

            if (error != TzCommandError.NoError)
                return error;

            dtPrevFiscalYears.TableName = "PreviousFY";

            // Both result tables go to AddOutReportFilterTable, partners first; the returned error
            // is NoError at this point.
            TzReportBase.AddOutReportFilterTable(TZ_CI, dtPartners);
            TzReportBase.AddOutReportFilterTable(TZ_CI, dtPrevFiscalYears);

            return error;
        }

        /// <summary>
        /// Získání hodnot pro Data Member reportu.
        /// </summary>
        /// <param name="TZ_CI">Síťový klient.</param>
        /// <returns>Chybový kód</returns>
        internal override TzCommandError GetDataMember(TzNetClient TZ_CI)
        {
            TzCommandError error = base.GetDataMember(TZ_CI);

            if (error != TzCommandError.NoError)
                return error;

            #region Variables init

            // These casts expect CreateFilter to have filled every column; a DBNull value here
            // throws InvalidCastException.
            DateTime dateFrom = (DateTime)FilterRow["dateFrom"];
            DateTime dateTo = (DateTime)FilterRow["dateUntil"];
            DateTime prevDateFrom = (DateTime)FilterRow["prevDateFrom"];
            DateTime prevDateTo = (DateTime)FilterRow["prevDateUntil"];
            int partnerFID = (int)FilterRow["partnerFID"];

            TzDBManager dbm = new TzDBManager(TZ_CI);
            TzDBDataViewManager dataViewManager = null;

            #endregion

            error = TzDBDataViewManager.GetInstance(TZ_CI, TzDataViewEnum.fiscalYearUpDown, ref dataViewManager);

            if (error != TzCommandError.NoError)
                return error;

            //Vybrani partneru
            DataTable dtPart = null;
            dbm.Table = TzTable.Partner;
            dbm.SelFlt = dbm.SelFlt.All;
            dbm.Criteria.Add(TzPartnerFilter.ClientID, TzSQLOperator.Equal, TZ_CI.ClientID);

            // With the -1 default dtPart holds all of the client's partners; otherwise it holds at
            // most the one chosen partner.
            if (partnerFID != -1)
                dbm.Criteria.Add(TzPartnerFilter.PartnerID, TzSQLOperator.Equal, partnerFID);

            error = dbm.dbSelect(out dtPart);

            if (error != TzCommandError.NoError)
                return error;

            //Vytvoreni tabulky vystupu
            m_dataMember = dtPart.Clone();
            // m_dataMember is a schema-only clone of dtPart, so name, description and
            // participation written later are partner columns; these added columns carry the
            // account line data.
            m_dataMember.Columns.Add("isAccountLine", typeof(bool));
            m_dataMember.Columns.Add("isFirstLine", typeof(bool));
            m_dataMember.Columns.Add("group", typeof(int));
            m_dataMember.Columns.Add("accountCode", typeof(string));
            m_dataMember.Columns.Add("accountName", typeof(string));
            m_dataMember.Columns.Add("accountName2", typeof(string));
            m_dataMember.Columns.Add("balance", typeof(decimal));
            m_dataMember.Columns.Add("prevBalance", typeof(decimal));

            // Rows created without an explicit flag count as not first; the per-partner pass sets
            // the flag again after sorting.
            m_dataMember.Columns["isFirstLine"].DefaultValue = false;


            //Vybrani prirazenych uctu
            DataTable dtCapitalAssignCoa = null;
            // Collects IDs of tree nodes linked to the selected partners through PartnerFID; the
            // next query does the same through PrivatePartnerFID, and both ID lists feed
            // GetAssignmentItems.
            dbm.Table = TzTable.COATreeView;
            dbm.SelFlt = dbm.SelFlt.Empty | TzCOATreeViewFilter.COATreeViewID;
            dbm.FrnFlt = dbm.FrnFlt.Empty;
            dbm.Criteria.Add(TzCOATreeViewFrnFilter.PartnerFID, TzSQLOperator.EqualIn, SQLTransaction.TableColumnToArray(dtPart, TzPartnerFilter.PartnerID));
            dbm.Criteria.Add(TzCOATreeViewFrnFilter.ClientID, TzSQLOperator.Equal, TZ_CI.ClientID);
            error = dbm.dbSelect(out dtCapitalAssignCoa);

            if (error != TzCommandError.NoError)
                return error;

            DataTable dtPrivateAssignCoa = null;
            dbm.Table = TzTable.COATreeView;
            dbm.SelFlt = dbm.SelFlt.Empty | TzCOATreeViewFilter.COATreeViewID;
            dbm.FrnFlt = dbm.FrnFlt.Empty;
            dbm.Criteria.Add(TzCOATreeViewFrnFilter.PrivatePartnerFID, TzSQLOperator.EqualIn, SQLTransaction.TableColumnToArray(dtPart, TzPartnerFilter.PartnerID));
            dbm.Criteria.Add(TzCOATreeViewFrnFilter.ClientID, TzSQLOperator.Equal, TZ_CI.ClientID);
            error = dbm.dbSelect(out dtPrivateAssignCoa);

            if (error != TzCommandError.NoError)
                return error;

            #region Vybrani uctu z prirazeni

            // Both lists get one group per partner in dtPart row order, so index i in either list
            // belongs to the same partner; the partner loop pairs them by that index.
            List<TzNetClient.COAAssignmentGroup> capitalAssignments = new List<TzNetClient.COAAssignmentGroup>();
            List<TzNetClient.COAAssignmentGroup> privateAssignments = new List<TzNetClient.COAAssignmentGroup>();

            foreach (DataRow dr in dtPart.Rows)
            {
                capitalAssignments.Add(new TzNetClient.CapitalPartnerCOAGroup((int)dr["partnerID"]));
                privateAssignments.Add(new TzNetClient.PrivatePartnerCOAGroup((int)dr["partnerID"]));
            }

            ArrayList capitalAccounts = new ArrayList();
            TzNetClient.COAItemManager COAItemManager = new TzNetClient.COAItemManager(TZ_CI);

            // Resolves the capital tree nodes into account IDs for the selected partners; the
            // partner loop later reads each group's own accounts through GetAssignmentAccounts.
            error = COAItemManager.GetAssignmentItems(SQLTransaction.TableColumnToArray(dtCapitalAssignCoa, TzCOATreeViewFilter.COATreeViewID), capitalAssignments, out capitalAccounts);

            if (error != TzCommandError.NoError)
                return error;

            ArrayList privateAccounts = new ArrayList();

            error = COAItemManager.GetAssignmentItems(SQLTransaction.TableColumnToArray(dtPrivateAssignCoa, TzCOATreeViewFilter.COATreeViewID), privateAssignments, out privateAccounts);

            if (error != TzCommandError.NoError)
                return error;

            //Spojení účtů z kapitálových i privátních skupin
            ArrayList connectedAccounts = new ArrayList();

            // Union of both lists without duplicates, capital accounts first: capital {10, 11} and
            // private {11, 12} give {10, 11, 12}. ArrayList.Contains scans linearly, so the cost
            // grows with the square of the account count.
            foreach (int ca in capitalAccounts)
            {
                if (!connectedAccounts.Contains(ca))
                    connectedAccounts.Add(ca);
            }

            foreach (int pa in privateAccounts)
            {
                if (!connectedAccounts.Contains(pa))
                    connectedAccounts.Add(pa);
            }

            #endregion

            DataTable dtCurResults = null;
            // Balances for every collected account come in one call per period; the partner loop
            // then picks rows by accountID and relies on each assigned account having a row in
            // both result tables.
            error = TzReportCalculator.GetAccountsBalance(TZ_CI, connectedAccounts, dateFrom, dateTo, ref dtCurResults);

            if (error != TzCommandError.NoError)
                return error;

            DataTable dtPrevResults = null;
            error = TzReportCalculator.GetAccountsBalance(TZ_CI, connectedAccounts, prevDateFrom, prevDateTo, ref dtPrevResults);

            if (error != TzCommandError.NoError)
                return error;

            //Vyber celkoweho vysledku
            TzDataTable dtTotalResult = null;
            // Looks for the client's default profit node (DefaultAccValue true, type Profit); its
            // code and names label each partner's total line.
            dbm.Table = TzTable.COATreeView;
            dbm.SelFlt = dbm.SelFlt.Empty | TzCOATreeViewFilter.name | TzCOATreeViewFilter.name2 | TzCOATreeViewFilter.code | TzCOATreeViewFilter.ParentCOATreeViewFID;
            dbm.Criteria.Add(TzCOATreeViewFrnFilter.ClientID, TzSQLOperator.Equal, TZ_CI.ClientID);
            dbm.Criteria.Add(TzCOATreeViewFrnFilter.DefaultAccValue, TzSQLOperator.Equal, true);
            dbm.Criteria.Add(TzCOATreeViewFilter.AccTypeFID, TzSQLOperator.Equal, (int)TzAccountType.Profit);
            error = dbm.dbSelect(out dtTotalResult);

            if (error != TzCommandError.NoError)
                return error;

            TzDataRow dtTotalResultRow = new TzDataRow(TzTable.COATreeView);
            decimal totalResult = 0;
            decimal prevTotalResult = 0;

            // With no such node the totals stay 0 and dtTotalResultRow keeps the row constructed
            // above.
            if (dtTotalResult.Rows.Count > 0)
            {
                dtTotalResultRow = dtTotalResult.Rows[0];

                DataTable dtBoxOfRes = null;
                // Takes all nodes of type Account under the same parent as the profit node; the
                // sum of their balances is the total result.
                dbm.Table = TzTable.COATreeView;
                dbm.SelFlt = dbm.SelFlt.Empty | TzCOATreeViewFilter.COAID;
                dbm.Criteria.Add(TzCOATreeViewFilter.ParentCOATreeViewFID, TzSQLOperator.Equal, dtTotalResultRow[TzCOATreeViewFilter.ParentCOATreeViewFID].IntValue);
                dbm.Criteria.Add(TzCOATreeViewFilter.AccTypeFID, TzSQLOperator.Equal, (int)TzAccountType.Account);
                error = dbm.dbSelect(out dtBoxOfRes);

                if (error != TzCommandError.NoError)
                    return error;

                IList connectedAccounts2 = SQLTransaction.TableColumnToArray(dtBoxOfRes, TzCOATreeViewFilter.COAID);

                DataTable dtCurResults2 = null;
                error = TzReportCalculator.GetAccountsBalance(TZ_CI, connectedAccounts2, dateFrom, dateTo, true, ref dtCurResults2);

                if (error != TzCommandError.NoError)
                    return error;

                DataTable dtPrevResults2 = null;
                error = TzReportCalculator.GetAccountsBalance(TZ_CI, connectedAccounts2, prevDateFrom, prevDateTo, true, ref dtPrevResults2);

                if (error != TzCommandError.NoError)
                    return error;

                // Current and previous rows are paired by position, so both calls must return the
                // same count and order; the sums are taken as returned, without the sign rule used
                // for account lines.
                for (int i = 0; i < dtCurResults2.Rows.Count; i++)
                {
                    DataRow drC = dtCurResults2.Rows[i];
                    DataRow drP = dtPrevResults2.Rows[i];

                    totalResult += (decimal)drC["balance"];
                    prevTotalResult += (decimal)drP["balance"];
                }
            }

            #region Foreach on partner rows

            // Each partner yields one block: its accounts are built in a scratch table, then
            // copied into m_dataMember grouped Capital, Private, Both, each sorted by account
            // code, followed by one total line.
            foreach (TzNetClient.COAAssignmentGroup capitalAssignment in capitalAssignments)
            {
                // The capital group's GroupType is used as the partner ID to find the partner row;
                // [0] expects that row in dtPart, which holds for groups built from dtPart above.
                TzDataRow drPartner = new TzDataRow(dtPart.Select("partnerID = " + capitalAssignment.GroupType)[0]);
                TzNetClient.COAAssignmentGroup privateAssignment = privateAssignments[capitalAssignments.IndexOf(capitalAssignment)];
                
                ArrayList caGroupAccounts = capitalAssignment.GetAssignmentAccounts();
                ArrayList paGroupAccounts = privateAssignment.GetAssignmentAccounts();
                // A scratch table with the same schema lets the rows be sorted by group and code
                // before import.
                DataTable dataMemberPart = m_dataMember.Clone();
                bool isFirstLine = true;
                DataRow[] dataPartRows;
                bool partExist;

                foreach (int caID in caGroupAccounts)
                {
                    DataRow drAcc = dataMemberPart.NewRow();
                    dataMemberPart.Rows.Add(drAcc);

                    drAcc["isAccountLine"] = true;
                    drAcc["isFirstLine"] = isFirstLine;

                    if (isFirstLine)
                        isFirstLine = false;

                    // An account in both of the partner's groups is marked Both; the private loop
                    // below skips it, so it appears only once.
                    if (paGroupAccounts.Contains(caID))
                        drAcc["group"] = (int)ParticipationGroupType.Both;
                    else
                        drAcc["group"] = (int)ParticipationGroupType.Capital;

                    DataRow drResultResult = dtCurResults.Select("accountID = " + caID)[0];

                    drAcc["name"] = drPartner[TzPartnerFilter.Name].Value;
                    drAcc["description"] = drPartner[TzPartnerFilter.Description].Value;
                    drAcc["participation"] = drPartner[TzPartnerFilter.Participation].Value;
                    drAcc["accountCode"] = drResultResult["code"];
                    drAcc["accountName"] = drResultResult["name"];
                    drAcc["accountName2"] = drResultResult["name2"];

                    // Asset and Loss balances are shown as returned and every other type is
                    // negated, so -500 on any other type shows as 500; the previous-period value
                    // follows the same rule.
                    if ((int)drResultResult["accTypeFID"] == (int)TzAccountType.Asset ||
                        (int)drResultResult["accTypeFID"] == (int)TzAccountType.Loss)
                    {
                        drAcc["balance"] = drResultResult["balance"];
                        drAcc["prevBalance"] = dtPrevResults.Select("accountID = " + caID)[0]["balance"];
                    }
                    else
                    {
                        drAcc["balance"] = -(decimal)drResultResult["balance"];
                        drAcc["prevBalance"] = -(decimal)dtPrevResults.Select("accountID = " + caID)[0]["balance"];
                    }

                    // When the shown balance is negative and name2usage is set, the second name
                    // replaces the first and the second name column is blanked.
                    if ((decimal)drAcc["balance"] < 0 && (bool)drResultResult["name2usage"])
                    {
                        drAcc["accountName"] = drResultResult["name2"];
                        drAcc["accountName2"] = string.Empty;
                    }
                }

                // Private-only accounts are built the same way as above but marked Private.
                foreach (int paID in paGroupAccounts)
                {
                    if (!caGroupAccounts.Contains(paID))
                    {
                        DataRow drAcc = dataMemberPart.NewRow();
                        dataMemberPart.Rows.Add(drAcc);

                        drAcc["isAccountLine"] = true;
                        drAcc["isFirstLine"] = isFirstLine;

                        if (isFirstLine)
                            isFirstLine = false;

                        drAcc["group"] = (int)ParticipationGroupType.Private;

                        DataRow drResult = dtCurResults.Select("accountID = " + paID)[0];

                        drAcc["name"] = drPartner[TzPartnerFilter.Name].Value;
                        drAcc["description"] = drPartner[TzPartnerFilter.Description].Value;
                        drAcc["participation"] = drPartner[TzPartnerFilter.Participation].Value;
                        drAcc["accountCode"] = drResult["code"];
                        drAcc["accountName"] = drResult["name"];
                        drAcc["accountName2"] = drResult["name2"];

                        if ((int)drResult["accTypeFID"] == (int)TzAccountType.Asset ||
                            (int)drResult["accTypeFID"] == (int)TzAccountType.Loss)
                        {
                            drAcc["balance"] = drResult["balance"];
                            drAcc["prevBalance"] = dtPrevResults.Select("accountID = " + paID)[0]["balance"];
                        }
                        else
                        {
                            drAcc["balance"] = -(decimal)drResult["balance"];
                            drAcc["prevBalance"] = -(decimal)dtPrevResults.Select("accountID = " + paID)[0]["balance"];
                        }

                        if ((decimal)drAcc["balance"] < 0 && (bool)drResult["name2usage"])
                        {
                            drAcc["accountName"] = drResult["name2"];
                            drAcc["accountName2"] = string.Empty;
                        }
                    }
                }

                partExist = false;
                // Rows added from here on belong to this partner; the index marks where the
                // partner's block starts.
                int firstRowIndex = m_dataMember.Rows.Count;

                // ImportRow copies each selected row with its values into m_dataMember, so the
                // scratch table is dropped after this partner.
                dataPartRows = dataMemberPart.Select("group = " + (int)ParticipationGroupType.Capital, "accountCode");

                foreach (DataRow dr in dataPartRows)
                    m_dataMember.ImportRow(dr);

                // A partner with no assigned accounts gets no rows at all, not even a total line.
                partExist = partExist || dataPartRows.Length > 0;

                dataPartRows = dataMemberPart.Select("group = " + (int)ParticipationGroupType.Private, "accountCode");

                foreach (DataRow dr in dataPartRows)
                    m_dataMember.ImportRow(dr);

                partExist = partExist || dataPartRows.Length > 0;

                dataPartRows = dataMemberPart.Select("group = " + (int)ParticipationGroupType.Both, "accountCode");

                foreach (DataRow dr in dataPartRows)
                    m_dataMember.ImportRow(dr);

                partExist = partExist || dataPartRows.Length > 0;

                if (partExist)
                {
                    // isFirstLine is set again here because the row flagged during construction
                    // may no longer come first once rows are ordered by group and code.
                    for (int i = firstRowIndex; i < m_dataMember.Rows.Count; i++)
                        m_dataMember.Rows[i]["isFirstLine"] = i == firstRowIndex;

                    //Soucet
                    DataRow drPartTotalResult = m_dataMember.NewRow();
                    // The total line follows the partner's accounts; group -1 keeps it apart from
                    // the three enum values and isAccountLine false marks it as the sum.
                    m_dataMember.Rows.Add(drPartTotalResult);

                    drPartTotalResult["isAccountLine"] = false;
                    drPartTotalResult["isFirstLine"] = false;
                    drPartTotalResult["group"] = -1;
                    drPartTotalResult["name"] = drPartner[TzPartnerFilter.Name].Value;
                    drPartTotalResult["description"] = drPartner[TzPartnerFilter.Description].Value;
                    drPartTotalResult["participation"] = drPartner[TzPartnerFilter.Participation].Value;
                    drPartTotalResult["accountCode"] = dtTotalResultRow[TzCOATreeViewFilter.code].Value;
                    drPartTotalResult["accountName"] = dtTotalResultRow[TzCOATreeViewFilter.name].Value;
                    drPartTotalResult["accountName2"] = dtTotalResultRow[TzCOATreeViewFilter.name2].Value;
                    // totalResult is computed once for the whole client, so every partner's total
                    // line shows the same value.
                    drPartTotalResult["balance"] = totalResult;
                    drPartTotalResult["prevBalance"] = prevTotalResult;

                    // A negative total takes name2 as its label like the account lines, but
                    // without checking name2usage and without clearing accountName2.
                    if (totalResult < 0)
                        drPartTotalResult["accountName"] = dtTotalResultRow[TzCOATreeViewFilter.name2].Value;
                }
            }

            #endregion


            return TzCommandError.NoError;
        }

        /// <summary>
        /// Values stored in the group column; the import order Capital, Private, Both is fixed by
        /// the Select calls, not by these numbers.
        /// </summary>
        private enum ParticipationGroupType
        {
            Both = 0,
            Capital = 1,
            Private = 2
        }
    }
}
