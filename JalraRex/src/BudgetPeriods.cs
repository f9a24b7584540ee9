using System;
using System.Data;

using IxtaVik;

namespace JalraRex
{
    /// <summary>The periods (monthly amounts) of budgets.</summary>
    internal static class BudgetPeriods
    {
        /// <summary>
        /// Fills a budget from a template budget: each period of the budget takes the amount the
        /// template has for the same account and cost center in the same month, yearOffset years
        /// earlier (the template's periods shifted by yearOffset years). Periods the template does
        /// not have keep their amounts.
        /// </summary>
        internal static TzCommandError UpdateAmountFromTemplate(TzNetClient TZ_CI, int budgetID, int templateBudgetID, int yearOffset)
        {
            TzDBManager dbm = new TzDBManager(TZ_CI, false);
            dbm.Table = TzTable.BudgetPeriod;
            dbm.SelFlt = dbm.SelFlt.Empty | TzBudgetPeriodFilter.AccountFID | TzBudgetPeriodFilter.CostCenterFID | TzBudgetPeriodFilter.PeriodDate | TzBudgetPeriodFilter.Amount;
            dbm.Criteria.Add(TzBudgetPeriodFilter.BudgetFID, TzSQLOperator.Equal, templateBudgetID, true);
            TzDataTable dtTemplate = null;
            TzCommandError err = dbm.dbSelect(out dtTemplate);
            if (err != TzCommandError.OK)
                return err;

            foreach (TzDataRow period in dtTemplate.Rows)
            {
                dbm.Table = TzTable.BudgetPeriod;
                dbm.UpdFlt = dbm.UpdFlt.Empty | TzBudgetPeriodFilter.Amount;
                dbm.DataRow[TzBudgetPeriodFilter.Amount].Value = period[TzBudgetPeriodFilter.Amount].DecimalValue;
                dbm.Criteria.Add(TzBudgetPeriodFilter.BudgetFID, TzSQLOperator.Equal, budgetID, true);
                dbm.Criteria.Add(TzBudgetPeriodFilter.AccountFID, TzSQLOperator.Equal, period[TzBudgetPeriodFilter.AccountFID].IntValue, true);
                dbm.Criteria.Add(TzBudgetPeriodFilter.CostCenterFID, TzSQLOperator.Equal, period[TzBudgetPeriodFilter.CostCenterFID].IntValue, true);
                dbm.Criteria.Add(TzBudgetPeriodFilter.PeriodDate, TzSQLOperator.Equal, period[TzBudgetPeriodFilter.PeriodDate].DateValue.AddYears(yearOffset), true);
                err = dbm.dbUpdate();
                if (err != TzCommandError.OK)
                    return err;
            }
            return err;
        }
    }
}
