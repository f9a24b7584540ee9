/*
 * Builds the liquidity levels report: accounts are sorted into four fixed liquidity groups and
 * shown with their balance for the chosen date range and for the previous fiscal year.
 * CreateFilter adds the date range, the include flags and the chart-of-accounts selection (coaFID,
 * -1 at first), and GetFilter replaces that -1 with the first listed schema, default schemas
 * first. GetDataMember resolves the mirror accounts of that schema into the groups, reads balances
 * and usage data, corrects signs, and drops zero or unused accounts as the flags dictate. The
 * result is a parent table of groups related to a child table of accounts on liquidityGroupRel.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

using IxtaVik;


namespace JalraRex
{
    class TzLiquidityLevelsReport : TzGLReport
    {
        /// <summary>
        /// The date range defaults to the values returned by SQLTransaction.GetDates, and both
        /// include flags start as false, so zero and unused accounts are hidden unless enabled.
        /// </summary>
        internal override TzCommandError CreateFilter(TzNetClient TZ_CI)
        {
            TzCommandError tzErrorLocal = base.CreateFilter(TZ_CI);
            if (tzErrorLocal != TzCommandError.All_Ok)
            {
                return tzErrorLocal;
            }

            DateTime dateFrom = DateTime.Now;
            DateTime dateUntil = DateTime.Now;
            tzErrorLocal = SQLTransaction.GetDates(TZ_CI, ref dateFrom, ref dateUntil);
	        
            if (tzErrorLocal != TzCommandError.All_Ok)
	        {
		         return tzErrorLocal;
	        }

            m_reportFilter.Columns.Add("dateFrom", System.Type.GetType("System.DateTime"));
            m_reportFilter.Columns.Add("dateUntil", System.Type.GetType("System.DateTime"));
            m_reportFilter.Columns.Add("includeEmpty", System.Type.GetType("System.Boolean"));
            m_reportFilter.Columns.Add("includeZero", System.Type.GetType("System.Boolean"));
            m_reportFilter.Columns.Add("coaFID", System.Type.GetType("System.Int32"));
            DataRow dr = m_reportFilter.Rows[0];
            dr["dateFrom"] = dateFrom;
            dr["dateUntil"] = dateUntil;
            dr["includeEmpty"] = false;
            dr["includeZero"] = false;
            // -1 is a placeholder; GetFilter swaps it for a real schema ID when one exists for the
            // company.
            dr["coaFID"] = -1;

            return TzCommandError.All_Ok;
        }


        /// <summary>
        /// Reads the filter row, loads the liquidity-assigned mirror accounts of the chosen schema,
        /// resolves them into the four liquidity groups, and fetches current and previous-year
        /// balances plus account usage. Each group becomes a parent row; each of its accounts
        /// becomes a child row unless filtered out.
        /// </summary>
        internal override TzCommandError GetDataMember(TzNetClient TZ_CI)
        {
            TzCommandError tzErrorLocal = TzCommandError.All_Ok;

            TzDBManager dbMan = new TzDBManager(TZ_CI);

            DateTime dateFrom = DateTime.Now;
            DateTime dateUntil = DateTime.Now;
            tzErrorLocal = SQLTransaction.GetDates(TZ_CI, ref dateFrom, ref dateUntil);
            if (tzErrorLocal != TzCommandError.All_Ok)
            {
                return tzErrorLocal;
            }

            // The user's filter values take over from the defaults read just above.
            dateFrom = (DateTime)FilterRow["dateFrom"];
            dateUntil = (DateTime)FilterRow["dateUntil"];
            bool includeEmpty = (bool)FilterRow["includeEmpty"];
            bool includeZero = (bool)FilterRow["includeZero"];

            // get the fiscal year dates
            DateTime dateFromPrevious = DateTime.Now;
            DateTime dateUntilPrevious = DateTime.Now;
            tzErrorLocal = SQLTransaction.GetDates(TZ_CI, ref dateFromPrevious, ref dateUntilPrevious, TZ_CI.PreviousFiscalYearID);
            if (tzErrorLocal != TzCommandError.All_Ok)
	        {
		         return tzErrorLocal;
	        }

            // load the coa data
            DataTable dtCOA = null;
            dbMan.Table = TzTable.COATreeView;
            dbMan.SelFlt = dbMan.SelFlt.Empty | TzCOATreeViewFilter.Account_FID;
            dbMan.FrnFlt = dbMan.FrnFlt.Empty;
            // Only mirror accounts of this company and schema that carry a liquidity assignment
            // (Liquidity_FID other than -1) take part.
            dbMan.Criteria.Add(TzCOATreeViewFrnFilter.Liquidity_FID, TzSQLOperator.NotEqualTo, -1, true);
            dbMan.Criteria.Add(TzCOATreeViewFrnFilter.Is_Mirror, TzSQLOperator.EqualTo, true, true);
            dbMan.Criteria.Add(TzCOATreeViewFrnFilter.Company_FID, TzSQLOperator.EqualTo, TZ_CI.ClientID, true);
            dbMan.Criteria.Add(TzCOATreeViewFilter.COA_FID, TzSQLOperator.EqualTo, (int)FilterRow["coaFID"], true);
            tzErrorLocal = dbMan.dbSelect(out dtCOA);
            if (tzErrorLocal != TzCommandError.All_Ok)
	        {
		         return tzErrorLocal;
	        }

            // create all posting grade groups
            TzLiquidityGroup[] liquGroups = new TzLiquidityGroup[]
            {
                TzLiquidityGroup.Available,
                TzLiquidityGroup.Intime,
                TzLiquidityGroup.Imminent,
                TzLiquidityGroup.Outstanding
            };

            // One LiquidityCOAGroup per fixed level, in the order of liquGroups; this order is
            // also the order of the parent rows.
            List<TzNetClient.COAAssignmentGroup> liquidityGroups = new List<TzNetClient.COAAssignmentGroup>();
            
            foreach (TzLiquidityGroup grp in liquGroups)
            {
                liquidityGroups.Add(new TzNetClient.LiquidityCOAGroup(grp));
            }

            // resolve all posting grade groups
            ArrayList liquidityAccounts = new ArrayList();
            TzNetClient.COAItemManager coaMan = new TzNetClient.COAItemManager(TZ_CI);
            tzErrorLocal = coaMan.GetAssignmentItems(SQLTransaction.TableColumnToArray(dtCOA, TzCOATreeViewFilter.Account_FID), liquidityGroups, out liquidityAccounts);
            if (tzErrorLocal != TzCommandError.All_Ok)
            {
                return tzErrorLocal;
            }

            // get all accounts balances
            DataTable dtAccountsBalance = null;
            // The current balance is computed over the filter's date range, while the
            // previous-year balance below uses the full previous fiscal-year range.
            tzErrorLocal = TzReportCalculator.GetAccountsBalance(TZ_CI, liquidityAccounts, dateFrom, dateUntil, false, ref dtAccountsBalance);
            if (tzErrorLocal != TzCommandError.All_Ok)
            {
                return tzErrorLocal;
            }

            // get all accounts balances of previous year
            DataTable dtAccountsBalancePreviousYear = null;
            // With no separate previous year, dtAccountsBalancePreviousYear stays null and every
            // prevBalance remains 0.
            if (TZ_CI.FiscalYearID != TZ_CI.PreviousFiscalYearID)
            {
                tzErrorLocal = TzReportCalculator.GetAccountsBalance(TZ_CI, liquidityAccounts, dateFromPrevious, dateUntilPrevious, true, ref dtAccountsBalancePreviousYear);
                if (tzErrorLocal != TzCommandError.All_Ok)
                {
                    return tzErrorLocal;
                }
            }

            // check if the posting accounts are empty
            DataTable dtEmptyAccountsData = null;
            bool dmy = false;
            // dtEmptyAccountsData is read later when includeEmpty is false, so the returned error
            // is checked in that case; it is expected to have one row per account with an isEmpty
            // flag.
            tzErrorLocal = TransactionCommon.Posting.dbIsAccountsUsedInPostings(TZ_CI, 
                                                                 ref dtEmptyAccountsData, 
                                                                 ref dmy, 
                                                                 SQLTransaction.TableColumnToArray(dtAccountsBalance, "accountID"), 
                                                                 TZ_CI.FiscalYearID.ToString() + "," + TZ_CI.PreviousFiscalYearID.ToString());
            if (!includeEmpty && tzErrorLocal != TzCommandError.All_Ok)
            {
                return tzErrorLocal;
            }

            // fill lookup table
            m_dataMember = new DataTable("LiquidityGroup");
            // Parent table: one row per liquidity group, keyed by the group type cast to int and
            // named by the string resource of the group.
            m_dataMember.Columns.Add("liquidityGroupRel", System.Type.GetType("System.Int32"));
            m_dataMember.Columns.Add("name", System.Type.GetType("System.String"));

            DataTable dtCollectData = new DataTable("COAItem");
            dtCollectData.Columns.Add("liquidityGroupRel", System.Type.GetType("System.Int32"));
            dtCollectData.Columns.Add("code", System.Type.GetType("System.String"));
            dtCollectData.Columns.Add("name", System.Type.GetType("System.String"));
            dtCollectData.Columns.Add("balance", System.Type.GetType("System.Decimal"));
            dtCollectData.Columns.Add("prevBalance", System.Type.GetType("System.Decimal"));

            foreach (TzNetClient.LiquidityCOAGroup group in liquidityGroups)
            {
                DataRow drCurrLiqGroup = m_dataMember.NewRow();
                m_dataMember.Rows.Add(drCurrLiqGroup);
                drCurrLiqGroup["liquidityGroupRel"] = (int)group.LiquidityGroupType;
                string groupName = string.Empty;
                DataTable deprecatedRessourceTable = null;
                // A failed name lookup stops the whole report, even after earlier groups have been
                // added.
                tzErrorLocal = TZ_CI.dbGetStringByID(group.StringID, ref deprecatedRessourceTable, ref groupName);
                if (tzErrorLocal != TzCommandError.All_Ok)
	            {
		             return tzErrorLocal;
	            }

                drCurrLiqGroup["name"] = groupName;

                ArrayList al = group.GetAssignmentItems();
                al.Sort();
                foreach (TzNetClient.COAItem item in al)
                {
                    DataRow drCurrOutput = dtCollectData.NewRow();
                    dtCollectData.Rows.Add(drCurrOutput);

                    drCurrOutput["liquidityGroupRel"] = (int)group.LiquidityGroupType;
                    drCurrOutput["code"] = item.Code;
                    drCurrOutput["name"] = item.Name;

                    // Every resolved account needs a row in dtAccountsBalance, because dr[0] is
                    // read without a check.
                    DataRow[] dr = dtAccountsBalance.Select("accountID = " + item.AccountID);

                    // Asset balances keep their sign; all other types are negated. Example: a
                    // liability with balance -500 shows 500.
                    decimal balance = ((item.DBAccountType == TzAccountTypeEnum.Asset)) ? (decimal)dr[0]["balance"] : -((decimal)dr[0]["balance"]);
                    decimal prevBalance = 0.0m;
                    if (dtAccountsBalancePreviousYear != null)
                    {
                        DataRow[] dr2 = dtAccountsBalancePreviousYear.Select("accountID = " + item.AccountID);
                        prevBalance = (item.DBAccountType == TzAccountTypeEnum.Asset) ? (decimal)dr2[0]["balance"] : -((decimal)dr2[0]["balance"]);
                    }

                    // invert the value if this is a "original" account and the value doesnt match the account type
                    // e.g. liability account (usually cost, result = negative value because of -) but amount is positive = balance < 0 instead of balance > 0
                    // or asset accounts where the balance is a positive value by default
                    if (item.HasMirror || item.Type == TzTreeItemType.Group)
                    {
                        // For accounts with a mirror and for groups, a balance on the wrong side
                        // (liability above 0, asset below 0) is negated for groups and set to zero
                        // for other items. Example: a group asset at -200 becomes 200, and a plain
                        // asset with a mirror at -200 becomes 0.
                        if ((item.DBAccountType == TzAccountTypeEnum.Liability && balance > 0) || 
                            (item.DBAccountType == TzAccountTypeEnum.Asset && balance < 0))
                        {
                            // for the "group" account types, invert the balance to make it clear for the user this is a netto balance. 
                            // this is only applied for the group account types
                            if (item.Type == TzTreeItemType.Group)
                            {
                                balance = -balance;
                            }
                            else
                            {
                                balance = decimal.Zero;
                            }
                        }
                        else
                        {
                            // A group balance on the expected side is set to zero, so a group only
                            // shows the net amount that ended on the wrong side.
                            if (item.Type == TzTreeItemType.Group)
                            {
                                balance = decimal.Zero;
                            }
                        }

                        // The same rule is applied to the previous-year balance.
                        if ((item.DBAccountType == TzAccountTypeEnum.Liability && prevBalance > 0) || 
                            (item.DBAccountType == TzAccountTypeEnum.Asset && prevBalance < 0))
                        {
                            // for the "group" account types, invert the balance to make it clear for the user this is a netto balance. 
                            // this is only applied for the group account types
                            if (item.Type == TzTreeItemType.Group)
                            {
                                prevBalance = -prevBalance;
                            }
                            else
                            {
                                prevBalance = decimal.Zero;
                            }
                        }
                        else
                        {
                            if (item.Type == TzTreeItemType.Group)
                            {
                                prevBalance = decimal.Zero;
                            }
                        }
                    }

                    drCurrOutput["balance"] = balance;
                    drCurrOutput["prevBalance"] = prevBalance;

                    // if the balance is zero, we delete it again unless the include zero option is set
                    if (!includeZero && balance == 0 && prevBalance == 0)
                    {
                        dtCollectData.Rows.Remove(drCurrOutput);
                    }
                    // check for empty accounts
                    else if (!includeEmpty && (bool)dtEmptyAccountsData.Select("accountID = " + item.AccountID)[0]["isEmpty"])
                    {
                        dtCollectData.Rows.Remove(drCurrOutput);
                    }
                }
            }
            
            // The relation links each account row to its liquidity group row through
            // liquidityGroupRel.
            AddRelation(m_dataMember.Columns["liquidityGroupRel"], dtCollectData.Columns["liquidityGroupRel"]);
            TzReportBase.AddOutReportTable(TZ_CI, dtCollectData);
            
            return TzCommandError.All_Ok;
        }
        
        internal override TzReportType Type { get { return TzReportType.Liquidity_Levels; } }


        /// <summary>
        /// Lists the company's chart-of-accounts schemas as a filter table, ordered by IsDefault
        /// descending so a default schema comes first.
        /// </summary>
        internal override TzCommandError GetFilter(TzNetClient TZ_CI, DataTable dtFilter)
        {
            TzCommandError tzErrorLocal = base.GetFilter(TZ_CI, dtFilter);
            if (tzErrorLocal != TzCommandError.All_Ok)
            {
                return tzErrorLocal;
            }

            DataTable dt = null;
            TzDBManager dbMan = new TzDBManager(TZ_CI) { Table = TzTable.COASchema };
            dbMan.SelFlt = dbMan.SelFlt.All;
            dbMan.Criteria.Add(TzCOAFilter.Company_FID, TzSQLOperator.EqualTo, TZ_CI.ClientID, true);
            dbMan.Order.Add(TzCOAFilter.IsDefault, SortOrder.Descending);

            tzErrorLocal = dbMan.dbSelect(out dt);
            if (tzErrorLocal != TzCommandError.All_Ok)
            {
                return tzErrorLocal;
            }

            // The -1 placeholder is replaced by the first schema's coaID, which is a default one
            // when any exists. With no schemas the value stays -1.
            if ((int)FilterRow["coaFID"] == -1 && dt.Rows.Count > 0)
            {
                FilterRow["coaFID"] = dt.Rows[0]["coaID"];
            }

            TzReportBase.AddOutReportFilterTable(TZ_CI, dt);

            return TzCommandError.All_Ok;
        }
    }
}
