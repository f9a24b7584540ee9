/*
 * Handles standing-order commands for a network client: listing, saving, deleting and fetching a
 * single record. Each command reads its input from the client's input DataSet and returns a
 * TzCommandError, where 0 means success, stopping at the first non-zero code. GetList, Get and
 * Delete limit their work to rows whose ClientID equals the caller's ClientID. GetList and Get
 * hand their result table to the client through AddOutTable. Delete relies on the private
 * CheckClientOrder to confirm each row before anything is removed.
 */
using System.Data;

using IxtaVik;

namespace JalraRex
{
    internal class OnStandingOrder
    {
        /// <summary>
        /// The data-view manager first fills dbManager with its criteria and relations. The
        /// ClientID criterion is added after FillDBManager and before FillDBTable, so it is part of
        /// the query that FillDBTable runs.
        /// </summary>
        internal static TzCommandError GetList(TzNetClient TZ_CI)
        {
            TzCommandError error_code = 0;
            DataSet ds_in = TZ_CI.ds_in;
            DataSet ds_out = TZ_CI.ds_out;
            TzDBDataViewManager dvManager = null;
            error_code = TzDBDataViewManager.GetInstance(TZ_CI, TzDataViewEnum.StandingOrder, ref dvManager);
            if (error_code != 0) return error_code;
            TzDBManager dbManager = new TzDBManager(TZ_CI, TzTable.StandingOrder);
            DataTable dataTable = null;
            // fill dbmanager with criteria and relations
            error_code = dvManager.FillDBManager(dbManager, true);
            if (error_code != 0)
                return error_code;

            // filter standing orders based by clientID
            dbManager.Criteria.Add(TzStandingOrderFilter.ClientID,
                                   TzSQLOperator.EqualTo,
                                   TZ_CI.ClientID, true);

            // get dataTable from DB
            error_code = dvManager.FillDBTable(dbManager, ref dataTable);
            if (error_code != 0)
                return error_code;

            // Add DataTable to OutDataSet.
            TZ_CI.AddOutTable(dataTable, null, true);

            return error_code;
        }

        internal static TzCommandError Save(TzNetClient TZ_CI)
        {
            TzCommandError error_code = 0;
            // All ^ ClientID takes ClientID out of the full set of StandingOrder filter flags, so
            // the client's ID is not among the input values this check requires.
            error_code = TzDataManager.CheckInputValues(TZ_CI, TzTable.StandingOrder, 1,
                                            new TzFilter(typeof(TzStandingOrderFilter)).All
                                            ^ TzStandingOrderFilter.ClientID
                                            );
            if (error_code != 0) return error_code;

            DataTable dataTable = TZ_CI.GetDataTableIn(TzTable.StandingOrder);

            DataSet ds = new DataSet();
            // A DataTable that already belongs to a DataSet cannot be added to a second one, so a
            // copy goes into the new set handed to Import.
            ds.Tables.Add(dataTable.Copy());

            TzDataManager dataManager = new TzDataManager(TZ_CI, true);
            // do Import
            error_code = dataManager.Import(TzImportKind.StandingOrder,
                                            TzFilter.EmptyFilter | TzTable.StandingOrder,
                                            ds, false);

            if (error_code != 0) return error_code;

            ds.Dispose();
            ds = null;

            return error_code;
        }

        internal static TzCommandError Delete(TzNetClient TZ_CI)
        {
            TzCommandError error_code = TzDataManager.CheckInputValues(TZ_CI, TzTable.StandingOrder, -1,
                                             TzFilter.EmptyFilter
                                             | TzStandingOrderFilter.ID
                                             );

            if (error_code != 0) return error_code;

            string tableName = TzTableProvider.Instance.GetTableName(TzTable.StandingOrder);

            // Every input row is verified before any removal starts. One row that is missing or
            // owned by another client makes the whole delete return an error with nothing removed.
            foreach (DataRow inRow in TZ_CI.ds_in.Tables[tableName].Rows)
            {
                error_code = CheckClientOrder(TZ_CI, new TzDataRow(inRow).ID);
                if (error_code != 0) return error_code;
            }

            // The remover receives the whole input table and writes its results into ds_out.
            error_code = (new TzRemover(TZ_CI.ds_in.Tables[tableName]))
                                .Remove(TZ_CI, TZ_CI.ds_out);

            return error_code;
        }

        internal static TzCommandError Get(TzNetClient TZ_CI)
        {
            TzCommandError error_code = TzDataManager.CheckInputValues(TZ_CI, TzTable.StandingOrder, 1,
                              TzFilter.EmptyFilter
                              | TzStandingOrderFilter.ID
                              );

            if (error_code != 0) return error_code;

            string tableName = TzTableProvider.Instance.GetTableName(TzTable.StandingOrder);
            // Only the first input row is read, and its ID alone chooses the branch below.
            int ID = new TzDataRow(TZ_CI.ds_in.Tables[tableName].Rows[0]).ID;

            TzDBManager dbManager = new TzDBManager(TZ_CI, false);
            DataTable dataTable = null;

            // An ID of -1 skips the database entirely. Instead a fresh StandingOrder TzDataRow is
            // exported as a one-table result.
            if (ID != -1)
            {
                dbManager.Table = TzTable.StandingOrder;
                dbManager.SelFlt = dbManager.SelFlt.All;

                dbManager.Criteria.Add(TzStandingOrderFilter.ID, TzSQLOperator.EqualTo, ID, true);
                dbManager.Criteria.Add(TzStandingOrderFilter.ClientID,
                                       TzSQLOperator.EqualTo,
                                       TZ_CI.ClientID, true);

                error_code = dbManager.dbSelect(out dataTable);
                if (error_code != 0) return error_code;
                // A select that succeeds but matches nothing is reported as NoDataFound. This
                // happens for an unknown ID, or for an ID that belongs to a different client.
                if (dataTable.Rows.Count == 0)
                    return TzCommandError.NoDataFound;
            }
            else
            {
                TzDataRow row = new TzDataRow(TzTable.StandingOrder);
                dataTable = row.ExportToDataTable();
            }
            // Add DataTable to OutDataSet.
            TZ_CI.AddOutTable(dataTable, null, true);

            return error_code;
        }

        /// <summary>
        /// Selects the row matching both the given ID and the caller's ClientID. It returns 0 only
        /// when at least one row comes back. Otherwise it returns the select's own error code, or
        /// NoDataFound when the result is empty.
        /// </summary>
        private static TzCommandError CheckClientOrder(TzNetClient TZ_CI, int ID)
        {
            TzDBManager dbManager = new TzDBManager(TZ_CI, false);
            dbManager.Table = TzTable.StandingOrder;
            dbManager.SelFlt = dbManager.SelFlt.All;
            dbManager.Criteria.Add(TzStandingOrderFilter.ID, TzSQLOperator.EqualTo, ID, true);
            dbManager.Criteria.Add(TzStandingOrderFilter.ClientID,
                                   TzSQLOperator.EqualTo,
                                   TZ_CI.ClientID, true);

            DataTable dataTable = null;
            TzCommandError error_code = dbManager.dbSelect(out dataTable);
            if (error_code != 0) return error_code;
            if (dataTable.Rows.Count == 0)
                return TzCommandError.NoDataFound;

            return error_code;
        }


    }
}
