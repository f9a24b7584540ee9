/*
 * Serves the currency rate table: reading one currency's rates within a date range, saving one
 * rate and deleting rates. Each handler validates the input table held by TZ_CI against the fields
 * it needs, does its database work and adds one result table to the client's output. The first
 * non-Done error is returned at once, before any output is added. The handlers are static and take
 * the client as a parameter, so they share no state beyond it.
 */
namespace JalraRex
{
    using System;
    using System.Data;
    using System.Windows.Forms;
    using IxtaVik;

    internal class OnMDCurrencyRate : SQLTransaction
    {
        /// <summary>
        /// Expects an input row carrying currencyFID and returns that currency's rates whose
        /// DateTime lies within the range from GetDates, newest first. The CurrencyFlt foreign
        /// filter brings in the joined currency columns.
        /// </summary>
        internal static TzCommandError bllGet(TzNetClient TZ_CI)
        {
            TzCommandError error = TzCommandError.Done;
            TzTable tableEnum = TzTable.CurrencyRate;
            string str = TzTableProvider.Instance.GetTableName(tableEnum);
            error = TzDataManager.CheckInputValues(TZ_CI, tableEnum, 1, TzFilter.EmptyFilter | TzCurrencyRateFilter.CurrencyFID);
            if (error != TzCommandError.Done)
            {
                return error;
            }
            DataTable dataTableIn = TZ_CI.GetDataTableIn(tableEnum);
            int intValue = (int) dataTableIn.Rows[0]["currencyFID"];
            // Both bounds start at the widest range because ref arguments must be definitely
            // assigned before GetDates is called.
            DateTime minValue = DateTime.MinValue;
            DateTime maxValue = DateTime.MaxValue;
            error = SQLTransaction.GetDates(TZ_CI, ref minValue, ref maxValue);
            if (error != TzCommandError.Done)
            {
                return error;
            }
            TzDBManager manager = new TzDBManager(TZ_CI, false) {
                Table = TzTable.CurrencyRate
            };
            manager.SelFlt = manager.SelFlt.All;
            manager.FrnFlt = manager.FrnFlt.Empty | TzCurrencyRateFrnFilter.CurrencyFlt;
            manager.Criteria.Add(TzCurrencyRateFilter.CurrencyFID, TzSQLOperator.equal, intValue, true);
            manager.Criteria.Add(TzCurrencyRateFilter.DateTime, TzSQLOperator.greaterEqual, minValue, true);
            manager.Criteria.Add(TzCurrencyRateFilter.DateTime, TzSQLOperator.lessEqual, maxValue, true);
            manager.Order.Add(TzCurrencyRateFilter.DateTime, SortOrder.Descending);
            // dbSelect replaces dataTableIn with the query result, so from here on the variable
            // holds database rows, not the input.
            error = manager.dbSelect(out dataTableIn);
            if (error != TzCommandError.Done)
            {
                return error;
            }
            TZ_CI.AddOutTable(dataTableIn);
            return error;
        }

        /// <summary>
        /// Requires an input row with every currency rate field and imports it. It then reads the
        /// row back by its ID, so the output carries the stored values with the joined currency
        /// columns rather than the raw input.
        /// </summary>
        internal static TzCommandError bllSave(TzNetClient TZ_CI)
        {
            TzCommandError error = TzCommandError.Done;
            TzDataManager dm = new TzDataManager(TZ_CI, true);
            TzTable table = TzTable.CurrencyRate;
            error = TzDataManager.CheckInputValues(TZ_CI, table, 1, new TzFilter(typeof(TzCurrencyRateFilter)).All);
            if (error != TzCommandError.Done)
            {
                return error;
            }
            DataTable dataTableIn = TZ_CI.GetDataTableIn(table);
            TzDataRow row = new TzDataRow(dataTableIn.Rows[0]);
            error = dm.ImportLocalRow(row);
            if (error != TzCommandError.Done)
            {
                return error;
            }
            TzDBManager manager = new TzDBManager(TZ_CI, false) {
                Table = TzTable.CurrencyRate
            };
            manager.SelFlt = manager.SelFlt.All;
            manager.FrnFlt = manager.FrnFlt.Empty | TzCurrencyRateFrnFilter.CurrencyFlt;
            manager.Criteria.Add(TzCurrencyRateFilter.ID, TzSQLOperator.equal, row.ID, true);
            error = manager.dbSelect(out dataTableIn);
            if (error != TzCommandError.Done)
            {
                return error;
            }
            TZ_CI.AddOutTable(dataTableIn);
            return error;
        }

        internal static TzCommandError bllDelete(TzNetClient TZ_CI)
        {
            TzCommandError error = TzCommandError.Done;
            TzTable tableEnum = TzTable.CurrencyRate;
            string str = TzTableProvider.Instance.GetTableName(tableEnum);
            // Only the ID column is required, and the whole input table, not just its first row,
            // is handed to TzRemover.
            error = TzDataManager.CheckInputValues(TZ_CI, tableEnum, -1, TzFilter.EmptyFilter | TzCurrencyRateFilter.ID);
            if (error != TzCommandError.Done)
            {
                return error;
            }
            DataTable dataTableIn = TZ_CI.GetDataTableIn(tableEnum);
            TzRemover remover = new TzRemover(dataTableIn);
            error = remover.Remove(TZ_CI, TZ_CI.ds_out);
            if (error != TzCommandError.Done)
            {
                return error;
            }
            // On success the output echoes a copy of the input rows that named what was removed.
            TZ_CI.AddOutTable(dataTableIn.Copy());
            return error;
        }
    }
}
