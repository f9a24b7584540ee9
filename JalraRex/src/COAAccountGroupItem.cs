/*
 * Builds the list of tree items that sit directly inside an account group, leaving out counter
 * items. When no preselected rows are passed, it adds filters to the caller's database manager and
 * queries. Otherwise it applies the same two tests to the given rows in memory.
 */
using System;
using System.Collections.Generic;
using IxtaVik;

namespace JalraRex
{
    public sealed partial class TzNetClient
    {
        public class COAAccountGroupItem : COAItem
        {
            public COAAccountGroupItem(COAItemManager manager, TzDataRow itemRow)
                : base(manager, itemRow)
            { }

            internal override TzTreeItemType Type
            {
                get { return TzTreeItemType.titAccountGroup; }
            }

            /// <summary>
            /// Both branches keep the same rows: group FID equal to this item's ID, and tree type
            /// other than titCounter. A failed select returns its error. Otherwise the method
            /// returns tceNone.
            /// </summary>
            protected override TzCommandError OnGetInnerItems(TzDBManager dbm, TzDataTable dtSelectedCOAItems, ref TzDataTable dtCOAItems)
            {
                TzCommandError err = TzCommandError.tceNone;

                if (dtSelectedCOAItems == null)
                {
                    // The criteria go onto the caller's dbm, so they add to whatever criteria that
                    // manager already carries when dbSelect runs.
                    dbm.Criteria.Add(TzCOATreeViewFilter.tcfFRNGroupFID, TzSQLOperator.ListEquals, ID);
                    dbm.Criteria.Add(TzCOATreeViewFilter.tcfTreeItemType, TzSQLOperator.NEqual, (int)TzTreeItemType.titCounter);

                    err = dbm.dbSelect(out dtCOAItems);
                    if (err != TzCommandError.tceNone)
                        return err;
                }
                else
                {
                    // Matching rows are copied into a new tsd_COA_TreeView table, so the caller's
                    // table is only read. An empty input yields an empty table, not null.
                    dtCOAItems = new TzDataTable(TzTable.tsd_COA_TreeView);
                    foreach (TzDataRow rowItem in dtSelectedCOAItems.Rows)
                    {
                        if (rowItem[TzCOATreeViewFilter.tcfFRNGroupFID].IntValue == ID)
                        {
                            if (rowItem[TzCOATreeViewFilter.tcfTreeItemType].IntValue != (int)TzTreeItemType.titCounter)
                            {
                                TzDataRow newRow = dtCOAItems.NewRow();
                                rowItem.CopyTo(newRow);
                                dtCOAItems.Rows.Add(newRow);
                            }
                        }
                    }
                }
                return TzCommandError.tceNone;
            }
        }
    }
}
