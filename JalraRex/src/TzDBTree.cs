using System;
using System.Collections.Generic;
using System.Data;
using IxtaVik;

namespace JalraRex
{
    /// <summary>
    /// A row of a financial report tree (FRTreeView): items linked to their parent by ParentID
    /// (-1 for a root). View 0 is a group item, View 1 a formula item whose value is ValF.
    /// </summary>
    internal class TzFRTreeViewDataRow : TzDataRow
    {
        internal TzFRTreeViewDataRow() : base(TzTable.FRTreeView)
        {
        }

        internal Enum ParentField { get { return TzFRTreeViewFilter.ParentID; } }
    }

    /// <summary>A node of a TzDBTree: its row and the nodes below it.</summary>
    internal class TzDBTreeNode
    {
        internal TzDBTreeNode(TzDataRow row)
        {
            DataRow = row;
            Nodes = new List<TzDBTreeNode>();
        }

        internal TzDataRow DataRow { get; private set; }
        internal List<TzDBTreeNode> Nodes { get; private set; }
    }

    /// <summary>
    /// The rows of a report tree arranged under their parents. Rows keep their given order among
    /// siblings; a row whose parent is not among the rows is taken as a root.
    /// </summary>
    internal class TzDBTree
    {
        private readonly TzFRTreeViewDataRow template;

        internal TzDBTree(TzFRTreeViewDataRow template)
        {
            this.template = template;
            Nodes = new List<TzDBTreeNode>();
        }

        /// <summary>The root nodes.</summary>
        internal List<TzDBTreeNode> Nodes { get; private set; }

        /// <summary>
        /// Builds the tree of the rows. A group item's ValF and Result become the total of the
        /// items below it (a formula item's Result is its ValF).
        /// </summary>
        internal void Load(TzDataTable dt)
        {
            Build(dt.Rows);
            foreach (TzDBTreeNode node in Nodes)
                Sum(node);
        }

        /// <summary>The IDs of all nodes below the item (not the item itself).</summary>
        internal List<int> GetSubIDList(int id)
        {
            List<int> ids = new List<int>();
            TzDBTreeNode node = FindNode(id, Nodes);
            if (node != null)
                CollectIDs(node.Nodes, ids);
            return ids;
        }

        /// <summary>The node of the item among the nodes and their descendants, or null.</summary>
        internal TzDBTreeNode FindNode(int id, List<TzDBTreeNode> nodes)
        {
            foreach (TzDBTreeNode node in nodes)
            {
                if (node.DataRow.ID == id)
                    return node;
                TzDBTreeNode found = FindNode(id, node.Nodes);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// Copies of the rows in tree order (every parent before its children, depth first),
        /// a row with a missing parent turned into a root, and Separator set on the group items
        /// that have nothing below them.
        /// </summary>
        internal TzDataTable BuildFixed(TzDataTable dt)
        {
            Build(dt.Rows);
            DataTable result = dt.Export().Clone();
            List<TzDBTreeNode> ordered = new List<TzDBTreeNode>();
            foreach (TzDBTreeNode node in Nodes)
                Flatten(node, ordered);
            foreach (TzDBTreeNode node in ordered)
            {
                result.ImportRow(node.DataRow.Row);
                TzDataRow copy = new TzDataRow(result.Rows[result.Rows.Count - 1]);
                if (Nodes.Contains(node))
                    copy[template.ParentField].Value = -1;
                copy[TzFRTreeViewFrnFilter.Separator].Value = node.DataRow[TzFRTreeViewFilter.View].IntValue == 0 && node.Nodes.Count == 0;
            }
            return new TzDataTable(result);
        }

        private void Build(List<TzDataRow> rows)
        {
            Nodes.Clear();
            Dictionary<int, TzDBTreeNode> byID = new Dictionary<int, TzDBTreeNode>();
            List<TzDBTreeNode> all = new List<TzDBTreeNode>();
            foreach (TzDataRow row in rows)
            {
                TzDBTreeNode node = new TzDBTreeNode(row);
                all.Add(node);
                // An item not saved yet (ID -1) is no parent: -1 is a root's parent.
                if (row.ID != -1 && !byID.ContainsKey(row.ID))
                    byID.Add(row.ID, node);
            }
            foreach (TzDBTreeNode node in all)
            {
                TzDBTreeNode parent;
                int parentID = node.DataRow[template.ParentField].IntValue;
                if (parentID != node.DataRow.ID && byID.TryGetValue(parentID, out parent) && !IsBelow(parent, node, byID))
                    parent.Nodes.Add(node);
                else
                    Nodes.Add(node);
            }
        }

        /// <summary>Whether candidate lies below node by the parent links (a cycle).</summary>
        private bool IsBelow(TzDBTreeNode candidate, TzDBTreeNode node, Dictionary<int, TzDBTreeNode> byID)
        {
            HashSet<int> seen = new HashSet<int>();
            TzDBTreeNode current = candidate;
            while (current != null && seen.Add(current.DataRow.ID))
            {
                if (current == node)
                    return true;
                TzDBTreeNode parent;
                byID.TryGetValue(current.DataRow[template.ParentField].IntValue, out parent);
                current = parent;
            }
            return false;
        }

        private static decimal Sum(TzDBTreeNode node)
        {
            if (node.DataRow[TzFRTreeViewFilter.View].IntValue != 0)
            {
                node.DataRow[TzFRTreeViewFrnFilter.Result].Value = node.DataRow[TzFRTreeViewFrnFilter.ValF].DecimalValue;
                return node.DataRow[TzFRTreeViewFrnFilter.ValF].DecimalValue;
            }
            decimal total = 0;
            foreach (TzDBTreeNode child in node.Nodes)
                total += Sum(child);
            node.DataRow[TzFRTreeViewFrnFilter.ValF].Value = total;
            node.DataRow[TzFRTreeViewFrnFilter.Result].Value = total;
            return total;
        }

        private static void Flatten(TzDBTreeNode node, List<TzDBTreeNode> ordered)
        {
            ordered.Add(node);
            foreach (TzDBTreeNode child in node.Nodes)
                Flatten(child, ordered);
        }

        private static void CollectIDs(List<TzDBTreeNode> nodes, List<int> ids)
        {
            foreach (TzDBTreeNode node in nodes)
            {
                ids.Add(node.DataRow.ID);
                CollectIDs(node.Nodes, ids);
            }
        }
    }
}
