/*
 * Imports cost center rows for a client and then repairs their group and parent links. Import
 * picks one of three paths: a new client inserts every row, client verification warns on duplicate
 * descriptions and updates each row under its own ID, and otherwise each row is matched against
 * existing records and is either updated or queued for insertion. OnImportRow records the source
 * group and parent references in dictElements, and after the row loops Import rewrites those
 * references to target IDs through hashIDs. Unless the parent is local, CCTreeBuilder then checks
 * that group members form chains of parent links and relinks them if a check fails.
 */
using System;
using System.Collections.Generic;
using System.Data;
using IxtaVik;

namespace JalraRex {
    class TzCostCenterManager : TzTableManager{
        internal override TzTable TableEnum { get { return TzTable.CostCenter; } }

        /// <summary>
        /// Maps a source cost center ID to the {group FID, parent FID} pair read in OnImportRow; it
        /// is filled while rows are imported and read after the row loops to rewrite both
        /// references to target IDs.
        /// </summary>
        Dictionary<int, int[]> dictElements = new Dictionary<int, int[]>();

        /// <summary>
        /// Returns the first non-None error from any step; when dt is null nothing runs and None is
        /// returned, so the tree builder is skipped as well.
        /// </summary>
        internal override TzCommandError Import() {
            TzCommandError error = TzCommandError.None;
            if (dt != null) {
                error = CheckDataTable(dt, TableEnum);
                if(error != TzCommandError.None) {
                    return error;
                }

                // Cleared once per call, not per row, so every row of this call is collected
                // before the remapping loop; Dictionary.Add in OnImportRow throws if the same
                // source ID is recorded twice in one call.
                dictElements.Clear();
                if(parent.IsNewClient) {
                    foreach (DataRow row in dt.Rows) {
                        var dr = new TzDataRow(row);
                        dr.Tag = row;
                        error = ImportRow(dr, true);
                        if(error != TzCommandError.None) {
                            return error;
                        }
                    }
                } else if(parent.isClientVerify) {
                    foreach (DataRow row in dt.Rows) {
                        var dr = new TzDataRow(row);
                        dr.Tag = row;

                        // Counts other cost centers of the current client with the same trimmed
                        // description; excluding dr.ID keeps the row from matching itself.
                        int count = 0;
                        dbm.Table = TzTable.CostCenter;
                        dbm.SelFlt = dbm.SelFlt.All;
                        dbm.Criteria.Add(TzCostCenterFilter.CostCenterClientFID, TzSQLOperator.equal, TZ_CI.ClientID, true);
                        dbm.Criteria.Add(TzCostCenterFilter.CostCenterID, TzSQLOperator.notEqual, dr.ID, true);
                        dbm.Criteria.Add(TzCostCenterFilter.CostCenterDescription, TzSQLOperator.equal, dr[TzCostCenterFilter.CostCenterDescription].StringTrimValue, true);
                        error =  dbm.dbCount(out count);
                        if(error != TzCommandError.None) {
                            return error;
                        }
                        // A duplicate description only adds a warning; the row is still updated
                        // below unless AddError returns an error.
                        if(count > 0) {
                            error = AddError(new TzWarningItem(TzCommandError.CVCostCenterDescriptionAlreadyExistsImport, dr));
                            if(error != TzCommandError.None) {
                                return error;
                            }
                        }
                        // In verification the row is updated under its own ID, not under a mapped
                        // target ID.
                        error = OnUpdateRow(dr.ID, dr);
                        if(error != TzCommandError.None) {
                            return error;
                        }
                    }
                } else {
                    // Existing cost centers are matched first, so rows with a match update in
                    // place and only rows without one are inserted, after the loop.
                    var dtSelected = new TzDataTable(dt);
                    var dtNoCoincidences = new TzDataTable(TzTable.CostCenter);
                    foreach (TzDataRow dr in dtSelected.Rows) {
                        TzDataTable dtResult = null;
                        dbm.DataRow = dr;
                        // The client FID is set on the row before the coincidence check, so the
                        // check sees the current client ID.
                        dbm.DataRow[TzCostCenterFilter.CostCenterClientFID].Value = parent.clientID;
                        error = dr.CheckCoincedence(dbm, out dtResult);
                        if(error != TzCommandError.None) {
                            return error;
                        }

                        int count = dtResult.Rows.Count;
                        // Exactly one match: the existing record keeps its parent, group and type,
                        // which are copied into the incoming row before it overwrites that record.
                        if(count == 1) {
                            int coincedenceID = dtResult.Rows[0].ID;

                            dr[TzCostCenterFilter.CostCenterParentFID].Value = dtResult.Rows[0][TzCostCenterFilter.CostCenterParentFID].Value;
                            dr[TzCostCenterFilter.CostCenterGroupFID].Value = dtResult.Rows[0][TzCostCenterFilter.CostCenterGroupFID].Value;
                            dr[TzCostCenterFilter.CostCenterType].Value = dtResult.Rows[0][TzCostCenterFilter.CostCenterType].Value;

                            error = OnUpdateRow(coincedenceID, dr);
                            if(error != TzCommandError.None) {
                                return error;
                            }
                        } else if(count == 0) {
                            // Unmatched rows are held back and inserted only after every row has
                            // been matched.
                            dtNoCoincidences.Rows.Add(dr);
                        } else {
                            // Several matches: the first is updated and each other match gets a
                            // warning; with three matches, rows 1 and 2 are reported and row 0 is
                            // updated.
                            int coincedenceID = dtResult.Rows[0].ID;
                            for(int ic=1; ic<count; ic++) {
                                TzDataRow row = dtResult.Rows[ic];
                                error = AddError(new TzWarningItem(TzCommandError.CPMultipleCharacteristicValuesImport, row));
                                if(error != TzCommandError.None) {
                                    return error;
                                }
                            }
                            error = OnUpdateRow(coincedenceID, dr);
                            if(error != TzCommandError.None) {
                                return error;
                            }
                        }
                    }

                    foreach(TzDataRow dr in dtNoCoincidences.Rows) {
                        error = ImportRow(dr, true);
                        if(error != TzCommandError.None) {
                            return error;
                        }
                    }
                }

                // Rewrites the recorded source group and parent references to target IDs. Example:
                // an entry {5, 7} with hashIDs mapping 5 to 105 and 7 to 107 stores group 105 and
                // parent 107; if 5 is not mapped, the row gets group 0 and parent -1.
                if(dictElements.Count > 0) {
                    foreach(int key in dictElements.Keys) {
                        // hashIDs must hold a target ID for every recorded source row, since the
                        // update below is keyed on that target.
                        int targetID = (int)hashIDs[key];
                        int[] values = dictElements[key];
                        int oldGID = values[0];
                        int oldPID = values[1];
                        int newGID;
                        int newPID = oldPID;
                        if(oldGID >0) {
                            if(hashIDs.ContainsKey(oldGID)) {
                                newGID = (int)hashIDs[oldGID];
                            } else {
                                newGID = 0;
                                newPID = -1;
                            }
                        } else {
                            newGID = oldGID;
                        }
                        // A parent of 0 or -1 is kept as it is; a positive parent is mapped, and
                        // one missing from hashIDs becomes -1.
                        if(newPID > 0) {
                            if(hashIDs.ContainsKey(newPID)) {
                                newPID = (int)hashIDs[newPID];
                            } else {
                                newPID = -1;
                            }
                        }

                        dbm.Table = TzTable.CostCenter;
                        // Only the group and parent columns are updated, so the rest of the
                        // imported row stays as inserted.
                        dbm.UpdFlt = dbm.UpdFlt.Empty | TzCostCenterFilter.CostCenterGroupFID | TzCostCenterFilter.CostCenterParentFID;
                        dbm.DataRow[TzCostCenterFilter.CostCenterGroupFID].Value = newGID;
                        dbm.DataRow[TzCostCenterFilter.CostCenterParentFID].Value = newPID;
                        dbm.Criteria.Add(TzCostCenterFilter.CostCenterID, TzSQLOperator.equal, targetID, true);
                        error = dbm.dbUpdate();
                        if(error != TzCommandError.None) {
                            return error;
                        }
                    }
                }

                // The tree check runs only when the parent is not local, and its result becomes
                // the result of Import.
                if(!parent.IsLocal) {
                    var ccbuilder = new CCTreeBuilder(this);
                    error = ccbuilder.BuildFix();
                    return error;
                }
            }
            return error;
        }

        internal override TzCommandError OnImportRow(TzDataRow row) {
            TzCommandError error = TzCommandError.None;
            // parentID holds the row's group FID and groupID its parent FID; each is written back
            // to the field it was read from, and they enter dictElements in {group, parent} order.
            int parentID = row[TzCostCenterFilter.CostCenterGroupFID].IntValue;
            int groupID = row[TzCostCenterFilter.CostCenterParentFID].IntValue;
            // A row with both references at -1 is placed under a top-level group: a record with
            // group FID 0, the row's cost unit flag and IncludesCostUnits false. If exactly one
            // such record exists for the client, its ID becomes the group; otherwise group and
            // parent are both 0.
            if(groupID == -1 && parentID == -1) {
                parentID = 0;
                groupID = 0;
                dbm.Table = TzTable.CostCenter;
                dbm.SelFlt = dbm.SelFlt.Empty | TzCostCenterFilter.CostCenterID;
                dbm.Criteria.Add(TzCostCenterFilter.CostCenterClientFID, TzSQLOperator.equal, parent.clientID, true);
                dbm.Criteria.Add(TzCostCenterFilter.CostCenterGroupFID, TzSQLOperator.equal, 0, true);
                dbm.Criteria.Add(TzCostCenterFilter.CostCenterIsCU, TzSQLOperator.equal, row[TzCostCenterFilter.CostCenterIsCU].BooleanValue, true);
                dbm.Criteria.Add(TzCostCenterFrnFilter.CostCenterIncludesCostUnits, TzSQLOperator.equal, false, true);
                TzDataTable dtResult = null;
                error = dbm.dbSelect(out dtResult);
                if(error != TzCommandError.None) {
                    return error;
                }
                if(dtResult.Rows.Count == 1) {
                    parentID = dtResult.Rows[0].ID;
                }
                row[TzCostCenterFilter.CostCenterGroupFID].Value = parentID;
                row[TzCostCenterFilter.CostCenterParentFID].Value = groupID;
                if(parentID > 0) {
                    // The found group is already a target ID, so the row needs no remapping.
                    return base.OnImportRow(row);
                }
            }
            // Rows with a negative group or parent are not recorded, so the remapping loop leaves
            // their links as inserted; a row falling through from the -1 case above is recorded as
            // {0, 0}.
            if(parentID >= 0 && groupID >= 0) {
                dictElements.Add(row.ID, new int[] { parentID, groupID }); 
            }
            return base.OnImportRow(row);
        }

        /// <summary>
        /// Checks, starting from the top level, that the client's non-cost-unit cost centers form
        /// valid parent chains inside each group, and if any check fails relinks every group's
        /// members into one chain. Its working state lives in fields that BuildFix creates anew on
        /// each call, so Build may only run after BuildFix has filled them.
        /// </summary>
        public class CCTreeBuilder {
            public readonly TzCostCenterManager manager;
            public CCTreeBuilder(TzCostCenterManager manager) {
                this.manager = manager;
            }

            /// <summary>
            /// IDs of every loaded cost center, used to reject group and parent references that
            /// point outside the client's non-cost-unit rows.
            /// </summary>
            List<int> knownIDs;
            /// <summary>
            /// Rows flagged as groups, by ID; Build rejects a nested group ID that is not here.
            /// </summary>
            Dictionary<int, TzDataRow> dictGroups;
            /// <summary>
            /// Members still to walk, keyed by group ID with 0 for the top level; Build removes a
            /// group's entry when it walks it.
            /// </summary>
            Dictionary<int, List<TzDataRow>> dictGroupElements;
            /// <summary>
            /// Group IDs Build has already walked, so a group reached twice is not entered again.
            /// </summary>
            List<int> listGroupProcessed;
            /// <summary>
            /// Carries the values that caused a failure into the recalculation warning; Build
            /// either sets one field on it or replaces it with the failing row.
            /// </summary>
            TzDataRow errorRow;

            /// <summary>
            /// Virtual so a subclass can read parent, group and group flag from other columns.
            /// </summary>
            protected virtual int GetParentID(TzDataRow row) {
                return row[TzCostCenterFilter.CostCenterParentFID].IntValue;
            }
            protected virtual int GetGroupID(TzDataRow row) {
                return row[TzCostCenterFilter.CostCenterGroupFID].IntValue;
            }
            protected virtual bool IsGroup(TzDataRow row) {
                return row[TzCostCenterFilter.CostCenterIsGroup].BooleanValue;
            }

            public TzCommandError BuildFix() {
                errorRow = new TzCostCenterDataRow();
                knownIDs = new List<int>();
                dictGroups = new Dictionary<int, TzDataRow>();
                dictGroupElements = new Dictionary<int, List<TzDataRow>>();
                // Key 0 holds the top-level members, where Build starts.
                dictGroupElements.Add(0, new List<TzDataRow>());
                listGroupProcessed = new List<int>();
                TzCommandError error = TzCommandError.None;

                TzDBManager dbm = manager.dbm;
                //Fetch all non-cost units
                dbm.Table = TzTable.CostCenter;
                dbm.SelFlt = dbm.SelFlt.All;
                dbm.FrnFlt = dbm.FrnFlt.Empty | TzCostCenterFrnFilter.CostCenterGroupName;
                dbm.Criteria.Add(TzCostCenterFilter.CostCenterIsCU, TzSQLOperator.equal, false, true);
                dbm.Criteria.Add(TzCostCenterFilter.CostCenterClientFID, TzSQLOperator.equal, manager.parent.clientID, true);
                dbm.Order.Add(TzCostCenterFilter.CostCenterDescription);
                TzDataTable dtData = null;
                error = dbm.dbSelect(out dtData);
                if(error != TzCommandError.None) {
                    return error;
                }

                // All IDs are collected first, so a reference to a row that comes later in the
                // result still counts as known.
                foreach (TzDataRow row in dtData.Rows) {
                    knownIDs.Add(row.ID);
                }
                foreach (TzDataRow row in dtData.Rows) {
                    if(IsGroup(row)) {
                        dictGroups.Add(row.ID, row);
                    }
                    int groupID = GetGroupID(row);
                    int parentID = GetParentID(row);
                    // The group is checked before the parent, so a row failing both gets only the
                    // group warning; either failure leaves error set for the rest of the loop and
                    // keeps the row out of every bucket.
                    if(groupID != 0 && !knownIDs.Contains(groupID)) {
                        error = TzCommandError.CCInvalidGroup;
                        manager.AddError(new TzWarningItem(error, row));
                    } else if(parentID != 0 && !knownIDs.Contains(parentID)) {
                        error = TzCommandError.CCInvalidParentFID;
                        manager.AddError(new TzWarningItem(error, row));
                    } else {
                        List<TzDataRow> lst = null;
                        if(dictGroupElements.ContainsKey(groupID)) {
                            lst = dictGroupElements[groupID];
                        } else {
                            lst = new List<TzDataRow>();
                            dictGroupElements.Add(groupID, lst);
                        }
                        lst.Add(row);
                    }
                }

                // Build runs only when every reference pointed to a loaded row.
                if(error == TzCommandError.None) {
                    var dtBuild = new TzDataTable(TzTable.CostCenter);
                    error = Build(dtBuild, 0);
                }

                // Any failure, from the reference checks or from Build, leads to recalculation of
                // every group's parent links.
                if(error != TzCommandError.None) {
                    dbm.Table = TzTable.CostCenter;
                    dbm.SelFlt = dbm.SelFlt.Empty | TzCostCenterFilter.CostCenterGroupFID;
                    dbm.Criteria.Add(TzCostCenterFilter.CostCenterClientFID, TzSQLOperator.equal, manager.parent.clientID, true);
                    dbm.Criteria.Add(TzCostCenterFilter.CostCenterIsCU, TzSQLOperator.equal, false, true);
                    TzDataTable dt = null;
                    error = dbm.dbSelect(out dt);
                    if(error != TzCommandError.None) {
                        return error;
                    }

                    // setIDs makes each group ID handled once even though dt has one row per cost
                    // center.
                    HashSet<int> setIDs = new HashSet<int>();
                    foreach (TzDataRow row in dt.Rows) {
                        int groupID = row[TzCostCenterFilter.CostCenterGroupFID].IntValue;
                        if(!setIDs.Contains(groupID)) {
                            setIDs.Add(groupID);
                            dbm.Table = TzTable.CostCenter;
                            dbm.SelFlt = dbm.SelFlt.Empty | TzCostCenterFilter.CostCenterID | TzCostCenterFilter.CostCenterParentFID;
                            dbm.Criteria.Add(TzCostCenterFilter.CostCenterClientFID, TzSQLOperator.equal, manager.parent.clientID, true);
                            dbm.Criteria.Add(TzCostCenterFilter.CostCenterGroupFID, TzSQLOperator.equal, groupID, true);
                            dbm.Criteria.Add(TzCostCenterFilter.CostCenterIsCU, TzSQLOperator.equal, false, true);
                            TzDataTable groupCostCenters = null;
                            error = dbm.dbSelect(out groupCostCenters);
                            if(error != TzCommandError.None) {
                                return error;
                            }
                            // Members are chained in the order the select returns them: for
                            // members 12, 15 and 19, the parents become 0, 12 and 15.
                            int rootID = 0;
                            foreach (TzDataRow dr in groupCostCenters.Rows) {
                                dbm.Table = TzTable.CostCenter;
                                dbm.UpdFlt = dbm.UpdFlt.Empty | TzCostCenterFilter.CostCenterParentFID;
                                dbm.DataRow[TzCostCenterFilter.CostCenterParentFID].Value = rootID;
                                dbm.Criteria.Add(TzCostCenterFilter.CostCenterID, TzSQLOperator.equal, dr.ID, true);
                                error = dbm.dbUpdate();
                                if(error != TzCommandError.None) {
                                    return error;
                                }
                                rootID = dr.ID;
                            }
                        }
                    }
                    // Recalculation ends with one CCParentFidRecalculated warning carrying
                    // errorRow, and BuildFix returns AddError's result rather than the failure
                    // that started it.
                    error = manager.AddError(new TzWarningItem(TzCommandError.CCParentFidRecalculated, errorRow));
                    return error;
                }
                return error;
            }

            /// <summary>
            /// Appends a copy of each member of groupID to dt in chain order and recurses
            /// depth-first into each nested group right after that group's own row.
            /// </summary>
            TzCommandError Build(TzDataTable dt, int groupID) {
                // A nested group ID must belong to a row flagged as group; the offending ID goes
                // into errorRow's group field.
                if(groupID != 0 && !dictGroups.ContainsKey(groupID)) {
                    errorRow[TzCostCenterFilter.CostCenterGroupFID].Value = groupID;
                    return TzCommandError.CCInvalidGroup;
                }
                // A group with no members, or one already removed, is treated as empty.
                if(!dictGroupElements.ContainsKey(groupID)) {
                    return TzCommandError.None;
                }

                var elements = dictGroupElements[groupID];
                var processedElements = new List<TzDataRow>(); // queue
                var dict = new Dictionary<int, TzDataRow>();
                // The entry is removed and the group marked processed before any recursion, so a
                // group that contains itself, directly or through nesting, is not walked again.
                dictGroupElements.Remove(groupID);
                listGroupProcessed.Add(groupID);

                // Each parent ID may be used by one member only; two members under the same parent
                // fail with CCDoubleParentFid and the second of them as errorRow.
                foreach (TzDataRow row in elements) {
                    int parentID = GetParentID(row);
                    if(dict.ContainsKey(parentID)) {
                        errorRow = row;
                        return TzCommandError.CCDoubleParentFid;
                    }
                    dict.Add(parentID, row);
                }

                // Follows the chain from parent 0: rows 4 (parent 0), 9 (parent 4) and 2 (parent
                // 9) are taken as 4, 9, 2. If row 2's parent were 7, the walk would stop after 9
                // with CCInvalidParentFID and 9 in errorRow's parent field.
                int parentIDNext = 0;
                while (dict.Count > 0) {
                    if(!dict.ContainsKey(parentIDNext)) {
                        errorRow[TzCostCenterFilter.CostCenterParentFID].Value = parentIDNext;
                        return TzCommandError.CCInvalidParentFID;
                    }
                    TzDataRow row = dict[parentIDNext];
                    dict.Remove(parentIDNext);
                    processedElements.Add(row);
                    parentIDNext = row.ID;
                }

                foreach (TzDataRow row in processedElements) {
                    dt.Rows.Add(new TzDataRow(row, false));
                    // Only group rows recurse, and listGroupProcessed keeps an already walked
                    // group from being entered again.
                    if(IsGroup(row) && !listGroupProcessed.Contains(row.ID)) {
                        TzCommandError error = Build(dt, row.ID);
                        if(error != TzCommandError.None) {
                            return error;
                        }
                    }
                }
                return TzCommandError.None;
            }
        }
    }
}
