/*
 * Builds the depreciation table report: one parent row per depreciation group, and under each
 * group one child row per assigned account, showing the balance carried forward, purchases, sales
 * and their depreciation parts for two years. CreateFilter adds the group selection, where -1
 * means all groups, and the isPlaned flag to the filter. GetFilter loads the company's
 * depreciation groups, resets a selection that no longer matches any of them, and publishes the
 * list as a filter table. GetDataMember reads localized labels, fiscal-year dates, accounts,
 * balances and postings, then fills the output through GetAmounts. GetAmounts splits each
 * account's postings by debit side and by whether the contra account is a nominal depreciation
 * account.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

using IxtaVik;


namespace JalraRex
{
    class TzDepreciationTableReport : TzGLReport
    {
        /// <summary>
        /// Extends the base filter with two columns on the single filter row. The base result is
        /// checked first so that a failed base filter is returned unchanged, before any column is
        /// added.
        /// </summary>
        internal override IxtaVik.TzCommandError CreateFilter(TzNetClient TZ_CI)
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

            // Adding a column whose name already exists throws DuplicateNameException, so this
            // method relies on the filter table not yet holding these columns.
            m_reportFilter.Columns.Add("depreciationFID", System.Type.GetType("System.Int32"));
            m_reportFilter.Columns.Add("isPlaned", System.Type.GetType("System.Boolean"));
            DataRow dr = m_reportFilter.Rows[0];
            // -1 means no single group is chosen: GetDataMember then reads every depreciation
            // group of the company.
            dr["depreciationFID"] = -1;
            dr["isPlaned"] = true;

            return TzCommandError.All_Ok;
        }


        /// <summary>
        /// Loads every depreciation group of the current company (TZ_CI.ClientID) and hands the
        /// list out as a filter table. It also checks the stored group selection against that list.
        /// </summary>
        internal override TzCommandError GetFilter(TzNetClient TZ_CI, DataTable dtFilter)
        {
            TzCommandError tzErrorLocal = base.GetFilter(TZ_CI, dtFilter);

            if (tzErrorLocal != TzCommandError.All_Ok)
            {
                return tzErrorLocal;
            }

            TzDBManager dbMan = new TzDBManager(TZ_CI);
            DataTable dt = null;

            dbMan.Table = TzTable.Depreciation;
            dbMan.SelFlt = dbMan.SelFlt.All;
            dbMan.Criteria.Add(TzDepreciationFilter.Company_FID, TzSQLOperator.EqualTo, TZ_CI.ClientID, true);

            // The base GetFilter result has been checked above; tzErrorLocal now takes the
            // result of the select.
            tzErrorLocal = dbMan.dbSelect(out dt);
            if (tzErrorLocal != TzCommandError.All_Ok)
	        {
		         return tzErrorLocal;
	        }

            // A stored group ID that is not among the company's groups, for example 12 when only
            // groups 3 and 5 exist, is reset to -1 so that the report falls back to all groups.
            // The DataTable.Select expression concatenates the ID directly, which works for the
            // Int32 column.
            if ((int)FilterRow["depreciationFID"] != -1)
            {
                if (dt.Select("depreciationID = " + FilterRow["depreciationFID"]).Length == 0)
                {
                    FilterRow["depreciationFID"] = -1;
                }
            }

            // The full group list is published even when the selection was reset, so the filter
            // always offers every group of the company.
            TzReportBase.AddOutReportFilterTable(TZ_CI, dt);

            return tzErrorLocal;
        }
        
        
        /// <summary>
        /// Collects all report data in one pass, and any failing step returns its error at once.
        /// Steps: localized labels go into the filter row, two date ranges are read, depreciation
        /// groups and two sets of chart-of-accounts entries are loaded and resolved into assignment
        /// groups, then balances and postings for the current and previous years are fetched.
        /// Finally one output row is filled per account of each group. m_dataMember becomes the
        /// parent table and dtOutput the child, joined on depreciationRel.
        /// </summary>
        internal override TzCommandError GetDataMember(TzNetClient TZ_CI)
        {
            TzCommandError tzErrorLocal = TzCommandError.All_Ok;
            TzDBManager dbMan = new TzDBManager(TZ_CI);
            
            // localization
            string balance = "Balance";
            DataTable coRessource = null;
            // Each label starts with an English default and is passed by ref to dbGetStringByID,
            // using its own resource ID and the shared coRessource table. The first failure stops
            // the report before any label column is added.
            tzErrorLocal = TZ_CI.dbGetStringByID(96700, ref coRessource, ref balance);
            if (tzErrorLocal != TzCommandError.All_Ok)
	        {
		        return tzErrorLocal;
	        }
            
           string purchase = "Purchases";
            tzErrorLocal = TZ_CI.dbGetStringByID(96701, ref coRessource, ref purchase);
            if (tzErrorLocal != TzCommandError.All_Ok)
	        {
		        return tzErrorLocal;
	        }

            string sales = "Sales";
            tzErrorLocal = TZ_CI.dbGetStringByID(96702, ref coRessource, ref sales);
            if (tzErrorLocal != TzCommandError.All_Ok)
	        {
		        return tzErrorLocal;
	        }

            string balanceBeforeDepr = "Balance before depreciation";
            tzErrorLocal = TZ_CI.dbGetStringByID(96703, ref coRessource, ref balanceBeforeDepr);
            if (tzErrorLocal != TzCommandError.All_Ok)
	        {
		         return tzErrorLocal;
	        }

            string depreciation = "Depreciation";
            tzErrorLocal = TZ_CI.dbGetStringByID(96704, ref coRessource, ref depreciation);
            if (tzErrorLocal != TzCommandError.All_Ok)
	        {
		        return tzErrorLocal;
	        }

            string planed = "planed";
            tzErrorLocal = TZ_CI.dbGetStringByID(96705, ref coRessource, ref planed);
            if (tzErrorLocal != TzCommandError.All_Ok)
	        {
		        return tzErrorLocal;
	        }

            string balancePer = "Balance per";
            tzErrorLocal = TZ_CI.dbGetStringByID(96706, ref coRessource, ref balancePer);
            if (tzErrorLocal != TzCommandError.All_Ok)
	        {
		        return tzErrorLocal;
	        }

            string together = "together";
            tzErrorLocal = TZ_CI.dbGetStringByID(96707, ref coRessource, ref together);
            if (tzErrorLocal != TzCommandError.All_Ok)
	        {
		         return tzErrorLocal;
	        }

            // These columns are added on every call, so m_reportFilter must not already contain
            // them, or Add throws DuplicateNameException.
            m_reportFilter.Columns.Add("balanceLoc", System.Type.GetType("System.String"));
            m_reportFilter.Columns.Add("purchaseLoc", System.Type.GetType("System.String"));
            m_reportFilter.Columns.Add("salesLoc", System.Type.GetType("System.String"));
            m_reportFilter.Columns.Add("balanceBeforeDeprLoc", System.Type.GetType("System.String"));
            m_reportFilter.Columns.Add("depreciationLoc", System.Type.GetType("System.String"));
            m_reportFilter.Columns.Add("plannedLoc", System.Type.GetType("System.String"));
            m_reportFilter.Columns.Add("balancePerLoc", System.Type.GetType("System.String"));
            m_reportFilter.Columns.Add("togetherLoc", System.Type.GetType("System.String"));
            FilterRow["balanceLoc"] = balance;
            FilterRow["purchaseLoc"] = purchase;
            FilterRow["salesLoc"] = sales;
            FilterRow["balanceBeforeDeprLoc"] = balanceBeforeDepr;
            FilterRow["depreciationLoc"] = depreciation;
            FilterRow["plannedLoc"] = planed;
            FilterRow["balancePerLoc"] = balancePer;
            FilterRow["togetherLoc"] = together;

            // get the fiscal year dates
            int depFID = -1;
            // -1, the default from CreateFilter or the value GetFilter resets to, selects all
            // groups; any other value restricts every later query to that one group.
            depFID = (int)FilterRow["depreciationFID"];

            DateTime dateFromCurrent = DateTime.Now;
            DateTime dateUntilCurrent = DateTime.Now;
            // The first range is read for PreviousFiscalYearID and the second for
            // PrePreviousFiscalYearID. They later give the carried-forward balances of the current
            // columns and of the prev columns.
            tzErrorLocal = SQLTransaction.GetDates(TZ_CI, ref dateFromCurrent, ref dateUntilCurrent, TZ_CI.PreviousFiscalYearID);
            if (tzErrorLocal != TzCommandError.All_Ok)
	        {
		         return tzErrorLocal;
	        }
            
            DateTime dateFromPrevious = DateTime.Now;
            DateTime dateUntilPrevious = DateTime.Now;
            tzErrorLocal = SQLTransaction.GetDates(TZ_CI, ref dateFromPrevious, ref dateUntilPrevious, TZ_CI.PrePreviousFiscalYearID);
            if (tzErrorLocal != TzCommandError.All_Ok)
	        {
		        return tzErrorLocal;
	        }

            // load all available depreciation groups
            TzDataTable dt = null;

            dbMan.Table = TzTable.Depreciation;
            dbMan.SelFlt = dbMan.SelFlt.All;
            dbMan.Criteria.Add(TzDepreciationFilter.Company_FID, TzSQLOperator.EqualTo, TZ_CI.ClientID, true);
            // With depFID set, only that one group row is loaded, so only one DepreciationCOAGroup
            // is built below and the output holds a single parent row.
            if (depFID != -1)
            {
                dbMan.Criteria.Add(TzDepreciationFilter.PKey, TzSQLOperator.EqualTo, depFID, true);
            }

            tzErrorLocal = dbMan.dbSelect(out dt);
            if (tzErrorLocal != TzCommandError.All_Ok)
	        {
		         return tzErrorLocal;
	        }

            // load all posting grade accounts
            DataTable dtCOA = null;
            dbMan.Table = TzTable.COATreeView;
            // Only Account_FID is needed, because the IDs are passed on to
            // COAItemManager.GetAssignmentItems as an array.
            dbMan.SelFlt = dbMan.SelFlt.Empty | TzCOATreeViewFilter.Account_FID;
            dbMan.FrnFlt = dbMan.FrnFlt.Empty;
            if (depFID == -1)
            {
                // For all groups, any account with a depreciation assignment (Depreciation_FID
                // other than -1) is taken; otherwise only accounts assigned to depFID are taken.
                dbMan.Criteria.Add(TzCOATreeViewFrnFilter.Depreciation_FID, TzSQLOperator.NotEqualTo, -1, true);
            }
            else
            {
                dbMan.Criteria.Add(TzCOATreeViewFrnFilter.Depreciation_FID, TzSQLOperator.EqualTo, depFID, true);
            }
            // Is_Mirror = true selects the posting grade accounts whose balances and postings are
            // reported; the query below repeats the same criteria with Is_Mirror = false to get
            // the nominal depreciation accounts.
            dbMan.Criteria.Add(TzCOATreeViewFrnFilter.Is_Mirror, TzSQLOperator.EqualTo, true, true);
            dbMan.Criteria.Add(TzCOATreeViewFrnFilter.Company_FID, TzSQLOperator.EqualTo, TZ_CI.ClientID, true);

            tzErrorLocal = dbMan.dbSelect(out dtCOA);
            if (tzErrorLocal != TzCommandError.All_Ok)
	        {
		        return tzErrorLocal;
	        }

            // load all nominal depreciation accounts
            DataTable dtCOADepreciation = null;
            dbMan.Table = TzTable.COATreeView;
            dbMan.SelFlt = dbMan.SelFlt.Empty | TzCOATreeViewFilter.Account_FID;
            dbMan.FrnFlt = dbMan.FrnFlt.Empty;
            if (depFID == -1)
            {
                dbMan.Criteria.Add(TzCOATreeViewFrnFilter.Depreciation_FID, TzSQLOperator.NotEqualTo, -1, true);
            }
            else
            {
                dbMan.Criteria.Add(TzCOATreeViewFrnFilter.Depreciation_FID, TzSQLOperator.EqualTo, depFID, true);
            }
            dbMan.Criteria.Add(TzCOATreeViewFrnFilter.Is_Mirror, TzSQLOperator.EqualTo, false, true);
            dbMan.Criteria.Add(TzCOATreeViewFrnFilter.Company_FID, TzSQLOperator.EqualTo, TZ_CI.ClientID, true);

            tzErrorLocal = dbMan.dbSelect(out dtCOADepreciation);
            if (tzErrorLocal != TzCommandError.All_Ok)
	        {
		        return tzErrorLocal;
	        }

            // Two parallel lists hold one group per depreciation row, built from the same PKey.
            // depGroups collects posting grade accounts and drives the output; nominalDepGroups
            // collects depreciation accounts and is used by GetAmounts only to classify contra
            // accounts.
            List<TzNetClient.COAAssignmentGroup> depGroups = new List<TzNetClient.COAAssignmentGroup>();
            List<TzNetClient.COAAssignmentGroup> nominalDepGroups = new List<TzNetClient.COAAssignmentGroup>();

            // create posting grade groups for all available depreciation groups
            foreach (TzDataRow tzDR in dt.Rows)
            {
                depGroups.Add(new TzNetClient.DepreciationCOAGroup(tzDR.PKey.IntValue));
                nominalDepGroups.Add(new TzNetClient.DepreciationCOAGroup(tzDR.PKey.IntValue));
            }

            // resolve all posting grade groups
            ArrayList aryPostingGrades = new ArrayList();
            TzNetClient.COAItemManager coaMan = new TzNetClient.COAItemManager(TZ_CI);
            // GetAssignmentItems places the given account IDs into the matching groups and returns
            // the resolved account IDs in aryPostingGrades, which then restrict the balance and
            // posting queries.
            tzErrorLocal = coaMan.GetAssignmentItems(SQLTransaction.TableColumnToArray(dtCOA, TzCOATreeViewFilter.Account_FID), depGroups, out aryPostingGrades);
            if (tzErrorLocal != TzCommandError.All_Ok)
            {
                return tzErrorLocal;
            }

            // resolve all nominal depreciation groups
            ArrayList aryNominalDepreciations = new ArrayList();
            tzErrorLocal = coaMan.GetAssignmentItems(SQLTransaction.TableColumnToArray(dtCOADepreciation, TzCOATreeViewFilter.Account_FID), nominalDepGroups, out aryNominalDepreciations);
            if (tzErrorLocal != TzCommandError.All_Ok)
            {
                return tzErrorLocal;
            }

            // get all accounts balances
            DataTable dtAccountsBalance = null;
            DataTable dtAccounts = null;
            // If there is no separate previous fiscal year (PreviousFiscalYearID equals
            // FiscalYearID), no balance is computed over dates. Instead StartingBalance is read
            // straight from the Account table, and the loop below picks its source by checking
            // which of the two tables is non-null.
            if (TZ_CI.PreviousFiscalYearID != TZ_CI.FiscalYearID)
            {
                tzErrorLocal = TzReportCalculator.GetAccountsBalance(TZ_CI, aryPostingGrades, dateFromCurrent, dateUntilCurrent, true, ref dtAccountsBalance);
                if (tzErrorLocal != TzCommandError.All_Ok)
                {
                    return tzErrorLocal;
                }
            }
            else
            {
                dbMan.Table = TzTable.Account;
                dbMan.SelFlt = dbMan.SelFlt.Empty | TzAccountFilter.PKey | TzAccountFilter.StartingBalance | TzAccountFilter.Balance;
                dbMan.Criteria.Add(TzAccountFilter.PKey, TzSQLOperator.In, aryPostingGrades, true);
                tzErrorLocal = dbMan.dbSelect(out dtAccounts);
                if (tzErrorLocal != TzCommandError.All_Ok)
                {
                    return tzErrorLocal;
                }
            }

            // get the appropriate posting data
            DataTable dtPostings = null;
            dbMan.Table = TzTable.Posting;
            dbMan.SelFlt = dbMan.SelFlt.Empty
                | TzPostingFilter.Account_FID
                | TzPostingFilter.VATAccount_FID | TzPostingFilter.Amount
                | TzPostingFilter.VATAmount
                | TzPostingFilter.IsDebit
                | TzPostingFilter.ContraAccount_FID;
            // The grouped criteria yield (Account_FID IN accounts OR VATAccount_FID IN accounts),
            // so postings that reach an account only through its VAT side are included too.
            // GetAmounts then reads vatAmount for those rows.
            dbMan.Criteria.BeginGroup();
            dbMan.Criteria.Add(TzPostingFilter.Account_FID, TzSQLOperator.In, aryPostingGrades, true);
            dbMan.Criteria.GroupOperator(TzSQLGroupOperator.Or);
            dbMan.Criteria.Add(TzPostingFilter.VATAccount_FID, TzSQLOperator.In, aryPostingGrades, true);
            dbMan.Criteria.EndGroup();
            // Only postings of the current fiscal year count, opening postings are left out, and
            // rows whose SummaryType_FID is 8 are excluded.
            dbMan.Criteria.Add(TzPostingFrnFilter.FiscalYear_FID, TzSQLOperator.EqualTo, TZ_CI.FiscalYearID, true);
            dbMan.Criteria.Add(TzPostingFrnFilter.IsOpening, TzSQLOperator.EqualTo, false, true);
            dbMan.Criteria.Add(TzPostingFilter.SummaryType_FID, TzSQLOperator.NotEqualTo, 8, true);

            tzErrorLocal = dbMan.dbSelect(out dtPostings);
            if (tzErrorLocal != TzCommandError.All_Ok)
	        {
		        return tzErrorLocal;
	        }

            // get all accounts balances
            DataTable dtAccountsBalancePrevPrevYear = null;
            DataTable dtAccountsPrevPrevYear = null;
            // Same rule as for the current columns, one year back: the balance over the
            // pre-previous year's range is used only when that year differs from the previous one;
            // otherwise the account's StartingBalance is read.
            if (TZ_CI.PreviousFiscalYearID != TZ_CI.PrePreviousFiscalYearID)
            {
                tzErrorLocal = TzReportCalculator.GetAccountsBalance(TZ_CI, aryPostingGrades, dateFromPrevious, dateUntilPrevious, true, ref dtAccountsBalancePrevPrevYear);
                if (tzErrorLocal != TzCommandError.All_Ok)
                {
                    return tzErrorLocal;
                }
            }
            else
            {
                dbMan.Table = TzTable.Account;
                dbMan.SelFlt = dbMan.SelFlt.Empty | TzAccountFilter.PKey | TzAccountFilter.StartingBalance | TzAccountFilter.Balance;
                dbMan.Criteria.Add(TzAccountFilter.PKey, TzSQLOperator.In, aryPostingGrades, true);
                tzErrorLocal = dbMan.dbSelect(out dtAccountsPrevPrevYear);
                if (tzErrorLocal != TzCommandError.All_Ok)
                {
                    return tzErrorLocal;
                }
            }

            // get the appropriate posting data
            DataTable dtPostingsPreviousYear = null;
            // With no separate previous year, dtPostingsPreviousYear stays null, and GetAmounts
            // then returns zero for all four prev amounts.
            if (TZ_CI.PreviousFiscalYearID != TZ_CI.FiscalYearID)
            {
                dbMan.Table = TzTable.Posting;
                dbMan.SelFlt = dbMan.SelFlt.Empty
                    | TzPostingFilter.Account_FID
                    | TzPostingFilter.VATAccount_FID | TzPostingFilter.Amount
                    | TzPostingFilter.VATAmount
                    | TzPostingFilter.IsDebit
                    | TzPostingFilter.ContraAccount_FID;
                dbMan.Criteria.BeginGroup();
                dbMan.Criteria.Add(TzPostingFilter.Account_FID, TzSQLOperator.In, aryPostingGrades, true);
                dbMan.Criteria.GroupOperator(TzSQLGroupOperator.Or);
                dbMan.Criteria.Add(TzPostingFilter.VATAccount_FID, TzSQLOperator.In, aryPostingGrades, true);
                dbMan.Criteria.EndGroup();
                dbMan.Criteria.Add(TzPostingFrnFilter.FiscalYear_FID, TzSQLOperator.EqualTo, TZ_CI.PreviousFiscalYearID, true);
                dbMan.Criteria.Add(TzPostingFrnFilter.IsOpening, TzSQLOperator.EqualTo, false, true);
                dbMan.Criteria.Add(TzPostingFilter.SummaryType_FID, TzSQLOperator.NotEqualTo, 8, true);

                tzErrorLocal = dbMan.dbSelect(out dtPostingsPreviousYear);
                if (tzErrorLocal != TzCommandError.All_Ok)
                {
                    return tzErrorLocal;
                }
            }

            // Child table with one row per account and group. The prev columns repeat the current
            // ones for the previous fiscal year.
            DataTable dtOutput = new DataTable("DepreciationAccount");
            dtOutput.Columns.Add("depreciationRel", typeof(int));
            dtOutput.Columns.Add("code", typeof(string));
            dtOutput.Columns.Add("name", typeof(string));
            dtOutput.Columns.Add("balanceCF", typeof(decimal));
            dtOutput.Columns.Add("purchases", typeof(decimal));
            dtOutput.Columns.Add("purchasesDepreciation", typeof(decimal));
            dtOutput.Columns.Add("sales", typeof(decimal));
            dtOutput.Columns.Add("salesDepreciation", typeof(decimal));
            dtOutput.Columns.Add("prevBalanceCF", typeof(decimal));
            dtOutput.Columns.Add("prevPurchases", typeof(decimal));
            dtOutput.Columns.Add("prevPurchasesDepreciation", typeof(decimal));
            dtOutput.Columns.Add("prevSales", typeof(decimal));
            dtOutput.Columns.Add("prevSalesDepreciation", typeof(decimal));

            // The exported depreciation rows become the parent table. Renaming depreciationID to
            // depreciationRel gives parent and child the same key column name for the relation
            // added at the end.
            m_dataMember = dt.Export();
            m_dataMember.Columns["depreciationID"].ColumnName = "depreciationRel";

            foreach (TzNetClient.DepreciationCOAGroup group in depGroups)
            {
                // The group row is found by GroupType. Indexing [0] requires a matching row,
                // otherwise IndexOutOfRangeException is thrown.
                DataRow drDepreciation = m_dataMember.Select("depreciationRel = " + group.GroupType)[0];
                ArrayList al = group.GetAssignmentItems();
                // ArrayList.Sort uses the items' own comparison, so output rows within a group
                // follow the COAItem ordering.
                al.Sort();
                foreach (TzNetClient.COAItem item in al)
	            {
                    DataRow drCurrOutput = dtOutput.NewRow();
                    dtOutput.Rows.Add(drCurrOutput);

                    drCurrOutput["depreciationRel"] = drDepreciation["depreciationRel"];
                    drCurrOutput["code"] = item.Code;
                    drCurrOutput["name"] = item.Name;

                    decimal soll = 0;
                    decimal soll_depreciation = 0;
                    decimal haben = 0;
                    decimal haben_depreciation = 0;

                    decimal balanceCF;
                    decimal prevBalance;

                    // Each account must have a row in whichever balance table was loaded. A
                    // missing row makes Select return an empty array, and [0] throws.
                    if (dtAccountsBalance != null)
                    {
                        balanceCF = (decimal)dtAccountsBalance.Select("accountID = " + item.AccountID)[0]["balance"];
                    }
                    else
                    {
                        balanceCF = (decimal)dtAccounts.Select("accountID = " + item.AccountID)[0]["startingBalance"];
                    }
                    if (dtAccountsBalancePrevPrevYear != null)
                    {
                        prevBalance = (decimal)dtAccountsBalancePrevPrevYear.Select("accountID = " + item.AccountID)[0]["balance"];
                    }
                    else
                    {
                        prevBalance = (decimal)dtAccountsPrevPrevYear.Select("accountID = " + item.AccountID)[0]["startingBalance"];
                    }

                    drCurrOutput["balanceCF"] = balanceCF;
                    drCurrOutput["prevBalanceCF"] = prevBalance;

                    // The same GetAmounts call runs on current and on previous-year postings. Its
                    // four results land in the plain and the prev columns respectively.
                    GetAmounts(item, dtPostings, group, depGroups, nominalDepGroups, out soll, out soll_depreciation, out haben, out haben_depreciation);
       
                    decimal prevSoll = 0;
                    decimal prevSoll_depreciation = 0;
                    decimal prevHaben = 0;
                    decimal prevHaben_depreciation = 0;

                    GetAmounts(item, dtPostingsPreviousYear, group, depGroups, nominalDepGroups, out prevSoll, out prevSoll_depreciation, out prevHaben, out prevHaben_depreciation);

                    drCurrOutput["purchases"] = soll;
                    drCurrOutput["purchasesDepreciation"] = soll_depreciation;
                    drCurrOutput["sales"] = haben;
                    drCurrOutput["salesDepreciation"] = haben_depreciation;
                    drCurrOutput["prevPurchases"] = prevSoll;
                    drCurrOutput["prevPurchasesDepreciation"] = prevSoll_depreciation;
                    drCurrOutput["prevSales"] = prevHaben;
                    drCurrOutput["prevSalesDepreciation"] = prevHaben_depreciation;
	            }
            }

            // The relation nests each account row under its depreciation group row when the report
            // is rendered from m_dataMember and the output table.
            AddRelation(m_dataMember.Columns["depreciationRel"], dtOutput.Columns["depreciationRel"]);
            TzReportBase.AddOutReportTable(TZ_CI, dtOutput);

            return TzCommandError.All_Ok;
        }


        /// <summary>
        /// Sums one account's postings into four totals. Debit postings count as purchases and
        /// credit postings as sales, and each is split again into the depreciation total when the
        /// contra account is one of the nominal depreciation accounts. All outputs start at zero,
        /// so a null posting table, such as a missing previous year, yields zeros.
        /// </summary>
        private void GetAmounts(TzNetClient.COAItem item, DataTable dtPostings, TzNetClient.COAAssignmentGroup group, 
                                List<TzNetClient.COAAssignmentGroup> depGroups, 
                                List<TzNetClient.COAAssignmentGroup> nominalDepGroups, 
                                out decimal purchases, out decimal purchasesDepreciation, 
                                out decimal sales, out decimal salesDepreciation)
        {
            purchases = 0;
            purchasesDepreciation = 0;
            sales = 0;
            salesDepreciation = 0;
            if (dtPostings == null)
            {
                return;
            }
            // A posting is taken when the account appears either as its main account or as its VAT
            // account.
            DataRow[] drAcc = dtPostings.Select("accountFID = " + item.AccountID + "OR vatAccountFID = " + item.AccountID);
            foreach (DataRow dr in drAcc)
            {
                decimal currValue = 0;
                // A row matched through its main account contributes amount; a row matched only
                // through the VAT account contributes vatAmount. Example: amount 100, vatAmount 8,
                // vatAccountFID equal to the item's account and accountFID different gives 8.
                if ((int)dr["accountFID"] == item.AccountID)
                {
                    currValue = (decimal)dr["amount"];
                }
                else
                {
                    currValue = (decimal)dr["vatAmount"];
                }

                // check if this is a depreciation...
                TzNetClient.COAItem itemDep = null;
                // The search stops at the first nominal depreciation group that knows the contra
                // account; a null itemDep means the posting is an ordinary movement.
                foreach (TzNetClient.COAAssignmentGroup gr in nominalDepGroups)
                {
                    itemDep = gr.GetCOAItemByAccount((int)dr["contraAccountFID"]);
                    if (itemDep != null)
                    {
                        break;
                    }
                }

                // if yes, add it separately
                if (itemDep != null)
                {
                    // Example: a debit of 100 against a depreciation contra account raises
                    // purchasesDepreciation by 100, while a credit of 40 against any other account
                    // raises sales by 40.
                    if ((bool)dr["isDebit"])
                    {
                        purchasesDepreciation += currValue;
                    }
                    else
                    {
                        salesDepreciation += currValue;
                    }
                }
                else
                {
                    if ((bool)dr["isDebit"])
                    {
                        purchases += currValue;
                    }
                    else
                    {
                        sales += currValue;
                    }
                }
            }
        }


        internal override TzReportType Type
        {
            get { return TzReportType.Depreciation_Table; }
        }
    }
}
