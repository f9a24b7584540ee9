/*
 * Works out a result item, a total over one account area in one chart. Its inner items are the
 * segment, depreciation and account-assignment items that share this item's area and chart.
 * Balances come from the base calculation, and only the report figures are negated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using IxtaVik;

namespace JalraRex
{
    public sealed partial class TzNetClient
    {
        public class COAResultItem : COAItem
        {
            public COAResultItem(COAItemManager manager, TzDataRow itemRow)
                : base(manager, itemRow)
            { }

            internal override TzTreeItemType Type
            {
                get { return TzTreeItemType.titResult; }
            }

            /// <summary>
            /// The base fills balance and balance items as usual. Only the report totals are
            /// negated afterwards, so 500 is reported as -500.
            /// </summary>
            public override void OnCalculateBalance(Hashtable accountHash, COAItem[] innerItems, ref decimal balance, ref decimal balancePY, ref decimal reportBalance,
                ref decimal reportBalancePY, ref Hashtable balanceItems, ref Hashtable reportBalanceItems, ref Hashtable plainBalanceItems, ref TzAccountTypeEnum accType)
            {
                base.OnCalculateBalance(accountHash, innerItems, ref balance, ref balancePY, ref reportBalance, ref reportBalancePY,
                                        ref balanceItems, ref reportBalanceItems, ref plainBalanceItems, ref accType);

                reportBalance = (-1) * reportBalance;
                reportBalancePY = (-1) * reportBalancePY;

                // Copied into a fresh table from GetBalanceItems with the flag false. The caller's
                // reportBalanceItems reference is then replaced, not changed in place.
                Hashtable tmpBalanceItems = GetBalanceItems();
                AddBalanceItems(tmpBalanceItems, reportBalanceItems, false);
                reportBalanceItems = tmpBalanceItems;
            }

            /// <summary>
            /// Both branches keep rows matching this item's AccountAreaFID and COAFID whose type is
            /// one of the three listed. A failed select returns its error.
            /// </summary>
            protected override TzCommandError OnGetInnerItems(TzDBManager dbm, TzDataTable dtSelectedCOAItems, ref TzDataTable dtCOAItems)
            {
                if (dtSelectedCOAItems == null)
                {
                    ArrayList typeFIDs = new ArrayList();
                    typeFIDs.Add((int)TzTreeItemType.titSegmentCOAItem);
                    typeFIDs.Add((int)TzTreeItemType.titDepreciationItem);
                    typeFIDs.Add((int)TzTreeItemType.titAccountAssignmentItem);

                    TzCommandError err = TzCommandError.tceNone;
                    dbm.Criteria.Add(TzCOATreeViewFilter.tcfAccArFID, TzSQLOperator.ListEquals, AccountAreaFID);
                    dbm.Criteria.Add(TzCOATreeViewFilter.tcfCoaFID, TzSQLOperator.ListEquals, COAFID);
                    dbm.Criteria.Add(TzCOATreeViewFilter.tcfTreeItemType, TzSQLOperator.IN, typeFIDs);

                    err = dbm.dbSelect(out dtCOAItems);
                    if (err != TzCommandError.tceNone)
                        return err;
                }
                else
                {
                    // The in-memory branch copies matching rows into a new table and leaves the
                    // input unchanged.
                    dtCOAItems = new TzDataTable(TzTable.tsd_COA_TreeView);
                    foreach (TzDataRow rowItem in dtSelectedCOAItems.Rows)
                    {
                        if (rowItem[TzCOATreeViewFilter.tcfAccArFID].IntValue == AccountAreaFID &&
                            rowItem[TzCOATreeViewFilter.tcfCoaFID].IntValue == COAFID)
                        {
                            if (rowItem[TzCOATreeViewFilter.tcfTreeItemType].IntValue == (int)TzTreeItemType.titSegmentCOAItem ||
                                rowItem[TzCOATreeViewFilter.tcfTreeItemType].IntValue == (int)TzTreeItemType.titDepreciationItem ||
                                rowItem[TzCOATreeViewFilter.tcfTreeItemType].IntValue == (int)TzTreeItemType.titAccountAssignmentItem)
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
