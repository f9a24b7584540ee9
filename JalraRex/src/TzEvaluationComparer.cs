/*
 * Two comparers for chart-of-accounts tree rows. The first puts data nodes before other item types
 * and orders data nodes by open count, otherwise falling back to the rows' own CompareTo. The
 * second orders rows by their trimmed data-node reference.
 */
using System;
using System.Collections.Generic;
using RenvaVex;
using IxtaVik;

namespace JalraRex
{
  public class COATreeViewComparer : IComparer<TzDataRow>
  {
    public int Compare(TzDataRow x, TzDataRow y) {
      TzTable xEnum = (TzTable)x.TableEnum;
      TzTable yEnum = (TzTable)y.TableEnum;
      if (xEnum == yEnum && xEnum == TzTable.COATreeView) {
        TzTreeItemType xItemType = (TzTreeItemType)x[TzCOATreeViewFilter.ItemType].IntValue;
        TzTreeItemType yItemType = (TzTreeItemType)y[TzCOATreeViewFilter.ItemType].IntValue;

        if (xItemType == TzTreeItemType.Datanode && yItemType == TzTreeItemType.Datanode) {
          // Ascending order: a node with 2 open items sorts before one with 5.
          return x[TzCOATreeViewFrnFilter.dn_OpenCount].IntValue.CompareTo(y[TzCOATreeViewFrnFilter.dn_OpenCount].IntValue);
        }
        else if (xItemType == TzTreeItemType.Datanode) {
          return -1;
        }
        else if (yItemType == TzTreeItemType.Datanode) {
          return 1;
        }
      }

      // Rows from other tables, or two tree items that are not data nodes, use the row's default
      // ordering.
      return x.CompareTo(y);
    }
  }

  public class COATreeViewComparer2 : IComparer<TzDataRow>
  {
    public int Compare(TzDataRow x, TzDataRow y) {
      string xDNodeReference = x[TzCOATreeViewFilter.DataNodeReference].StringTrimValue;
      string yDNodeReference = y[TzCOATreeViewFilter.DataNodeReference].StringTrimValue;

      // Uses string.CompareTo, which compares using the current culture.
      return xDNodeReference.CompareTo(yDNodeReference);
    }
  }
}
