/*
 * Builds the cash flow report on the standard report tree. Its filter gains ten boolean title
 * switches, and the tree rows loaded by the base class are annotated with their parent group's
 * figures, their depth and two group counters. GetDataMember walks the rows once in their stored
 * order, keeping a stack of open group rows whose top becomes the parent of the next row. A parent
 * row must therefore come before its children, so that its groupLevel is already set when a child
 * reads it. Both overrides first call the base and return any base error unchanged before adding
 * columns.
 */
namespace JalraRex
{
  using System;
  using System.Collections.Generic;
  using System.Data;
  using IxtaVik;
  
  internal class TzCashFlowReport : TzFRBaseReport
  {
    internal override TzReportType Type { get { return TzReportType.CashFlow; } }

    protected override TzFRTreeType FRTreeType { get { return TzFRTreeType.Standard; } }

    internal override TzCommandError CreateFilter(TzNetClient TZ_CI)
    {
      TzCommandError TZ_Error = base.CreateFilter(TZ_CI);
      if (TZ_Error != TzCommandError.None) { return TZ_Error; }

      m_reportFilter.Columns.Add("titleBefore1", typeof(Boolean));
      m_reportFilter.Columns.Add("titleBefore2", typeof(Boolean));
      m_reportFilter.Columns.Add("titleBefore3", typeof(Boolean));
      m_reportFilter.Columns.Add("titleBefore4", typeof(Boolean));
      m_reportFilter.Columns.Add("titleBefore5", typeof(Boolean));
      m_reportFilter.Columns.Add("titleAfter1", typeof(Boolean));
      m_reportFilter.Columns.Add("titleAfter2", typeof(Boolean));
      m_reportFilter.Columns.Add("titleAfter3", typeof(Boolean));
      m_reportFilter.Columns.Add("titleAfter4", typeof(Boolean));
      m_reportFilter.Columns.Add("titleAfter5", typeof(Boolean));
      // Only titleBefore1 and all five titleAfter switches start true; titleBefore2 to
      // titleBefore5 start false.
      FilterRow["titleBefore1"] = true; FilterRow["titleBefore2"] = false; FilterRow["titleBefore3"] = false; FilterRow["titleBefore4"] = false; FilterRow["titleBefore5"] = false;
      FilterRow["titleAfter1"] = true; FilterRow["titleAfter2"] = true; FilterRow["titleAfter3"] = true; FilterRow["titleAfter4"] = true; FilterRow["titleAfter5"] = true;

      return TzCommandError.None;
    }

    internal override TzCommandError GetDataMember(TzNetClient TZ_CI)
    {
      TzCommandError TZ_Error = base.GetDataMember(TZ_CI);
      if (TZ_Error != TzCommandError.None) { return TZ_Error; }

      // The ten added columns are filled in the loop below; the parent columns stay DBNull on root
      // rows, which have no parent.
      m_dataMember.Columns.Add("parentIsFound", typeof(Boolean));
      m_dataMember.Columns.Add("parentIncrease", typeof(String));
      m_dataMember.Columns.Add("parentDecrease", typeof(String));
      m_dataMember.Columns.Add("parentTotal", typeof(String));
      m_dataMember.Columns.Add("groupLevel", typeof(Int32));
      m_dataMember.Columns.Add("parentName", typeof(String));
      m_dataMember.Columns.Add("parentDescription", typeof(String));
      m_dataMember.Columns.Add("ParentParentName", typeof(String));
      m_dataMember.Columns.Add("mainGroup", typeof(Int32));
      m_dataMember.Columns.Add("subGroup", typeof(Int32));

      // itemList is a stack of the group rows on the path from the current root to the latest
      // group. parentParentName holds the latest root's name. mainGroup counts roots, and subGroup
      // counts steps back up the tree.
      List<DataRow> itemList = new List<DataRow>();
      string parentParentName = String.Empty;
      int mainGroup = 0;
      int subGroup = 0;
      foreach (DataRow dataRow in m_dataMember.Rows)
      {
        DataRow parentRow = null;

        // The top of the stack is read before the current row is handled, so a non-group row is
        // attached to the most recent group without checking its parentItemFID.
        if (itemList.Count > 0) { parentRow = itemList[itemList.Count - 1]; }

        if ((Int32)dataRow["itemType"] == (Int32)TzFRItemType.Group)
        {
          // A group whose parentItemFID matches the top's frTreeViewID goes one level deeper, and
          // parentRow stays that top, which is its parent.
          if (parentRow == null || (Int32)dataRow["parentItemFID"] == (Int32)parentRow["frTreeViewID"])
          {
            itemList.Add(dataRow);
          }
          else
          {
            // Going back up starts a new subgroup only when the stack held more than the root.
            // Example: root A, B under A, C under B, then D under A. At D the stack is A, B, C, so
            // subGroup goes from 1 to 2, C and B are popped, and D is pushed under A with
            // groupLevel 1.
            if (itemList.Count > 1) {
              subGroup++;
            }
            // Pops groups until the top is the new group's parent; if none matches, the stack
            // empties, parentRow ends null and the group is handled as a new root below.
            while (parentRow != null && (Int32)dataRow["parentItemFID"] != (Int32)parentRow["frTreeViewID"])
            {
              itemList.Remove(parentRow);
              if (itemList.Count > 0) { parentRow = itemList[itemList.Count - 1]; } else { parentRow = null; }
            }

            itemList.Add(dataRow);
          }
        }

        if (parentRow != null)
        {
          dataRow["parentIsFound"] = parentRow["isFound"];
          dataRow["parentIncrease"] = parentRow["increase"];
          dataRow["parentDecrease"] = parentRow["decrease"];
          dataRow["parentTotal"] = parentRow["total"];
          dataRow["parentName"] = parentRow["name"];
          dataRow["parentDescription"] = parentRow["description"];
          // Depth is the parent's groupLevel plus one, so roots have 0, their child groups 1, and
          // so on.
          dataRow["groupLevel"] = (Int32)parentRow["groupLevel"] + 1;
        }
        else
        {
          // A row without a parent starts a new main group and resets subGroup to 1. Its name is
          // copied as parentParentName onto every following row until the next root.
          dataRow["groupLevel"] = 0;
          mainGroup++;
          subGroup = 1;

          parentParentName = (String)dataRow["name"];
        }

        dataRow["parentParentName"] = parentParentName;
        dataRow["mainGroup"] = mainGroup;
        dataRow["subGroup"] = subGroup;
      }

      return TzCommandError.None;
    }
  }
}
