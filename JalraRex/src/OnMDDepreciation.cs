/*
 * Serves the depreciation table for the connected client: listing rows, saving one row and
 * deleting rows. Each handler returns the first non-Done error and adds output only on success.
 * Listing goes through the Depreciation data view, whose manager configures the query with
 * FillDBManager and runs it with FillDBTable. Saving and deleting work directly on the input
 * table.
 */
namespace JalraRex
{
    using System.Data;
    using TelbeNix;
    using IxtaVik;

    internal class OnMDDepreciation : SQLTransaction
    {
        internal static TzCommandError bllGet(TzNetClient TZ_CI)
        {
            // This starting value is overwritten by GetInstance before it can be returned, so only
            // the results of the view calls reach the caller.
            TzCommandError done = TzCommandError.GeneralDatabaseError;
            TzDBManager manager = new TzDBManager(TZ_CI, TzTable.Depreciation);
            // The criterion keeps the list to the requesting client; the view manager then adds
            // its own settings to this same manager before the query runs.
            manager.Criteria.Add(TzDepreciationFilter.ClientID, TzSQLOperator.equal, TZ_CI.ClientID, true);
            TzDBDataViewManager manager2 = null;
            done = TzDBDataViewManager.GetInstance(TZ_CI, TzDataViewEnum.Depreciation, ref manager2);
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
            TzTable table = TzTable.Depreciation;
            // Every depreciation field is required except ClientID, which the caller need not
            // send.
            error = TzDataManager.CheckInputValues(TZ_CI, table, 1, new TzFilter(typeof(TzDepreciationFilter)).All ^ TzDepreciationFilter.ClientID);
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
            // The output is the imported row exported back to a table, not a fresh database read.
            TZ_CI.AddOutTable(row.ExportToDataTable(), null, true);
            return error;
        }

        internal static TzCommandError bllDelete(TzNetClient TZ_CI)
        {
            TzCommandError error = TzCommandError.Done;
            TzTable tableEnum = TzTable.Depreciation;
            string str = TzTableProvider.Instance.GetTableName(tableEnum);
            // Only the primary key column is required, and the full input table goes to TzRemover.
            error = TzDataManager.CheckInputValues(TZ_CI, tableEnum, -1, TzFilter.EmptyFilter | TzDepreciationFilter.PKey);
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
