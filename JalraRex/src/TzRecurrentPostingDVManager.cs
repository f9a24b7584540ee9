/*
 * Builds the recurrent-posting view and its query. The constructor takes the execution date,
 * daily-rounding flag and source filter from a "RecurrentSettings" input table and otherwise uses
 * today, true and all three sources. FillSchema adds account, currency, cost-center and
 * user-account-name tables to the output. FillDBManager turns the source flags into generation
 * sources and adds client, source and fiscal-year date criteria. It also passes the execution date
 * and rounding flag to the query as parameters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using IxtaVik;

namespace JalraRex
{
    /// <summary>
    /// Settings are read once in the constructor and have private setters, so they stay fixed for
    /// the manager's lifetime.
    /// </summary>
    internal class TzRecurrentPostingDVManager : TzDBDataViewManager
    {
        public DateTime ExecutionDate { get; private set; }
        public bool DailyRounding { get; private set; }
        public TzPersonRoleFilterEnum SourceFilter { get; private set; }

        internal TzRecurrentPostingDVManager(TzNetClient TZ_CI) : base(TZ_CI) 
        {
            ExecutionDate = DateTime.Today;
            DailyRounding = true;
            SourceFilter = TzPersonRoleFilterEnum.ReceivablesPayables | TzPersonRoleFilterEnum.Expensive | TzPersonRoleFilterEnum.Revenue;

            // The input values replace the defaults only when the check on the "RecurrentSettings"
            // table and its three typed columns returns NONE; otherwise the defaults stay and
            // nothing is reported.
            if (SQLTransaction.CheckOnInputValues(TZ_CI.ds_in, "RecurrentSettings", 1, "executionDate", typeof(DateTime), "dailyRounding", typeof(Boolean), "sourceFilter", typeof(Int32)) == TzCommandError.NONE)
            {
                ExecutionDate = (DateTime)TZ_CI.ds_in.Tables["RecurrentSettings"].Rows[0]["executionDate"];
                DailyRounding = (Boolean)TZ_CI.ds_in.Tables["RecurrentSettings"].Rows[0]["dailyRounding"];
                // The stored integer is unboxed first and then cast to the flag enum.
                SourceFilter = (TzPersonRoleFilterEnum)(Int32)TZ_CI.ds_in.Tables["RecurrentSettings"].Rows[0]["sourceFilter"];
            }
        }

        protected override TzDataViewEnum DataViewType
        {
            get
            {
                return TzDataViewEnum.DATAVIEW_RECURRENT_POSTING;
            }
        }

        /// <summary>
        /// Follows the invoice schema pattern and adds cost centers and user names. The four tables
        /// are added only after every select has returned NONE.
        /// </summary>
        internal override TzCommandError FillSchema()
        {
            TzDBManager dbm = new TzDBManager(TZ_CI, false);
            TzCommandError res = base.FillSchema();
            if (res != TzCommandError.NONE) return res;
            DataTable dtAccountList = null;
            res = OnAT.GetAccountTable(TZ_CI, ref dtAccountList);

            if (res != TzCommandError.NONE) return res;
            dbm.Table = TzTable.CURRENCY;
            dbm.SelFlt = dbm.SelFlt.Empty | TzCurrencyFilter.ID;
            dbm.FrnFlt = dbm.FrnFlt.Empty;
            dbm.Criteria.Add(TzCurrencyFilter.ClientFID, TzSQLOperator.EQUAL, TZ_CI.ClientID, true);
            dbm.Order.Add(TzCurrencyFilter.ID);

            DataTable dtCurrencyList = null;
            res = dbm.dbSelect(out dtCurrencyList);
            if (res != TzCommandError.NONE) return res;

            DataTable dtCostCenterList = null;
            res = TZ_CI.GetCostCenterTable(true, null, true, ref dtCostCenterList);
            if (res != TzCommandError.NONE) return res;

            // The same manager is reused for the user-account select: table, selection and foreign
            // filter are reset, and the name is added to the ordering.
            dbm.Table = TzTable.USERACCOUNT;
            dbm.SelFlt = dbm.SelFlt.Empty | TzUserAccountFilter.NAME;
            dbm.FrnFlt = dbm.FrnFlt.Empty;
            dbm.Order.Add(TzUserAccountFilter.NAME);

            DataTable dtAccounts = null;
            res = dbm.dbSelect(out dtAccounts);
            if (res != TzCommandError.NONE) return res;

            TZ_CI.AddOutTable(dtAccountList);
            TZ_CI.AddOutTable(dtCurrencyList);
            TZ_CI.AddOutTable(dtCostCenterList);
            TZ_CI.AddOutTable(dtAccounts);

            return res;
        }
        protected override bool UseFiscalYearFilerOnExport
        {
            get
            {
                            return false;
            }
        }
        /// <summary>
        /// Export includes the free-column configuration table in addition to the base filter.
        /// </summary>
        protected override TzFilter GetExportFilter()
        {
            return base.GetExportFilter() | TzTable.FREECOLUMNSCONFIG;
        }
        internal override TzCommandError FillDBManager(TzDBManager dbm, bool onlyVisible)
        {
            TzCommandError res = base.FillDBManager(dbm, onlyVisible);
            if (res != TzCommandError.NONE) return res;

            DataSet ds_in  = TZ_CI.ds_in;
            DataSet ds_out = TZ_CI.ds_out;

            // Both dates are overwritten by GetDates; DateTime.Now is only their initial value.
            DateTime today = DateTime.Now;
            DateTime firstFiscalYearDate = DateTime.Now;
            res = SQLTransaction.GetDates(TZ_CI, ref today, ref firstFiscalYearDate);
            if (res != TzCommandError.NONE) return res;

            var entitySourceFilter = new List<Int32>();
            // Maps each set flag to a generation source. Example: ReceivablesPayables|Revenue
            // gives [Outstanding, Revenue]. With no flags set the list holds only Empty.
            if (((Int32)SourceFilter & (Int32)TzPersonRoleFilterEnum.ReceivablesPayables) > 0)
            {
                entitySourceFilter.Add((Int32)TzRecurrentPostingGenerationSource.Outstanding);
            }
            if (((Int32)SourceFilter & (Int32)TzPersonRoleFilterEnum.Revenue) > 0)
            {
                entitySourceFilter.Add((Int32)TzRecurrentPostingGenerationSource.Revenue);
            }
            if (((Int32)SourceFilter & (Int32)TzPersonRoleFilterEnum.Expensive) > 0)
            {
                entitySourceFilter.Add((Int32)TzRecurrentPostingGenerationSource.Expenses);
            }
            if (entitySourceFilter.Count == 0)
            {
                entitySourceFilter.Add((Int32)TzRecurrentPostingGenerationSource.Empty);
            }

            // Reads the client's fiscal-year IDs ordered by start date, so row 0 is the earliest
            // year and the last row the latest. The code below needs at least one row.
            TzDBManager bdmSearch = new TzDBManager(TZ_CI, false) { Table = TzTable.FISCALYEAR };
            bdmSearch.SelFlt = bdmSearch.SelFlt.Empty | TzFiscalYearFilter.ID;
            bdmSearch.Criteria.Add(TzFiscalYearFilter.FID, TzSQLOperator.EQUAL, TZ_CI.ClientID, true);
            bdmSearch.Order.Add(TzFiscalYearFilter.STARTDATE);

            TzDataTable dtSelectedFiscalYears;
            res = bdmSearch.dbSelect(out dtSelectedFiscalYears);
            if (res != TzCommandError.NONE) return res;

            Boolean isFirstFiscalYear = TZ_CI.FiscalYearID == dtSelectedFiscalYears.Rows[0].ID;
            Boolean isLastFiscalYear  = TZ_CI.FiscalYearID == dtSelectedFiscalYears.Rows[dtSelectedFiscalYears.Rows.Count - 1].ID;

            //Values can be requested between the first start Date of a Fiscal year and the current date.
            dbm.Criteria.Add(TzRecurrentPostingFrnFilter.ClientFID, TzSQLOperator.EQUAL, TZ_CI.ClientID, true);
            // A list of three means all sources are chosen, so no source criterion is added.
            if (entitySourceFilter.Count != 3)
            {
                dbm.Criteria.Add(TzRecurrentPostingFrnFilter.RecurrentPostingGenerationSourceFilter, TzSQLOperator.IN, entitySourceFilter.ToArray(), true);
            }

            dbm.Criteria.GroupOperator(TzSQLGroupOperator.AND);
            // Unless the current year is the latest, keeps postings valid from or to a date on or
            // after the first fiscal-year date. With a single fiscal year that year is both first
            // and last, so neither date group is added.
            if (!isLastFiscalYear)
            {
                dbm.Criteria.BeginGroup();
                dbm.Criteria.Add(TzRecurrentPostingFrnFilter.ValidFromDate, TzSQLOperator.GREATEROREQUAL, firstFiscalYearDate, true);
                dbm.Criteria.GroupOperator(TzSQLGroupOperator.OR);
                dbm.Criteria.Add(TzRecurrentPostingFrnFilter.ValidToDate, TzSQLOperator.GREATEROREQUAL, firstFiscalYearDate, true);
                dbm.Criteria.EndGroup();
            }
            // Unless the current year is the earliest, keeps postings whose next posting date or
            // valid-to date is on or before today.
            if (!isFirstFiscalYear)
            {
                dbm.Criteria.BeginGroup();
                dbm.Criteria.Add(TzRecurrentPostingFrnFilter.NextPostingDate, TzSQLOperator.LESSOREQUAL, today, true);
                dbm.Criteria.GroupOperator(TzSQLGroupOperator.OR);
                dbm.Criteria.Add(TzRecurrentPostingFrnFilter.ValidToDate, TzSQLOperator.LESSOREQUAL, today, true);
                dbm.Criteria.EndGroup();
            }
            
            // Execution date and daily rounding are passed as query parameters, not as criteria.
            dbm.SetParam(TzFieldParam.NEXT_POSTINGDATE, ExecutionDate);
            dbm.SetParam(TzFieldParam.DAILY_ROUNDING, DailyRounding);
            return res;
        }
    }
}
