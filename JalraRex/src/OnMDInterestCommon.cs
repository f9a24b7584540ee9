/*
 * Groups two sets of static handlers: one for interest definitions and one for the rates attached
 * to an interest through interestFID. Each handler validates the input table, does one database
 * operation and adds one output table. It returns the first non-Done error without adding output.
 * Interest listing is limited to the requesting client and shaped by the InterestCommon data view.
 * Rate listing is a direct select by interestFID with all columns.
 */
namespace JalraRex
{
    using System.Data;
    using TelbeNix;
    using IxtaVik;

    internal class OnMDInterestCommon
    {
        /// <summary>
        /// Handlers for the Interest table; they follow the depreciation handlers' pattern, using
        /// the Interest table and the InterestCommon view.
        /// </summary>
        internal class OnMDInterest : SQLTransaction
        {
            internal static TzCommandError bllGet(TzNetClient TZ_CI)
            {
                TzCommandError done = TzCommandError.Done;
                // The manager is built for the Interest table and limited to the caller's ClientID
                // before the view manager fills in the remaining query settings.
                TzDBManager manager = new TzDBManager(TZ_CI, TzTable.Interest);
                manager.Criteria.Add(TzInterestFilter.ClientID, TzSQLOperator.equal, TZ_CI.ClientID, true);
                TzDBDataViewManager manager2 = null;
                // manager2 is only used after GetInstance returns Done, so a failed lookup never
                // reaches FillDBManager.
                done = TzDBDataViewManager.GetInstance(TZ_CI, TzDataViewEnum.InterestCommon, ref manager2);
                if (done != TzCommandError.Done)
                {
                    return done;
                }
                manager2.FillDBManager(manager, true);
                DataTable inputRow = null;
                done = manager2.FillDBTable(manager, ref inputRow);
                if (done != TzCommandError.Done)
                {
                    return done;
                }
                TZ_CI.AddOutTable(inputRow, null, true);
                return done;
            }

            internal static TzCommandError bllSave(TzNetClient TZ_CI)
            {
                TzCommandError error = TzCommandError.Done;
                TzDataManager dm = new TzDataManager(TZ_CI, true);
                TzTable table = TzTable.Interest;
                // All interest fields are required except ClientID.
                error = TzDataManager.CheckInputValues(TZ_CI, table, 1, new TzFilter(typeof(TzInterestFilter)).All ^ TzInterestFilter.ClientID);
                if (error != TzCommandError.Done)
                {
                    return error;
                }
                TzDataRow row = new TzDataRow(TZ_CI.GetDataTableIn(table).Rows[0]);
                error = dm.ImportLocalRow(row);
                if (error != TzCommandError.Done)
                {
                    return error;
                }
                TZ_CI.AddOutTable(row.ExportToDataTable(), null, true);
                return error;
            }

            internal static TzCommandError bllDelete(TzNetClient TZ_CI)
            {
                TzCommandError error = TzCommandError.Done;
                TzTable tableEnum = TzTable.Interest;
                string str = TzTableProvider.Instance.GetTableName(tableEnum);
                // Only the primary key column is required, and the full input table, not just its
                // first row, is passed to TzRemover.
                error = TzDataManager.CheckInputValues(TZ_CI, tableEnum, -1, TzFilter.EmptyFilter | TzInterestFilter.PKey);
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
                // The output is a copy of the input rows that named the deleted interests.
                TZ_CI.AddOutTable(dataTableIn.Copy(), null, true);
                return error;
            }
        }

        /// <summary>
        /// Handlers for the InterestRate table, whose rows belong to an interest through
        /// interestFID.
        /// </summary>
        internal class OnMDInterestRate : SQLTransaction
        {
            internal static TzCommandError bllGet(TzNetClient TZ_CI)
            {
                TzCommandError error = TzCommandError.Done;
                TzTable tableEnum = TzTable.InterestRate;
                string str = TzTableProvider.Instance.GetTableName(tableEnum);
                // The input must provide interestFID, which is read from its first row below.
                error = TzDataManager.CheckInputValues(TZ_CI, tableEnum, 1, TzFilter.EmptyFilter | TzInterestRateFilter.InterestFID);
                if (error != TzCommandError.Done)
                {
                    return error;
                }
                DataTable dataTableIn = TZ_CI.GetDataTableIn(tableEnum);
                // This is a direct unboxing cast, so the column value must be a boxed int or the
                // cast throws instead of returning an error code.
                int intValue = (int) dataTableIn.Rows[0]["interestFID"];
                TzDBManager manager = new TzDBManager(TZ_CI, false) {
                    Table = TzTable.InterestRate
                };
                manager.SelFlt = manager.SelFlt.All;
                // No date range or ordering is applied, unlike the currency rate query, so every
                // rate of the interest comes back in whatever order the database returns.
                manager.Criteria.Add(TzInterestRateFilter.InterestFID, TzSQLOperator.equal, intValue, true);
                error = manager.dbSelect(out dataTableIn);
                if (error != TzCommandError.Done)
                {
                    return error;
                }
                TZ_CI.AddOutTable(dataTableIn);
                return error;
            }

            internal static TzCommandError bllSave(TzNetClient TZ_CI)
            {
                TzCommandError error = TzCommandError.Done;
                TzDataManager dm = new TzDataManager(TZ_CI, true);
                TzTable table = TzTable.InterestRate;
                // Unlike the Interest save, every rate field is required, with no field excluded.
                error = TzDataManager.CheckInputValues(TZ_CI, table, 1, new TzFilter(typeof(TzInterestRateFilter)).All);
                if (error != TzCommandError.Done)
                {
                    return error;
                }
                TzDataRow row = new TzDataRow(TZ_CI.GetDataTableIn(table).Rows[0]);
                error = dm.ImportLocalRow(row);
                if (error != TzCommandError.Done)
                {
                    return error;
                }
                // The output is the imported row exported to a table, not a new read from the
                // database.
                TZ_CI.AddOutTable(row.ExportToDataTable(), null, true);
                return error;
            }

            internal static TzCommandError bllDelete(TzNetClient TZ_CI)
            {
                TzCommandError error = TzCommandError.Done;
                TzTable tableEnum = TzTable.InterestRate;
                string str = TzTableProvider.Instance.GetTableName(tableEnum);
                // Only the primary key column is required; the whole input table goes to
                // TzRemover.
                error = TzDataManager.CheckInputValues(TZ_CI, tableEnum, -1, TzFilter.EmptyFilter | TzInterestRateFilter.PKey);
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
                TZ_CI.AddOutTable(dataTableIn.Copy(), null, true);
                return error;
            }
        }
    }
}
