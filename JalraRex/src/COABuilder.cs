/*
 * Builds an in-memory chart-of-accounts tree from three tables: charts, account areas and
 * tree-view rows. It then moves items within that tree and inserts them. LoadData fills ID and key
 * dictionaries, then attaches each row to its chart and to the node list of its group. A second
 * pass resolves parent, group, compare, chart and area references and sets each parent's Next. So
 * siblings form a chain where ParentID names the previous item. MoveItem, DeleteItem and
 * InsertItem keep this chain, the node lists and the dictionaries in step.
 */
using System;
using System.Collections.Generic;
using IxtaVik;

namespace JalraRex
{
    public sealed partial class TzNetClient
    {
        public class COABuilder
        {
            #region Private Members

            // primary

            private List<COA> coaList = new List<COA>();
            /// <summary>
            /// Account areas in load order. dictAccAreas indexes the same objects by ID for
            /// reference resolution.
            /// </summary>
            private List<AccountArea> accAreaList = new List<AccountArea>();

            // connection table

            private Dictionary<int, COA> dictCOAs = new Dictionary<int, COA>();
            private Dictionary<int, AccountArea> dictAccAreas = new Dictionary<int, AccountArea>();

            // tree views

            private Dictionary<int, COATreeView> dictCOATreeViews = new Dictionary<int, COATreeView>();
            /// <summary>
            /// Lookup by the item's Key. Only the first row with a given key is kept during
            /// LoadData.
            /// </summary>
            private Dictionary<String, COATreeView> dictItemsByKey = new Dictionary<String, COATreeView>();

            #endregion

            #region Public Properties

            public IEnumerable<COATreeView> COATreeView { get { return dictCOATreeViews.Values; } }

            #endregion

            /// <summary>
            /// Returns null for a null key or an unknown key, and never throws.
            /// </summary>
            public COATreeView FindItemByKey(String key)
            {
                if (key == null)
                    return null;

                if (dictItemsByKey.ContainsKey(key))
                    return dictItemsByKey[key];

                return null;
            }

            /// <summary>
            /// Rebuilds everything from the given tables. The chart rows must come first, and a
            /// tree row's chart must exist, or the dictCOAs lookup throws. A group row must also
            /// come before its members. Otherwise dictCOATreeViews[item.GroupID] throws, because
            /// the group is not yet loaded.
            /// </summary>
            public void LoadData(TzDataTable dt_COA, TzDataTable dt_AccArea, TzDataTable dt_COATreeView)
            {
                coaList.Clear();
                dictCOAs.Clear();

                foreach (TzDataRow row in dt_COA.Rows)
                {
                    COA item = new COA();
                    item.Import(row);
                    coaList.Add(item);
                    // Dictionary.Add throws on a duplicate chart ID, and so does the area add
                    // below.
                    dictCOAs.Add(item.ID, item);
                }

                accAreaList.Clear();
                dictAccAreas.Clear();
                foreach (TzDataRow row in dt_AccArea.Rows)
                {
                    AccountArea item = new AccountArea();
                    item.Import(row);
                    accAreaList.Add(item);
                    dictAccAreas.Add(item.ID, item);
                }

                dictCOATreeViews.Clear();
                dictItemsByKey.Clear();
                foreach (TzDataRow row in dt_COATreeView.Rows)
                {
                    COATreeView item = new COATreeView();
                    item.Import(row);
                    if(!dictItemsByKey.ContainsKey(item.Key))
                        dictItemsByKey.Add(item.Key, item);

                    COA coa = dictCOAs[item.CoaFID];

                    // DictNodes caches, per chart, which node list belongs to each GroupID. Group
                    // 0 maps to the chart's root Nodes. Any other group maps to that group item's
                    // Nodes.
                    Dictionary<int, List<TzNetClient.COATreeView>> nodeHash = coa.DictNodes;

                    coa.TreeItems.Add(item);

                    // Adding a second row with the same ID throws here.
                    dictCOATreeViews.Add(item.ID, item);

                    List<TzNetClient.COATreeView> nodeList = null;

                    if (nodeHash.ContainsKey(item.GroupID))
                    {
                        nodeList = nodeHash[item.GroupID];
                    }
                    else
                    {
                        if (item.GroupID == 0)
                            nodeList = coa.Nodes;
                        else
                            nodeList = dictCOATreeViews[item.GroupID].Nodes;

                        nodeHash.Add(item.GroupID, nodeList);
                    }

                    nodeList.Add(item);
                }

                // Runs after all rows are loaded, so parents, groups and compare items can point
                // to rows that appear later. An ID above 0 must exist, or the lookup throws. A
                // missing chart or area gives null instead.
                foreach (COA coa in coaList)
                {
                    foreach (COATreeView tv in coa.TreeItems)
                    {
                        if (tv.ParentID > 0)
                            tv.parent = dictCOATreeViews[tv.ParentID];
                        else
                            tv.parent = null;

                        if (tv.GroupID > 0)
                            tv.group = dictCOATreeViews[tv.GroupID];
                        else
                            tv.group = null;

                        if (tv.CompareFID > 0)
                            tv.compare = dictCOATreeViews[tv.CompareFID];
                        else
                            tv.compare = null;

                        if (dictCOAs.ContainsKey(tv.CoaFID))
                            tv.coa = dictCOAs[tv.CoaFID];
                        else
                            tv.coa = null;

                        if (dictAccAreas.ContainsKey(tv.AccAreaFID))
                            tv.accArea = dictAccAreas[tv.AccAreaFID];
                        else
                            tv.accArea = null;
                    }

                    // Sets Next from Parent. If two items name the same parent, the one later in
                    // TreeItems wins.
                    foreach (COATreeView tv in coa.TreeItems)
                    {
                        if (tv.Parent != null)
                            tv.Parent.Next = tv;
                    }
                }
            }

            /// <summary>
            /// Deletes first so that InsertItem's dictionary adds do not hit the item's existing ID
            /// and key.
            /// </summary>
            public void MoveItem(COATreeView item, String group, String parent)
            {
                this.DeleteItem(item);
                this.InsertItem(item, group, parent);
            }

            /// <summary>
            /// Takes the item out of its sibling chain. Its successor inherits the item's parent,
            /// and the parent's Next skips over it. Example: for A -&gt; B -&gt; C, deleting B
            /// makes C's parent A and A's Next C.
            /// </summary>
            public void DeleteItem(COATreeView item)
            {
                // search new next element
                if (item.Next != null)
                {
                    item.Next.ParentID = item.ParentID;
                    item.Next.Parent = item.Parent;
                }

                // search new parent element
                if (item.Parent != null)
                {
                    item.Parent.Next = item.Next;
                }

                // search new group element
                if (item.Group != null)
                    item.group.Nodes.Remove(item);
                else
                    coaList[0].Nodes.Remove(item);

                // reset references
                item.Next = null;
                item.Parent = null;
                item.Group = null;
                // GroupID is not reset here. InsertItem sets it again.
                item.ParentID = 0;

                dictItemsByKey.Remove(item.Key);
                dictCOATreeViews.Remove(item.ID);
            }

            /// <summary>
            /// Inserts the item into the node list of the group found by key. If there is no such
            /// group, it uses the first chart's root nodes. Without a matching parent, the item
            /// goes to the front, ahead of the list's first node. With a parent in the same group,
            /// it goes right after that parent. The dictionary adds throw if the ID or key is still
            /// present.
            /// </summary>
            public void InsertItem(COATreeView item, String group, String parent)
            {
                item.Next = null;
                item.Parent = null;
                item.ParentID = 0;

                List<COATreeView> nodeList = coaList[0].Nodes;

                COATreeView newGroupItem = null;

                // search new group element
                if (group == null)
                {
                    item.Group = null;
                    item.GroupID = 0;
                }
                else
                {
                    newGroupItem = this.FindItemByKey(group);
                }
                if (newGroupItem != null)
                {
                    nodeList = newGroupItem.Nodes;
                    item.Group = newGroupItem;
                    item.GroupID = newGroupItem.ID;
                    item.AccAreaFID = newGroupItem.AccAreaFID;
                }
                else
                {
                    item.Group = null;
                    item.GroupID = 0;
                }

                // Chosen as the default successor, so an item with no parent becomes the head of
                // the chain.
                COATreeView nextItem = nodeList.Count > 0 ? nodeList[0] : null;

                COATreeView newParentItem = null;

                // search new parent element
                if (parent == null)
                {
                    item.Parent = null;
                    item.ParentID = 0;
                }
                else
                {
                    newParentItem = this.FindItemByKey(parent);
                }
                // The parent is used only if it belongs to the same group. Otherwise it is ignored
                // and the item is placed at the front.
                if (newParentItem != null && newParentItem.Group == newGroupItem)
                {
                    nextItem = newParentItem.Next;
                    newParentItem.Next = item;
                    item.Parent = newParentItem;
                    item.ParentID = newParentItem.ID;
                    item.AccAreaFID = newParentItem.AccAreaFID;
                }

                // The item goes into the list just before its successor, or at the end if the
                // successor is not in this list. The successor then points back to it. The
                // successor's area also overrides any area taken from the group or parent.
                if (nextItem != null)
                {
                    int index = nodeList.IndexOf(nextItem);

                    if (index != -1)
                        nodeList.Insert(index, item);
                    else
                        nodeList.Add(item);

                    item.AccAreaFID = nextItem.AccAreaFID;
                    item.Next = nextItem;
                    nextItem.Parent = item;
                    nextItem.ParentID = item.ID;
                }
                else
                {
                    nodeList.Add(item);
                }

                dictItemsByKey.Add(item.Key, item);
                dictCOATreeViews.Add(item.ID, item);
            }

            /// <summary>
            /// An item's own type wins. Otherwise the search starts from the group named by key,
            /// and an unknown group gives -1.
            /// </summary>
            public int GetAccountType(COATreeView item, String group)
            {
                if (item.AccTypeFID != -1)
                    return item.AccTypeFID;

                COATreeView groupItem = this.FindItemByKey(group);
                if (groupItem == null)
                    return -1;

                return this.GetAccountType(groupItem, new List<int>());
            }

            /// <summary>
            /// Searches depth-first through the group's nodes for the first explicit type. It
            /// recurses into sub-groups and stores what they find on them, even -1. Then it climbs
            /// to the enclosing group. checkedItem stops loops. A group already visited returns its
            /// stored value without searching again.
            /// </summary>
            public int GetAccountType(COATreeView groupItem, List<int> checkedItem)
            {
                if (checkedItem.Contains(groupItem.ID))
                    return groupItem.AccTypeFID;

                checkedItem.Add(groupItem.ID);
                foreach (COATreeView item in groupItem.Nodes)
                {
                    if (checkedItem.Contains(item.ID))
                        continue;

                    if (item.AccTypeFID != -1)
                        return item.AccTypeFID;

                    if (item.Type == (int)TzTreeItemType.titAccountGroup)
                    {
                        int result = this.GetAccountType(item, checkedItem);
                        item.AccTypeFID = result;
                        if (result != -1)
                            return result;
                    }
                    else
                    {
                        checkedItem.Add(item.ID);
                    }
                }

                if (groupItem.Group != null)
                    return this.GetAccountType(groupItem.Group, checkedItem);
                else
                    return -1;
            }
        }

        /// <summary>
        /// A chart row that also holds its tree items in load order, its root nodes, and the
        /// GroupID-to-node-list cache that LoadData fills.
        /// </summary>
        public class COA : TzDataRow
        {
            #region Private Members

            private List<COATreeView> treeItemList = new List<COATreeView>();
            private List<COATreeView> nodeList = new List<COATreeView>();
            Dictionary<int, List<TzNetClient.COATreeView>> dictNodes = new Dictionary<int, List<TzNetClient.COATreeView>>();

            #endregion

            #region Constructor

            public COA() : base(TzTable.tsd_Coa) { }

            #endregion

            #region Overrides

            /// <summary>
            /// Clears both item lists along with the row data.
            /// </summary>
            public override void Reset()
            {
                base.Reset();
                treeItemList.Clear();
                nodeList.Clear();
            }

            public override string ToString()
            {
                return this.Name;
            }

            #endregion

            #region Public Properties

            public String Name
            {
                get { return this[TzCOAFilter.coaName].StringTrimValue; }
                set { this[TzCOAFilter.coaName].Value = value; }
            }

            public Boolean IsMaster
            {
                get { return this[TzCOAFilter.coaIsMaster].BooleanValue; }
                set { this[TzCOAFilter.coaIsMaster].Value = value; }
            }

            public List<COATreeView> TreeItems { get { return treeItemList; } }

            public List<COATreeView> Nodes { get { return nodeList; } }

            public Dictionary<int, List<TzNetClient.COATreeView>> DictNodes { get { return dictNodes; } }

            #endregion
        }

        public partial class AccountArea : TzDataRow
        {
            #region Constructor

            public AccountArea()
                : base(TzTable.tsd_AccountArea)
            {
            }

            #endregion

            #region Overrides

            public override string ToString()
            {
                return this.Name;
            }

            #endregion

            #region Public Properties

            /// <summary>
            /// Read from and written to the area row's BalanceOrNominal column.
            /// </summary>
            public Boolean BalanceOrNominal
            {
                get { return this[TzAccountAreaFilter.accountAreaBalanceOrNominal].BooleanValue; }
                set { this[TzAccountAreaFilter.accountAreaBalanceOrNominal].Value = value; }
            }
            #endregion
        }
    }
}
