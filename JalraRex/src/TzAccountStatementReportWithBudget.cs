/*
 * Adds budget figures to the account statement. CreateFilter adds a budgetFID filter column, and
 * GetFilter offers the current fiscal year's budgets as the choices for it. OnGetCustomDataMemeber
 * loads the budget periods for the listed accounts and sums them per account into two columns. It
 * relates that account table to the statement rows by account code, publishes it, and only then
 * lets the base class build its own part.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

namespace JalraRex
{
    using Enum = System.Enum;

    internal class TzAccountStatementReportWithBudget : TzAccountStatementReport
    {
        #region TzReportBase Members

        internal override IxtaVik.TzReportType Type { get { return IxtaVik.TzReportType.RptFinanceAccountStatementWithBudgetType; } }

        internal override IxtaVik.TzCommandError CreateFilter(TzNetClient TZ_CI)
        {
            IxtaVik.TzCommandError cmdError = base.CreateFilter(TZ_CI);
            if (cmdError != IxtaVik.TzCommandError.Ok) return cmdError;

            // A budgetFID of -1 means no budget has been picked, and OnGetCustomDataMemeber then
            // reads the active budgets instead; Rows[0] is the single filter row that
            // base.CreateFilter must already have created.
            m_reportFilter.Columns.Add("budgetFID", typeof(Int32));
            m_reportFilter.Rows[0]["budgetFID"] = -1;

            return IxtaVik.TzCommandError.Ok;
        }

        internal override IxtaVik.TzCommandError GetFilter(TzNetClient TZ_CI, DataTable dtFilter)
        {
            IxtaVik.TzCommandError cmdError = base.GetFilter(TZ_CI, dtFilter);
            if (cmdError != IxtaVik.TzCommandError.Ok) return cmdError;

            IxtaVik.TzDBManager dbManager = new IxtaVik.TzDBManager(TZ_CI);
            DataTable dt = null;

            dbManager.Table = IxtaVik.TzTable.BudgetTable;
            dbManager.SelFlt = dbManager.SelFlt.All;
            // Only budgets of the client's current fiscal year are offered as choices.
            dbManager.Criteria.Add(IxtaVik.TzBudgetFilter.FiscalYearFID, IxtaVik.TzSQLOperator.Equal, TZ_CI.FiscalYearID);

            cmdError = dbManager.dbSelect(out dt);
            if (cmdError != IxtaVik.TzCommandError.Ok) return cmdError;

            TzReportBase.AddOutReportFilterTable(TZ_CI, dt);

            return IxtaVik.TzCommandError.Ok;
        }

        protected override IxtaVik.TzCommandError OnGetCustomDataMemeber(TzNetClient TZ_CI, System.Collections.IList accountList, DateTime dateFrom, DateTime dateUntil)
        {
            // With -1 the period query filters on BudgetIsActive; with any other value it filters
            // on that one budget.
            int budgetFID = (int)FilterRow["budgetFID"];

            DataTable dtBPeriod;

            IxtaVik.TzDBManager dbManager = new IxtaVik.TzDBManager(TZ_CI);
            dbManager.Table = IxtaVik.TzTable.BudgetPeriodTable;
            dbManager.SelFlt = dbManager.SelFlt.All;
            dbManager.Criteria.Add(IxtaVik.TzBudgetPeriodFilter.AccountFID, IxtaVik.TzSQLOperator.InList, accountList);
            dbManager.Criteria.Add(IxtaVik.TzBudgetPeriodFrnFilter.ClientFID, IxtaVik.TzSQLOperator.Equal, TZ_CI.ClientID);
            if (budgetFID != -1)
                dbManager.Criteria.Add(IxtaVik.TzBudgetPeriodFilter.BudgetFID, IxtaVik.TzSQLOperator.Equal, budgetFID);
            else
                dbManager.Criteria.Add(IxtaVik.TzBudgetPeriodFrnFilter.BudgetIsActive, IxtaVik.TzSQLOperator.Equal, true);

            IxtaVik.TzCommandError cmdError = dbManager.dbSelect(out dtBPeriod);
            if (cmdError != IxtaVik.TzCommandError.Ok) return cmdError;

            dbManager.Table = IxtaVik.TzTable.AccountTable;
            dbManager.SelFlt = dbManager.SelFlt.Empty | IxtaVik.TzAccountFilter.Code;
            dbManager.FrnFlt = dbManager.FrnFlt.Empty | IxtaVik.TzAccountFrnFilter.IsCounterResultAccount | IxtaVik.TzAccountFrnFilter.IsRevaluation;
            dbManager.Criteria.Add(IxtaVik.TzAccountFilter.Code, IxtaVik.TzSQLOperator.InList, accountList);

            DataTable dtAccount;
            cmdError = dbManager.dbSelect(out dtAccount);
            if (cmdError != IxtaVik.TzCommandError.Ok) return cmdError;

            // Both columns start empty and are filled for every account row in the loop below.
            dtAccount.Columns.Add("budget", typeof(decimal));
            dtAccount.Columns.Add("budgetToDate", typeof(decimal));

            foreach (DataRow drAccount in dtAccount.Rows)
            {
                int accountFID = (int)drAccount["accountID"];

                decimal amount = 0;
                decimal amountToDate = 0;

                // Matches the period rows whose accountFID equals this account's accountID.
                foreach (DataRow dr in dtBPeriod.Select("accountFID = " + accountFID))
                {
                    // budget is the total of all matched periods, while budgetToDate counts only
                    // the periods whose periodDate lies inside the inclusive range; for periods of
                    // 100 each dated Jan 1, Feb 1 and Mar 1 with a range of Jan 1 to Feb 28,
                    // budget is 300 and budgetToDate is 200.
                    amount += (decimal)dr["amount"];

                    if ((DateTime)dr["periodDate"] >= dateFrom && (DateTime)dr["periodDate"] <= dateUntil)
                        amountToDate += (decimal)dr["amount"];
                }

                drAccount["budget"] = amount;
                drAccount["budgetToDate"] = amountToDate;
            }

            // The relation ties each account row by its code to the statement's accountCode
            // column, so the report can show the budget next to each account.
            AddRelation(dtAccount.Columns["code"], m_dataMember.Columns["accountCode"]);
            TzReportBase.AddOutReportTable(TZ_CI, dtAccount);

            // The base data member is built after the budget table has been added to the output.
            return base.OnGetCustomDataMemeber(TZ_CI, accountList, dateFrom, dateUntil);
        }
        #endregion
    }
}
