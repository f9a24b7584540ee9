/*
 * Works out a counter item, a sum of chosen tree items, each added or subtracted. OnGetInnerItems
 * loads the counter's detail rows, which hold item IDs and an include flag, into m_detailTable. It
 * then selects the matching tree items. OnCalculateBalance works out each inner item, sets its
 * sign to a common convention unless it is itself a counter, and adds it with +1 or -1 from the
 * include flag. That needs m_detailTable from an earlier OnGetInnerItems call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using IxtaVik;

namespace JalraRex
{
    public sealed partial class TzNetClient
    {
        public class COACounterItem : COAItem
        {

            /// <summary>
            /// Set by OnGetInnerItems and read by GetState. It stays null until the first call.
            /// </summary>
            private TzDataTable	m_detailTable;

            public COACounterItem(TzNetClient.COAItemManager manager, TzDataRow itemRow)
                : base(manager, itemRow)
            { }                        

            internal override TzTreeItemType Type
            {
                get { return TzTreeItemType.titCounter; }
            }

            /// <summary>
            /// Counters return amounts unchanged, with no sign change by side.
            /// </summary>
            public override decimal GetSignedAmount(decimal amount)
            {
                return amount;
            }

            protected override TzCommandError OnGetInnerItems(TzDBManager dbm, TzDataTable dtSelectedCOAItems, ref TzDataTable dtCOAItems)
            {
                TzCommandError err = TzCommandError.tceNone;

                // Select Detail Items
                m_detailTable = null;
                // A separate manager on the same DBInfo, so the detail query does not take on the
                // caller's criteria.
                TzDBManager details = new TzDBManager(dbm.DBInfo, false);
                details.Table = TzTable.tsd_COA_CounterDetail;
                details.SelFlt = details.SelFlt.Empty |
                                    TzCounterDetailFilter.cdfID |
                                    TzCounterDetailFilter.IncludeExclude;
                details.Criteria.Add(TzCounterDetailFilter.CounterDetailHeaderFID, TzSQLOperator.ListEquals, ID);

                err = details.dbSelect(out m_detailTable);
                if (err != TzCommandError.tceNone)
                    return err;
                // Select COA-TreeView
                if (dtSelectedCOAItems == null)
                {
                    // With no detail rows the filter asks for ID -1, so the select returns
                    // nothing.
                    if (m_detailTable.Rows.Count > 0)
                        dbm.Criteria.Add(TzCOATreeViewFilter.tcfID, TzSQLOperator.IN, m_detailTable.GetValuesList(TzCounterDetailFilter.cdfID));
                    else
                        dbm.Criteria.Add(TzCOATreeViewFilter.tcfID, TzSQLOperator.ListEquals, -1); // to Nothing

                    err = dbm.dbSelect(out dtCOAItems);
                    if (err != TzCommandError.tceNone)
                        return err;
                }
                else
                {
                    dtCOAItems = new TzDataTable(TzTable.tsd_COA_TreeView);
                    // With no detail rows, the copied table stays empty.
                    if (m_detailTable.Rows.Count > 0)
                    {
                        IList detailIDs = m_detailTable.GetValuesList(TzCounterDetailFilter.cdfID);
                        foreach (TzDataRow rowItem in dtSelectedCOAItems.Rows)
                        {
                            if (detailIDs.Contains(rowItem[TzCOATreeViewFilter.tcfID].IntValue))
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

            /// <summary>
            /// Balances build on the values the caller passes by ref, so the caller sets their
            /// starting values. Example: an included inner item of 100 and an excluded one of 40
            /// give 100 - 40 = 60.
            /// </summary>
            public override void OnCalculateBalance
                (Hashtable accountHash, COAItem[] innerItems, ref decimal balance, ref decimal balancePY, ref decimal reportBalance,
                ref decimal reportBalancePY, ref Hashtable balanceItems, ref Hashtable reportBalanceItems, ref Hashtable plainBalanceItems,
                ref TzAccountTypeEnum accType)
            {
                balanceItems = GetBalanceItems();
                reportBalanceItems = GetBalanceItems();

                foreach (COAItem innerItem in innerItems)
                {
                    // Each inner item is worked out first, so its ReportBalance and item tables
                    // are current before they are read.
                    innerItem.CalculateBlance(accountHash);

                    int val = 1;
                    // GetState throws if an inner item has no detail row.
                    if (!GetState(innerItem.ID))
                        val = -1;

                    decimal realBalance = innerItem.ReportBalance;
                    decimal realBalancePY = innerItem.ReportBalancePY;
                    Hashtable innerReportBalanceItems = GetBalanceItems();
                    AddBalanceItems(innerReportBalanceItems, innerItem.ReportBalanceItems, true);

                    // Non-counter items are set to one sign rule. A credit item's positive
                    // balance, or a debit item's negative one, becomes negative, and everything
                    // else becomes positive. So a credit item of 200 becomes -200, and a credit
                    // item of -50 becomes 50. Nested counters already follow this rule and pass
                    // through unchanged.
                    if (innerItem.Type != TzTreeItemType.titCounter)
                    {
                        // correct convention
                        if ((innerItem.IsCredit && realBalance > 0) || (!innerItem.IsCredit && realBalance < 0))
                            realBalance = -Math.Abs(realBalance);
                        else
                            realBalance = Math.Abs(realBalance);
                    
                        foreach (object key in balanceItems.Keys)
                        {
                            if ((innerItem.IsCredit && (decimal)innerReportBalanceItems[key] > 0) || (!innerItem.IsCredit && (decimal)innerReportBalanceItems[key] < 0))
                                innerReportBalanceItems[key] = -Math.Abs((decimal)innerReportBalanceItems[key]);
                            else
                                innerReportBalanceItems[key] = Math.Abs((decimal)innerReportBalanceItems[key]);
                        }

                        if ((innerItem.IsCredit && realBalancePY > 0) || (!innerItem.IsCredit && realBalancePY < 0))
                            realBalancePY = -Math.Abs(realBalancePY);
                        else
                            realBalancePY = Math.Abs(realBalancePY);
                    }

                    // Sum Up
                    balance = balance + val * realBalance;
                    balancePY = balancePY + val * realBalancePY;

                    // The report totals equal the running totals after every step.
                    reportBalance = balance;
                    reportBalancePY = balancePY;

                    // The include state is passed as the flag, so excluded items go into all three
                    // tables with it set to false.
                    AddBalanceItems(balanceItems, innerReportBalanceItems, (val > 0));
                    AddBalanceItems(reportBalanceItems, innerReportBalanceItems, (val > 0));
                    AddBalanceItems(plainBalanceItems, innerItem.PlainBalanceItems, (val > 0));
                }
            }

            /// <summary>
            /// Returns the include flag of the first detail row with this ID, and throws when none
            /// matches.
            /// </summary>
            private Boolean GetState(int itemID)
            {
                foreach (TzDataRow rowItem in m_detailTable.Rows)
                {
                    if (rowItem[TzCounterDetailFilter.cdfID].IntValue == itemID)
                        return rowItem[TzCounterDetailFilter.IncludeExclude].BooleanValue;
                }
                throw new Exception("There is no such item in Detail");
            }
        }
    }
}
