/*
 * Provides the commands that save, delete and read FRTree rows and their FRTreeView items, along
 * with each item's formula and group rows. Every bll method first validates the first input row
 * with TzDataManager.CheckInputValues. It then runs its queries through one TzDBManager, whose
 * Table, filters and criteria are reset before each call, and returns the first failing
 * TzCommandError. On success it publishes its tables through AddOutTable. FRTree Position values
 * are kept as 0..n-1 within each client and tree type: saving inserts at the requested index and
 * renumbers, and deleting calls FixFRTree to close gaps. Item saves and deletes pass the tree
 * rebuilt by TzDBTree.BuildFixed to FixFRTreeView before touching the dependent rows.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using IxtaVik;

namespace JalraRex
{

public sealed partial class TzNetClient : IxtaVik.INetClient, System.IDisposable, IxtaVik.IQueryManager, IxtaVik.IDBInfo, IxtaVik.IObbenixInstanceManager, IxtaVik.IDBInterface, IxtaVik.IDBInfoProvider, IxtaVik.IErrorManager
{
internal IxtaVik.TzCommandError bllSaveFRTree()
{
IxtaVik.TzCommandError result = TzCommandError.Success;
// Every FRTree column except ClientID must be supplied, because ClientID is always taken from this
// session and not from the input.
result = TzDataManager.CheckInputValues(this, IxtaVik.TzTable.FRTree, 1, new TzFilter(typeof(TzFRTreeFilter)).All ^ (Enum)TzFRTreeFilter.ClientID);
if (result != TzCommandError.Success)
{
return result;
}
TzDataRow row = new TzDataRow(GetDataTableIn(IxtaVik.TzTable.FRTree).Rows[0]);
TzDataTable dt = null;
TzDBManager manager = new TzDBManager(this, false);
row[TzFRTreeFilter.ClientID].Value = ClientID;
manager.DataRow = row;
manager.SelFlt = manager.SelFlt.All;
// An ID of -1 marks a new tree, which is inserted; any other ID updates the existing row.
if (row.ID != -1)
{
// The update writes every column but the key, and it is matched on both ID and the session
// ClientID, so a row of another client is never changed.
manager.UpdFlt = manager.UpdFlt.All ^ (Enum)TzFRTreeFilter.ID;
manager.Criteria.Add(TzFRTreeFilter.ID, IxtaVik.TzSQLOperator.Equal, row.ID, true);
manager.Criteria.Add(TzFRTreeFilter.ClientID, IxtaVik.TzSQLOperator.Equal, ClientID, true);
result = manager.dbUpdate(out dt);
if (result != TzCommandError.Success)
{
return result;
}
}
else
{
result = manager.dbInsert(out dt);
if (result != TzCommandError.Success)
{
return result;
}
}
TzDataTable subtrees = null;
manager.Table = IxtaVik.TzTable.FRTree;
// Loads the ID and Position of the sibling trees: same client and same TreeType, excluding the
// saved row itself, ordered by Position.
manager.SelFlt = manager.SelFlt.Empty | (Enum)TzFRTreeFilter.ID | (Enum)TzFRTreeFilter.Position;
manager.Criteria.Add(TzFRTreeFilter.ClientID, IxtaVik.TzSQLOperator.Equal, ClientID, true);
manager.Criteria.Add(TzFRTreeFilter.TreeType, IxtaVik.TzSQLOperator.Equal, row[TzFRTreeFilter.TreeType].Value, true);
manager.Criteria.Add(TzFRTreeFilter.ID, IxtaVik.TzSQLOperator.NotEqual, row.ID, true);
manager.Order.Add(TzFRTreeFilter.Position);
result = manager.dbSelect(out subtrees);
if (result != TzCommandError.Success)
{
return result;
}
// Clamps the requested position into 0..siblingCount. With 3 siblings, a request of 7 becomes 3
// (append) and a request of -2 becomes 0.
if (row[TzFRTreeFilter.Position].IntValue < 0)
{
row[TzFRTreeFilter.Position].Value = 0;
}
if (row[TzFRTreeFilter.Position].IntValue > subtrees.Rows.Count)
{
row[TzFRTreeFilter.Position].Value = subtrees.Rows.Count;
}
// Placing the saved row at its index makes the list order the desired final order, so each row's
// index is its correct Position.
subtrees.Rows.Insert(row[TzFRTreeFilter.Position].IntValue, row);
System.Int32 position;
// Only rows whose stored Position differs from their index are rewritten. For siblings A0, B1, C2
// with a new row at 1, the list is A0, new1, B1, C2, so B becomes 2 and C becomes 3.
for (position = 0; position < subtrees.Rows.Count; position = position + 1)
{
if (subtrees.Rows[position][TzFRTreeFilter.Position].IntValue != position)
{
manager.Table = IxtaVik.TzTable.FRTree;
// UpdFlt holds only Position, so this update writes that single column into the row matched by ID.
manager.UpdFlt = manager.UpdFlt.Empty | (Enum)TzFRTreeFilter.Position;
manager.DataRow[TzFRTreeFilter.Position].Value = position;
manager.Criteria.Add(TzFRTreeFilter.ID, IxtaVik.TzSQLOperator.Equal, subtrees.Rows[position].ID, true);
result = manager.dbUpdate();
if (result != TzCommandError.Success)
{
return result;
}
}
}
// The output is the table returned by the earlier insert or update, not the renumbered sibling
// list.
AddOutTable(dt);
return TzCommandError.Success;
}

internal IxtaVik.TzCommandError bllDeleteFRTree()
{
IxtaVik.TzCommandError result = TzCommandError.Success;
// Only the ID column is required to delete a tree.
result = TzDataManager.CheckInputValues(this, IxtaVik.TzTable.FRTree, 1, new TzFilter(typeof(TzFRTreeFilter)).Empty | (Enum)TzFRTreeFilter.ID);
if (result != TzCommandError.Success)
{
return result;
}
// TzRemover deletes the input rows and writes its results into ds_out.
result = new TzRemover(GetDataTableIn(IxtaVik.TzTable.FRTree)).Remove(this, ds_out);
if (result != TzCommandError.Success)
{
return result;
}
// The deleted row's tree type is not read here, so both tree types are renumbered.
result = FixFRTree();
if (result != TzCommandError.Success)
{
return result;
}
return TzCommandError.Success;
}

internal IxtaVik.TzCommandError bllGetFRTreeView()
{
// Only TreeID is required; it names the tree whose items are returned.
IxtaVik.TzCommandError result = TzDataManager.CheckInputValues(this, IxtaVik.TzTable.FRTreeView, 1, new TzFilter(typeof(TzFRTreeViewFilter)).Empty | (Enum)TzFRTreeViewFilter.TreeID);
if (result != TzCommandError.Success)
{
return result;
}
TzDataRow row = new TzDataRow(GetDataTableIn(IxtaVik.TzTable.FRTreeView).Rows[0]);
TzDataTable dt = null;
TzDBManager manager = new TzDBManager(this, false);
manager.Table = IxtaVik.TzTable.FRTree;
manager.SelFlt = manager.SelFlt.Empty | (Enum)TzFRTreeFilter.TreeType;
// Reads just the tree's TreeType; an empty result means the tree does not exist and yields
// FRTREE_VIEW_NOT_FOUND.
manager.Criteria.Add(TzFRTreeFilter.ID, IxtaVik.TzSQLOperator.Equal, row[TzFRTreeViewFilter.TreeID].IntValue, true);
result = manager.dbSelect(out dt);
if (result != TzCommandError.Success)
{
return result;
}
if (dt.Rows.Count == 0)
{
return TzCommandError.FRTREE_VIEW_NOT_FOUND;
}
TzDataTable dt2 = null;
manager.Table = IxtaVik.TzTable.FRTreeView;
manager.SelFlt = manager.SelFlt.All;
// FrnFlt.All also selects the foreign columns of each item row.
manager.FrnFlt = manager.FrnFlt.All;
manager.Criteria.Add(TzFRTreeViewFilter.TreeID, IxtaVik.TzSQLOperator.Equal, row[TzFRTreeViewFilter.TreeID].IntValue, true);
result = manager.dbSelect(out dt2);
if (result != TzCommandError.Success)
{
return result;
}
System.Data.DataTable dtMAB = null;
// Both bounds start as the current time, and GetDates may replace them through ref before the
// balances are read.
DateTime dateTime = DateTime.Now;
DateTime now = DateTime.Now;
result = GetDates(ref dateTime, ref now);
if (result != TzCommandError.Success)
{
return result;
}
result = GetMonthlyAccountBalances(TZ_CI.ClientID, dateTime, now, out dtMAB);
if (result != TzCommandError.Success)
{
return result;
}
IxtaVik.TzDataViewEnum viewEnum = IxtaVik.TzDataViewEnum.vw_FRTreeType_Default;
// TreeType 1 selects the formula data view; every other value keeps the default view.
if (dt.Rows[0][TzFRTreeFilter.TreeType].IntValue == 1)
{
viewEnum = IxtaVik.TzDataViewEnum.vw_FRTreeType_Formula;
}
TzDBDataViewManager dvManager = null;
// Only the result code of GetInstance is used; dvManager itself is not read afterwards.
result = TzDBDataViewManager.GetInstance(this, viewEnum, ref dvManager);
if (result != TzCommandError.Success)
{
return result;
}
// The balances table is added before the item table.
AddOutTable(dtMAB, null, true);
AddOutTable(dt2);
return TzCommandError.Success;
}

internal IxtaVik.TzCommandError bllGetFRFormula()
{
IxtaVik.TzCommandError result = TzCommandError.Success;
// Only PKey is required; it identifies the single item whose formula is returned.
result = TzDataManager.CheckInputValues(this, IxtaVik.TzTable.FRTreeView, 1, new TzFilter(typeof(TzFRTreeViewFilter)).Empty | (Enum)TzFRTreeViewFilter.PKey);
if (result != TzCommandError.Success)
{
return result;
}
TzDataRow row = new TzDataRow(GetDataTableIn(IxtaVik.TzTable.FRTreeView).Rows[0]);
TzDataTable dt = null;
TzDBManager manager = new TzDBManager(this, false);
manager.Table = IxtaVik.TzTable.FRTreeView;
manager.SelFlt = manager.SelFlt.All;
manager.FrnFlt = manager.FrnFlt.All;
manager.Criteria.Add(TzFRTreeViewFilter.PKey, IxtaVik.TzSQLOperator.Equal, row.PKey.IntValue, true);
result = manager.dbSelect(out dt);
if (result != TzCommandError.Success)
{
return result;
}
if (dt.Rows.Count == 0)
{
return TzCommandError.FRTREE_VIEW_NOT_FOUND;
}
System.Data.DataTable dt2 = null;
// The formula items and group items of the item are loaded whether or not its value is computed
// below.
manager.Table = IxtaVik.TzTable.FRFormulaItem;
manager.SelFlt = manager.SelFlt.All;
manager.Criteria.Add(TzFRFormulaItemFilter.TreeViewPKey, IxtaVik.TzSQLOperator.Equal, row.PKey.IntValue, true);
result = manager.dbSelect(out dt2);
if (result != TzCommandError.Success)
{
return result;
}
System.Data.DataTable dtItemGroup = null;
manager.Table = IxtaVik.TzTable.FRGroupItem;
manager.SelFlt = manager.SelFlt.All;
manager.Criteria.Add(TzFRGroupItemFilter.TreeViewPKey, IxtaVik.TzSQLOperator.Equal, row.PKey.IntValue, true);
result = manager.dbSelect(out dtItemGroup);
if (result != TzCommandError.Success)
{
return result;
}
// Values are computed only when the requested item has View 0; otherwise the stored rows are
// returned unchanged.
if (dt.Rows[0][TzFRTreeViewFilter.View].IntValue == 0)
{
TzDataTable dt3 = null;
manager.Table = IxtaVik.TzTable.FRTreeView;
manager.SelFlt = manager.SelFlt.All;
manager.FrnFlt = manager.FrnFlt.All;
manager.Criteria.Add(TzFRTreeViewFilter.TreeID, IxtaVik.TzSQLOperator.Equal, dt.Rows[0][TzFRTreeViewFilter.TreeID].IntValue, true);
result = manager.dbSelect(out dt3);
if (result != TzCommandError.Success)
{
return result;
}
TzDBTree tree = new TzDBTree(new TzFRTreeViewDataRow());
// The tree is loaded from all items of the same tree, so that GetSubIDList can return the IDs
// under the requested item.
tree.Load(dt3);
List<System.Int32> nodeIDList = tree.GetSubIDList(dt.Rows[0].ID);
System.Data.DataTable dtMAB = null;
DateTime dateTime = DateTime.Now;
DateTime now = DateTime.Now;
result = GetDates(ref dateTime, ref now);
if (result != TzCommandError.Success)
{
return result;
}
result = GetMonthlyAccountBalances(TZ_CI.ClientID, dateTime, now, out dtMAB);
if (result != TzCommandError.Success)
{
return result;
}
// Formulas are evaluated by the script manager, with MethodsProvider_FCR supplying the data from
// the monthly balances table.
TzScriptManagerPolish script_MAB = new TzScriptManagerPolish();
script_MAB.MethodsProvider = new MethodsProvider_FCR(dtMAB);
TzDBTreeNode treeNode;
foreach (TzDataRow row2 in dt3.Rows)
{
// Only items with View 1 whose ID is in the sub-ID list are evaluated.
if (row2[TzFRTreeViewFilter.View].IntValue == 1 && nodeIDList.Contains(row2.ID))
{
String error = string.Empty;
System.Object sum = script_MAB.Execute(row2[TzFRTreeViewFrnFilter.Formula].StringTrimValue, out error);
// On success, ValF takes the result as a decimal, or zero when the script returns null. A
// non-empty error leaves ValF as loaded.
if (error == string.Empty)
{
row2[TzFRTreeViewFrnFilter.ValF].Value = (sum == null ? System.Decimal.Zero : System.Convert.ToDecimal(sum));
}
}
}
// The tree is rebuilt from dt3 after the ValF writes, so the requested item's node sees the newly
// computed values.
tree = new TzDBTree(new TzFRTreeViewDataRow());
tree.Load(dt3);
treeNode = tree.FindNode(dt.Rows[0].ID, tree.Nodes);
if (treeNode != null)
{
// The ValF and Result of the found node are copied onto the requested row; if the node is not
// found, the row keeps its loaded values.
dt.Rows[0][TzFRTreeViewFrnFilter.ValF].Value = treeNode.DataRow[TzFRTreeViewFrnFilter.ValF].Value;
dt.Rows[0][TzFRTreeViewFrnFilter.Result].Value = treeNode.DataRow[TzFRTreeViewFrnFilter.Result].Value;
}
}
AddOutTable(dt);
AddOutTable(dt2, null, true);
AddOutTable(dtItemGroup, null, true);
return TzCommandError.Success;
}

internal IxtaVik.TzCommandError bllSaveFRTreeViewItem()
{
IxtaVik.TzCommandError result = TzCommandError.Success;
// Every FRTreeView column must be supplied.
result = TzDataManager.CheckInputValues(this, IxtaVik.TzTable.FRTreeView, 1, new TzFilter(typeof(TzFRTreeViewFilter)).All);
if (result != TzCommandError.Success)
{
return result;
}
TzDataRow row = new TzDataRow(GetDataTableIn(IxtaVik.TzTable.FRTreeView).Rows[0]);
// A TreeID of -1 means the item has no tree and cannot be saved.
if (row[TzFRTreeViewFilter.TreeID].IntValue == -1)
{
return TzCommandError.FRTREE_ID_NOT_SET;
}
TzDBTree tree = new TzDBTree(new TzFRTreeViewDataRow());
TzDataTable dtTree = null;
TzDBManager manager = new TzDBManager(this, false);
System.Int32 count = 0;
manager.Table = IxtaVik.TzTable.FRTreeView;
// Counts other items of the same tree with the same trimmed ShortName, leaving out the row whose
// PKey equals row.ID. Any match rejects the save.
manager.Criteria.Add(TzFRTreeViewFilter.PKey, IxtaVik.TzSQLOperator.NotEqual, row.ID, true);
manager.Criteria.Add(TzFRTreeViewFilter.ShortName, IxtaVik.TzSQLOperator.Equal, row[TzFRTreeViewFilter.ShortName].StringTrimValue, true);
manager.Criteria.Add(TzFRTreeViewFilter.TreeID, IxtaVik.TzSQLOperator.Equal, row[TzFRTreeViewFilter.TreeID].IntValue, true);
result = manager.dbCount(out count);
if (result != TzCommandError.Success)
{
return result;
}
if (count != 0)
{
return TzCommandError.FRTREE_ITEM_NAME_ALREADY_EXISTS;
}
manager.Table = IxtaVik.TzTable.FRTreeView;
manager.SelFlt = manager.SelFlt.All;
// Loads the tree without the saved item and then adds the incoming row, so the table holds the
// tree as it will be after the save.
manager.Criteria.Add(TzFRTreeViewFilter.TreeID, IxtaVik.TzSQLOperator.Equal, row[TzFRTreeViewFilter.TreeID].IntValue, true);
manager.Criteria.Add(TzFRTreeViewFilter.PKey, IxtaVik.TzSQLOperator.NotEqual, row.PKey.IntValue, true);
result = manager.dbSelect(out dtTree);
if (result != TzCommandError.Success)
{
return result;
}
dtTree.Rows.Add(row);
dtTree = tree.BuildFixed(dtTree);
System.Int32 pkey = row.PKey.IntValue;
// pkey is passed by ref, and its value after the call keys the formula and group rows written
// below.
result = FixFRTreeView(dtTree, row[TzFRTreeViewFilter.TreeID].IntValue, ref pkey);
if (result != TzCommandError.Success)
{
return result;
}
TzDataRow rowFormula = null;
// The formula input is optional; a failed check only means no formula row was sent, and result is
// overwritten by the next query.
result = TzDataManager.CheckInputValues(this, IxtaVik.TzTable.FRFormulaItem, 1, new TzFilter(typeof(TzFRFormulaItemFilter)).All ^ (Enum)TzFRFormulaItemFilter.TreeViewPKey);
if (result == TzCommandError.Success)
{
rowFormula = new TzDataRow(GetDataTableIn(IxtaVik.TzTable.FRFormulaItem).Rows[0]);
}
System.Data.DataTable dtFormulaItem = null;
manager.Table = IxtaVik.TzTable.FRFormulaItem;
manager.SelFlt = manager.SelFlt.All;
manager.Criteria.Add(TzFRFormulaItemFilter.TreeViewPKey, IxtaVik.TzSQLOperator.Equal, pkey, true);
result = manager.dbSelect(out dtFormulaItem);
if (result != TzCommandError.Success)
{
return result;
}
// The formula row comes from the input if present, else from the stored row, else a new blank row.
if (dtFormulaItem.Rows.Count > 0 && rowFormula == null)
{
rowFormula = new TzDataRow(dtFormulaItem.Rows[0]);
}
if (rowFormula == null)
{
rowFormula = new TzDataRow(IxtaVik.TzTable.FRFormulaItem);
}
// The chosen row is bound to pkey so that the upsert below attaches it to the saved item.
rowFormula[TzFRFormulaItemFilter.TreeViewPKey].Value = pkey;
manager.Table = IxtaVik.TzTable.FRFormulaItem;
manager.SelFlt = manager.SelFlt.All;
manager.DataRow = rowFormula;
// The formula row is updated when one exists.
// Otherwise a new formula row is inserted.
if (dtFormulaItem.Rows.Count > 0)
{
// The update writes every column except the formula row's own PKey, and it is matched on
// TreeViewPKey.
manager.UpdFlt = manager.UpdFlt.All ^ (Enum)TzFRFormulaItemFilter.PKey;
manager.Criteria.Add(TzFRFormulaItemFilter.TreeViewPKey, IxtaVik.TzSQLOperator.Equal, pkey, true);
result = manager.dbUpdate(out dtFormulaItem);
if (result != TzCommandError.Success)
{
return result;
}
}
else
{
result = manager.dbInsert(out dtFormulaItem);
if (result != TzCommandError.Success)
{
return result;
}
}
// Group rows are kept only for items with View 0.
if (row[TzFRTreeViewFilter.View].IntValue == 0)
{
TzDataRow rowItemGroup = new TzDataRow(IxtaVik.TzTable.FRGroupItem);
// The group input is optional; both keys are excluded from the check because they come from pkey
// and the store.
if (TzDataManager.CheckInputValues(this, IxtaVik.TzTable.FRGroupItem, 1, new TzFilter(typeof(TzFRGroupItemFilter)).All ^ (Enum)TzFRGroupItemFilter.TreeViewPKey ^ (Enum)TzFRGroupItemFilter.PKey) == TzCommandError.Success)
{
rowItemGroup = new TzDataRow(GetDataTableIn(IxtaVik.TzTable.FRGroupItem).Rows[0]);
}
TzDataTable dtItemGroup = null;
manager.Table = IxtaVik.TzTable.FRGroupItem;
manager.SelFlt = manager.SelFlt.All;
manager.Criteria.Add(TzFRGroupItemFilter.TreeViewPKey, IxtaVik.TzSQLOperator.Equal, pkey, true);
result = manager.dbSelect(out dtItemGroup);
if (result != TzCommandError.Success)
{
return result;
}
rowItemGroup[TzFRGroupItemFilter.TreeViewPKey].Value = pkey;
manager.Table = IxtaVik.TzTable.FRGroupItem;
manager.SelFlt = manager.SelFlt.All;
manager.DataRow = rowItemGroup;
// Same upsert as the formula row: update by TreeViewPKey when a group row exists, otherwise
// insert.
if (dtItemGroup.Rows.Count > 0)
{
manager.UpdFlt = manager.UpdFlt.All ^ (Enum)TzFRGroupItemFilter.PKey;
manager.Criteria.Add(TzFRGroupItemFilter.TreeViewPKey, IxtaVik.TzSQLOperator.Equal, pkey, true);
result = manager.dbUpdate(out dtItemGroup);
if (result != TzCommandError.Success)
{
return result;
}
}
else
{
result = manager.dbInsert(out dtItemGroup);
if (result != TzCommandError.Success)
{
return result;
}
}
TzDataTable dtAll = null;
manager.Table = IxtaVik.TzTable.FRTreeView;
manager.SelFlt = manager.SelFlt.All;
manager.FrnFlt = manager.FrnFlt.All;
manager.Criteria.Add(TzFRTreeViewFilter.TreeID, IxtaVik.TzSQLOperator.Equal, row[TzFRTreeViewFilter.TreeID].IntValue, true);
result = manager.dbSelect(out dtAll);
if (result != TzCommandError.Success)
{
return result;
}
tree = new TzDBTree(new TzFRTreeViewDataRow());
// BuildFixed returns the rebuilt tree rows, whose Separator values are compared against the stored
// rows.
TzDataTable dtLvl2 = tree.BuildFixed(dtAll);
System.Collections.Hashtable hashAll = new System.Collections.Hashtable();
foreach (TzDataRow rowAll in dtAll.Rows)
{
// Keys are item IDs; Hashtable.Add throws on a duplicate ID.
hashAll.Add(rowAll.ID, rowAll);
}
foreach (TzDataRow rowLvl2 in dtLvl2.Rows)
{
// Where the rebuilt tree gives a different Separator than the stored row, only the Separator
// column of that item's group row is rewritten.
if (rowLvl2[TzFRTreeViewFrnFilter.Separator].BooleanValue != (hashAll[rowLvl2.ID] as TzDataRow)[TzFRTreeViewFrnFilter.Separator].BooleanValue)
{
manager.Table = IxtaVik.TzTable.FRGroupItem;
manager.DataRow[TzFRGroupItemFilter.Separator].Value = rowLvl2[TzFRTreeViewFrnFilter.Separator].Value;
manager.UpdFlt = manager.UpdFlt.Empty | (Enum)TzFRGroupItemFilter.Separator;
manager.Criteria.Add(TzFRGroupItemFilter.TreeViewPKey, IxtaVik.TzSQLOperator.Equal, rowLvl2.ID, true);
result = manager.dbUpdate();
if (result != TzCommandError.Success)
{
return result;
}
}
}
}
// The whole tree is reselected after all writes, so the output reflects the renumbering and the
// formula and group changes.
manager.Table = IxtaVik.TzTable.FRTreeView;
manager.SelFlt = manager.SelFlt.All;
manager.FrnFlt = manager.FrnFlt.All;
manager.Criteria.Add(TzFRTreeViewFilter.TreeID, IxtaVik.TzSQLOperator.Equal, row[TzFRTreeViewFilter.TreeID].IntValue, true);
result = manager.dbSelect(out dtTree);
if (result != TzCommandError.Success)
{
return result;
}
AddOutTable(dtTree);
return TzCommandError.Success;
}

internal IxtaVik.TzCommandError bllDeleteFRTreeViewItem()
{
IxtaVik.TzCommandError result = TzCommandError.Success;
// Every FRTreeView column must be supplied.
result = TzDataManager.CheckInputValues(this, IxtaVik.TzTable.FRTreeView, 1, new TzFilter(typeof(TzFRTreeViewFilter)).All);
if (result != TzCommandError.Success)
{
return result;
}
TzDataRow row = new TzDataRow(GetDataTableIn(IxtaVik.TzTable.FRTreeView).Rows[0]);
TzDBTree tree = new TzDBTree(new TzFRTreeViewDataRow());
TzDataTable dtTree = null;
TzDBManager manager = new TzDBManager(this, false);
manager.Table = IxtaVik.TzTable.FRTreeView;
manager.SelFlt = manager.SelFlt.All;
// Loads the tree without the deleted item, so BuildFixed and FixFRTreeView work on the remaining
// items.
manager.Criteria.Add(TzFRTreeViewFilter.TreeID, IxtaVik.TzSQLOperator.Equal, row[TzFRTreeViewFilter.TreeID].IntValue, true);
manager.Criteria.Add(TzFRTreeViewFilter.PKey, IxtaVik.TzSQLOperator.NotEqual, row.PKey.IntValue, true);
result = manager.dbSelect(out dtTree);
if (result != TzCommandError.Success)
{
return result;
}
dtTree = tree.BuildFixed(dtTree);
System.Int32 pkey = row.PKey.IntValue;
result = FixFRTreeView(dtTree, row[TzFRTreeViewFilter.TreeID].IntValue, ref pkey);
if (result != TzCommandError.Success)
{
return result;
}
// Deletes the formula rows of the removed item, matched by its PKey.
manager.Table = IxtaVik.TzTable.FRFormulaItem;
manager.Criteria.Add(TzFRFormulaItemFilter.TreeViewPKey, IxtaVik.TzSQLOperator.Equal, row.PKey.IntValue, true);
result = manager.dbDelete();
if (result != TzCommandError.Success)
{
return result;
}
// The remaining tree is reselected and returned to the caller.
manager.Table = IxtaVik.TzTable.FRTreeView;
manager.SelFlt = manager.SelFlt.All;
manager.Criteria.Add(TzFRTreeViewFilter.TreeID, IxtaVik.TzSQLOperator.Equal, row[TzFRTreeViewFilter.TreeID].IntValue, true);
result = manager.dbSelect(out dtTree);
if (result != TzCommandError.Success)
{
return result;
}
AddOutTable(dtTree);
return TzCommandError.Success;
}

internal IxtaVik.TzCommandError FixFRTree()
{
// Renumbers the report tree first and stops without touching the formula tree if that fails.
IxtaVik.TzCommandError result = FixFRTree(IxtaVik.TzFRTreeType.ReportTree);
if (result != TzCommandError.Success)
{
return result;
}
return FixFRTree(IxtaVik.TzFRTreeType.FormulaTree);
}

internal IxtaVik.TzCommandError FixFRTree(IxtaVik.TzFRTreeType treeType)
{
IxtaVik.TzCommandError result = TzCommandError.Success;
TzDBManager manager = new TzDBManager(this, false);
TzDataTable dtTree = null;
manager.Table = IxtaVik.TzTable.FRTree;
// Reads ID and Position of this client's trees of the given type, ordered by Position, so each
// row's index is its target Position.
manager.SelFlt = manager.SelFlt.Empty | (Enum)TzFRTreeFilter.ID | (Enum)TzFRTreeFilter.Position;
manager.Criteria.Add(TzFRTreeFilter.ClientID, IxtaVik.TzSQLOperator.Equal, ClientID, true);
manager.Criteria.Add(TzFRTreeFilter.TreeType, IxtaVik.TzSQLOperator.Equal, (System.Int32)treeType, true);
manager.Order.Add(TzFRTreeFilter.Position);
result = manager.dbSelect(out dtTree);
if (result != TzCommandError.Success)
{
return result;
}
System.Int32 position;
// Rewrites each Position that differs from its index. Positions 0, 2, 5 become 0, 1, 2, which
// takes two single-column updates.
for (position = 0; position < dtTree.Rows.Count; position = position + 1)
{
if (dtTree.Rows[position][TzFRTreeFilter.Position].IntValue != position)
{
manager.Table = IxtaVik.TzTable.FRTree;
manager.UpdFlt = manager.UpdFlt.Empty | (Enum)TzFRTreeFilter.Position;
manager.DataRow[TzFRTreeFilter.Position].Value = position;
manager.Criteria.Add(TzFRTreeFilter.ID, IxtaVik.TzSQLOperator.Equal, dtTree.Rows[position].ID, true);
result = manager.dbUpdate();
if (result != TzCommandError.Success)
{
return result;
}
}
}
return TzCommandError.Success;
}
}
}
