/*
 * Maintains a client's chart-of-accounts grid column definitions in the COAGridColumn table:
 * reordering one column, bulk-updating order and formula, inserting three default columns,
 * deleting with renumbering, reading one column, appending up to twelve columns from a report
 * filter, and listing dynamic balance sheet reports. Each public method takes a TzNetClient and
 * works through a TzDBManager built from it, scoping queries and some updates by TZ_CI.ClientID.
 * Each returns the first TzCommandError that is not None. Methods that read input call
 * TzDataManager.CheckInputValues before touching GetDataTableIn. The internal and private helpers
 * fill joker date strings, resolve them to dates, and recursively copy COA item balances into a
 * tree view table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;

using IxtaVik;

namespace JalraRex
{
    partial class OnAT : TransactionCommon
    {

#region Methods

        #region Public Methods

        /// <summary>
        /// It modifies the order of the columns (columnOrder column of grid column table) in the client database <br />
        /// Required variables:  <br />
        /// <br /> drCOAGridColumn
        /// </summary>
        /// <param name="TZ_CI">INetClient interface</param>
        /// <returns>Entry of the error list (TzCommandError)</returns>
        public static TzCommandError SetCOAGridColumnOrder(TzNetClient TZ_CI)
        {
            TzCommandError err = TzCommandError.None;

            // The input row must carry rowId and columnOrder. Only the first input row is read
            // below.
            err = TzDataManager.CheckInputValues(TZ_CI, TzTable.COAGridColumn, 1,
                new TzFilter(typeof(TzCOAGridColumnFilter)).Empty | TzCOAGridColumnFilter.rowId | TzCOAGridColumnFilter.columnOrder);

            if (err != TzCommandError.None)
            {
                return err;
            }

            // The columnOrder of this row is the target position the column moves to. Its ID
            // identifies the column being moved.
            TzDataRow drCOAGridColumn = new TzDataRow(TZ_CI.GetDataTableIn(TzTable.COAGridColumn).Rows[0]);

            TzDataTable dtCOAGridColumn = null;
            TzDBManager dbManager = new TzDBManager(TZ_CI);

            dbManager.Table = TzTable.COAGridColumn;
            // The moved column is left out of the select. Sorting by columnOrder makes the
            // renumbering below keep the current relative order of the other columns.
            dbManager.SelFlt = dbManager.SelFlt.Empty | TzCOAGridColumnFilter.rowId | TzCOAGridColumnFilter.columnOrder;
            dbManager.Criteria.Add(TzCOAGridColumnFilter.clientId, TzSQLOperator.EqualTo, TZ_CI.ClientID, true);
            dbManager.Criteria.Add(TzCOAGridColumnFilter.rowId, TzSQLOperator.NotEqualTo, drCOAGridColumn.ID, true);
            dbManager.Order.Add(TzCOAGridColumnFilter.columnOrder);

            err = dbManager.dbSelect(out dtCOAGridColumn);

            if (err != TzCommandError.None)
            {
                return err;
            }

            // Renumbers the other columns 1, 2, 3… and skips the target slot. Example: A1, B2, C3,
            // D4 with D moved to 2. A keeps 1, the counter reaches 2 and jumps to 3, B becomes 3,
            // C becomes 4, and D is written as 2 afterwards.
            int columnOrder = 1;

            foreach (TzDataRow row in dtCOAGridColumn.Rows)
            {
                // The skip happens once, at the moment the counter equals the target. A target
                // below 1 is never matched, so no slot is reserved.
                if (columnOrder == drCOAGridColumn[TzCOAGridColumnFilter.columnOrder].IntValue)
                {
                    columnOrder++;
                }

                // Only rows whose number actually changes are written, so a column already in
                // place costs no update.
                if (row[TzCOAGridColumnFilter.columnOrder].IntValue != columnOrder)
                {
                    dbManager.Table = TzTable.COAGridColumn;
                    // The new order is written through the manager's current DataRow. Each update
                    // is filtered by row ID alone, because the select already limited these rows
                    // to the client.
                    dbManager.DataRow[TzCOAGridColumnFilter.columnOrder].Value = columnOrder;
                    dbManager.UpdFlt = dbManager.UpdFlt.Empty | TzCOAGridColumnFilter.columnOrder;
                    dbManager.Criteria.Add(TzCOAGridColumnFilter.rowId, TzSQLOperator.EqualTo, row.ID, true);

                    err = dbManager.dbUpdate();
                    if (err != TzCommandError.None)
                    {
                        return err;
                    }
                }
                columnOrder++;
            }

            // The moved row is written last with its target order, filtered by both its ID and the
            // client, after the other columns have been shifted around it.
            dbManager.DataRow = drCOAGridColumn;
            dbManager.UpdFlt = dbManager.UpdFlt.Empty | TzCOAGridColumnFilter.columnOrder;
            dbManager.Criteria.Add(TzCOAGridColumnFilter.rowId, TzSQLOperator.EqualTo, drCOAGridColumn.ID, true);
            dbManager.Criteria.Add(TzCOAGridColumnFilter.clientId, TzSQLOperator.EqualTo, TZ_CI.ClientID, true);

            err = dbManager.dbUpdate();
            if (err != TzCommandError.None)
            {
                return err;
            }

            return TzCommandError.None;
        }

        /// <summary>
        /// It updates the order and the formula of the grid columns of the client from the input table <br />
        /// Required variables:  <br />
        /// <br />none
        /// </summary>        
        /// <param name="TZ_CI">INetClient interface</param>
        /// <returns>Entry of the error list (TzCommandError)</returns>        
        public static TzCommandError UpdateCOAGridColumnsOrder(TzNetClient TZ_CI)
        {
            TzCommandError err = TzCommandError.None;

            // Input may hold several rows. Each must carry rowId, columnOrder and formula.
            err = TzDataManager.CheckInputValues(TZ_CI, TzTable.COAGridColumn, -1,
                new TzFilter(typeof(TzCOAGridColumnFilter)).Empty | TzCOAGridColumnFilter.rowId | TzCOAGridColumnFilter.columnOrder | TzCOAGridColumnFilter.formula);

            if (err != TzCommandError.None)
            {
                return err;
            }

            // Kept as a plain DataTable so DataTable.Select can filter it by the input column name
            // coaGridColumnID.
            DataTable columns = TZ_CI.GetDataTableIn(TzTable.COAGridColumn);
          

            TzDataTable dtCOAGridColumnTarget = null;
            TzDBManager dbManager = new TzDBManager(TZ_CI);

            dbManager.Table = TzTable.COAGridColumn;
            dbManager.SelFlt = dbManager.SelFlt.Empty | TzCOAGridColumnFilter.rowId | TzCOAGridColumnFilter.columnOrder | TzCOAGridColumnFilter.formula;
            // Every column of the client is loaded. Input rows whose IDs are not among them are
            // never matched and are ignored.
            dbManager.Criteria.Add(TzCOAGridColumnFilter.clientId, TzSQLOperator.EqualTo, (object)TZ_CI.ClientID,true);

            err = dbManager.dbSelect(out dtCOAGridColumnTarget);
            if (err != TzCommandError.None)
            {
                return err;
            }

            foreach (TzDataRow drTargetCOAGridColumn in dtCOAGridColumnTarget.Rows)
            {
                // If several input rows share an ID, only the first one is used.
                DataRow[] drsSourceCOAGridColumn = columns.Select("coaGridColumnID = " + drTargetCOAGridColumn.ID);
                if (drsSourceCOAGridColumn.Length > 0)
                {
                    // The input names differ from the table fields: "columnOrder" goes to
                    // columnOrder and "value" goes to formula. Values are copied as given and are
                    // not renumbered.
                    drTargetCOAGridColumn[TzCOAGridColumnFilter.columnOrder].Value = drsSourceCOAGridColumn[0]["columnOrder"];
                    drTargetCOAGridColumn[TzCOAGridColumnFilter.formula].Value = drsSourceCOAGridColumn[0]["value"];
                }
            }

            // Every loaded row is written back, including rows with no matching input, which
            // simply rewrite their stored order and formula. The loop stops at the first failed
            // update.
            foreach (TzDataRow drCOAGridColumnTarget in dtCOAGridColumnTarget.Rows)
            {
                dbManager.DataRow = drCOAGridColumnTarget;

                dbManager.UpdFlt = dbManager.UpdFlt.Empty | TzCOAGridColumnFilter.columnOrder | TzCOAGridColumnFilter.formula;
                dbManager.Criteria.Add(TzCOAGridColumnFilter.rowId, TzSQLOperator.EqualTo, drCOAGridColumnTarget.ID, true);

                err = dbManager.dbUpdate();
                if (err != TzCommandError.None)
                {
                    return err;
                }
            }

            return TzCommandError.None;
        }

        /// <summary>
        /// It inserts the default records of COAGridColumn table into the client database, connected to TZ_CI interface <br />
        /// Required variables:  <br />
        /// <br />
        /// none
        /// </summary>
        /// <param name="TZ_CI">INetClient interface</param>
        /// <returns>Entry of the error list (TzCommandError)</returns>
        public static TzCommandError CreateDefaultCOAGridColumn(TzNetClient TZ_CI)
        {
            TzCommandError err = TzCommandError.None;

            TzDBManager dbManager = new TzDBManager(TZ_CI);
            TzDataRow drColumn = new TzDataRow(TzTable.COAGridColumn);
            #region Column 1
            // Creates the default layout at orders 1, 2 and 3. Every row is bound to the calling
            // client.
            drColumn[TzCOAGridColumnFilter.columnOrder].Value = 1;
            drColumn[TzCOAGridColumnFilter.columnType].Value = TzAmountReportColumnType.YtdBalance;
            drColumn[TzCOAGridColumnFilter.clientId].Value = TZ_CI.ClientID;
            drColumn[TzCOAGridColumnFilter.jokerDateFrom].Value = "<.<.<";
            drColumn[TzCOAGridColumnFilter.jokerDateTo].Value = ">.>.>";

            dbManager.DataRow = drColumn;

            // Returns at the first failed insert. Rows already inserted are not removed here.
            err = dbManager.dbInsert();
            if (err != TzCommandError.None)
            {
                return err;
            }
            #endregion
            #region Column 2
            drColumn = new TzDataRow(TzTable.COAGridColumn);

            drColumn[TzCOAGridColumnFilter.columnOrder].Value = 2;
            drColumn[TzCOAGridColumnFilter.isCFColumn].Value = true;
            drColumn[TzCOAGridColumnFilter.columnType].Value = TzAmountReportColumnType.YtdBalance;
            drColumn[TzCOAGridColumnFilter.clientId].Value = TZ_CI.ClientID;
            // The second column has the same type as the first but is flagged as CF, and its joker
            // strings carry a "-1" suffix.
            drColumn[TzCOAGridColumnFilter.jokerDateFrom].Value = "<.<.<-1";
            drColumn[TzCOAGridColumnFilter.jokerDateTo].Value = ">.>.>-1";

            dbManager.DataRow = drColumn;

            err = dbManager.dbInsert();
            if (err != TzCommandError.None)
            {
                return err;
            }
            #endregion
            #region Column 3
            // A fresh row is needed here so that isCFColumn and the joker strings from column 2 do
            // not carry over into the formula column.
            drColumn = new TzDataRow(TzTable.COAGridColumn);

            drColumn[TzCOAGridColumnFilter.columnOrder].Value = 3;
            // The formula column gets no joker dates and no formula text. Only its order, type and
            // client are set.
            drColumn[TzCOAGridColumnFilter.columnType].Value = TzAmountReportColumnType.Formula;
            drColumn[TzCOAGridColumnFilter.clientId].Value = TZ_CI.ClientID;

            dbManager.DataRow = drColumn;

            err = dbManager.dbInsert();
            if (err != TzCommandError.None)
            {
                return err;
            }
            #endregion

            return TzCommandError.None;
        }


        /// <summary>
        /// It deletes the grid column given by its rowId and renumbers the order of the remaining columns of the client. <br />
        /// Required variables:  <br />
        /// <br />TzCommandIn.dtActive (IN)
        /// </summary>
        /// <param name="TZ_CI">INetClient interface</param>
        /// <returns>Entry of the error list (TzCommandError)</returns>
        public static TzCommandError DeleteCOAGridColumn(TzNetClient TZ_CI)
        {
            TzCommandError err = TzCommandError.None;

            err = TzDataManager.CheckInputValues(TZ_CI, TzTable.COAGridColumn, 1,
                new TzFilter(typeof(TzCOAGridColumnFilter)).Empty | TzCOAGridColumnFilter.rowId);

            if (err != TzCommandError.None)
            {
                return err;
            }

            // Only the ID of the input row is used.
            TzDataRow drCOAGridColumn = new TzDataRow(TZ_CI.GetDataTableIn(TzTable.COAGridColumn).Rows[0]);

            TzDataTable dtCOAGridColumn = null;
            TzDBManager dbManager = new TzDBManager(TZ_CI);

            dbManager.Table = TzTable.COAGridColumn;
            // Deletion is by rowId within the calling client's columns. Renumbering then closes
            // the gap in the order of the calling client's columns.
            dbManager.Criteria.Add(TzCOAGridColumnFilter.rowId, TzSQLOperator.EqualTo, drCOAGridColumn.ID, true);
            dbManager.Criteria.Add(TzCOAGridColumnFilter.clientId, TzSQLOperator.EqualTo, TZ_CI.ClientID, true);

            err = dbManager.dbDelete();

            if (err != TzCommandError.None)
            {
                return err;
            }

            // The remaining columns are reselected in their current order so the renumbering
            // follows it.
            dbManager.Table = TzTable.COAGridColumn;
            dbManager.SelFlt = dbManager.SelFlt.Empty | TzCOAGridColumnFilter.rowId | TzCOAGridColumnFilter.columnOrder;
            dbManager.Criteria.Add(TzCOAGridColumnFilter.clientId, TzSQLOperator.EqualTo,TZ_CI.ClientID, true);
            dbManager.Order.Add(TzCOAGridColumnFilter.columnOrder);

            err = dbManager.dbSelect(out dtCOAGridColumn);

            if (err != TzCommandError.None)
            {
                return err;
            }

            // Closes gaps and duplicates in the order. Example: 1, 2, 4 after deleting 3 becomes
            // 1, 2, 3, and 1, 1, 2 becomes 1, 2, 3. Only the rows whose number changes are
            // written.
            int columnOrder = 1;

            foreach (TzDataRow row in dtCOAGridColumn.Rows)
            {
                if (row[TzCOAGridColumnFilter.columnOrder].IntValue != columnOrder)
                {
                    dbManager.Table = TzTable.COAGridColumn;
                    dbManager.DataRow[TzCOAGridColumnFilter.columnOrder].Value = columnOrder;
                    dbManager.UpdFlt = dbManager.UpdFlt.Empty | TzCOAGridColumnFilter.columnOrder;
                    dbManager.Criteria.Add(TzCOAGridColumnFilter.rowId, TzSQLOperator.EqualTo, row.ID, true);

                    err = dbManager.dbUpdate();
                    if (err != TzCommandError.None)
                    {
                        return err;
                    }
                }
                columnOrder++;
            }

            return TzCommandError.None;
        }

        /// <summary>
        /// Returns the grid column definition values using the rowId <br />
        /// Required variables:  <br />
        /// <br />none
        /// </summary>
        /// <param name="TZ_CI">INetClient interface</param>
        /// <returns>Entry of the error list (TzCommandError)</returns>
        public static TzCommandError GetCOAGridColumn(TzNetClient TZ_CI)
        {
            TzCommandError err = TzCommandError.None;

            err = TzDataManager.CheckInputValues(TZ_CI, TzTable.COAGridColumn, 1, new TzFilter(typeof(TzCOAGridColumnFilter)).Empty | TzCOAGridColumnFilter.rowId);

            if (err != TzCommandError.None)
            {
                return err;
            }

            TzDataRow drCOAGridColumn = new TzDataRow(TZ_CI.GetDataTableIn(TzTable.COAGridColumn).Rows[0]);

            TzDataTable dtCOAGridColumn = null;
            TzDBManager dbManager = new TzDBManager(TZ_CI);

            dbManager.Table = TzTable.COAGridColumn;
            // Every field is selected. The clientId criterion keeps a row that belongs to another
            // client out of the result.
            dbManager.SelFlt = dbManager.SelFlt.All;
            dbManager.Criteria.Add(TzCOAGridColumnFilter.rowId, TzSQLOperator.EqualTo, drCOAGridColumn.ID, true);
            dbManager.Criteria.Add(TzCOAGridColumnFilter.clientId, TzSQLOperator.EqualTo, TZ_CI.ClientID, true);
            dbManager.Order.Add(TzCOAGridColumnFilter.columnOrder);

            err = dbManager.dbSelect(out dtCOAGridColumn);
            if (err != TzCommandError.None)
            {
                return err;
            }

            // The selected table is passed to the caller's output as returned by the select.
            TZ_CI.AddOutTable(dtCOAGridColumn);

            return TzCommandError.None;
        }

        /// <summary>
        /// Reads the columns of a selected report and appends them to grid viewframe <br />
        /// Required variables: <br />
        /// the input of the report filter
        /// </summary>
        /// <param name="TZ_CI">INetClient interface</param>
        /// <returns>Entry of the error list (TzCommandError)</returns>
        public static TzCommandError CopyCOAGridColumnFromReport(TzNetClient TZ_CI)
        {
            // Fills TZ_CI.ds_out with a "ReportFilter" table. Only its first row is read below.
            TzCommandError err = TzReportsManager.GetReportFilter(TZ_CI);
            if (err != TzCommandError.None)
            {
                return err;
            }

            DataTable dtReportFilter = TZ_CI.ds_out.Tables["ReportFilter"];
            int last_orderId;

            TzDBManager dbManager = new TzDBManager(TZ_CI);
            TzDataTable dtCOAGridColumn = null;

            dbManager.Table = TzTable.COAGridColumn;
            // Top one, sorted descending by columnOrder, gives the client's current highest column
            // order.
            dbManager.TopValue = 1;
            dbManager.SelFlt = dbManager.SelFlt.Empty | TzCOAGridColumnFilter.columnOrder;
            dbManager.Criteria.Add(TzCOAGridColumnFilter.clientId, TzSQLOperator.EqualTo, TZ_CI.ClientID, true);

            dbManager.Order.Add(TzCOAGridColumnFilter.columnOrder, SortOrder.Descending);

            err = dbManager.dbSelect(out dtCOAGridColumn);
            if (err != TzCommandError.None)
            {
                return err;
            }

            // With no columns the first copied column gets order 1. With existing columns,
            // numbering starts after the current highest value.
            last_orderId = 1;
            if (dtCOAGridColumn.Rows.Count > 0)
            {
                // The first copied column takes the next value after the highest. Example:
                // highest 3 gives 4, 5, 6.
                last_orderId = dtCOAGridColumn.Rows[0][TzCOAGridColumnFilter.columnOrder].IntValue + 1;
            }

            // The report filter stores columns in numbered slots 1 to 12, such as columnType1 to
            // columnType12. Copying stops at the first slot whose type is 0, so later slots are
            // not read even if they are filled.
            for (int col = 1; col <= 12; col++)
            {
                // The unboxing cast requires each columnTypeN value to be stored as an int.
                if ((int)dtReportFilter.Rows[0]["columnType" + col] == 0)
                {
                    break;
                }

                TzDataRow drCOAGridColumn = new TzDataRow(TzTable.COAGridColumn);
                drCOAGridColumn[TzCOAGridColumnFilter.balanceTitle].Value = dtReportFilter.Rows[0]["columnBalanceTitle" + col];
                drCOAGridColumn[TzCOAGridColumnFilter.coaTreeViewFId].Value = dtReportFilter.Rows[0]["columnItemFID" + col];
                drCOAGridColumn[TzCOAGridColumnFilter.clientId].Value = TZ_CI.ClientID;
                drCOAGridColumn[TzCOAGridColumnFilter.name].Value = dtReportFilter.Rows[0]["columnName" + col];
                // Post-increment: the current value is written, then the next column gets one
                // more.
                drCOAGridColumn[TzCOAGridColumnFilter.columnOrder].Value = last_orderId++;
                drCOAGridColumn[TzCOAGridColumnFilter.columnType].Value = (int)dtReportFilter.Rows[0]["columnType" + col];
                drCOAGridColumn[TzCOAGridColumnFilter.dateFrom].Value = dtReportFilter.Rows[0]["dateFrom" + col];
                drCOAGridColumn[TzCOAGridColumnFilter.dateTo].Value = dtReportFilter.Rows[0]["dateUntil" + col];
                drCOAGridColumn[TzCOAGridColumnFilter.jokerDateFrom].Value = dtReportFilter.Rows[0]["dateFromJoker" + col];
                drCOAGridColumn[TzCOAGridColumnFilter.jokerDateTo].Value = dtReportFilter.Rows[0]["dateUntilJoker" + col];
                drCOAGridColumn[TzCOAGridColumnFilter.fiscalYearId].Value = dtReportFilter.Rows[0]["fiscalYearFID" + col];
                // The report's columnIsCF value is stored in the isCFIColumn field.
                drCOAGridColumn[TzCOAGridColumnFilter.isCFIColumn].Value = dtReportFilter.Rows[0]["columnIsCF" + col];
                drCOAGridColumn[TzCOAGridColumnFilter.isPercentage].Value = dtReportFilter.Rows[0]["columnIsPercentage" + col];
                drCOAGridColumn[TzCOAGridColumnFilter.plainTitle].Value = dtReportFilter.Rows[0]["columnPLTitle" + col];
                drCOAGridColumn[TzCOAGridColumnFilter.formula].Value = dtReportFilter.Rows[0]["columnFormula" + col];

                dbManager.Table = TzTable.COAGridColumn;
                dbManager.DataRow = drCOAGridColumn;

                // Each slot is inserted on its own. A failure returns at once and leaves the
                // earlier copied columns in place.
                err = dbManager.dbInsert();

                if (err != TzCommandError.None)
                {
                    return err;
                }
            }

            return TzCommandError.None;
        }

        /// <summary>
        /// Selects the reports of type DynamicBalanceSheetReport, across all report groups, for the
        /// client's fiscal year, VAT period and report language. Groups and types returned by
        /// TzReportHelper as not allowed are excluded. The resulting list is added to the output.
        /// </summary>
        public static TzCommandError GetDynamicReports(TzNetClient TZ_CI)
        {
            DataTable dtReports = null;

            TzDBManager DB = new TzDBManager(TZ_CI);

            TzCommandError err = TzReportsManager.SelectReportList(true, DB, TzReportGroup.All, new TzReportType[] { TzReportType.DynamicBalanceSheetReport }, TZ_CI.ClientID, TZ_CI.FiscalYearID, TZ_CI.VatPeriodID, TZ_CI.RepLanguageID, TzReportHelper.GetNotAllowedGroups(TZ_CI), TzReportHelper.GetNotAllowedTypes(TZ_CI), ref dtReports);

            if (err != TzCommandError.None)
            {
                return err;
            }

            TZ_CI.AddOutTable(dtReports, null, true);

            return TzCommandError.None;
        }

        #endregion

        #region Internal Methods
        /// <summary>
        /// Returns a copy of the column with both joker date strings filled whenever either one is
        /// blank. The row that is passed in is not changed.
        /// </summary>
        internal static TzDataRow CheckCOAGridColumnJoker(TzDataRow drCOAGridColumn)
        {
            TzDataRow drCOAGridColumnCopy = new TzDataRow(drCOAGridColumn, false);

            // A single blank joker is enough to replace both, so a filled joker paired with a
            // blank one is overwritten.
            if (drCOAGridColumnCopy[TzCOAGridColumnFilter.jokerDateFrom].StringTrimValue == string.Empty ||
                drCOAGridColumnCopy[TzCOAGridColumnFilter.jokerDateTo].StringTrimValue == string.Empty)
            {
                // A fiscalYearId of -1 selects the relative joker strings. CF columns get the
                // variants with the "-1" suffix.
                if (drCOAGridColumnCopy[TzCOAGridColumnFilter.fiscalYearId].IntValue == -1)
                {
                    if (drCOAGridColumnCopy[TzCOAGridColumnFilter.isCFColumn].BooleanValue == true)
                    {
                        drCOAGridColumnCopy[TzCOAGridColumnFilter.jokerDateFrom].Value = "</</<-1";
                        drCOAGridColumnCopy[TzCOAGridColumnFilter.jokerDateTo].Value = ">/>/>-1";
                    }
                    else
                    {
                        drCOAGridColumnCopy[TzCOAGridColumnFilter.jokerDateFrom].Value = "</</<";
                        drCOAGridColumnCopy[TzCOAGridColumnFilter.jokerDateTo].Value = ">/>/>";
                    }
                }
                else
                {
                    // With a fiscal year set, the explicit dates are formatted as the jokers. They
                    // are read from the original row. In a .NET custom format the "/" is the
                    // current culture's date separator, so the text depends on the culture.
                    drCOAGridColumnCopy[TzCOAGridColumnFilter.jokerDateFrom].Value = drCOAGridColumn[TzCOAGridColumnFilter.dateFrom].DateValue.ToString("dd/MM/yyyy");
                    drCOAGridColumnCopy[TzCOAGridColumnFilter.jokerDateTo].Value = drCOAGridColumn[TzCOAGridColumnFilter.dateTo].DateValue.ToString("dd/MM/yyyy");
                }
            }

            return drCOAGridColumnCopy;
        }

        /// <summary>
        /// Resolves each row's joker strings into dateFrom and dateTo against the given current
        /// period, changing the rows in place.
        /// </summary>
        private static void FillCOAColumnDateByJoker(TzDataTable dtCOAGridColumn, DateTime dateFromCurr, DateTime dateUntilCurr)
        {
            TzDateTimeJockerManager jocker = new TzDateTimeJockerManager(dateFromCurr, dateUntilCurr);

            foreach (TzDataRow column in dtCOAGridColumn.Rows)
            {
                DateTime date;

                // A joker that TzDateTimeJockerManager cannot resolve falls back to today's date,
                // so both date fields are always filled.
                if (jocker.GetDate(column[TzCOAGridColumnFilter.jokerDateFrom].StringTrimValue, out date))
                {
                    column[TzCOAGridColumnFilter.dateFrom].Value = date;
                }
                else
                {
                    column[TzCOAGridColumnFilter.dateFrom].Value = DateTime.Today;
                }

                if (jocker.GetDate(column[TzCOAGridColumnFilter.jokerDateTo].StringTrimValue, out date))
                {
                    column[TzCOAGridColumnFilter.dateTo].Value = date;
                }
                else
                {
                    column[TzCOAGridColumnFilter.dateTo].Value = DateTime.Today;
                }

                // Every row then gets fiscalYearId -1 and isCFColumn false, whether its jokers
                // resolved or not.
                column[TzCOAGridColumnFilter.fiscalYearId].Value = -1;
                column[TzCOAGridColumnFilter.isCFColumn].Value = false;
            }
        }

        /// <summary>
        /// Copies a COA item's balances into its tree view row, then recurses into the item's
        /// children. setPlainAmount chooses plain balances over signed report balances for the
        /// per-column amounts.
        /// </summary>
        private static void AddItem(TzNetClient.COAItem item, DataTable dtCOATreeView, DataTable dtCOATreeViewState, Dictionary<int, int> usedItems, List<string> columns, bool setPlainAmount)
        {
            // usedItems works as a visited set keyed by item ID, with the ID stored as the value
            // too. An item reached twice, including through a cycle, is processed only once.
            if (!usedItems.ContainsKey(item.ID))
            {
                usedItems.Add(item.ID, item.ID);

                DataRow[] drs = dtCOATreeView.Select("coaTreeViewID = " + item.ID);

                // Balances are written only when the row exists and is not yet marked accessed.
                // The children are visited only in that case, so a missing or already accessed row
                // cuts off its whole subtree.
                if (drs.Length > 0 && !(bool)drs[0]["accessed"])
                {
                    drs[0]["balance"] = item.SignedReportBalance;
                    drs[0]["prevBalance"] = item.SignedReportBalancePY;
                    drs[0]["accessed"] = true;

                    foreach (string column in columns)
                    {
                        if (setPlainAmount)
                        {
                            // For each name in columns, the amount is read from the item's balance
                            // collection under that name and cast to decimal. The signed variant
                            // passes the report balance through GetSignedAmount first.
                            drs[0][column] = (decimal)item.PlainBalanceItems[column];
                        }
                        else
                        {
                            drs[0][column] = item.GetSignedAmount((decimal)item.ReportBalanceItems[column]);
                        }
                    }

                    foreach (TzNetClient.COAItem itemI in item.Items)
                    {
                        AddItem(itemI, dtCOATreeView, dtCOATreeViewState, usedItems, columns, setPlainAmount);
                    }
                }
                // The state is copied from the first matching state row even when the tree row was
                // already accessed, as long as both rows exist. This happens after the children
                // have been processed.
                DataRow[] drsState = dtCOATreeViewState.Select("coaTreeViewFID = " + item.ID);
                if (drsState.Length > 0 && drs.Length > 0)
                {
                    drs[0]["state"] = drsState[0]["state"];
                }
            }
        }
        #endregion

        #endregion

    }
}
