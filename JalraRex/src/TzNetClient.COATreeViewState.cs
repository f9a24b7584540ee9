/*
 * Chart-of-accounts tree logic on the client class: it stores the collapsed or expanded state of
 * group nodes per COA view, creates tree elements, and computes balance totals for group and
 * result rows. Every method builds its own TzDBManager, runs its selects, updates and inserts
 * through it, and stops at the first TzCommandError other than NONE. The state method reads its
 * input tables from ds_in and can re-initialise sqlHelper for another client before touching the
 * database. It writes its result table through TZ_CI. The two balance methods return their amounts
 * through ref parameters for a current and an optional previous fiscal year.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using TelbeNix;
using IxtaVik;
using System.Data.SqlClient;
namespace JalraRex
{
    public sealed partial class TzNetClient : INetClient
    {
		#region VERWALTUNG DES KONTENRAHMENS
		/// <summary>
		/// Returns NONE without any database work when the COATreeViewState input table has no
		/// rows. The optional Client, COAView and AccountArea tables only choose the client and
		/// what is returned at the end.
		/// </summary>
		internal TzCommandError bllStateCOATreeView()
		{
            //überprüft ob input korrekt ist.
            TzCommandError err = TzDataManager.CheckInputValues(TZ_CI, TzTable.COATreeViewState, -1, new TzFilter(typeof(TzCOATreeViewFilter)).Empty | TzCOATreeViewStateFilter.COATreeViewID | TzCOATreeViewStateFilter.IsCollapsed | TzCOATreeViewStateFilter.fkfCOAViewID);
            if (err != TzCommandError.NONE) { return err; }

            //verarbeiten der Parameter
            TzDataTable dtCOATreeViewState = new TzDataTable(ds_in.Tables["COATreeViewState"]);
            // Überprüfung ob wirklich was geupdated werden soll
            if (dtCOATreeViewState.Rows.Count == 0)
            { return TzCommandError.NONE; }

            // Starts from the connected client; a Client table with at least one row replaces it
            // with the GUID of its first row.
            Guid clientGUID = ClientGUID;
            DataTable dt = ds_in.Tables["Client"];
            if (dt != null && dt.Rows.Count > 0)
                clientGUID = (Guid)dt.Rows[0]["GUID"];

            // wenn die Client ID nicht die selbe ist, die im Client Objekt steht, dann wird neu initialisiert
            if (clientGUID != ClientGUID)
            {
                // For a different client, its cache row supplies the catalog and sqlHelper is
                // initialised with it before any query below runs.
                TzDataRow rowClientCache = this.sqlHelper.ClientCache.FindClient(clientGUID);
                if (rowClientCache == null)
                {
                    // An unknown client GUID ends the call as invalid data before anything is read
                    // or written.
                    return TzCommandError.ERR_INVALID_DATA;
                }
                String strCAT = rowClientCache[TzClientFrnFilter.CAT].StringTrimValue;
                err = this.sqlHelper.InitSQL(null, strCAT, true, true, false, false, true, null, true, false, null, false, null);
                if (err != TzCommandError.NONE) { return err; }
            }

            // Despite its name this holds a coaViewID. It stays -1 unless exactly one COAView row
            // is supplied, and -1 skips the output section at the end.
            int current_fy_id = -1;
            DataTable dt_current_fy = ds_in.Tables["COAView"];
            if (dt_current_fy != null && dt_current_fy.Rows.Count == 1)
            { current_fy_id = (int)dt_current_fy.Rows[0]["coaViewID"]; }

            // Stays -1 unless exactly one AccountArea row is supplied; -1 leaves the final select
            // without an area filter.
            int aa_fid = -1;
            DataTable dt_aa = ds_in.Tables["AccountArea"];
            if (dt_aa != null && dt_aa.Rows.Count == 1)
            { aa_fid = (int)dt_aa.Rows[0]["accAreaID"]; }

            #region Rows die zu geupdaten sind sortieren
            // Groups the incoming rows by view ID so each view is verified and written in one
            // pass. Example: rows (view 3, node 10), (view 3, node 11), (view 5, node 10) give {3:
            // two rows, 5: one row}.
            Dictionary<int, List<TzDataRow>> dictRowsToUpdate = new Dictionary<int, List<TzDataRow>>();
            foreach (TzDataRow rowTmp in dtCOATreeViewState.Rows)
            {
                int intTmp = rowTmp[TzCOATreeViewStateFilter.fkfCOAViewID].IntValue;
                List<TzDataRow> listRowsToUpdate;
                if (dictRowsToUpdate.ContainsKey(intTmp))
                { listRowsToUpdate = dictRowsToUpdate[intTmp]; }
                else
                {
                    listRowsToUpdate = new List<TzDataRow>();
                    dictRowsToUpdate.Add(intTmp, listRowsToUpdate);
                }
                listRowsToUpdate.Add(rowTmp);
            }
            #endregion

            // One manager instance serves every select, update and insert of this method.
            TzDBManager db = new TzDBManager(this, false);

            foreach (int intID in dictRowsToUpdate.Keys)
            {
                #region TabelleStates-Rows nach ID sammeln in ids
                List<TzDataRow> rows = dictRowsToUpdate[intID];
                // Duplicate node IDs within one view keep only the last row received, while ids
                // holds each ID once. Example: rows for node 10 collapsed, then node 10 expanded,
                // leave ids = [10] with the expanded row. The uniqueness of ids is what makes the
                // count check below valid.
                Dictionary<int, TzDataRow> dictRows = new Dictionary<int, TzDataRow>();
                List<int> ids = new List<int>();
                rows.ForEach(x =>
                {
                    int i = x[TzCOATreeViewStateFilter.COATreeViewID].IntValue;
                    if (dictRows.ContainsKey(i))
                        dictRows[i] = x;
                    else
                    {
                        ids.Add(i);
                        dictRows.Add(i, x);
                    }
                });
                #endregion

                #region SELECT von Tabelle TreeView mit der ID aus ids[] und type=Group
                // The verification select filters by the requested IDs and by group type, so the
                // row count equals ids.Count only when every ID exists and is a group.
                db.Table = TzTable.COATreeView;
                db.SelFlt = db.SelFlt.Empty | TzCOATreeViewFilter.COATreeViewID;
                db.Criteria.Add(TzCOATreeViewFilter.COATreeViewID, TzSQLOperator.IN, ids, true); // IDs
                db.Criteria.Add(TzCOATreeViewFilter.type, TzSQLOperator.EQUAL, (int)TzTreeType.Group, true); // nur Gruppen
                DataTable dtVerify = null;
                err = db.dbSelect(out dtVerify);
                if (err != TzCommandError.NONE)
                { return err; }
                // A single unknown or non-group ID rejects the whole call with ERR_INVALID_DATA.
                if (dtVerify.Rows.Count != ids.Count) // wenn die Anzahl nicht die gleiche ist, dann wurde was gelöscht, kann aber hier nicht passieren.
                { return TzCommandError.ERR_INVALID_DATA; }
                #endregion

                #region SELECT von Tabelle TreeViewState mit der COAViewID=intID und der coaTreeViewID aus ids[]
                // Loads the state rows already stored for this view and these nodes, which splits
                // the input into updates and inserts.
                db.Table = TzTable.COATreeViewState;
                db.SelFlt = db.SelFlt.Empty | TzCOATreeViewStateFilter.COATreeViewStateID | TzCOATreeViewStateFilter.COATreeViewID | TzCOATreeViewStateFilter.IsCollapsed;
                db.Criteria.Add(TzCOATreeViewStateFilter.fkfCOAViewID, TzSQLOperator.EQUAL, intID, true);
                db.Criteria.Add(TzCOATreeViewStateFilter.COATreeViewID, TzSQLOperator.IN, ids, true);
                TzDataTable dtExistingStates = null;
                err = db.dbSelect(out dtExistingStates);
                if (err != TzCommandError.NONE)
                { return err; }
                #endregion

                #region IF Bereits Einträge in der TreeViewState vorhanden sind
                // Each stored state gets the incoming IsCollapsed value. Its ID is removed from
                // ids and dictRows so the insert loop below only sees nodes that have no state for
                // this view yet.
                foreach (TzDataRow row in dtExistingStates.Rows)
                {
                    int id = row[TzCOATreeViewStateFilter.COATreeViewID].IntValue;
                    TzDataRow row_treeview = dictRows[id];

                    //Die ID aus der Liste entfernen
                    ids.Remove(id);
                    dictRows.Remove(id);

                    // beinhaltet die überprüfte ID, wie sie aktuell in der DB vorhanden ist.
                    db.Table = TzTable.COATreeViewState;
                    db.DataRow[TzCOATreeViewStateFilter.IsCollapsed].Value = row_treeview[TzCOATreeViewStateFilter.IsCollapsed].Value;
                    db.UpdFlt = db.UpdFlt.Empty | TzCOATreeViewStateFilter.IsCollapsed;
                    // The update is keyed by the state row's own primary key (row.ID), not by the
                    // node and view pair.
                    db.Criteria.Add(TzCOATreeViewStateFilter.COATreeViewStateID, TzSQLOperator.EQUAL, row.ID, true);

                    err = db.dbUpdate();
                    if (err != TzCommandError.NONE)
                    { return err; }
                }
                #endregion

                #region Alle übriggebliebenen Ids in der Tabelle TreeViewState anlegen (Neuanlegen)
                // IDs left over had no state row in this view, so a new row is inserted that links
                // node, view and the requested flag.
                foreach (int id in ids)
                {
                    // beinhaltet die überprüfte ID, wie sie aktuell in der DB vorhanden ist.
                    TzDataRow row_treeview = dictRows[id];

                    db.Table = TzTable.COATreeViewState;
                    db.DataRow[TzCOATreeViewStateFilter.COATreeViewID].Value = id;
                    db.DataRow[TzCOATreeViewStateFilter.fkfCOAViewID].Value = intID;
                    db.DataRow[TzCOATreeViewStateFilter.IsCollapsed].Value = row_treeview[TzCOATreeViewStateFilter.IsCollapsed].Value;
                    err = db.dbInsert();
                    if (err != TzCommandError.NONE)
                    { return err; }
                }
                #endregion
            }

            #region #### CHILD ROWS ####
            // States are returned only when exactly one COAView row was supplied, and then only
            // for that view.
            if (current_fy_id != -1)
            {
                #region SELECT für childTable
                db.Table = TzTable.COATreeViewState;
                // Besides the state columns, the foreign fields Seqnr and isGroup are selected.
                // Rows are filtered by clientID, by the view and optionally by the account area,
                // then ordered by Seqnr.
                db.SelFlt = db.SelFlt.Empty |
                                TzCOATreeViewStateFilter.COATreeViewStateID |
                                TzCOATreeViewStateFilter.COATreeViewID |
                                TzCOATreeViewStateFilter.IsCollapsed;
                db.FrnFlt = db.FrnFlt.Empty |
                                TzCOATreeViewStateFrnFilter.Seqnr |
                                TzCOATreeViewStateFrnFilter.isGroup;
                db.Criteria.Add(TzCOATreeViewStateFrnFilter.ClientID, TzSQLOperator.EQUAL, clientID, true);
                db.Criteria.Add(TzCOATreeViewStateFilter.fkfCOAViewID, TzSQLOperator.EQUAL, current_fy_id, true);
                if (aa_fid != -1)
                    db.Criteria.Add(TzCOATreeViewStateFrnFilter.tccAccAreaID, TzSQLOperator.EQUAL, aa_fid, true);
                db.Order.Add(TzCOATreeViewStateFrnFilter.Seqnr);
                TzDataTable dtOut = null;
                err = db.dbSelect(out dtOut);
                #endregion
                if (err != TzCommandError.NONE)
                { return err; }

                // The selected states are handed back as an out table through TZ_CI.
                TZ_CI.AddOutTable(dtOut);
            }
            #endregion

            // Reaching this line means err is NONE, whether it comes from the input check or from
            // the last write.
            return err;
        }
        #endregion

        #region TREEVIEW: CRUD

        /// <summary>
        /// Legt ein neues Treeview-Element an und erstellt bei Gruppen die zugehörigen TreeViewStates.
        /// </summary>
        /// <param name="row_CoaTreeView"></param>
        /// <returns></returns>
        private TzCommandError CreateCOATreeViewElement(TzDataRow row_CoaTreeView, ref DataTable dt_CoaTreeView)
        {
            // Inserts the element, and for a group also one state row per view of the same chart.
            // The inserted row is returned to the caller through dt_CoaTreeView.
            TzCommandError err = TzCommandError.NONE;

            TzDBManager db = new TzDBManager(this, false);
            // With SelFlt set to All, the insert hands back the stored row in dt_CoaTreeView,
            // including the generated primary key read below.
            db.DataRow = row_CoaTreeView;
            db.SelFlt = db.SelFlt.All;
            err = db.dbInsert(out dt_CoaTreeView);
            if (err != TzCommandError.NONE)
            { return err; }

            TzDataRow tmpRowCOATreeViewElement = new TzDataRow(dt_CoaTreeView.Rows[0]);

            // The new element's key and its chart ID are taken from the returned row, not from the
            // row passed in.
            int id = tmpRowCOATreeViewElement.PKey.IntValue; // PK, ID des COATreeViewElements
            int fkCOAViewFID = tmpRowCOATreeViewElement[TzCOATreeViewFilter.COAFID].IntValue;

            // Only group elements get state rows; accounts and other types return NONE right after
            // the insert.
            if (tmpRowCOATreeViewElement[TzCOATreeViewFilter.type].IntValue == (byte)TzTreeType.Group) // Group type 2
            {
                // Finds every COAView of the same chart, so each view gets a state for the new
                // group. A chart with three views yields three state rows.
                db.Table = TzTable.COAView;
                db.SelFlt = db.SelFlt.Empty | TzCOAViewFilter.COAViewID;
                db.Criteria.Add(TzCOAViewFilter.COAFID, TzSQLOperator.EQUAL, fkCOAViewFID, true);
                TzDataTable dt_coaView = null;
                err = db.dbSelect(out dt_coaView);
                if (err != TzCommandError.NONE)
                    return err;

                // die rows sind COAViews
                foreach (TzDataRow rowTmpAccArea in dt_coaView.Rows)
                {
                    // Despite the name, this is the COAView primary key, written into
                    // fkfCOAViewID.
                    int id_aa = rowTmpAccArea.PKey.IntValue;

                    //neuanlage der coaTreeViewState
                    db.Table = TzTable.COATreeViewState;
                    db.DataRow[TzCOATreeViewStateFilter.COATreeViewID].Value = id;
                    db.DataRow[TzCOATreeViewStateFilter.fkfCOAViewID].Value = id_aa;
                    // New groups start collapsed in every view.
                    db.DataRow[TzCOATreeViewStateFilter.IsCollapsed].Value = true;
                    err = db.dbInsert();
                    if (err != TzCommandError.NONE)
                    { return err; }
                }
            }

            return err;
        }
        #endregion


        #region Summenzeile
        /// <summary>
        /// Ausgabe in decAmount_currentFY und decAmount_previousFY. Es wird eine SummenZeile aus dem Schema berechnet.
        /// </summary>
        /// <param name="decAmount_currentFY"></param>
        /// <param name="decAmount_previousFY"></param>
        /// <param name="intNumOfResults">Anzahl der Ergebnisszeilen</param>
        /// <returns></returns>
        internal TzCommandError bllCalcBalanceOfGroup(ref decimal decAmount_currentFY, ref decimal decAmount_previousFY, ref int intNumOfResults, DataTable dtCOATreeView, int intCurrentFiscalYearID, int intPreviousFiscalYearID)
        {
            // err starts as an error, but the ref outputs are zeroed first. A null or empty tree
            // table returns NONE with zero amounts, and a table without a coaFID column returns an
            // error.
            TzCommandError err = TzCommandError.ERR_COMMAND_ERROR;
            decAmount_currentFY = 0;
            decAmount_previousFY = 0;
            intNumOfResults = 0;

            if (dtCOATreeView == null || dtCOATreeView.Rows.Count == 0)
            { return TzCommandError.NONE; }
            if (!dtCOATreeView.Columns.Contains("coaFID"))
            { return TzCommandError.ERR_COMMAND_ERROR; }

            // Only the first row is used: its coaFID fixes the chart, and it is the root of the
            // subtree that is summed.
            int intCoaFID = (int)dtCOATreeView.Rows[0]["coaFID"];

            // loopingTable is a work queue. The loop below re-reads Rows.Count on each pass, so
            // groups appended while it runs are visited later, which walks the whole subtree
            // breadth-first.
            DataTable loopingTable = new DataTable();
            loopingTable.Columns.Add("coaTreeViewID", typeof(int));
            loopingTable.Columns.Add("type", typeof(byte));
            loopingTable.Columns.Add("accountFID", typeof(int));

            DataRow tmpRowLoop = loopingTable.NewRow();
            tmpRowLoop["coaTreeViewID"] = (int)dtCOATreeView.Rows[0]["coaTreeViewID"];
            tmpRowLoop["type"] = (byte)dtCOATreeView.Rows[0]["type"];
            tmpRowLoop["accountFID"] = (int)dtCOATreeView.Rows[0]["accountFID"];
            loopingTable.Rows.Add(tmpRowLoop);

            IList alActivaAccounts = new ArrayList();
            IList alPassivaAccounts = new ArrayList();
            IList alExpensesAccounts = new ArrayList();
            IList alRevenueAccounts = new ArrayList();

            int intIdx;

            TzDBManager db = new TzDBManager(this, false);
            for (intIdx = 0; intIdx < loopingTable.Rows.Count; intIdx++)
            {
                tmpRowLoop = loopingTable.Rows[intIdx];

                db.Table = TzTable.COATreeView;
                db.SelFlt = db.SelFlt.Empty |
                            TzCOATreeViewFilter.COATreeViewID |
                            TzCOATreeViewFilter.type |
                            TzCOATreeViewFilter.accountFID;
                db.FrnFlt = db.FrnFlt.Empty |
                            TzCOATreeViewFrnFilter.accTypeFID;
                db.Criteria.Add(TzCOATreeViewFilter.COAFID, TzSQLOperator.EQUAL, intCoaFID, true);
                // Selects the direct children of the current node by fkCOATreeViewID within the
                // same chart, limited to account, group and result types.
                db.Criteria.Add(TzCOATreeViewFilter.fkCOATreeViewID, TzSQLOperator.EQUAL, (int)tmpRowLoop["coaTreeViewID"], true);
                ArrayList tmpType = new ArrayList();
                tmpType.Add((byte)(int)TzTreeType.Account);
                tmpType.Add((byte)(int)TzTreeType.Group);
                tmpType.Add((byte)(int)TzTreeType.Result);
                db.Criteria.Add(TzCOATreeViewFilter.type, TzSQLOperator.IN, tmpType, true);
                DataTable dt = null;
                err = db.dbSelect(out dt);
                if (err != TzCommandError.NONE)
                { return err; }

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow row = dt.Rows[i];

                    // Child groups are queued and accounts are sorted by account type, while other
                    // account types are ignored. Result rows are only counted. Example: the root
                    // holds group G and an Assets account A, and G holds a Revenue account R and
                    // one result. The first pass queues G and lists A; the second lists R and
                    // counts 1 result.
                    if ((byte)row["type"] == (byte)TzTreeType.Group)
                    {
                        DataRow rowLoop = loopingTable.NewRow();
                        rowLoop["coaTreeViewID"] = (int)row["coaTreeViewID"];
                        rowLoop["type"] = (byte)row["type"];
                        rowLoop["accountFID"] = (int)row["accountFID"];
                        loopingTable.Rows.Add(rowLoop);
                    }
                    else if ((byte)row["type"] == (byte)TzTreeType.Account)
                    {
                        switch ((TzAccountTypeEnum)row["accTypeFID"])
                        {
                            case TzAccountTypeEnum.Assets: // Aktiva Account Typ
                                alActivaAccounts.Add((int)row["accountFID"]);
                                break;
                            case TzAccountTypeEnum.Liabilities: // Passiva Account Typ
                                alPassivaAccounts.Add((int)row["accountFID"]);
                                break;
                            case TzAccountTypeEnum.Expenses: // Aufwand Account Typ
                                alExpensesAccounts.Add((int)row["accountFID"]);
                                break;
                            case TzAccountTypeEnum.Revenue: // Ertrag Account Typ
                                alRevenueAccounts.Add((int)row["accountFID"]);
                                break;
                        }
                    }
                    else if ((byte)row["type"] == (byte)TzTreeType.Result)
                    {
                        intNumOfResults++;
                    }
                }
            }

            // A subtree that mixes balance-sheet accounts (Assets or Liabilities) with income
            // accounts (Expenses or Revenue) is rejected. The example above ends here with
            // ERR_COMMAND_ERROR.
            if ((alActivaAccounts.Count > 0 || alPassivaAccounts.Count > 0) && (alExpensesAccounts.Count > 0 || alRevenueAccounts.Count > 0))
            {
                // zb.: Aktiva + Passiva Account und Expense oder Revenue

                return TzCommandError.ERR_COMMAND_ERROR;
            }
            if ((alExpensesAccounts.Count > 0 || alRevenueAccounts.Count > 0) && (alActivaAccounts.Count > 0 || alPassivaAccounts.Count > 0))
            {
                // zb.: Expense oder Revenue und Aktiva + Passiva Account

                return TzCommandError.ERR_COMMAND_ERROR;
            }

            // Assets and Expenses accounts are added, and Liabilities and Revenue accounts are
            // subtracted.
            IList selectedAccounts = new ArrayList();
            IList subtractedAccounts = new ArrayList();
            foreach (int accountFID in alActivaAccounts)
                selectedAccounts.Add(accountFID);
            foreach (int accountFID in alExpensesAccounts)
                selectedAccounts.Add(accountFID);
            foreach (int accountFID in alPassivaAccounts)
                subtractedAccounts.Add(accountFID);
            foreach (int accountFID in alRevenueAccounts)
                subtractedAccounts.Add(accountFID);

            decimal ToSelDec = 0;
            decimal ToSubtractDec = 0;
            DataTable tblCurrentBalance = null;
            // The Balance foreign field is evaluated for the fiscal year passed through SetParam,
            // and the balances of all listed accounts are summed.
            if (selectedAccounts.Count > 0)
            {
                db.Table = TzTable.Account;
                db.SelFlt = db.SelFlt.Empty;
                db.FrnFlt = db.FrnFlt.Empty | TzAccountFrnFilter.Balance;
                db.Criteria.Add(TzAccountFilter.AccountID, TzSQLOperator.IN, selectedAccounts, true);
                db.SetParam(TzFieldParam.FiscalYearFID, intCurrentFiscalYearID);
                err = db.dbSelect(out tblCurrentBalance);
                if (err != TzCommandError.NONE)
                { return err; }

                if (tblCurrentBalance != null)
                {
                    for (intIdx = 0; intIdx < tblCurrentBalance.Rows.Count; intIdx++)
                        ToSelDec += (decimal)tblCurrentBalance.Rows[intIdx]["balance"];
                    tblCurrentBalance.Rows.Clear();
                }
            }
            if (subtractedAccounts.Count > 0)
            {
                db.Table = TzTable.Account;
                db.SelFlt = db.SelFlt.Empty;
                db.FrnFlt = db.FrnFlt.Empty | TzAccountFrnFilter.Balance;
                db.Criteria.Add(TzAccountFilter.AccountID, TzSQLOperator.IN, subtractedAccounts, true);
                db.SetParam(TzFieldParam.FiscalYearFID, intCurrentFiscalYearID);
                err = db.dbSelect(out tblCurrentBalance);
                if (err != TzCommandError.NONE)
                { return err; }

                if (tblCurrentBalance != null)
                {
                    for (intIdx = 0; intIdx < tblCurrentBalance.Rows.Count; intIdx++)
                        ToSubtractDec += (decimal)tblCurrentBalance.Rows[intIdx]["balance"];
                    tblCurrentBalance.Rows.Clear();
                }
            }

            // With any added accounts the result is their sum minus the subtracted sum, for
            // example Assets 1000 and Liabilities 400 give 600. With only subtracted accounts
            // their sum is returned unchanged, for example Revenue 250 alone gives 250.
            if (selectedAccounts.Count > 0)
                decAmount_currentFY = ToSelDec - ToSubtractDec;
            else
                decAmount_currentFY = ToSubtractDec;


            // A previous fiscal year ID of -1 skips these queries and leaves the previous amount
            // at 0. Otherwise the same two sums are built for that year.
            if (intPreviousFiscalYearID != -1)
            {
                ToSelDec = 0;
                ToSubtractDec = 0;
                if (selectedAccounts.Count > 0)
                {
                    db.Table = TzTable.Account;
                    db.SelFlt = db.SelFlt.Empty;
                    db.FrnFlt = db.FrnFlt.Empty | TzAccountFrnFilter.Balance;
                    db.Criteria.Add(TzAccountFilter.AccountID, TzSQLOperator.IN, selectedAccounts, true);
                    db.SetParam(TzFieldParam.FiscalYearFID, intPreviousFiscalYearID);
                    err = db.dbSelect(out tblCurrentBalance);
                    if (err != TzCommandError.NONE)
                    { return err; }

                    if (tblCurrentBalance != null)
                    {
                        for (intIdx = 0; intIdx < tblCurrentBalance.Rows.Count; intIdx++)
                            ToSelDec += (decimal)tblCurrentBalance.Rows[intIdx]["balance"];
                        tblCurrentBalance.Rows.Clear();
                    }
                }
                if (subtractedAccounts.Count > 0)
                {
                    db.Table = TzTable.Account;
                    db.SelFlt = db.SelFlt.Empty;
                    db.FrnFlt = db.FrnFlt.Empty | TzAccountFrnFilter.Balance;
                    db.Criteria.Add(TzAccountFilter.AccountID, TzSQLOperator.IN, subtractedAccounts, true);
                    db.SetParam(TzFieldParam.FiscalYearFID, intPreviousFiscalYearID);
                    err = db.dbSelect(out tblCurrentBalance);
                    if (err != TzCommandError.NONE)
                    { return err; }

                    if (tblCurrentBalance != null)
                    {
                        for (intIdx = 0; intIdx < tblCurrentBalance.Rows.Count; intIdx++)
                            ToSubtractDec += (decimal)tblCurrentBalance.Rows[intIdx]["balance"];
                    }
                }

                if (selectedAccounts.Count > 0)
                    decAmount_previousFY = ToSelDec - ToSubtractDec;
                else
                    decAmount_previousFY = ToSubtractDec;
            }

            return err;
        }


        /// <summary>
        /// Berechnet das Ergebnis.
        /// </summary>
        /// <param name="decAmount_currentFY"></param>
        /// <param name="decAmount_previousFY"></param>
        /// <param name="intCoaFID">der gesuchte CoaFID</param>
        /// <param name="intAccAreaFID">das ausgewählte AccAreaFID</param>
        /// <returns></returns>
        internal TzCommandError bllCalcBalanceOfResult(ref decimal decAmount_currentFY, ref decimal decAmount_previousFY, int intCoaFID, int intAccAreaFID, int intCurrentFiscalYearFID, int intPreviousFiscalYearFID)
        {
            // Both outputs are zeroed first, so an error return leaves zeros behind.
            TzCommandError err = TzCommandError.ERR_COMMAND_ERROR;
            decAmount_currentFY = 0;
            decAmount_previousFY = 0;

            TzDBManager db = new TzDBManager(this, false);
            // No tree walk here: it takes every account-type element of the given chart and
            // account area directly.
            db.Table = TzTable.COATreeView;
            db.SelFlt = db.SelFlt.Empty |
                        TzCOATreeViewFilter.accountFID;
            db.Criteria.Add(TzCOATreeViewFilter.COAFID, TzSQLOperator.EQUAL, intCoaFID, true);
            db.Criteria.Add(TzCOATreeViewFilter.AccAreaFID, TzSQLOperator.EQUAL, intAccAreaFID, true);
            db.Criteria.Add(TzCOATreeViewFilter.type, TzSQLOperator.EQUAL, (byte)TzTreeType.Account, true);
            DataTable dt = null;
            err = db.dbSelect(out dt);
            if (err != TzCommandError.NONE)
            { return err; }

            // The accountFID column is turned into a list string by TableRowsToList, which is the
            // form Balance.CalculateBalanceByAccountListAndFiscalYearFID takes.
            string strToCalcCC = TableRowsToList(dt, "accountFID");

            // decDiscard receives the second amount of both balance calls and is not read
            // afterwards.
            decimal decDiscard = 0;
            // Berechnung CURRENT Bilanz
            err = Balance.CalculateBalanceByAccountListAndFiscalYearFID(this, ref decAmount_currentFY, ref decDiscard, strToCalcCC, intCurrentFiscalYearFID);
            if (err != TzCommandError.NONE)
            { return err; }

            // nur falls es ein vorangehendes FY gibt, sonst Error beim prepare
            if (intPreviousFiscalYearFID != -1)
            {
                // Berechnung PREVIOUS Bilanz
                err = Balance.CalculateBalanceByAccountListAndFiscalYearFID(this, ref decAmount_previousFY, ref decDiscard, strToCalcCC, intPreviousFiscalYearFID);
                // With a previous year, the error of that second calculation is returned;
                // otherwise the current-year error is returned below.
                return err;
            }
            return err;
        }
        #endregion
    }
}
