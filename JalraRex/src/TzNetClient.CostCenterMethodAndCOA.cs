/*
 * Server-side handlers of a partial network-client class that store cost-center allocation methods
 * and read, save and delete charts of accounts for the current client. Each handler reads its
 * input from tables already placed on the client. It then drives a TzDBManager through a series of
 * table, select-filter and criteria settings, and returns the first TzCommandError other than
 * None. Results go back to the caller through AddOutTable, and only once every step has succeeded.
 * Saving a new chart builds a DataSet with the new chart row and copies of a parent chart's tree,
 * detail, view, view-state and assignment rows, all under temporary negative keys, and passes it
 * to TzDataManager.Import. The key the import gives the new chart is then looked up so the chart
 * can be reloaded.
 */
#region Using Directives

using System.Collections.Generic;
using System.Data;
using System.Runtime.Remoting.Messaging;
using System.Windows.Forms;

using IxtaVik;
using TelbeNix;
using ZenveRa;
using LanviRa;



#endregion


namespace JalraRex
{
    #region TzNetClient / CostCenter

    public sealed partial class TzNetClient : INetClient
    {
        #region CostCenter Method
        /// <summary>
        /// Replaces the method rows of costCenterID with the rows of the input CostCenterMethod
        /// table. The old rows are deleted first, then each input row is checked and inserted in
        /// turn, and finally the stored rows are read back as output, with cost-center and source
        /// names as foreign fields. A rule violation returns its error at that row, after earlier
        /// rows of the loop have already gone through dbInsert.
        /// </summary>
        private TzCommandError SaveCostCenterMethod(int costCenterID)
        {
            TzCommandError error = TzCommandError.None;
            var dataTableIn = new TzDataTable(TzTable.CostCenterMethod, this.ds_in);

            // Empty input is rejected before anything is deleted, so the existing method stays as
            // it is.
            if (dataTableIn.Rows.Count == 0)
            {
                return TzCommandError.CostCenterMethodNoEntries;
            }

            // One TzDBManager serves every step; each step sets Table, filters and criteria right
            // before its database call.
            var dbManager = new TzDBManager(this, false);
            {
                dbManager.Table = TzTable.CostCenterMethod;
                dbManager.Criteria.Add(TzCostCenterMethodFilter.CostCenterID, TzSQLOperator.Equal, costCenterID);
                error = dbManager.dbDelete();

                if (error != TzCommandError.None)
                {
                    return error;
                }

                // Running total of the Weight column, checked after each row is added, so the
                // limit applies to the cumulative sum and not to single weights. Example: weights
                // 40, 35, 30 pass the first two rows (40, then 75) and fail on the third (105)
                // with CostCenterMethodWeight; a total of exactly 100 passes.
                decimal sum = 0;

                // Cost centers of this client that already have a method or are marked complete.
                // They are loaded once before the loop and used to refuse such cost centers as a
                // source.
                System.Data.DataTable resCostCenters = null;
                {
                    dbManager.Table = TzTable.CostCenter;
                    dbManager.SelFlt |= TzCostCenterFilter.None;
                    dbManager.Criteria.Add(TzCostCenterFilter.ClientID, TzSQLOperator.Equal, this.ClientID);
                    // BeginGroup and EndGroup bracket the OR, so the condition is ClientID matches
                    // AND (hasMethod OR zComplete).
                    dbManager.Criteria.BeginGroup();
                    dbManager.Criteria.Add(TzCostCenterFrnFilter.hasMethod, TzSQLOperator.Equal, true);
                    dbManager.Criteria.GroupOperator(TzSQLGroupOperator.OR);
                    dbManager.Criteria.Add(TzCostCenterFilter.zComplete, TzSQLOperator.Equal, true);
                    dbManager.Criteria.EndGroup();

                    error = dbManager.dbSelect(out resCostCenters);
                    if (error != TzCommandError.None)
                    {
                        return error;
                    }
                }

                foreach (TzDataRow dr in dataTableIn.Rows)
                {
                    sum += dr[TzCostCenterMethodFilter.Weight].DecimalValue;
                    if (sum > 100)
                    {
                        return TzCommandError.CostCenterMethodWeight;
                    }

                    // A cost center may not name itself as a source.
                    if (dr[TzCostCenterMethodFilter.SourceCostCenterID].IntValue == costCenterID)
                    {
                        return TzCommandError.CostCenterMethodOwner;
                    }

                    // This checks the source of this row. It rejects saving when the source already
                    // has a method or is itself marked complete.
                    if (resCostCenters.Select(string.Format("costCenterID = {0}", dr[TzCostCenterMethodFilter.SourceCostCenterID].IntValue)).Length > 0)
                    {
                        return TzCommandError.CostCenterMethodExists;
                    }

                    // Reads the completeMethod flag of the source cost center by primary key, one
                    // query per input row.
                    TzDataTable dt = null;
                    {
                        dbManager.Table = TzTable.CostCenter;
                        dbManager.SelFlt |= TzCostCenterFilter.completeMethod;
                        dbManager.Criteria.Add(TzCostCenterFilter.PKey, TzSQLOperator.Equal, dr[TzCostCenterMethodFilter.SourceCostCenterID].IntValue);
                        error = dbManager.dbSelect(out dt);
                        if (error != TzCommandError.None)
                        {
                            return error;
                        }
                    }
                    if (dt.Rows[0][TzCostCenterFilter.completeMethod].BooleanValue)
                    {
                        return TzCommandError.CostCenterMethodComplete;
                    }
                    // -1 is the key value this class treats as not yet stored, the same value
                    // bllSaveCoa's insert branch tests for. CostCenterID is overwritten, so every
                    // inserted row belongs to the cost center being saved, whatever the input
                    // carried.
                    dr.ID = -1;
                    dr[TzCostCenterMethodFilter.CostCenterID].Value = costCenterID;
                    dbManager.DataRow = dr;
                    error = dbManager.dbInsert();

                    if (error != TzCommandError.None)
                    {
                        return error;
                    }
                }
            }
            {
                dbManager.Table = TzTable.CostCenterMethod;
                dbManager.SelFlt |= TzCostCenterMethodFilter.All;
                dbManager.FrnFlt |= TzFilter.EmptyFilter | TzCostCenterMethodFrnFilter.CostCenterName | TzCostCenterMethodFrnFilter.CostCenterSourceName;
                dbManager.Criteria.Add(TzCostCenterMethodFilter.CostCenterID, TzSQLOperator.Equal, costCenterID);
                // The input-table variable is reused for the output; after a successful select it
                // holds the stored rows, not the input rows.
                dataTableIn = null;
                error = dbManager.dbSelect(out dataTableIn);
                if (error != TzCommandError.None)
                {
                    return error;
                }
            }

            AddOutTable(dataTableIn);
            return error;
        }
        #endregion    // CostCenter Method
    }
    #endregion
}

namespace JalraRex
{
    #region TzNetClient / COA
    public partial class TzNetClient
    {
        /// <summary>
        /// Loads all charts of the current client, their view rows and the account areas. The two
        /// tables selected here are added to the output only after all three reads succeed.
        /// </summary>
        internal TzCommandError bllGetCoa()
        {
            TzCommandError error = TzCommandError.Unspecified;

            var dbManager = new TzDBManager(this, false);

            dbManager.Table = TzTable.COA;
            dbManager.SelFlt |= TzCOAFilter.All;
            // The XOR has to come after the OR of All; in the other order the OR would set the
            // Image bit again.
            dbManager.SelFlt ^= TzCOAFilter.Image; // images are left out of this data table
            dbManager.Criteria.Add(TzCOAFilter.ClientID, TzSQLOperator.Equal, this.ClientID);

            System.Data.DataTable dataTableOut = null;

            // Sorting IsFolder descending puts folders (true) before plain charts, and each group
            // is then sorted by name.
            dbManager.Order.Add(TzCOAFilter.IsFolder, System.Windows.Forms.SortOrder.Descending);
            dbManager.Order.Add(TzCOAFilter.Name);

            error = dbManager.dbSelect(out dataTableOut);
            if (error != TzCommandError.None)
            {
                return error;
            }

            dbManager.Table = TzTable.COAView;
            dbManager.SelFlt |= TzCOAViewFilter.All;
            dbManager.Criteria.Add(TzCOAViewFrnFilter.ClientID, TzSQLOperator.Equal, this.ClientID);

            System.Data.DataTable dataTableOut2 = null;

            error = dbManager.dbSelect(out dataTableOut2);
            if (error != TzCommandError.None)
            {
                return error;
            }

            error = this.GetAccAreas();
            if (error != TzCommandError.None)
            {
                return error;
            }

            this.AddOutTable(dataTableOut);
            this.AddOutTable(dataTableOut2);

            return error;
        }

        /// <summary>
        /// Saves one chart from the first row of the input COA table. An ID other than -1 renames
        /// the stored chart, while -1 creates a new chart, optionally copying the structure of the
        /// chart given by ParentID. In both cases the chart and its view rows are reloaded by ID
        /// and returned as output.
        /// </summary>
        internal TzCommandError bllSaveCoa()
        {
            TzCommandError error = TzCommandError.Unspecified;
            // The input must supply ID, Name and ParentID before any row is read; only the first
            // input row is used afterwards.
            error = TzDataManager.CheckInputValues(this, TzTable.COA, (short)TzDataManager.TzCheckDataStep.Init,
                TzFilter.EmptyFilter | TzCOAFilter.ID | TzCOAFilter.Name | TzCOAFrnFilter.ParentID);

            if (error != TzCommandError.None)
            {
                return error;
            }

            var dataTableIn = this.GetDataTableIn(TzTable.COA);
            var drIn = new TzDataRow(dataTableIn.Rows[0]);

            int id = drIn.PKey.IntValue;
            string name = drIn[TzCOAFilter.Name].StringValue;
            var parentID = drIn[TzCOAFrnFilter.ParentID].IntValue;

            // A fresh row is built from the input, so only ID, Name, IsFolder and IsMaster are
            // carried on; a chart saved here is always a non-folder.
            var dr = new TzDataRow(TzTable.COA);
            dr[TzCOAFilter.ID].Value = id;
            dr[TzCOAFilter.Name].Value = name;
            dr[TzCOAFilter.IsFolder].Value = false;
            dr[TzCOAFilter.IsMaster].Value = drIn[TzCOAFilter.IsMaster].BooleanValue;

            var dbManager = new TzDBManager(this, false);
            {
                int count = 0;

                // Names are unique per client. The count runs before the update/insert split, and
                // any stored chart of this client with the same name makes the save return
                // COANameExists.
                dbManager.Table = TzTable.COA;
                dbManager.Criteria.Add(TzCOAFilter.Name, TzSQLOperator.Equal, dr[TzCOAFilter.Name].Value);
                dbManager.Criteria.Add(TzCOAFilter.ClientID, TzSQLOperator.Equal, this.ClientID);

                error = dbManager.dbCount(out count);
                if (error != TzCommandError.None)
                {
                    return error;
                }

                if (count != 0)
                {
                    return TzCommandError.COANameExists;
                }
            }

            if (id != -1)
            {
                //Update:
                if (!this.Access(TzAccessMethod.Update))
                {
                    return TzCommandError.NoAccessRight;
                }
                dbManager.DataRow = dr;
                // UpdFlt limits the update to the Name column, and the target row is chosen by the
                // ID criterion.
                dbManager.UpdFlt |= TzCOAFilter.Name;

                dbManager.Criteria.Add(TzCOAFilter.ID, TzSQLOperator.Equal, id);

                error = dbManager.dbUpdate();
                if (error != TzCommandError.None)
                {
                    return error;
                }
            }
            else
            {
                //Insert:
                if (!this.Access(TzAccessMethod.Insert))
                {
                    return TzCommandError.NoAccessRight;
                }

                var ds = new System.Data.DataSet();

                {
                    // -2 is a temporary key for the new chart. Every copied row that refers to the
                    // chart is pointed at -2, and the new chart row gets -2 as well, so Import can
                    // link them before real keys exist.
                    id = -2;

                    // With ParentID -1 nothing is copied, and the DataSet holds only the new chart
                    // row and the account areas.
                    if (parentID != -1)
                    {
                        dbManager.Table = TzTable.COATreeView;

                        dbManager.SelFlt |= TzCOATreeViewFilter.All;
                        dbManager.Criteria.Add(TzCOATreeViewFilter.CoaFID, TzSQLOperator.Equal, parentID);
                        dbManager.Criteria.Add(TzCOATreeViewFrnFilter.CID, TzSQLOperator.Equal, TZ_CI.ClientID);
                        dbManager.Order.Add(TzCOATreeViewFilter.Sequence);

                        TzDataTable dataTable_treeview = null;

                        error = dbManager.dbSelect(out dataTable_treeview);
                        if (error != TzCommandError.None)
                        {
                            return error;
                        }

                        // Each tree node of the parent is re-pointed to the new chart before
                        // sorting and export.
                        foreach (TzDataRow row in dataTable_treeview.Rows)
                        {
                            row[TzCOATreeViewFilter.CoaFID].Value = id;
                        }

                        bool hasAssignment = false;
                        // The sorted result, not the selected table, is what goes into the
                        // DataSet.
                        var dataTable_treeview_sorted = CoaTreeBuilder.Sort(dataTable_treeview, null, out hasAssignment);

                        dataTable_treeview_sorted.ExportToDataSet(ds);

                        dbManager.Table = TzTable.COADetail;
                        dbManager.Criteria.Add(TzCounterDetailFrnFilter.ParentID, TzSQLOperator.Equal, parentID);
                        dbManager.SelFlt |= TzCOADetailFilter.All;

                        TzDataTable dataTable_xtable;

                        error = dbManager.dbSelect(out dataTable_xtable);
                        if (error != TzCommandError.None)
                        {
                            return error;
                        }

                        // Detail and assignment rows get -1 as their key, so they are all marked
                        // as not yet stored. View rows get distinct keys instead, because tree
                        // view state rows refer to them.
                        foreach (TzDataRow row in dataTable_xtable.Rows)
                        {
                            row.ID = -1;
                        }

                        dbManager.Table = TzTable.COAView;
                        dbManager.Criteria.Add(TzCOAViewFilter.COAID, TzSQLOperator.Equal, parentID);
                        dbManager.SelFlt |= TzCOAViewFilter.All;

                        TzDataTable dataTable_xtable_view;

                        error = dbManager.dbSelect(out dataTable_xtable_view);
                        if (error != TzCommandError.None)
                        {
                            return error;
                        }

                        // Maps each parent view ID to a distinct temporary negative key. seq
                        // starts at -1 and is pre-decremented, so views with IDs 10, 11, 12 become
                        // -2, -3, -4, and htId holds 10→-2, 11→-3, 12→-4.
                        var htId = new Dictionary<int, int>();
                        int seq = -1;
                        foreach (TzDataRow row in dataTable_xtable_view.Rows)
                        {
                            int newId = --seq;
                            htId.Add(row.ID, newId);
                            row.ID = newId;
                            row[TzCOAViewFilter.COAID].Value = id;
                        }

                        dbManager.Table = TzTable.COATreeViewState;
                        dbManager.Criteria.Add(TzCOATreeViewStateFrnFilter.ChartID, TzSQLOperator.Equal, parentID);
                        dbManager.SelFlt |= TzCOATreeViewStateFilter.All;

                        TzDataTable dataTable_xtable_treeviewstate;

                        error = dbManager.dbSelect(out dataTable_xtable_treeviewstate);
                        if (error != TzCommandError.None)
                        {
                            return error;
                        }

                        // Each copied state row is re-pointed from the parent's view to the
                        // matching copied view through htId. A state row whose COAViewID is not
                        // among the parent's views makes the Dictionary indexer throw
                        // KeyNotFoundException.
                        foreach (TzDataRow row in dataTable_xtable_treeviewstate.Rows)
                        {
                            row.ID = -1;
                            row[TzCOATreeViewStateFilter.COAViewID].Value = htId[row[TzCOATreeViewStateFilter.COAViewID].IntValue];
                        }

                        dbManager.Table = TzTable.Assignment;
                        dbManager.Criteria.Add(TzAssignmentFrnFilter.CoaID, TzSQLOperator.Equal, parentID);
                        dbManager.SelFlt |= TzAssignmentFilter.All;

                        TzDataTable dataTable_xtable_assignment;

                        error = dbManager.dbSelect(out dataTable_xtable_assignment);
                        if (error != TzCommandError.None)
                        {
                            return error;
                        }

                        foreach (TzDataRow row in dataTable_xtable_assignment.Rows)
                        {
                            row.ID = -1;
                        }

                        // These four copies are exported only after all their selects have
                        // succeeded; the sorted tree view was exported earlier.
                        dataTable_xtable.ExportToDataSet(ds);
                        dataTable_xtable_view.ExportToDataSet(ds);
                        dataTable_xtable_treeviewstate.ExportToDataSet(ds);
                        dataTable_xtable_assignment.ExportToDataSet(ds);
                    }

                    // The new chart row carries the same placeholder as the copied rows point to.
                    dr[TzCOAFilter.ID].Value = id;
                    ds.Tables.Add(dr.ExportToDataTable());

                    // The client's account areas, ordered by Sequence, are added to the DataSet
                    // next to the chart data.
                    dbManager.Table = TzTable.AccountArea;
                    dbManager.SelFlt |= TzAccountAreaFilter.All;
                    dbManager.Criteria.Add(TzAccountAreaFilter.ClientID, TzSQLOperator.Equal, this.ClientID);
                    dbManager.Order.Add(TzAccountAreaFilter.Sequence);
                    System.Data.DataTable dataTableOut = null;
                    error = dbManager.dbSelect(out dataTableOut);
                    if (error != TzCommandError.None)
                    {
                        return error;
                    }
                    ds.Tables.Add(dataTableOut);
                }

                // Import receives the whole DataSet in a single call, with the CoaComplete kind
                // and the COA-related tables named in the filter.
                var dataManager = new TzDataManager(this, true);

                error = dataManager.Import(TzImportKind.CoaComplete, TzFilter.EmptyFilter | TzTable.COA | TzTable.COAView
                    | TzTable.COATreeView | TzTable.COADetail | TzTable.COATreeViewState | TzTable.Assignment, ds, false);

                if (error != TzCommandError.None)
                {
                    return error;
                }

                // After the import, the placeholder -2 is replaced by the key actually given to
                // the new chart (the import's mapping of it: the COA manager's last ID is the parent
                // chart's where the copied items were looked up after it), so the reload below finds it.
                dataManager.FindID(TzTable.COA, id, ref id);
            }

            // The reload by the final ID serves both branches: the renamed chart on update and the
            // imported chart on insert.
            dbManager.Table = TzTable.COA;
            dbManager.SelFlt |= TzCOAFilter.All;
            dbManager.Criteria.Add(TzCOAFilter.ID, TzSQLOperator.Equal, id);

            System.Data.DataTable dataTableOut1 = null;

            error = dbManager.dbSelect(out dataTableOut1);
            if (error != TzCommandError.None)
            {
                return error;
            }

            dbManager.Table = TzTable.COAView;
            dbManager.SelFlt |= TzCOAViewFilter.All;
            dbManager.Criteria.Add(TzCOAViewFilter.COAID, TzSQLOperator.Equal, id);

            System.Data.DataTable dataTableOut2 = null;

            error = dbManager.dbSelect(out dataTableOut2);
            if (error != TzCommandError.None)
            {
                return error;
            }

            this.AddOutTable(dataTableOut1);
            this.AddOutTable(dataTableOut2);

            return error;
        }

        /// <summary>
        /// Deletes one chart of the current client along with its detail, tree, tree view state and
        /// view rows, provided it exists for this client and is not referenced. On success the
        /// input table is returned as output.
        /// </summary>
        internal TzCommandError bllDeleteCoa()
        {
            TzCommandError error = TzCommandError.Unspecified;

            error = TzDataManager.CheckInputValues(this, TzTable.COA, (short)TzDataManager.TzCheckDataStep.Init,
                TzFilter.EmptyFilter | TzCOAFilter.ID);
            if (error != TzCommandError.None)
            {
                return error;
            }

            var dataTableIn = this.GetDataTableIn(TzTable.COA);
            var drIn = new TzDataRow(dataTableIn.Rows[0]);

            var dbManager = new TzDBManager(this, false);

            dbManager.Table = TzTable.COA;
            // Only IsReferenced is selected; because of the ClientID criterion, a chart belonging
            // to another client yields no row.
            dbManager.SelFlt |= TzFilter.EmptyFilter | TzCOAFilter.None | TzCOAFilter.IsReferenced;
            dbManager.Criteria.Add(TzCOAFilter.ClientID, TzSQLOperator.Equal, this.ClientID);
            dbManager.Criteria.Add(TzCOAFilter.ID, TzSQLOperator.Equal, drIn.PKey.IntValue);

            System.Data.DataTable dataTableOut = null;

            error = dbManager.dbSelect(out dataTableOut);
            if (error != TzCommandError.None)
            {
                return error;
            }

            // Zero rows (unknown ID or another client) and more than one row both end with
            // Unspecified before anything is deleted.
            if (dataTableOut.Rows.Count != 1)
            {
                return TzCommandError.Unspecified;
            }

            var dr = new TzDataRow(dataTableOut.Rows[0]);
            if (dr[TzCOAFilter.IsReferenced].BooleanValue)
            {
                return TzCommandError.COANotDeletable;
            }

            // Dependent rows are deleted before the chart row. Tree view state rows go before the
            // view rows they refer to through COAViewID, the link bllSaveCoa remaps when copying.
            dbManager.Table = TzTable.COADetail;
            dbManager.Criteria.Add(TzCounterDetailFrnFilter.ParentID, TzSQLOperator.Equal, drIn.PKey.IntValue);
            error = dbManager.dbDelete();
            if (error != TzCommandError.None)
            {
                return error;
            }

            dbManager.Table = TzTable.COATreeView;
            dbManager.Criteria.Add(TzCOATreeViewFilter.COAFID, TzSQLOperator.Equal, drIn.PKey.IntValue);
            error = dbManager.dbDelete();
            if (error != TzCommandError.None)
            {
                return error;
            }

            dbManager.Table = TzTable.COATreeViewState;
            dbManager.Criteria.Add(TzCOATreeViewStateFrnFilter.ChartID, TzSQLOperator.Equal, drIn.PKey.IntValue);
            error = dbManager.dbDelete();
            if (error != TzCommandError.None)
            {
                return error;
            }

            dbManager.Table = TzTable.COAView;
            dbManager.Criteria.Add(TzCOAViewFilter.COAID, TzSQLOperator.Equal, drIn.PKey.IntValue);
            error = dbManager.dbDelete();
            if (error != TzCommandError.None)
            {
                return error; 
            }

            dbManager.Table = TzTable.COA;
            dbManager.Criteria.Add(TzCOAFilter.ID, TzSQLOperator.Equal, drIn.PKey.IntValue);
            error = dbManager.dbDelete();
            if (error != TzCommandError.None)
            {
                return error;
            }

            // A copy of the input table is sent back, so the caller receives the ID of the deleted
            // chart.
            this.AddOutTable(dataTableIn.Copy());

            return error;
        }
    }
    #endregion
}
