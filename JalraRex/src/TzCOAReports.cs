/*
 * Builds chart-of-accounts reports on top of TzCOABaseReport. The plain variant has no amounts.
 * The technical variant adds account attributes, liquidity group text and assignment values to
 * each row the base produces. The periods variant fills up to three amount columns, each from
 * either an account balance over fiscal year dates or a sum of budget periods. The generic variant
 * has amounts and three extra boolean filter columns. For the periods report, CreateFilter adds
 * filter columns and defaults, and GetFilter resolves names, dates and flags from them.
 * GetDataMember then stores balance or budget tables in fields before calling the base, and
 * OnFillAmountFields reads those fields.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Data;

using IxtaVik;

namespace JalraRex
{
    #region COA reports

    /// <summary>
    /// Klasse fuer Kontenplan(Chart of Accounts) eines Finanzstammdatenpaketes
    /// </summary>
    internal class TzCOAReport : TzCOABaseReport
    {
        /// <summary>
        /// Identifies this report as the plain COA type; TzCOATechnicalReprot derives from it and
        /// overrides only this and GetDataMember.
        /// </summary>
        internal override TzReportType Type { get { return TzReportType.COA; } }

        /// <summary>
        /// Returning false tells the base report this chart carries no amount values; the technical
        /// subclass inherits this setting.
        /// </summary>
        protected override bool WithAmounts { get { return false; } }

    }

    /// <summary>
    /// Klasse fuer den Kontenplan für Ausdrucke aus der Finanzbuchhaltung.
    /// </summary>
    internal class TzCOATechnicalReprot : TzCOAReport
    {
        /// <summary>
        /// Reports the technical type; WithAmounts stays false, inherited from TzCOAReport.
        /// </summary>
        internal override TzReportType Type { get { return TzReportType.COATechnical; } }

        /// <summary>
        /// Lets the base fill m_dataMember, then widens each row with account and assignment data.
        /// It adds the extra columns, loads assignment rows for the base rows' tree nodes and the
        /// client's accounts, and fetches four localized liquidity group texts. It then copies
        /// matching values row by row. Any failing step returns its error at once, so m_dataMember
        /// may be left with the new columns but without filled values.
        /// </summary>
        internal override TzCommandError GetDataMember(TzNetClient TZ_CI)
        {
            TzCommandError err = base.GetDataMember(TZ_CI);
            if (err != TzCommandError.None)
                return err;

            // The columns are added only after the base call has built m_dataMember, since they
            // extend that table.
            m_dataMember.Columns.Add("accTypeName", typeof(string));
            m_dataMember.Columns.Add("vatCode", typeof(string));
            m_dataMember.Columns.Add("costCenterCode", typeof(string));
            m_dataMember.Columns.Add("isCcRequired", typeof(bool));
            m_dataMember.Columns.Add("isMoneyAcc", typeof(bool));
            m_dataMember.Columns.Add("inclInValuation", typeof(bool));
            m_dataMember.Columns.Add("noAccDetails", typeof(bool));
            m_dataMember.Columns.Add("noDirectPosting", typeof(bool));
            m_dataMember.Columns.Add("noZeroPrint", typeof(bool));
            // The assignment column names come from GetShortName, the same names the copy loop
            // uses as keys on both the assignment row and the report row, so each value lands in a
            // column of the same name.
            m_dataMember.Columns.Add(TzAttributProvider.GetShortName(TzAssignmentFrnFilter.StandardAccount), typeof(string));
            m_dataMember.Columns.Add(TzAttributProvider.GetShortName(TzAssignmentFrnFilter.StandardAccountName), typeof(string));
            m_dataMember.Columns.Add(TzAttributProvider.GetShortName(TzAssignmentFrnFilter.StandardTaxCode), typeof(string));
            m_dataMember.Columns.Add(TzAttributProvider.GetShortName(TzAssignmentFrnFilter.FinAction), typeof(string));
            // FinAccount is typed decimal, while the other assignment columns added here are
            // strings.
            m_dataMember.Columns.Add(TzAttributProvider.GetShortName(TzAssignmentFrnFilter.FinAccount), typeof(decimal));
            m_dataMember.Columns.Add(TzAttributProvider.GetShortName(TzAssignmentFrnFilter.BalanceSheetItem), typeof(string));
            m_dataMember.Columns.Add(TzAttributProvider.GetShortName(TzAssignmentFrnFilter.MainBalanceSheetItem), typeof(string));
            m_dataMember.Columns.Add(TzAttributProvider.GetShortName(TzAssignmentFrnFilter.ChargeCode), typeof(string));
            m_dataMember.Columns.Add(TzAttributProvider.GetShortName(TzAssignmentFrnFilter.CashFlowItem), typeof(string));
            m_dataMember.Columns.Add("liquidityGroupName", typeof(string));
            m_dataMember.Columns.Add("liquidityGroup", typeof(int));

            m_dataMember.Columns["accTypeName"].DefaultValue = string.Empty;
            m_dataMember.Columns["vatCode"].DefaultValue = string.Empty;
            m_dataMember.Columns["costCenterCode"].DefaultValue = string.Empty;
            m_dataMember.Columns["isCcRequired"].DefaultValue = false;
            m_dataMember.Columns["isMoneyAcc"].DefaultValue = false;
            m_dataMember.Columns["inclInValuation"].DefaultValue = false;
            // isInactiv is not among the columns added above, so this line relies on m_dataMember
            // already having that column from the base.
            m_dataMember.Columns["isInactiv"].DefaultValue = false;
            m_dataMember.Columns["noAccDetails"].DefaultValue = false;
            m_dataMember.Columns["noDirectPosting"].DefaultValue = false;
            m_dataMember.Columns["noZeroPrint"].DefaultValue = false;

            DataTable dtCoaTree = null;
            // One manager without a transaction is reused for both selects below, switching table
            // and filters between them.
            TzDBManager db = new TzDBManager(TZ_CI, useTransaction: false);
            db.Table = TzTable.Assignment;
            // Only the tree node FID and liquidity group FID are selected directly; FrnFlt.All
            // brings in the foreign assignment values copied into each row later.
            db.SelFlt = db.SelFlt.Empty | TzAssignmentFilter.CoaTreeViewFID | TzAssignmentFilter.LiquidityGroupFID;
            db.FrnFlt = db.FrnFlt.All;
            // Limits assignments to the tree nodes present in the report, taking every
            // uniqueIdetnificator value of m_dataMember as the IN list.
            db.Criteria.Add(TzAssignmentFilter.CoaTreeViewFID, TzSQLOperator.In, SQLTransaction.TableColumnToArray(m_dataMember, "uniqueIdetnificator"), true);

            err = db.dbSelect(out dtCoaTree);
            if (err != TzCommandError.None)
                return err;

            DataTable dtAccount = null;
            db.Table = TzTable.Account;
            // IsClosed is read so it can be stored as isInactiv, and IsKCAccount (a foreign field)
            // is needed to compute inclInValuation.
            db.SelFlt = db.SelFlt.Empty | TzAccountFilter.ID | TzAccountFilter.AccTypeID | TzAccountFilter.IsCCRequired | TzAccountFilter.IsMoneyAcc | TzAccountFilter.InclInValuation | TzAccountFilter.NoAccDetails | TzAccountFilter.NoDirectPosting | TzAccountFilter.NoZeroPrint | TzAccountFilter.IsClosed;
            db.FrnFlt = db.FrnFlt.Empty | TzAccountFrnFilter.AccTypeName | TzAccountFrnFilter.VatCode | TzAccountFrnFilter.CostCenterCode | TzAccountFrnFilter.IsKCAccount;
            db.Criteria.Add(TzAccountFrnFilter.ClientID, TzSQLOperator.Equal, TZ_CI.ClientID);
            // Passes the client's local language ID as the CheckLanguageIndex parameter for this
            // account select.
            db.SetParam(TzFieldParam.CheckLanguageIndex, TZ_CI.LocLanguageID);

            err = db.dbSelect(out dtAccount);
            if (err != TzCommandError.None)
                return err;

            // The same dtString is passed by ref to all four text lookups below.
            DataTable dtString = null;

            // Get liquidity group describtion
            string cashText = string.Empty;
            // All four liquidity group texts are fetched once before the loop, so the per-row work
            // needs no further database calls.
            err = TZ_CI.dbGetStringByID(TzAttributProvider.GetLocalizationAttribute(TzLiquidityGroup.Cash).LocalizationID, ref dtString, ref cashText);
            if (err != TzCommandError.None)
                return err;

            string otherCashText = string.Empty;
            err = TZ_CI.dbGetStringByID(TzAttributProvider.GetLocalizationAttribute(TzLiquidityGroup.OtherCash).LocalizationID, ref dtString, ref otherCashText);
            if (err != TzCommandError.None)
                return err;

            string cashEquivalentText = string.Empty;
            err = TZ_CI.dbGetStringByID(TzAttributProvider.GetLocalizationAttribute(TzLiquidityGroup.CashEquivalent).LocalizationID, ref dtString, ref cashEquivalentText);
            if (err != TzCommandError.None)
                return err;

            string unDefinedText = string.Empty;
            err = TZ_CI.dbGetStringByID(TzAttributProvider.GetLocalizationAttribute(TzLiquidityGroup.UnDefined).LocalizationID, ref dtString, ref unDefinedText);
            if (err != TzCommandError.None)
                return err;

            // Each report row is enriched in two independent parts, one from its tree node
            // assignment and one from its account.
            foreach (DataRow drata in m_dataMember.Rows)
            {
                // Coa tree
                DataRow[] drCoaTree = dtCoaTree.Select("coaTreeViewFID = " + drata["uniqueIdetnificator"]);
                if (drCoaTree.Length > 0)
                {
                    // Liquidity group text
                    switch ((TzLiquidityGroup)drCoaTree[0]["liquidityGroupFID"])
                    {
                        case TzLiquidityGroup.Cash:
                            drata["liquidityGroupName"] = cashText;
                            break;
                        case TzLiquidityGroup.OtherCash:
                            drata["liquidityGroupName"] = otherCashText;
                            break;
                        case TzLiquidityGroup.CashEquivalent:
                            drata["liquidityGroupName"] = cashEquivalentText;
                            break;
                        case TzLiquidityGroup.UnDefined:
                            drata["liquidityGroupName"] = unDefinedText;
                            break;
                    }

                    // Stores the numeric liquidity group FID next to its text, read through the
                    // short name of LiquidityGroupFID.
                    drata["liquidityGroup"] = drCoaTree[0][TzAttributProvider.GetShortName(TzAssignmentFilter.LiquidityGroupFID)];

                    // Assignments
                    drata[TzAttributProvider.GetShortName(TzAssignmentFrnFilter.StandardAccount)] = drCoaTree[0][TzAttributProvider.GetShortName(TzAssignmentFrnFilter.StandardAccount)];
                    drata[TzAttributProvider.GetShortName(TzAssignmentFrnFilter.StandardAccountName)] = drCoaTree[0][TzAttributProvider.GetShortName(TzAssignmentFrnFilter.StandardAccountName)];
                    drata[TzAttributProvider.GetShortName(TzAssignmentFrnFilter.StandardTaxCode)] = drCoaTree[0][TzAttributProvider.GetShortName(TzAssignmentFrnFilter.StandardTaxCode)];
                    drata[TzAttributProvider.GetShortName(TzAssignmentFrnFilter.FinAction)] = drCoaTree[0][TzAttributProvider.GetShortName(TzAssignmentFrnFilter.FinAction)];
                    drata[TzAttributProvider.GetShortName(TzAssignmentFrnFilter.FinAccount)] = drCoaTree[0][TzAttributProvider.GetShortName(TzAssignmentFrnFilter.FinAccount)];
                    drata[TzAttributProvider.GetShortName(TzAssignmentFrnFilter.BalanceSheetItem)] = drCoaTree[0][TzAttributProvider.GetShortName(TzAssignmentFrnFilter.BalanceSheetItem)];
                    drata[TzAttributProvider.GetShortName(TzAssignmentFrnFilter.MainBalanceSheetItem)] = drCoaTree[0][TzAttributProvider.GetShortName(TzAssignmentFrnFilter.MainBalanceSheetItem)];
                    drata[TzAttributProvider.GetShortName(TzAssignmentFrnFilter.ChargeCode)] = drCoaTree[0][TzAttributProvider.GetShortName(TzAssignmentFrnFilter.ChargeCode)];
                    drata[TzAttributProvider.GetShortName(TzAssignmentFrnFilter.CashFlowItem)] = drCoaTree[0][TzAttributProvider.GetShortName(TzAssignmentFrnFilter.CashFlowItem)];
                }

                // Account
                if ((int)drata["accountFID"] != -1)
                {
                    // Finds the account among the client's accounts; if none matches, the account
                    // columns stay as they are.
                    DataRow[] drAccount = dtAccount.Select("accountID = " + drata["accountFID"]);
                    if (drAccount.Length > 0)
                    {
                        drata["accTypeName"] = drAccount[0]["accTypeName"];
                        drata["vatCode"] = drAccount[0]["vatCode"];
                        drata["costCenterCode"] = drAccount[0]["costCenterCode"];
                        drata["isCcRequired"] = drAccount[0]["isCcRequired"];
                        drata["isMoneyAcc"] = drAccount[0]["isMoneyAcc"];
                        // Valuation is reported only for accounts that are included in valuation
                        // and are not KC accounts; for example inclInValuation true with
                        // isKCAccount true gives false.
                        drata["inclInValuation"] = ((bool)drAccount[0]["inclInValuation"] && !((bool)drAccount[0]["isKCAccount"]));
                        // The account's closed flag is shown as the row's inactive flag.
                        drata["isInactiv"] = drAccount[0]["isClosed"];
                        drata["noAccDetails"] = drAccount[0]["noAccDetails"];
                        drata["noDirectPosting"] = drAccount[0]["noDirectPosting"];
                        drata["noZeroPrint"] = drAccount[0]["noZeroPrint"];
                    }
                }
            }
            // Success is returned only after every row has been processed.
            return TzCommandError.None;
        }
    }

    /// <summary>
    /// Klasse fuer Kontenplan(Chart of Accounts) fuer Budgetperiodenvergleich
    /// </summary>
    class TzCOAPeriodsReprot : TzCOABaseReport
    {
        /// <summary>
        /// Balance tables for the three amount columns. GetDataMember fills one only when that
        /// column is selected and has no budget, and OnFillAmountFields treats a null table as no
        /// balance source.
        /// </summary>
        DataTable dtFirstBalance;
        DataTable dtSecondBalance;
        DataTable dtThirdBalance;

        /// <summary>
        /// Budget period tables for the three amount columns, filled by GetDataMember only when
        /// that column is selected and has a budget.
        /// </summary>
        DataTable dtFirstBudget;
        DataTable dtSecondBudget;
        DataTable dtThirdBudget;

        internal override TzReportType Type
        {
            get { return TzReportType.COAPeriods; }
        }

        /// <summary>
        /// One amount column per compared period; OnGetCompareField maps each name to its
        /// compareAmount counterpart.
        /// </summary>
        protected override string[] AmountFields
        {
            get
            {
                return new string[] { "amount1", "amount2", "amount3" };
            }
        }

        /// <summary>
        /// Adds per-column filter settings for three periods: balance or budget choice,
        /// carry-forward flag, date range, fiscal year, budget, display name and selection flag. It
        /// sets defaults so all three columns start on the current fiscal year's dates and ID with
        /// no budget. isBalance, periodName and isPeriodSelected are left unset here; GetFilter
        /// computes them.
        /// </summary>
        internal override TzCommandError CreateFilter(TzNetClient TZ_CI)
        {
            TzCommandError tzCmdError = base.CreateFilter(TZ_CI);
            if (tzCmdError != TzCommandError.None)
                return tzCmdError;

            m_reportFilter.Columns.Add("isBalance1", typeof(bool));
            m_reportFilter.Columns.Add("isBalance2", typeof(bool));
            m_reportFilter.Columns.Add("isBalance3", typeof(bool));

            m_reportFilter.Columns.Add("isBalanceCF1", typeof(bool));
            m_reportFilter.Columns.Add("isBalanceCF2", typeof(bool));
            m_reportFilter.Columns.Add("isBalanceCF3", typeof(bool));

            m_reportFilter.Columns.Add("dateFrom1", typeof(DateTime));
            m_reportFilter.Columns.Add("dateUntil1", typeof(DateTime));
            m_reportFilter.Columns.Add("dateFrom2", typeof(DateTime));
            m_reportFilter.Columns.Add("dateUntil2", typeof(DateTime));
            m_reportFilter.Columns.Add("dateFrom3", typeof(DateTime));
            m_reportFilter.Columns.Add("dateUntil3", typeof(DateTime));

            m_reportFilter.Columns.Add("firstFiscalYearFID", typeof(int));
            m_reportFilter.Columns.Add("secondFiscalYearFID", typeof(int));
            m_reportFilter.Columns.Add("thirdFiscalYearFID", typeof(int));

            m_reportFilter.Columns.Add("firstBudgetFID", typeof(int));
            m_reportFilter.Columns.Add("secondBudgetFID", typeof(int));
            m_reportFilter.Columns.Add("thirdBudgetFID", typeof(int));

            m_reportFilter.Columns.Add("periodName1", typeof(string));
            m_reportFilter.Columns.Add("periodName2", typeof(string));
            m_reportFilter.Columns.Add("periodName3", typeof(string));

            m_reportFilter.Columns.Add("isPeriodSelected1", typeof(bool));
            m_reportFilter.Columns.Add("isPeriodSelected2", typeof(bool));
            m_reportFilter.Columns.Add("isPeriodSelected3", typeof(bool));

            // With these false, OnFillAmountFields reads the balance column rather than balanceCF.
            FilterRow["isBalanceCF1"] = false;
            FilterRow["isBalanceCF2"] = false;
            FilterRow["isBalanceCF3"] = false;

            // Placeholder values; GetDates overwrites both by ref, and on failure the method
            // returns before they are used.
            DateTime fiscalDateFrom = DateTime.Now;
            DateTime fiscalDateUntil = DateTime.Now;

            tzCmdError = SQLTransaction.GetDates(TZ_CI, ref fiscalDateFrom, ref fiscalDateUntil);
            if (tzCmdError != TzCommandError.None)
                return tzCmdError;

            FilterRow["dateFrom1"] = fiscalDateFrom;
            FilterRow["dateUntil1"] = fiscalDateUntil;
            FilterRow["dateFrom2"] = fiscalDateFrom;
            FilterRow["dateUntil2"] = fiscalDateUntil;
            FilterRow["dateFrom3"] = fiscalDateFrom;
            FilterRow["dateUntil3"] = fiscalDateUntil;

            FilterRow["firstFiscalYearFID"] = TZ_CI.FiscalYearID;
            FilterRow["secondFiscalYearFID"] = TZ_CI.FiscalYearID;
            FilterRow["thirdFiscalYearFID"] = TZ_CI.FiscalYearID;

            // A budget FID of -1 means the column shows a fiscal year balance instead of a budget.
            FilterRow["firstBudgetFID"] = -1;
            FilterRow["secondBudgetFID"] = -1;
            FilterRow["thirdBudgetFID"] = -1;

            // tzCmdError is None at this point, since every earlier failure has already returned.
            return tzCmdError;
        }

        /// <summary>
        /// After the base reads the filter, loads the client's fiscal years and budgets and
        /// resolves each column's display name. The name comes from the budget if one is set,
        /// otherwise from the fiscal year, and an unknown ID is reset to -1 with an empty name. It
        /// then copies dates from the fiscal year, derives the balance and selection flags, and
        /// adds both lookup tables to the output filter.
        /// </summary>
        internal override TzCommandError GetFilter(TzNetClient TZ_CI, DataTable dtFilter)
        {
            TzCommandError tzCmdError = base.GetFilter(TZ_CI, dtFilter);
            if (tzCmdError != TzCommandError.None)
                return tzCmdError;

            TzDBManager db = new TzDBManager(TZ_CI, useTransaction: false);

            DataTable dtFiscalYear = null;
            db.Table = TzTable.FiscalYear;
            db.SelFlt = db.SelFlt.All;
            db.Criteria.Add(TzFiscalYearFilter.ClientID, TzSQLOperator.Equal, TZ_CI.ClientID);
            // Fiscal years are ordered by end date, the order they have in the AllFiscalYears
            // table added to the output.
            db.Order.Add(TzFiscalYearFilter.EndDate);
            tzCmdError = db.dbSelect(out dtFiscalYear);
            if (tzCmdError != TzCommandError.None)
                return tzCmdError;

            DataTable dtBudget = null;
            db.Table = TzTable.Budget;
            db.SelFlt = db.SelFlt.All;
            db.Criteria.Add(TzBudgetFrnFilter.ClientID, TzSQLOperator.Equal, TZ_CI.ClientID);

            tzCmdError = db.dbSelect(out dtBudget);
            if (tzCmdError != TzCommandError.None)
                return tzCmdError;

            // Column 1 without a budget takes its name from the fiscal year. For example,
            // firstFiscalYearFID 7 with a fiscal year row 7 gives that row's name; with no row 7
            // the fiscal year becomes -1 and the name empty.
            if ((int)FilterRow["firstBudgetFID"] == -1)
            {
                DataRow[] drFiscalYearFilter = dtFiscalYear.Select("fiscalYearID = " + FilterRow["firstFiscalYearFID"]);
                if (drFiscalYearFilter.Length > 0)
                {
                    FilterRow["periodName1"] = drFiscalYearFilter[0]["name"];
                }
                else
                {
                    FilterRow["firstFiscalYearFID"] = -1;
                    FilterRow["periodName1"] = string.Empty;
                }
            }
            else
            {
                // Column 1 with a budget takes the budget's name; an unknown budget ID is reset to
                // -1, so the column falls back to a fiscal year balance with an empty name.
                DataRow[] drBudgetFilter = dtBudget.Select("budgetID = " + FilterRow["firstBudgetFID"]);
                if (drBudgetFilter.Length > 0)
                {
                    FilterRow["periodName1"] = drBudgetFilter[0]["name"];
                }
                else
                {
                    FilterRow["firstBudgetFID"] = -1;
                    FilterRow["periodName1"] = string.Empty;
                }
            }

            // Column 2 follows the same name rules as column 1.
            if ((int)FilterRow["secondBudgetFID"] == -1)
            {
                DataRow[] drFiscalYearFilter = dtFiscalYear.Select("fiscalYearID = " + FilterRow["secondFiscalYearFID"]);
                if (drFiscalYearFilter.Length > 0)
                {
                    FilterRow["periodName2"] = drFiscalYearFilter[0]["name"];
                }
                else
                {
                    FilterRow["secondFiscalYearFID"] = -1;
                    FilterRow["periodName2"] = string.Empty;
                }
            }
            else
            {
                DataRow[] drBudgetFilter = dtBudget.Select("budgetID = " + FilterRow["secondBudgetFID"]);
                if (drBudgetFilter.Length > 0)
                {
                    FilterRow["periodName2"] = drBudgetFilter[0]["name"];
                }
                else
                {
                    FilterRow["secondBudgetFID"] = -1;
                    FilterRow["periodName2"] = string.Empty;
                }
            }

            // Column 3 follows the same name rules as column 1.
            if ((int)FilterRow["thirdBudgetFID"] == -1)
            {
                DataRow[] drFiscalYearFilter = dtFiscalYear.Select("fiscalYearID = " + FilterRow["thirdFiscalYearFID"]);
                if (drFiscalYearFilter.Length > 0)
                {
                    FilterRow["periodName3"] = drFiscalYearFilter[0]["name"];
                }
                else
                {
                    FilterRow["thirdFiscalYearFID"] = -1;
                    FilterRow["periodName3"] = string.Empty;
                }
            }
            else
            {
                DataRow[] drBudgetFilter = dtBudget.Select("budgetID = " + FilterRow["thirdBudgetFID"]);
                if (drBudgetFilter.Length > 0)
                {
                    FilterRow["periodName3"] = drBudgetFilter[0]["name"];
                }
                else
                {
                    FilterRow["thirdBudgetFID"] = -1;
                    FilterRow["periodName3"] = string.Empty;
                }
            }

            // Zusätzlich die Daten als Zusatz im Filter speichern

            DataRow[] drFirstFYFilter = dtFiscalYear.Select("fiscalYearID = " + FilterRow["firstFiscalYearFID"]);
            if (drFirstFYFilter.Length > 0)
            {
                FilterRow["dateFrom1"] = drFirstFYFilter[0]["dateFrom"];
                FilterRow["dateUntil1"] = drFirstFYFilter[0]["dateUntil"];
            }
            else
            {
                FilterRow["firstFiscalYearFID"] = -1;
                FilterRow["periodName1"] = string.Empty;
            }

            DataRow[] drSecondFYFilter = dtFiscalYear.Select("fiscalYearID = " + FilterRow["secondFiscalYearFID"]);
            if (drSecondFYFilter.Length > 0)
            {
                FilterRow["dateFrom2"] = drSecondFYFilter[0]["dateFrom"];
                FilterRow["dateUntil2"] = drSecondFYFilter[0]["dateUntil"];
            }
            else
            {
                FilterRow["secondFiscalYearFID"] = -1;
                FilterRow["periodName2"] = string.Empty;
            }

            DataRow[] drThirdFYFilter = dtFiscalYear.Select("fiscalYearID = " + FilterRow["thirdFiscalYearFID"]);
            if (drThirdFYFilter.Length > 0)
            {
                FilterRow["dateFrom3"] = drThirdFYFilter[0]["dateFrom"];
                FilterRow["dateUntil3"] = drThirdFYFilter[0]["dateUntil"];
            }
            else
            {
                FilterRow["thirdFiscalYearFID"] = -1;
                FilterRow["periodName3"] = string.Empty;
            }

            // A column counts as a balance exactly when no budget FID remains after the checks
            // above.
            FilterRow["isBalance1"] = (int)FilterRow["firstBudgetFID"] == -1;
            FilterRow["isBalance2"] = (int)FilterRow["secondBudgetFID"] == -1;
            FilterRow["isBalance3"] = (int)FilterRow["thirdBudgetFID"] == -1;

            // A column is selected if either a budget or a fiscal year survived validation; with
            // both at -1, GetDataMember skips it and its amount stays 0.
            FilterRow["isPeriodSelected1"] = ((int)FilterRow["firstBudgetFID"] != -1 || (int)FilterRow["firstFiscalYearFID"] != -1);
            FilterRow["isPeriodSelected2"] = ((int)FilterRow["secondBudgetFID"] != -1 || (int)FilterRow["secondFiscalYearFID"] != -1);
            FilterRow["isPeriodSelected3"] = ((int)FilterRow["thirdBudgetFID"] != -1 || (int)FilterRow["thirdFiscalYearFID"] != -1);

            // Naming the tables sets the names under which AddOutReportFilterTable receives them.
            dtFiscalYear.TableName = "AllFiscalYears";
            dtBudget.TableName = "AllBudgets";

            AddOutReportFilterTable(TZ_CI, dtFiscalYear);
            AddOutReportFilterTable(TZ_CI, dtBudget);

            return TzCommandError.None;
        }

        /// <summary>
        /// Loads the client's account IDs, then for each selected column either computes balances
        /// over its dates or loads its budget's periods into the matching field, and only then
        /// calls the base. The base call comes last because OnFillAmountFields reads those fields,
        /// and any error returns before the base is reached.
        /// </summary>
        internal override TzCommandError GetDataMember(TzNetClient TZ_CI)
        {
            TzCommandError tzCmdError = TzCommandError.None;

            DataTable dtAccount = null;

            TzDBManager db = new TzDBManager(TZ_CI, useTransaction: false);
            db.Table = TzTable.Account;
            db.SelFlt = db.SelFlt.Empty | TzAccountFilter.ID;
            db.Criteria.Add(TzAccountFrnFilter.ClientID, TzSQLOperator.Equal, TZ_CI.ClientID);
            tzCmdError = db.dbSelect(out dtAccount);
            if (tzCmdError != TzCommandError.None)
                return tzCmdError;

            // The same account ID list is used for all three balance calculations.
            IList accountIdList = SQLTransaction.TableColumnToArray(dtAccount, TzAccountFilter.ID);

            /********** Calculate first Balance OR Budget **********/
            if ((bool)FilterRow["isPeriodSelected1"])
            {
                if ((int)FilterRow["firstBudgetFID"] == -1)
                {
                    // Balances for every client account between dateFrom1 and dateUntil1 are
                    // written into dtFirstBalance by ref.
                    tzCmdError = TzReportCalculator.GetAccountsBalance(TZ_CI, accountIdList, (DateTime)FilterRow["dateFrom1"], (DateTime)FilterRow["dateUntil1"], ref dtFirstBalance);
                    if (tzCmdError != TzCommandError.None)
                        return tzCmdError;
                }
                else
                {
                    // All periods of the chosen budget are loaded; GetBudget later filters them by
                    // account and by the column's months.
                    db.Table = TzTable.BudgetPeriod;
                    db.SelFlt = db.SelFlt.All;
                    db.Criteria.Add(TzBudgetPeriodFilter.BudgetFID, TzSQLOperator.Equal, (int)FilterRow["firstBudgetFID"]);

                    tzCmdError = db.dbSelect(out dtFirstBudget);
                    if (tzCmdError != TzCommandError.None)
                        return tzCmdError;
                }
            }

            /********** Calculate second Balance OR Budget **********/
            if ((bool)FilterRow["isPeriodSelected2"])
            {
                // Column 2 uses the same balance-or-budget choice as column 1, with its own dates
                // and budget FID.
                if ((int)FilterRow["secondBudgetFID"] == -1)
                {
                    tzCmdError = TzReportCalculator.GetAccountsBalance(TZ_CI, accountIdList, (DateTime)FilterRow["dateFrom2"], (DateTime)FilterRow["dateUntil2"], ref dtSecondBalance);
                    if (tzCmdError != TzCommandError.None)
                        return tzCmdError;
                }
                else
                {
                    db.Table = TzTable.BudgetPeriod;
                    db.SelFlt = db.SelFlt.All;
                    db.Criteria.Add(TzBudgetPeriodFilter.BudgetFID, TzSQLOperator.Equal, (int)FilterRow["secondBudgetFID"]);

                    tzCmdError = db.dbSelect(out dtSecondBudget);
                    if (tzCmdError != TzCommandError.None)
                        return tzCmdError;
                }
            }

            /********** Calculate third Balance OR Budget **********/
            if ((bool)FilterRow["isPeriodSelected3"])
            {
                // Column 3 uses the same balance-or-budget choice as column 1, with its own dates
                // and budget FID.
                if ((int)FilterRow["thirdBudgetFID"] == -1)
                {
                    tzCmdError = TzReportCalculator.GetAccountsBalance(TZ_CI, accountIdList, (DateTime)FilterRow["dateFrom3"], (DateTime)FilterRow["dateUntil3"], ref dtThirdBalance);
                    if (tzCmdError != TzCommandError.None)
                        return tzCmdError;
                }
                else
                {
                    db.Table = TzTable.BudgetPeriod;
                    db.SelFlt = db.SelFlt.All;
                    db.Criteria.Add(TzBudgetPeriodFilter.BudgetFID, TzSQLOperator.Equal, (int)FilterRow["thirdBudgetFID"]);

                    tzCmdError = db.dbSelect(out dtThirdBudget);
                    if (tzCmdError != TzCommandError.None)
                        return tzCmdError;
                }
            }

            // Building the data rows comes after all source tables are loaded, since the amount
            // fields are filled from them.
            tzCmdError = base.GetDataMember(TZ_CI);
            if (tzCmdError != TzCommandError.None)
                return tzCmdError;

            return TzCommandError.None;
        }

        /// <summary>
        /// Resets the three amounts to 0, then fills each from its balance table and afterwards
        /// from its budget table, so a column with both loaded ends with the budget value. Each
        /// balance lookup takes element [0] of the Select, so an account without a row in a loaded
        /// balance table throws instead of yielding 0.
        /// </summary>
        protected override TzCommandError OnFillAmountFields(int accountFID, DataRow drAccount)
        {
            drAccount["amount1"] = 0;
            drAccount["amount2"] = 0;
            drAccount["amount3"] = 0;

            if (dtFirstBalance != null)
            {
                // isBalanceCF1 picks the balanceCF column instead of balance; CreateFilter starts
                // it as false.
                if ((bool)FilterRow["isBalanceCF1"])
                    drAccount["amount1"] = dtFirstBalance.Select("accountID = " + accountFID)[0]["balanceCF"];
                else
                    drAccount["amount1"] = dtFirstBalance.Select("accountID = " + accountFID)[0]["balance"];
            }

            if (dtSecondBalance != null)
            {
                if ((bool)FilterRow["isBalanceCF2"])
                    drAccount["amount2"] = dtSecondBalance.Select("accountID = " + accountFID)[0]["balanceCF"];
                else
                    drAccount["amount2"] = dtSecondBalance.Select("accountID = " + accountFID)[0]["balance"];
            }

            if (dtThirdBalance != null)
            {
                if ((bool)FilterRow["isBalanceCF3"])
                    drAccount["amount3"] = dtThirdBalance.Select("accountID = " + accountFID)[0]["balanceCF"];
                else
                    drAccount["amount3"] = dtThirdBalance.Select("accountID = " + accountFID)[0]["balance"];
            }

            if (dtFirstBudget != null)
            {
                // The budget sum is limited to the months between dateFrom1 and dateUntil1 and
                // sign-adjusted by the account's isCredit flag.
                drAccount["amount1"] = GetBudget(dtFirstBudget, drAccount, accountFID, (DateTime)FilterRow["dateFrom1"], (DateTime)FilterRow["dateUntil1"]);
            }

            if (dtSecondBudget != null)
            {
                drAccount["amount2"] = GetBudget(dtSecondBudget, drAccount, accountFID, (DateTime)FilterRow["dateFrom2"], (DateTime)FilterRow["dateUntil2"]);
            }

            if (dtThirdBudget != null)
            {
                drAccount["amount3"] = GetBudget(dtThirdBudget, drAccount, accountFID, (DateTime)FilterRow["dateFrom3"], (DateTime)FilterRow["dateUntil3"]);
            }

            // The base implementation runs after the three amounts are set.
            return base.OnFillAmountFields(accountFID, drAccount);
        }

        /// <summary>
        /// Methode liest die Daten der Tabelle Budget Periode ein.
        /// </summary>
        /// <param name="dtBudgetPeriod">
        /// DataTable von Budget Periode.
        /// </param>
        /// <param name="drAccount">
        /// DataRow von Account.
        /// </param>
        /// <param name="accountFID">
        /// FID vom Account.
        /// </param>
        /// <param name="dateFrom">
        /// Startdatum von Budget Periode.
        /// </param>
        /// <param name="dateUntil">
        /// Endatum von Budget Periode.
        /// </param>
        /// <returns>
        /// Budget als decimal.
        /// </returns>
        private static decimal GetBudget(DataTable dtBudgetPeriod, DataRow drAccount, int accountFID, DateTime dateFrom, DateTime dateUntil)
        {
            // Sums this account's budget period amounts whose year and month fall within dateFrom
            // to dateUntil inclusive; the day is ignored. For example, with a range from March of
            // year N to February of year N+1, a period in January of N+1 passes both checks, while
            // one in February of N is skipped by the first.
            decimal budgetAmount = 0;

            foreach (DataRow dr in dtBudgetPeriod.Select("accountFID = " + accountFID))
            {
                // Lower bound: in the start year the month must be at least the start month; any
                // earlier year is skipped.
                if (((DateTime)dr["periodDate"]).Year == dateFrom.Year)
                {
                    if (((DateTime)dr["periodDate"]).Month < dateFrom.Month)
                        continue;
                }
                else if (((DateTime)dr["periodDate"]).Year < dateFrom.Year)
                    continue;

                // Upper bound: in the end year the month must be at most the end month; any later
                // year is skipped.
                if (((DateTime)dr["periodDate"]).Year == dateUntil.Year)
                {
                    if (((DateTime)dr["periodDate"]).Month > dateUntil.Month)
                        continue;
                }
                else if (((DateTime)dr["periodDate"]).Year > dateUntil.Year)
                    continue;

                budgetAmount += (decimal)dr["amount"];
            }

            // For credit accounts the sign is flipped: a sum of 150 becomes -150 and -20 becomes
            // 20, while 0 stays 0. Other accounts keep the sum's sign.
            if ((bool)drAccount["isCredit"])
            {
                if (budgetAmount > 0)
                    budgetAmount = -Math.Abs(budgetAmount);
                else
                    budgetAmount = Math.Abs(budgetAmount);
            }

            // decimal.Round with two places uses banker's rounding by default, so 10.125 becomes
            // 10.12.
            return decimal.Round(budgetAmount, 2);
        }

        /// <summary>
        /// Maps each amount column to its compare column, for example amount2 to compareAmount2;
        /// any other field name goes to the base.
        /// </summary>
        protected override string OnGetCompareField(string fieldName)
        {
            switch (fieldName)
            {
                case "amount1": return "compareAmount1";
                case "amount2": return "compareAmount2";
                case "amount3": return "compareAmount3";
            }

            return base.OnGetCompareField(fieldName);
        }
    }

    #endregion

    #region GenericReports

    /// <summary>
    /// Klasse fuer generischen Kontenplan(Chart of Accounts)
    /// </summary>
    internal class TzCOAGenericReport : TzCOABaseReport
    {
        /// <summary>
        /// Adds three boolean filter columns and sets them to false on the first filter row, so the
        /// base must already have created that row.
        /// </summary>
        internal override TzCommandError CreateFilter(TzNetClient TZ_CI)
        {
            TzCommandError tzCmdError = base.CreateFilter(TZ_CI);
            if (tzCmdError != TzCommandError.None)
                return tzCmdError;

            m_reportFilter.Columns.Add("useForFC", typeof(bool));
            m_reportFilter.Columns.Add("useForDifference", typeof(bool));
            m_reportFilter.Columns.Add("useForBudget", typeof(bool));

            m_reportFilter.Rows[0]["useForFC"] = false;
            m_reportFilter.Rows[0]["useForDifference"] = false;
            m_reportFilter.Rows[0]["useForBudget"] = false;

            return TzCommandError.None;
        }

        /// <summary>
        /// Unlike TzCOAReport, this generic chart asks the base to include amounts.
        /// </summary>
        protected override bool WithAmounts
        {
            get { return true; }
        }

        internal override TzReportType Type
        {
            get { return TzReportType.COAGeneric; }
        }
    }
    #endregion
}
