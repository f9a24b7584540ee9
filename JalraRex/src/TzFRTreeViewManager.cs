/*
 * Imports tree-view nodes, which form one hierarchy per tree through a parent key. PreImport
 * regroups the incoming rows by tree and reorders each group with BuildFixed. OnCheckRow rewrites
 * the parent and tree keys through FindID, and OnImportRow records each tree it touches.
 * PostImport then rewrites every node of those trees in BuildFixed order, remapping parent keys,
 * and deletes the views and formula items of those trees that were not rewritten.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using IxtaVik;

namespace JalraRex
{
	internal class TzFRTreeViewManager : TzTableManager
	{
		#region Properties
		#region TableEnum
		internal override TzTable TableEnum { get { return TzTable.tz_FR_TreeView; } }
		#endregion TableEnum
		#endregion Properties
		/// <summary>
		/// Distinct tree keys of rows imported successfully; PostImport visits only these trees.
		/// </summary>
		List<int> usedTreesList = new List<int>();

		#region PreImport
		internal override TzCommandError PreImport()
		{
			TzCommandError error = base.PreImport();
			if (error != TzCommandError.tzOk) return error;

			if (dt != null)
			{
				// Maps each tree key to a table holding only that tree's rows, so each tree is
				// rebuilt on its own.
				Hashtable hash_dt_splitTable = new Hashtable();
				// loop
				foreach (DataRow dtRow in dt.Rows)
				{
					TzDataRow trow = new TzDataRow(dtRow);
					if (!hash_dt_splitTable.Contains(trow[TzFRTreeViewFilter.tz_FKTree].IntValue))
					{
						hash_dt_splitTable.Add(
							trow[TzFRTreeViewFilter.tz_FKTree].IntValue,
							new TzDataTable(TzTable.tz_FR_TreeView));
					}
					(hash_dt_splitTable[trow[TzFRTreeViewFilter.tz_FKTree].IntValue] as TzDataTable).Rows.Add(trow);
				}
				// clear source table
				dt.Rows.Clear();
				// dt has just been emptied, so after the loop it holds only the rebuilt rows,
				// grouped by tree in the Hashtable's unspecified enumeration order.
				TzDBTree treeBuilder = new TzDBTree(new TzFRTreeViewDataRow());
				// loop by tree
				foreach (TzDataTable dt_Template1 in hash_dt_splitTable.Values)
				{
					// rebuild tree
					TzDataTable dt_Template2 = treeBuilder.BuildFixed(dt_Template1);
					// translate for dbManager
					foreach (TzDataRow trow in dt_Template2.Rows)
					{
						trow.ExportToDataRow(dt);
					}
				}
			}
			return error;
		}
		#endregion PreImport

		#region OnCheckRow
		internal override TzCommandError OnCheckRow(TzDataRow row)
		{
			int new_parentID = row[TzFRTreeViewFilter.tz_ParentFID].IntValue;
			int new_parentIDX = -1;
			// A parent key of -1 marks a root node and is kept as -1; any other value must resolve
			// through FindID or the row fails.
			if (new_parentID != -1)
			{
				if (parent.FindID(TzTable.tz_FR_TreeView, new_parentID, ref new_parentIDX))
				{
					row[TzFRTreeViewFilter.tz_ParentFID].Value = new_parentIDX;
				}
				else
				{
					return TzCommandError.tzClient_ImportFRTreeViewParentID;
				}
			}
			int new_treeID = row[TzFRTreeViewFilter.tz_FKTree].IntValue;
			int new_treeIDX = -1;
			// The tree key is checked after the parent, so a row with both keys unresolved reports
			// the parent error.
			if (parent.FindID(TzTable.tz_FR_Tree, new_treeID, ref new_treeIDX))
			{
				row[TzFRTreeViewFilter.tz_FKTree].Value = new_treeIDX;
			}
			else
			{
				return TzCommandError.tzClient_ImportFRTreeViewTreeID;
			}

			return base.OnCheckRow(row);
		}
		#endregion OnCheckRow

		#region OnImportRow
		internal override TzCommandError OnImportRow(TzDataRow row)
		{
			TzCommandError error = base.OnImportRow(row);
			if (error != TzCommandError.tzOk) return error;
			// The tree is recorded only once the base import has succeeded, and each tree only
			// once.
			if (!usedTreesList.Contains(row[TzFRTreeViewFilter.tz_FKTree].IntValue))
			{
				usedTreesList.Add(row[TzFRTreeViewFilter.tz_FKTree].IntValue);
			}
			return error;
		}
		#endregion OnImportRow

		#region PostImport
		internal override TzCommandError PostImport()
		{
			TzCommandError error = TzCommandError.tzOk;

			TzDataTable viewTable = null;
			// For each tree: select its views, rebuild their order, rewrite every node, then
			// delete the leftovers. Any database error returns at once and skips the remaining
			// trees.
			foreach (int treeID in usedTreesList)
			{
				#region select tree views of the tree
				dbm.Table = TzTable.tz_FR_TreeView;
				dbm.SelFlt = dbm.SelFlt.All;
				dbm.Criteria.Add(TzFRTreeViewFilter.tz_FKTree, TzSQLOperator.isEqual, treeID);
				error = dbm.dbSelect(out viewTable);
				if (error != TzCommandError.tzOk) return error;
				#endregion select tree views of the tree
				// rebuild tree
				viewTable = new TzDBTree(new TzFRTreeViewDataRow()).BuildFixed(viewTable);
				// fill lists
				ArrayList deleteIDList = new ArrayList();
				Hashtable idTable = new Hashtable();
				// loop
				foreach (TzDataRow row in viewTable.Rows)
				{
					#region update parent id
					if (row[TzFRTreeViewFilter.tz_ParentFID].IntValue != -1)
					{
						// idTable maps each rewritten node's previous ID to the ID that the update
						// returned. The lookup needs the parent to have been rewritten earlier in
						// this loop, so BuildFixed must place parents before children; otherwise
						// the indexer yields null and the int cast throws.
						row[TzFRTreeViewFilter.tz_ParentFID].Value = (int)idTable[row[TzFRTreeViewFilter.tz_ParentFID].IntValue];
					}
					#endregion update parent id
					// save old id
					int oldID = row.ID;

					// recreate all nodes
					dbm.Reset();
					TzDataTable viewTable1 = null;
					dbm.DataRow = row;
					dbm.DataRow[TzFRTreeViewFilter.tz_FKTree].Value = treeID;
					dbm.SelFlt = dbm.SelFlt.Empty | TzFRTreeViewFilter.tz_ID;
					// exclude from updates:
					dbm.UpdFlt = dbm.UpdFlt.All
						^ TzFRTreeViewFilter.tz_FKTree
						^ TzFRTreeViewFilter.tz_ID;
					// Targets the row by its current ID, leaves the tree-key and ID columns out of
					// the update, and selects back only the ID.
					dbm.Criteria.Add(TzFRTreeViewFilter.tz_ID, TzSQLOperator.isEqual, row.ID);
					error = dbm.dbUpdate(out viewTable1);
					if (error != TzCommandError.tzOk) return error;

					idTable.Add(oldID, viewTable1.Rows[0].ID);
					deleteIDList.Add(viewTable1.Rows[0].ID);
				}
				// delete:
				dbm.Table = TzTable.tz_FR_TreeView;
				dbm.Criteria.Add(TzFRTreeViewFilter.tz_FKTree, TzSQLOperator.isEqual, treeID);
				// With no retained IDs, the NOT IN clause is omitted, so every view of the tree is
				// deleted.
				if (deleteIDList.Count > 0)
				{
					dbm.Criteria.Add(TzFRTreeViewFilter.tz_ID, TzSQLOperator.isNot_In, deleteIDList);
				}
				error = dbm.dbDelete();
				if (error != TzCommandError.tzOk) return error;

				// delete formula items
				dbm.Table = TzTable.tz_FR_FormulaItem;
				// frn-check for tree id
				dbm.Criteria.Add(TzFRFormulaItemFrnFilter.tz_TreeFID, TzSQLOperator.isEqual, treeID);
				// Formula items of this tree whose tree view was not retained are removed the same
				// way.
				if (deleteIDList.Count > 0)
				{
					dbm.Criteria.Add(TzFRFormulaItemFilter.tz_FKTreeView, TzSQLOperator.isNot_In, deleteIDList);
				}
				error = dbm.dbDelete();
				if (error != TzCommandError.tzOk) return error;
			}
			return base.PostImport();
		}
		#endregion PostImport
	}
}
