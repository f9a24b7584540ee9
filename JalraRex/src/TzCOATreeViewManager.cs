/*
 * Imports chart-of-accounts tree rows (COATreeView) for one client and keeps their tree links
 * consistent. Import takes one of three paths. Verifying an existing client updates each row in
 * place. A new client gets every row inserted, then its links remapped. Any other client has its
 * rows matched against existing ones, and only the unmatched rows are inserted and slotted into
 * the existing tree. OnCheckRow, OnImportRow and OnUpdateRow translate foreign IDs, rename
 * clashing codes through CheckCode and record ID pairs, account numbers and inserted rows in this
 * manager's shared tables. PostImport then repairs rows left with ViewFID -1 and rewrites every
 * row's GroupFID and ParentGroupFID from a fresh sort of the client's tree.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;

using TelbeNix;
using ZenveRa;
using IxtaVik;

namespace JalraRex
{
    /// <summary>
    /// Table manager for COATreeView. Init must run before Import, because the hashtables and lists
    /// that the import fills are created there.
    /// </summary>
    internal class TzCOATreeViewManager : TzTableManager
    {
        #region Member -----------------------------------
        /// <summary>
        /// When false, OnCheckRow skips translating ChartFID, ViewFID and PreviousFID. Only the
        /// merge path of ImportCore clears it, since that path has already translated ChartFID and
        /// ViewFID itself. Init does not set it back.
        /// </summary>
        private bool isCheckFIDs = true;
        /// <summary>
        /// Holds the latest result of CoaTreeBuilder.Sort. Each import path and CheckTreeBuilding
        /// overwrite it and then iterate its rows in the order Sort returned.
        /// </summary>
        private TzDataTable dt_CoaTreeView;
        /// <summary>
        /// Rows inserted by OnImportRow, keyed by their new database ID and holding the row the
        /// insert returned. The new-client and merge paths walk it afterwards to rewrite link
        /// columns.
        /// </summary>
        private Hashtable hashCOATreeViews_Rows;
        /// <summary>
        /// Maps an ExternAccountNumber to the COATreeView ID of the item carrying it. OnImportRow
        /// fills it, and so does OnUpdateRow for verified Standard items whose account is unknown.
        /// </summary>
        private TzImportHashtable hash_Account;
        /// <summary>
        /// New IDs of Standard items that were inserted with no account number (ExternAccountNumber
        /// -1).
        /// </summary>
        internal ArrayList AccCoaTreeViewIDs;
        /// <summary>
        /// Suffix counter for codes renamed by CheckCode. It only grows between Init calls, so no
        /// suffix number repeats within one import.
        /// </summary>
        int checkCounter = 0;

        #endregion Member

        #region Properties -------------------------------
        /// <summary>
        /// Names the table this manager handles; the dbm calls below use it as TableEnum or
        /// TzTable.COATreeView.
        /// </summary>
        internal override TzTable TableEnum
        {
            get
            {
                return TzTable.COATreeView;
            }
        }

        /// <summary>
        /// Read-only access to hash_Account, which maps account numbers to tree item IDs.
        /// </summary>
        internal TzImportHashtable Accounts
        {
            get { return hash_Account; }
        }

        /// <summary>The new items by the source ID of their account (AccountFID), which the account import sets to its new ID.</summary>
        internal TzImportHashtable ItemAccounts { get; } = new TzImportHashtable();

        /// <summary>
        /// The inserted rows by new ID, as held in hashCOATreeViews_Rows.
        /// </summary>
        internal Hashtable COATreeViews
        {
            get { return hashCOATreeViews_Rows; }
        }
        #endregion Properties

        #region Methods ----------------------------------
        /// <summary>
        /// Resets every per-import collection and the code suffix counter after the base reset.
        /// ItemAccounts is cleared rather than replaced because it is a get-only property.
        /// </summary>
        internal override void Init()
        {
            base.Init();
            hashCOATreeViews_Rows = new Hashtable();
            hash_Account = new TzImportHashtable();
            ItemAccounts.Clear();
            AccCoaTreeViewIDs = new ArrayList();
            checkCounter = 0;
        }

        /// <summary>
        /// Imports the table held in the base field dt.
        /// </summary>
        internal override TzCommandError Import()
        {
            return ImportCore(dt);
        }

        /// <summary>
        /// Chooses the path by client state: verification first, then new client, otherwise a merge
        /// into the client's existing tree. A null table returns cmd_Success with nothing done. Any
        /// non-success result stops the loop at once and is returned.
        /// </summary>
        private TzCommandError ImportCore(DataTable dt_Import) 
        {
            TzCommandError error = TzCommandError.cmd_Success;

            if (dt_Import != null)
            {
                if (parent.isClientVerify)
                {
                    bool redundancy_Exists = false;
                    // Sort receives this manager and hands back the rows in the order the update
                    // loop below processes them.
                    dt_CoaTreeView = CoaTreeBuilder.Sort(dt_Import, this, out redundancy_Exists);

                    //find wrong relations and overwrite with valid
                    foreach (TzDataRow row in dt_CoaTreeView.Rows)
                    {
                        // Verified rows keep their own IDs, so the row's ID is passed as its
                        // database ID.
                        error = OnUpdateRow(row.ID, row);
                        if (error != TzCommandError.cmd_Success)
                            return error;
                    }

                }
                else if (parent.IsNewClient)
                {
                    bool redundancy_Exists = false;
                    dt_CoaTreeView = CoaTreeBuilder.Sort(dt_Import, this, out redundancy_Exists);

					// (1.1) Import with new FIDs
					foreach (TzDataRow row in dt_CoaTreeView.Rows)
                    {
                        // OnImportRow inserts each row under a new ID and passes the source and
                        // new IDs to AddElement. The link columns still hold source IDs here,
                        // because a row's parent, group or predecessor may not be inserted yet.
                        error = OnImportRow(row);
                        if (error != TzCommandError.cmd_Success)
                            return error;
                    }
                    

                    // (1.2) FIDs regeln
                    foreach (int coaID in hashCOATreeViews_Rows.Keys)
                    {
                        // This loop runs only after all inserts, so every source ID used in a link
                        // has had the chance to get a new ID.
                        TzDataRow dr_Row = (TzDataRow)hashCOATreeViews_Rows[coaID];
                        int oldParentID = dr_Row[TzCOATreeViewFilter.ParentGroupFID].IntValue;
                        int oldGroupID = dr_Row[TzCOATreeViewFilter.GroupFID].IntValue;
                        int oldPreID = dr_Row[TzCOATreeViewFilter.PreviousFID].IntValue;
                        dbm.Table = TzTable.COATreeView;
                        // Only the four link columns are written, and the criterion selects the
                        // row by its new ID.
                        dbm.UpdFlt = dbm.UpdFlt.Empty | TzCOATreeViewFilter.ParentGroupFID | TzCOATreeViewFilter.GroupFID | TzCOATreeViewFilter.PreviousFID | TzCOATreeViewFilter.ParentID;

                        dbm.Criteria.Add(TzCOATreeViewFilter.ID, TzSQLOperator.Equal, coaID, true);
                        object newFID;
                        newFID = hashIDs[oldParentID];
                        // A source ID missing from hashIDs falls back to 0 for ParentGroupFID and
                        // GroupFID but to -1 for PreviousFID. For example, a PreviousFID whose
                        // source row was not imported is stored as -1.
                        dbm.DataRow[TzCOATreeViewFilter.ParentGroupFID].Value = (newFID == null) ? 0 : (int)newFID;
                        newFID = hashIDs[oldGroupID];
                        dbm.DataRow[TzCOATreeViewFilter.GroupFID].Value = (newFID == null) ? 0 : (int)newFID;
                        newFID = hashIDs[oldPreID];
                        dbm.DataRow[TzCOATreeViewFilter.PreviousFID].Value = (newFID == null) ? -1 : (int)newFID;
                        // The item's group in the chart's tree, as the chart's commands keep it (ParentID), is a copy too.
                        newFID = hashIDs[dr_Row[TzCOATreeViewFilter.ParentID].IntValue];
                        dbm.DataRow[TzCOATreeViewFilter.ParentID].Value = (newFID == null) ? 0 : (int)newFID;

                        error = dbm.dbUpdate();
                        if (error != TzCommandError.cmd_Success)
                            return error;
                    }
				}
                else
                {
                    bool redundancy_Exists = false;
                    dt_CoaTreeView = CoaTreeBuilder.Sort(dt_Import, this, out redundancy_Exists);

                    // This path translates ChartFID and ViewFID itself below, so OnCheckRow must
                    // not translate them again when OnImportRow calls it.
                    isCheckFIDs = false;
                    // Maps source 0 to 0, so a GroupFID of 0 stays 0 in the second pass instead of
                    // counting as unmapped.
                    this.hashIDs.Add(0, 0);
                    // Rows with no usable match in the database; they are ordered and inserted
                    // after the matching pass.
                    List<TzDataRow> NewNodeList = new List<TzDataRow>();

                    // (1.1)   1st pass - FIDs regeln
                    foreach (TzDataRow row in dt_CoaTreeView.Rows)
                    {
                        TzDataTable dt_FindRows = null;
                        int curChartFID = row[TzCOATreeViewFilter.ChartFID].IntValue;
                        int dbChartFID = -1;
                        // A chart that cannot be found is reported through AddError. If AddError
                        // answers cmd_Success the row is skipped; otherwise the import stops with
                        // that result.
                        if (parent.FindID(TzTable.Chart, curChartFID, ref dbChartFID))
                        {
                            row[TzCOATreeViewFilter.ChartFID].Value = dbChartFID;
                        }
                        else
                        {
                            error = AddError(new TzErrorItem(TzCommandError.DBCOATreeView_GroupFID_NotExists, row));
                            if (error == TzCommandError.cmd_Success)
                                continue;
                            else
                                return error;
                        }

                        int curViewFID = row[TzCOATreeViewFilter.ViewFID].IntValue;
                        int dbViewFID = -1;
                        // The view is handled the same way as the chart: translate it, or report
                        // it and then skip the row or stop.
                        if (parent.FindID(TzTable.View, curViewFID, ref dbViewFID))
                        {
                            row[TzCOATreeViewFilter.ViewFID].Value = dbViewFID;
                        }
                        else
                        {
                            error = AddError(new TzErrorItem(TzCommandError.DBCOATreeView_ParentFIDNotExists, row));
                            if (error == TzCommandError.cmd_Success)
                                continue;
                            else
                                return error;
                        }

                        // CheckCoincedence fills dt_FindRows with the database rows that match
                        // this row. Their count decides whether the row is reused, inserted or
                        // reported.
                        error = row.CheckCoincedence(this.dbm, out dt_FindRows);
                        if (error != TzCommandError.cmd_Success)
                            return error;

                        int rowCount = dt_FindRows.Rows.Count;
                        // One match of the same Type is reused, with its two names updated first
                        // for Type 1 when either trimmed name differs. One match of a different
                        // Type falls through to NewNodeList.
                        if (rowCount == 1)
                        {
                            TzDataRow dr_FindRow = new TzDataRow(dt_FindRows.Rows[0], false);
                            if (dr_FindRow[TzCOATreeViewFilter.Type].IntValue == row[TzCOATreeViewFilter.Type].IntValue)
                            {
                                if (row[TzCOATreeViewFilter.Type].IntValue == 1 && 
									   (dr_FindRow[TzCOATreeViewFilter.NameGerman].StringTrimValue != row[TzCOATreeViewFilter.NameGerman].StringTrimValue
									|| dr_FindRow[TzCOATreeViewFilter.NameEnglish].StringTrimValue != row[TzCOATreeViewFilter.NameEnglish].StringTrimValue))
                                {
                                    dr_FindRow[TzCOATreeViewFilter.NameGerman].Value = row[TzCOATreeViewFilter.NameGerman].Value;
                                    dr_FindRow[TzCOATreeViewFilter.NameEnglish].Value = row[TzCOATreeViewFilter.NameEnglish].Value;
                                    // dbm.DataRow is the found row carrying the new names, and the
                                    // update touches only the two name columns of that ID.
                                    dbm.DataRow = dr_FindRow;
                                    dbm.UpdFlt = dbm.UpdFlt.Empty | TzCOATreeViewFilter.NameGerman | TzCOATreeViewFilter.NameEnglish;
                                    dbm.Criteria.Add(TzCOATreeViewFilter.ID, TzSQLOperator.Equal, dr_FindRow.ID, true);

                                    error = dbm.dbUpdate();
                                    if (error != TzCommandError.cmd_Success)
                                        return error;
                                }
                                // Points the source ID at the existing row, so links to it from
                                // other imported rows resolve to that row.
                                error = this.AddElement(row.ID, dt_FindRows.Rows[0].ID);
                                if (error == TzCommandError.cmd_Success)
                                    continue;
                                else
                                    return error;
                            }
                            NewNodeList.Add(row);
                        }
                        else if (rowCount == 0)
                        {
                            NewNodeList.Add(row);
                        }
                        else // rowcount > 1
                        {
                            // With several matches the first is reused and each of the others is
                            // reported as a warning; i starts at 1 to skip the reused one.
                            for (int i = 1; i < rowCount; i++)
                            {
                                TzDataRow dr_FindRow = dt_FindRows.Rows[i];
                            error = AddError(new TzWarningItem(TzCommandError.DBCOATreeView_RecordExists, dr_FindRow));
                                if (error != TzCommandError.cmd_Success)
                                    return error;
                            }
                            error = this.AddElement(row.ID, dt_FindRows.Rows[0].ID);
                            if (error != TzCommandError.cmd_Success)
                                return error;
                        }
                    }

                    // There is nothing to insert, so this returns error, which is cmd_Success at
                    // this point.
                    if (NewNodeList.Count == 0)
                        return error;

                    // Group the list by ViewFID/ChartFID
                    Dictionary<string, List<TzDataRow>> fidCatDict = new Dictionary<string,List<TzDataRow>>();
                    // Rows are grouped under the key "view:chart"; for example, ViewFID 3 and
                    // ChartFID 8 give "3:8". Sibling ordering below therefore only compares rows
                    // within one view of one chart.
                    foreach (TzDataRow dr in NewNodeList)
                    {
                        int viewFID = dr[TzCOATreeViewFilter.ViewFID].IntValue;
                        int chartFID = dr[TzCOATreeViewFilter.ChartFID].IntValue;
                        string cat = string.Format("{0}:{1}", viewFID, chartFID);

                        List<TzDataRow> dr_list;
                        if (fidCatDict.ContainsKey(cat))
                        {
                            dr_list = fidCatDict[cat];
                        }
                        else
                        {
                            dr_list = new List<TzDataRow>();
                            fidCatDict.Add(cat, dr_list);
                        }
                        dr_list.Add(dr);
                    }

                    //sort and append to new list
                    foreach (string cat in fidCatDict.Keys)
                    {
                        // Within a view and chart, rows are bucketed by GroupFID. fIDList keeps
                        // the order in which each GroupFID was first seen, and that order, not the
                        // SortedDictionary's key order, decides the output.
                        List<TzDataRow> newSortedList = fidCatDict[cat];
                        SortedDictionary<int, List<TzDataRow>> FromFID_Dict = new SortedDictionary<int, List<TzDataRow>>();
                        Dictionary<int, TzDataRow> FID_RowDict = new Dictionary<int, TzDataRow>();

                        List<int> fIDList = new List<int>();

                        foreach (TzDataRow row in newSortedList)
                        {
                            // FID_RowDict.Add throws if two rows in the same view and chart share
                            // a source ID.
                            FID_RowDict.Add(row.ID, row);

                            int parentFID = row[TzCOATreeViewFilter.GroupFID].IntValue;                 

                            List<TzDataRow> fromFID_ChildList = null;
                            if (FromFID_Dict.ContainsKey(parentFID))
                            {
                                fromFID_ChildList = FromFID_Dict[parentFID];
                            }
                            else
                            {
                                fromFID_ChildList = new List<TzDataRow>();
                                FromFID_Dict.Add(parentFID, fromFID_ChildList);
                                fIDList.Add(parentFID);
                            }

                            fromFID_ChildList.Add(row);
                        }
                        // The same list object in fidCatDict is emptied here and refilled below in
                        // the new order.
                        newSortedList.Clear();

                        foreach (int id in fIDList)
                        {
                            List<TzDataRow> fromList = FromFID_Dict[id];
                            List<TzDataRow> sortedList = new List<TzDataRow>();
                            // Builds a chain per group. It starts at ParentGroupFID 0, then
                            // repeatedly takes the row whose ParentGroupFID is the ID of the row
                            // just taken, rescanning from index 0 after each take. Example: A (ID
                            // 5, ParentGroupFID 0), B (ID 7, ParentGroupFID 5) and C (ID 9,
                            // ParentGroupFID 42) yield A, then B, and leave C.
                            int preFID = 0;
                            int i = 0;
                            while (i < fromList.Count)
                            {
                                TzDataRow dr_row = fromList[i];

                                if (preFID == dr_row[TzCOATreeViewFilter.ParentGroupFID].IntValue)
                                {
                                    sortedList.Add(dr_row);
                                    fromList.RemoveAt(i);
                                    i = 0;
                                    preFID = dr_row.ID;
                                }
                                else
                                {
                                    i++;
                                }
                            }

                            // Rows that never joined the chain are sorted by COATreeViewComparer2
                            // and relinked after the last chained row. In the example, C gets
                            // ParentGroupFID 7 and is appended after B.
                            if (fromList.Count > 0)
                            {
                                fromList.Sort(new COATreeViewComparer2());
                                foreach (TzDataRow dr in fromList)
                                {
                                    dr[TzCOATreeViewFilter.ParentGroupFID].Value = preFID;
                                    preFID = dr.ID;
                                }
                                sortedList.AddRange(fromList);
                            }
                            newSortedList.AddRange(sortedList);
                        }


                        // (1.2)   2nd pass - ParenGroupFIDs regeln
                        foreach (TzDataRow row in newSortedList)
                        {
                            int curDBFID = -1;

                            // Translates GroupFID through hashIDs; -1 marks a group that is
                            // neither top level nor imported.
                            int groupFID = row[TzCOATreeViewFilter.GroupFID].IntValue;
                            int parentFID = row[TzCOATreeViewFilter.ParentGroupFID].IntValue;

                            object newFID = hashIDs[groupFID];
                            if (newFID != null)
                            {
                                groupFID = (int)newFID;
                                row[TzCOATreeViewFilter.GroupFID].Value = groupFID;
                            }
                            else
                                groupFID = -1;

                            // Only a positive ParentGroupFID is translated; 0 stays 0, meaning
                            // first in its group.
                            if (parentFID > 0)
                            {
                                newFID = hashIDs[parentFID];
                                if (newFID != null)
                                {
                                    parentFID = (int)newFID;
                                    row[TzCOATreeViewFilter.ParentGroupFID].Value = parentFID;

                                    // Check Group Position
                                    dbm.Table = this.TableEnum;
                                    // Looks for an existing row of this client, view, chart and
                                    // group that already follows the same predecessor. Its ID goes
                                    // to curDBFID so that row can be relinked after the insert.
                                    dbm.SelFlt = dbm.SelFlt.Empty | TzCOATreeViewFilter.ID;
                                    dbm.Criteria.Add(TzCOATreeViewFrnFilter.FrnClientID, TzSQLOperator.Equal, parent.clientID, true);
                                    dbm.Criteria.Add(TzCOATreeViewFilter.ViewFID, TzSQLOperator.Equal, row[TzCOATreeViewFilter.ViewFID].IntValue, true);
                                    dbm.Criteria.Add(TzCOATreeViewFilter.ChartFID, TzSQLOperator.Equal, row[TzCOATreeViewFilter.ChartFID].IntValue, true);
                                    dbm.Criteria.Add(TzCOATreeViewFilter.GroupFID, TzSQLOperator.Equal, groupFID, true);
                                    dbm.Criteria.Add(TzCOATreeViewFilter.ParentGroupFID, TzSQLOperator.Equal, parentFID, true);

                                    TzDataTable findTable = null;
                                    error = dbm.dbSelect(out findTable);
                                    if (error != TzCommandError.cmd_Success)
                                        return error;

                                    if (findTable.Rows.Count > 0)
                                        curDBFID = findTable.Rows[0].ID;
                                }
                                else
                                    parentFID = -1;
                            }

                            // When both links are unresolved, GetPosition places the row by its
                            // code. It starts from 0 and 0 and may set curDBFID to the row now
                            // sitting at that place.
                            if (groupFID == -1 && parentFID == -1)
                            {
                                groupFID = parentFID = 0;
                                error = GetPosition(row, ref parentFID, ref groupFID, ref curDBFID);
                                if (error != TzCommandError.cmd_Success)
                                    return error;

                                row[TzCOATreeViewFilter.GroupFID].Value = groupFID;
                                row[TzCOATreeViewFilter.ParentGroupFID].Value = parentFID;
                            }

                            // OnImportRow runs OnCheckRow, which skips FID translation here
                            // because isCheckFIDs is false, and then inserts the row.
                            error = OnImportRow(row);
                            if (error != TzCommandError.cmd_Success)
                                return error;

                            // Update FID
                            if (curDBFID > 0)
                            {
                                // Rewrites only the ParentGroupFID of the existing successor found
                                // above, setting it to DB_ID. Without this, that row and the new
                                // row would both follow the same predecessor.
                                dbm.Table = this.TableEnum;
                                dbm.DataRow[TzCOATreeViewFilter.ParentGroupFID].Value = (int)DB_ID;
                                dbm.UpdFlt = dbm.UpdFlt.Empty | TzCOATreeViewFilter.ParentGroupFID;
                                dbm.Criteria.Add(TzCOATreeViewFilter.ID, TzSQLOperator.Equal, curDBFID, true);
                                error = dbm.dbUpdate();
                                if (error != TzCommandError.cmd_Success)
                                    return error;
                            }
                        }
                    }

                    // 2nd Pass:
                    foreach (int coaID in hashCOATreeViews_Rows.Keys)
                    {
                        // Final pass over every row inserted on this path: PreviousFID and
                        // ParentID still hold source IDs and are translated now that all new IDs
                        // exist.
                        TzDataRow dr_Row = (TzDataRow)hashCOATreeViews_Rows[coaID];

                        dbm.DataRow = dr_Row;
                        // UpdFlt starts empty and gains a column only when that column's value
                        // changes.
                        dbm.UpdFlt = dbm.UpdFlt.Empty;
                        dbm.Criteria.Add(TzCOATreeViewFilter.ID, TzSQLOperator.Equal, coaID, true);

                        int oldPreFID = dr_Row[TzCOATreeViewFilter.PreviousFID].IntValue; 
                        object newFID = hashIDs[oldPreFID];
                        // A PreviousFID with no entry in hashIDs becomes -1. A row whose
                        // PreviousFID was already -1 therefore stays unchanged.
                        int curPreFID = (newFID == null) ? -1 : (int)newFID;
                        if (oldPreFID != curPreFID)
                        {
                            dr_Row[TzCOATreeViewFilter.PreviousFID].Value = curPreFID;
                            dbm.UpdFlt |= TzCOATreeViewFilter.PreviousFID;
                        }

                        // The item's group in the chart's tree, as the chart's commands keep it (ParentID), when it is imported too.
                        newFID = hashIDs[dr_Row[TzCOATreeViewFilter.ParentID].IntValue];
                        // Unlike PreviousFID, a ParentID with no mapping is left as it is.
                        if (newFID != null && (int)newFID != dr_Row[TzCOATreeViewFilter.ParentID].IntValue)
                        {
                            dr_Row[TzCOATreeViewFilter.ParentID].Value = (int)newFID;
                            dbm.UpdFlt |= TzCOATreeViewFilter.ParentID;
                        }

                        // UpdFlt is empty unless PreviousFID or ParentID changed, so unchanged rows cost no
                        // database round trip.
                        if (dbm.UpdFlt != dbm.UpdFlt.Empty)
                        {
                            error = dbm.dbUpdate();
                            if (error != TzCommandError.cmd_Success)
                                return error;
                        }
                    }
                }
            }
            return error;
		}

		/// <summary>
		/// Rows of this client whose ViewFID is -1, which OnCheckRow lets through with a warning,
		/// get their view from FrnPreviousFID or, failing that, FrnParentGroupFID.
		/// CheckTreeBuilding then rewrites the tree links.
		/// </summary>
		internal override TzCommandError PostImport()
		{
			TzCommandError error = TzCommandError.cmd_Success;

			// Fix nodes with unknown ViewFID
			dbm.Table = TableEnum;
			dbm.SelFlt = dbm.SelFlt.Empty | TzCOATreeViewFilter.ID;
			dbm.Criteria.Add(TzCOATreeViewFilter.ViewFID, TzSQLOperator.Equal, -1, true);
			dbm.Criteria.Add(TzCOATreeViewFrnFilter.FrnClientID, TzSQLOperator.Equal, parent.clientID, true);

			TzDataTable findTable;
			error = dbm.dbSelect(out findTable);
			if (error != TzCommandError.cmd_Success)
				return error;

			int missingGroupCount = findTable.Rows.Count;
			if (missingGroupCount > 0)
			{
				// The first query fetched only IDs; the second loads the full rows of those IDs
				// with the two foreign fields.
				List<int> DBID_List = new List<int>(missingGroupCount);
				foreach (TzDataRow dr in findTable.Rows)
				{
					DBID_List.Add(dr.ID);
				}
				findTable = null;
				dbm.Table = TableEnum;
				dbm.SelFlt = dbm.SelFlt.All;
				dbm.FrnFlt = dbm.FrnFlt.Empty | TzCOATreeViewFrnFilter.FrnPreviousFID | TzCOATreeViewFrnFilter.FrnParentGroupFID;
				dbm.Criteria.Add(TzCOATreeViewFilter.ID, TzSQLOperator.In, DBID_List, true);
				dbm.Criteria.Add(TzCOATreeViewFrnFilter.FrnClientID, TzSQLOperator.Equal, parent.clientID, true);
				error = dbm.dbSelect(out findTable);
				if (error != TzCommandError.cmd_Success)
					return error;

				foreach (TzDataRow dr in findTable.Rows)
				{
					// A row with neither foreign value set is reported as an error and skipped.
					// The AddError results are not used here, so these reports do not stop the
					// pass.
					if (dr[TzCOATreeViewFrnFilter.FrnPreviousFID].IntValue != -1)
					{
						dr[TzCOATreeViewFilter.ViewFID].Value = dr[TzCOATreeViewFrnFilter.FrnPreviousFID].IntValue;
						AddError(new TzWarningItem(TzCommandError.DBCOATreeView_GroupFIDFixedWithPreGroupFID, dr));
					}
					else if (dr[TzCOATreeViewFrnFilter.FrnParentGroupFID].IntValue != -1)
					{
						dr[TzCOATreeViewFilter.ViewFID].Value = dr[TzCOATreeViewFrnFilter.FrnParentGroupFID].IntValue;
						AddError(new TzWarningItem(TzCommandError.DBCOATreeView_GroupFIDFixedWithPreGroupFID, dr));
					}
					else
					{
						AddError(new TzErrorItem(TzCommandError.DBCOATreeView_GroupFIDUnCoincedenced, dr));
						continue;
					}

					// Writes only ViewFID, for this row's ID.
					dbm.DataRow = dr;
					dbm.UpdFlt = dbm.UpdFlt.Empty | TzCOATreeViewFilter.ViewFID;
					dbm.Criteria.Add(TzCOATreeViewFilter.ID, TzSQLOperator.Equal, dr.ID, true);
					error = dbm.dbUpdate();
					if (error != TzCommandError.cmd_Success)
						return error;
				}
			}

			// Runs whether or not any row needed repair.
			error = CheckTreeBuilding();

			return error;
		}

        /// <summary>
        /// Reloads all of this client's tree rows ordered by ChartFID, ViewFID and Code, and lets
        /// CoaTreeBuilder.Sort derive their relations. It then writes GroupFID and ParentGroupFID
        /// back for every row, changed or not, with one update per row.
        /// </summary>
        public TzCommandError CheckTreeBuilding()
        {
            TzCommandError error = TzCommandError.cmd_Success;

            dbm.Table = TzTable.COATreeView;
            dbm.SelFlt = dbm.SelFlt.All;
            dbm.Criteria.Add(TzCOATreeViewFrnFilter.FrnClientID, TzSQLOperator.Equal, parent.clientID, true);
            dbm.Order.Add(TzCOATreeViewFilter.ChartFID);
            dbm.Order.Add(TzCOATreeViewFilter.ViewFID);
            dbm.Order.Add(TzCOATreeViewFilter.Code);

            DataTable dt_Result = null;
            error = dbm.dbSelect(out dt_Result);
            if (error != TzCommandError.cmd_Success)
                return error;

            bool redundancy_Exists = false;
            dt_CoaTreeView = CoaTreeBuilder.Sort(dt_Result, this, out redundancy_Exists);

            //find wrong relations and overwrite with valid
            foreach (TzDataRow row in dt_CoaTreeView.Rows)
            {
                int id = row.ID;
                dbm.DataRow = row;
                dbm.UpdFlt = dbm.UpdFlt.Empty | TzCOATreeViewFilter.ParentGroupFID | TzCOATreeViewFilter.GroupFID;
                dbm.Criteria.Add(TzCOATreeViewFilter.ID, TzSQLOperator.Equal, id, true);

                error = dbm.dbUpdate();
                if (error != TzCommandError.cmd_Success)
                    return error;
            }

            return error;
        }

        /// <summary>
        /// Always returns cmd_Error, whatever the row or allowErrors; rows of this table are
        /// imported through ImportCore and OnImportRow.
        /// </summary>
        public override TzCommandError ImportRow(TzDataRow row, bool allowErrors)
        {
            return TzCommandError.cmd_Error;
        }

        /// <summary>
        /// Translates ChartFID and ViewFID to this database's IDs via parent.FindID, and
        /// PreviousFID too when verifying. It then clears ExternAccountNumber on item types that
        /// may not carry one. A failed lookup returns its error code without calling the base
        /// check.
        /// </summary>
        internal override TzCommandError OnCheckRow(TzDataRow row)
        {
            if (isCheckFIDs)
            {
                // check ChartFID
                int curFID = row[TzCOATreeViewFilter.ChartFID].IntValue;
                int newFID = -1;
                if (parent.FindID(TzTable.Chart, curFID, ref newFID))
                {
                    row[TzCOATreeViewFilter.ChartFID].Value = newFID;
                }
                else
                {
                    return TzCommandError.DBCOATreeView_GroupFID_NotExists;
                }

                // check ViewFID
                curFID = row[TzCOATreeViewFilter.ViewFID].IntValue;
                // ViewFID -1 is kept and only warned about; PostImport later tries to fill it in.
                if (curFID == -1)
                {
                    AddError(new TzWarningItem(TzCommandError.DBCOATreeView_ParentIsUnknown, row));
                }
                else
                {
                    newFID = -1;
                    if (parent.FindID(TzTable.View, curFID, ref newFID))
                    {
                        row[TzCOATreeViewFilter.ViewFID].Value = newFID;
                    }
                    else
                    {
                        return TzCommandError.DBCOATreeView_ParentFIDNotExists;
                    }
                }

                // When verifying, a PreviousFID that cannot be translated is set to -1. A local
                // parent makes that fatal; otherwise it is a warning and the check goes on.
                if (parent.isClientVerify)
                {
                    int oldDBPreFID = row[TzCOATreeViewFilter.PreviousFID].IntValue;
                    if (oldDBPreFID != -1)
                        if (parent.FindID(TzTable.COATreeView, oldDBPreFID, ref newFID))
                        {
                            row[TzCOATreeViewFilter.PreviousFID].Value = newFID;
                        }
                        else
                        {
                            row[TzCOATreeViewFilter.PreviousFID].Value = -1;
                            if (parent.IsLocal)
                                return TzCommandError.DBCOATreeView_PreviousFIDNotEqualParentFID;
                            else
                                AddError(new TzWarningItem(TzCommandError.DBCOATreeView_PreviousFIDNotEqualParentFID, row));
                        }
                }
            }

            // Check AccountFID
            TzTreeItemType itemType = (TzTreeItemType)row[TzCOATreeViewFilter.Type].IntValue;
            int accNumber = row[TzCOATreeViewFilter.ExternAccountNumber].IntValue;
            // Summary, Standard and Information items keep their ExternAccountNumber; every other
            // type has it reset to -1.
            switch (itemType)
            {
                case TzTreeItemType.Summary:
                case TzTreeItemType.Standard: break;
                default:
                    if (itemType != TzTreeItemType.Information)
                        if (accNumber != -1)
                            row[TzCOATreeViewFilter.ExternAccountNumber].Value = -1;
                    break;
            }

            return base.OnCheckRow(row);
        }

        /// <summary>
        /// Checks the row, renames a clashing code and inserts the row. It then passes the source
        /// and new IDs to AddElement and records the new ID in ItemAccounts, hash_Account or
        /// AccCoaTreeViewIDs, and hashCOATreeViews_Rows. Any failure returns at once, so the
        /// records after that point are not made.
        /// </summary>
        internal override TzCommandError OnImportRow(TzDataRow row)
        {
            TzCommandError error = this.OnCheckRow(row);
            if (error != TzCommandError.cmd_Success)
                return error;
            // accNumber is read before a non-local import clears the column. The checks and maps
            // below still see the original number while the inserted row stores -1.
            int accNumber = row[TzCOATreeViewFilter.ExternAccountNumber].IntValue;
            if (!parent.IsLocal)
                row[TzCOATreeViewFilter.ExternAccountNumber].Value = -1;

            TzTreeItemType itemType = (TzTreeItemType)row[TzCOATreeViewFilter.Type].IntValue;

            // An id of -1 marks a new row, so CheckCode does not exclude the row's own ID from the
            // clash count.
            error = CheckCode(row, -1);
            if (error != TzCommandError.cmd_Success) 
                return error;

            // Summary and Information items must bring an account number; Standard items may lack
            // one.
            switch (itemType)
            {
                case TzTreeItemType.Summary:
                case TzTreeItemType.Information:
                    if (accNumber == -1)
                        return TzCommandError.DBCOATreeView_AccountFIDImportIsNull;
                    else break;

                case TzTreeItemType.Standard:
                    break;
            }

            dbm.DataRow = row;
            // The source ID is taken before the insert, because the insert returns the stored row,
            // with its new ID, in findTable.
            int dirtyFID = dbm.DataRow.ID;
            dbm.SelFlt = dbm.SelFlt.All;
            dbm.FrnFlt = dbm.FrnFlt.Empty | TzCOATreeViewFrnFilter.FrnClientNumber;

            TzDataTable findTable = null;
            error = dbm.dbInsert(out findTable);
            if (error != TzCommandError.cmd_Success)
                return error;

            int newFID = findTable.Rows[0].ID;
            error = this.AddElement(dirtyFID, newFID);
            if (error != TzCommandError.cmd_Success)
                return error;
            if (row[TzCOATreeViewFilter.AccountFID].IntValue > 0)
                ItemAccounts.Add(row[TzCOATreeViewFilter.AccountFID].IntValue, newFID);

            // Standard items without an account number are collected in AccCoaTreeViewIDs, and any
            // item with one is keyed by that number in hash_Account. The -1 case for Summary and
            // Information was already rejected above.
            switch (itemType)
            {
                case TzTreeItemType.Standard:
                    if (accNumber == -1)
                        this.AccCoaTreeViewIDs.Add(newFID);
                    else
                        this.hash_Account.Add(accNumber, newFID);
                    break;
                case TzTreeItemType.Summary:
                case TzTreeItemType.Information:
                    if (accNumber != -1)
                        this.hash_Account.Add(accNumber, newFID);
                    break;
            }
            // Keyed by the new ID; Hashtable.Add throws if the same ID is added twice.
            hashCOATreeViews_Rows.Add(newFID, findTable.Rows[0]);

            return error;
        }

        /// <summary>
        /// Checks and translates the row. When verifying, it also resolves the row's account by
        /// ExternAccountNumber and renames a clashing code before the base update. dbID must be a
        /// boxed int, since it is cast to int for CheckCode.
        /// </summary>
        internal override TzCommandError OnUpdateRow(object dbID, TzDataRow row)
        {
            TzCommandError error = this.OnCheckRow(row);
            if (error != TzCommandError.cmd_Success)
                return error;

            if (parent.isClientVerify)
            {
                // Check AccFID
                TzTreeItemType TTT_Row = (TzTreeItemType)row[TzCOATreeViewFilter.Type].IntValue;
                switch (TTT_Row)
                {
                    case TzTreeItemType.Summary:
                    case TzTreeItemType.Information:
                    case TzTreeItemType.Standard:
                        int accNumber = row[TzCOATreeViewFilter.ExternAccountNumber].IntValue;
                        dbm.Table = TzTable.Account;
                        dbm.SelFlt = dbm.SelFlt.All;
                        dbm.FrnFlt = dbm.FrnFlt.Empty | TzAccountFrnFilter.FrnClientID;
                        // Accounts are searched by number alone; the client is compared afterwards
                        // through FrnClientID.
                        dbm.Criteria.Add(TzAccountFilter.ExternAccountNumber, TzSQLOperator.Equal, accNumber, true);
                        TzDataTable findTable = null;
                        error = dbm.dbSelect(out findTable);
                        if (error != TzCommandError.cmd_Success)
                            return error;

                        bool IsExternalType = false;
                        bool IsUnknownAccountFID = true;
                        // The account counts as known only if exactly one row matches and it
                        // belongs to this client. Zero or several matches, or one match from
                        // another client, leave it unknown. IsExternalType is true only for a
                        // Standard item with exactly one match.
                        if (findTable.Rows.Count == 1)
                        {
                            if (findTable.Rows[0][TzAccountFrnFilter.FrnClientID].IntValue == parent.clientID)
                            {
                                IsUnknownAccountFID = false;
                            }
                            IsExternalType = (TTT_Row == TzTreeItemType.Standard);
                        }
                        if (IsUnknownAccountFID)
                        {
                            if (IsExternalType)
                            {
                                // A Standard item whose single matching account is unknown adopts
                                // that account. The number maps to this item, and the account row
                                // points at it, with AccountGroupFID, ManualDebitCredit and
                                // DebitOB set to -1. The row is queued in the account manager's
                                // listToFix and a warning is added.
                                this.hash_Account.Add(accNumber, dbID);

                                TzAccountManager AccMan = (TzAccountManager)parent.GetManager(TzTable.Account);
                                TzDataRow AccRow = findTable.Rows[0];
                                AccRow[TzAccountFilter.COATreeViewFID].Value = dbID;
                                AccRow[TzAccountFilter.AccountGroupFID].Value = -1;
                                AccRow[TzAccountFilter.ManualDebitCredit].Value = -1;
                                AccRow[TzAccountFilter.DebitOB].Value = -1;

                                AccMan.listToFix.Add(AccRow);

                                error = AddError(new TzWarningItem(TzCommandError.DBCOATreeView_AccountFIDImportIsNull, row));
                                if (error != TzCommandError.cmd_Success)
                                    return error;
                            }
                            else
                            {
                                // Any other unresolved account is reported as an error, and the
                                // import continues if AddError returns cmd_Success.
                                error = AddError(new TzErrorItem(TzCommandError.DBCOATreeView_AccountFIDImportIsNull, row));
                                if (error != TzCommandError.cmd_Success)
                                    return error;
                            }
                        }
                        break;

                    default:
                        break;
                }

                // Any value other than -1 makes CheckCode exclude row.ID when it counts clashes.
                error = CheckCode(row, (int)dbID);
                if (error != TzCommandError.cmd_Success)
                    return error;
            }

            return base.OnUpdateRow(dbID, row);
        }

        /// <summary>
        /// Summary and Information items are exempt. Otherwise it counts rows of the same chart
        /// with the same trimmed Code and a type other than those two, excluding row.ID when id is
        /// not -1. On a clash it adds a suffix from checkCounter until no row has the code; for
        /// example, code 4000 with the counter at 2 first tries 4000.3. The old code goes to
        /// FrnOldCode and a CodeChanged warning is added.
        /// </summary>
        internal TzCommandError CheckCode(TzDataRow row, int id)
        {
            TzTreeItemType rtt_Row = (TzTreeItemType)row[TzCOATreeViewFilter.Type].IntValue;
            if (rtt_Row == TzTreeItemType.Summary || rtt_Row == TzTreeItemType.Information)
                return TzCommandError.cmd_Success;

            int clashCount;
			TzCommandError error = dbm.SetTable(TableEnum).AddCriteria(TzCOATreeViewFilter.Code, TzSQLOperator.Equal, row[TzCOATreeViewFilter.Code].StringTrimValue).AddCriteria(TzCOATreeViewFilter.ChartFID, TzSQLOperator.Equal, row[TzCOATreeViewFilter.ChartFID].IntValue).AddCriteria(TzCOATreeViewFilter.Type, TzSQLOperator.NotEqual, (int)TzTreeItemType.Summary).AddCriteria(TzCOATreeViewFilter.Type, TzSQLOperator.NotEqual, (int)TzTreeItemType.Information).AddCriteria(id != -1, TzCOATreeViewFilter.ID, TzSQLOperator.NotEqual, row.ID).dbCount(out clashCount);
			if (error != TzCommandError.cmd_Success)
			{
				return error;
			}
			// No clash: the code stays as it is and cmd_Success is returned.
			if (clashCount <= 0)
			{
				return error;
			}
			string oldCode = row[TzCOATreeViewFilter.Code].StringTrimValue;
			string newCode = oldCode;
			do
			{
				newCode = string.Concat(oldCode, ".", ++this.checkCounter);
				clashCount = 0;
				error = dbm.SetTable(TableEnum).AddCriteria(TzCOATreeViewFilter.Code, TzSQLOperator.Equal, newCode).AddCriteria(TzCOATreeViewFilter.ChartFID, TzSQLOperator.Equal, row[TzCOATreeViewFilter.ChartFID].IntValue).AddCriteria(TzCOATreeViewFilter.Type, TzSQLOperator.NotEqual, (int)TzTreeItemType.Summary).AddCriteria(TzCOATreeViewFilter.Type, TzSQLOperator.NotEqual, (int)TzTreeItemType.Information).AddCriteria(id != -1, TzCOATreeViewFilter.ID, TzSQLOperator.NotEqual, row.ID).dbCount(out clashCount);
			}
			while (error == TzCommandError.cmd_Success && clashCount > 0);
			// If a count fails, the row keeps its old code and the count's error is returned.
			if (error == TzCommandError.cmd_Success)
			{
				row[TzCOATreeViewFilter.Code].Value = newCode;
				row[TzCOATreeViewFrnFilter.FrnOldCode].Value = oldCode;
				error = AddError(new TzWarningItem(TzCommandError.DBCOATreeView_CodeChanged, row));
			}
			return error;
		}

		/// <summary>
		/// A non-empty COATreeView_Types list in the export filter limits the export to those Type
		/// values; an empty list adds no type criterion.
		/// </summary>
		internal override TzCommandError PrepareExportCriteria(TzCriteria criteria)
		{
			if (base.parent.exportDataFilter.COATreeView_Types.Count > 0)
			{
				criteria.Add(TzCOATreeViewFilter.Type, TzSQLOperator.In, base.parent.exportDataFilter.COATreeView_Types, true);
			}
			return base.PrepareExportCriteria(criteria);
		}

		/// <summary>
		/// Places a row by its code when its links could not be translated. It drops the code's
		/// last character one at a time. For each prefix it loads this client's rows of the same
		/// chart and view whose Code starts with it, other than the row's own code and of the same
		/// Type unless the row's Type is 1, highest code first. The first prefix with any hit
		/// decides; if none hits, the ref values stay as passed.
		/// </summary>
		internal TzCommandError GetPosition(TzDataRow row, ref int parentFID, ref int groupFID, ref int nextFID)
        {
            TzCommandError error = TzCommandError.cmd_Success;
            string code = row[TzCOATreeViewFilter.Code].StringValue;
            while (code.Length > 1)
            {
                code = code.Substring(0, code.Length - 1);

                dbm.Table = TableEnum;
                dbm.SelFlt = dbm.SelFlt.Empty | TzCOATreeViewFilter.Code | TzCOATreeViewFilter.ID |
                    TzCOATreeViewFilter.GroupFID | TzCOATreeViewFilter.Type;
                if (row[TzCOATreeViewFilter.Type].IntValue != 1) // only for items
                    dbm.Criteria.Add(TzCOATreeViewFilter.Type, TzSQLOperator.Equal, row[TzCOATreeViewFilter.Type].IntValue, true);
                dbm.Criteria.Add(TzCOATreeViewFilter.ChartFID, TzSQLOperator.Equal, row[TzCOATreeViewFilter.ChartFID].IntValue, true);
                dbm.Criteria.Add(TzCOATreeViewFilter.ViewFID, TzSQLOperator.Equal, row[TzCOATreeViewFilter.ViewFID].IntValue, true);
                dbm.Criteria.Add(TzCOATreeViewFrnFilter.FrnClientID, TzSQLOperator.Equal, parent.clientID, true);
                dbm.Criteria.Add(TzCOATreeViewFilter.Code, TzSQLOperator.Like, code + "%", true);
                dbm.Criteria.Add(TzCOATreeViewFilter.Code, TzSQLOperator.NotEqual, row[TzCOATreeViewFilter.Code].StringValue, true);
                dbm.Order.Add(TzCOATreeViewFilter.Code, SortOrder.Descending);

                TzDataTable rows = null;
                error = dbm.dbSelect(out rows);
                if (error != TzCommandError.cmd_Success)
                    return error;

                if (rows.Rows.Count > 0)
                {
                    // For a numeric code, the first candidate that is numerically lower is taken;
                    // otherwise, or if none is lower, the highest code at index 0 is taken.
                    // Example: for code 4120, prefix 412 finds 4125 and 4110; 4125 is not lower,
                    // so 4110 is chosen.
                    int index = 0;
                    int rowCode = 0;
                    if (int.TryParse(row[TzCOATreeViewFilter.Code].StringValue, out rowCode))
                    {
                        for (int i = 0; i < rows.Rows.Count; i++)
                        {
                            TzDataRow lRow = rows.Rows[i];
                            int candidateCode = 0;
                            if (int.TryParse(lRow[TzCOATreeViewFilter.Code].StringValue, out candidateCode))
                            {
                                if (candidateCode < rowCode)
                                {
                                    index = i;
                                    break;
                                }
                            }
                        }
                    }
                    
                    TzDataRow findRow = rows.Rows[index];
                    // A Group becomes the container, with the row placed first in it (parentFID
                    // 0). Any other row becomes the predecessor, and the new row shares its
                    // GroupFID.
                    if (findRow[TzCOATreeViewFilter.Type].IntValue == (int)TzTreeItemType.Group)
                    {
                        groupFID = findRow.ID;
                        parentFID = 0;
                    }
                    else
                    {
                        groupFID = findRow[TzCOATreeViewFilter.GroupFID].IntValue;
                        parentFID = findRow.ID;
                    }

                    // The row currently sitting at that place, if any, is returned in nextFID so
                    // ImportCore can relink it.
                    dbm.Table = TableEnum;
                    dbm.SelFlt = dbm.SelFlt.Empty | TzCOATreeViewFilter.ID;

                    dbm.Criteria.Add(TzCOATreeViewFilter.ParentGroupFID, TzSQLOperator.Equal, parentFID, true);
                    dbm.Criteria.Add(TzCOATreeViewFilter.GroupFID, TzSQLOperator.Equal, groupFID, true);
                    dbm.Criteria.Add(TzCOATreeViewFilter.ChartFID, TzSQLOperator.Equal, row[TzCOATreeViewFilter.ChartFID].IntValue, true);
                    dbm.Criteria.Add(TzCOATreeViewFilter.ViewFID, TzSQLOperator.Equal, row[TzCOATreeViewFilter.ViewFID].IntValue, true);
                    TzDataTable tab = null;
                    error = dbm.dbSelect(out tab);
                    if (error != TzCommandError.cmd_Success)
                        return error;

                    if (tab.Rows.Count > 0)
                        nextFID = tab.Rows[0].ID;

                    // Stops after the first prefix that matched, even when no row currently sits
                    // at the chosen place.
                    break;

                }
            }

            return error;
        }

        #endregion Methods
    }
}
