/*
 * Saves one chart-of-accounts grid column taken from the client's input. The input is validated,
 * and the client's other columns are renumbered from 1 so the requested position is free. The
 * column is then updated by its ID or inserted. Each database step returns its error immediately.
 */
using System;
using System.Data;
using System.Windows.Forms;
using ZenveRa;
using TelbeNix;
using IxtaVik;
using LanviRa;

namespace
JalraRex
{
	partial
	class OnAT : TransactionCommon
    {
        #region Methods

        #region 3.2 Tabelle
        #region 3.2.2 Layout

        /// <summary>
        /// The row comes from the first row of the input table for COAGridColumns. ClientFID is
        /// left out of validation and is set from the session before writing.
        /// </summary>
        public static
        TzCommandError AddCOAGridColumn(TzNetClient TZ_CI)
        {
            TzCommandError
            commandError = TzCommandError.NoError;

            TzTable
            tmpTable = TzTable.COAGridColumns;

            commandError =  TzDataManager.CheckInputValues(TZ_CI,
                                                           tmpTable,
                                                           1,
                                                           new TzFilter(typeof(TzCOAGridColumnFilter)).All ^
                                                           TzCOAGridColumnFilter.ClientFID);
            if (commandError != TzCommandError.NoError)
            {
                return commandError;
            }

            TzDataRow
            newRow = new TzDataRow(TZ_CI.GetDataTableIn(tmpTable).Rows[0]);

            newRow = CheckCOAGridColumnJoker(newRow);

            TzDataTable dtQuery = null;
            TzDBManager dbMan = new TzDBManager(TZ_CI);
            dbMan.Table = TzTable.COAGridColumns;
            dbMan.SelFlt = dbMan.SelFlt.Empty |
                           TzCOAGridColumnFilter.ID |
                           TzCOAGridColumnFilter.Position;

            dbMan.Criteria.Add(TzCOAGridColumnFilter.ClientFID,
                               TzSQLOperator.Equal,
                               TZ_CI.ClientID);
            // Excluding newRow.ID keeps an updated column out of its own renumbering; a new row
            // has ID -1.
            dbMan.Criteria.Add(TzCOAGridColumnFilter.ID,
                               TzSQLOperator.NotEqual,
                               newRow.ID);
            dbMan.Order.Add(TzCOAGridColumnFilter.Position);

            commandError = dbMan.dbSelect(out dtQuery);
            if (commandError != TzCommandError.NoError)
            {
                return commandError;
            }

            // Walks the other columns in position order and skips the requested slot. Example:
            // others at 1, 2 and 3 with request 2 become 1, 3 and 4, only the last two are
            // written, and the counter ends at 5.
            Int32 intCoumnPosition = 1;
            foreach(TzDataRow drCOAGridColumns in dtQuery.Rows)
            {
                if (intCoumnPosition == newRow[TzCOAGridColumnFilter.Position].IntValue)
                {
                    intCoumnPosition ++;
                }

                // Only rows whose position changes are written back.
                if (drCOAGridColumns[TzCOAGridColumnFilter.Position].IntValue != intCoumnPosition)
                {
                    dbMan.Table = TzTable.COAGridColumns;
                    dbMan.DataRow[TzCOAGridColumnFilter.Position].Value =  intCoumnPosition;
                    dbMan.UpdFlt = dbMan.UpdFlt.Empty | TzCOAGridColumnFilter.Position;
                    dbMan.Criteria.Add(TzCOAGridColumnFilter.ID,
                                       TzSQLOperator.Equal,
                                       drCOAGridColumns.ID);

                    commandError = dbMan.dbUpdate();
                    if (commandError != TzCommandError.NoError)
                    {
                        return commandError;
                    }
                }
                intCoumnPosition++;
            }

            // ClientFID always comes from the session, not from the input.
            newRow[TzCOAGridColumnFilter.ClientFID].Value = TZ_CI.ClientID;
            dbMan.DataRow = newRow;
            // An existing column keeps the Position value it was sent with. A new column, ID -1,
            // takes the slot freed for its requested position; one without a position (below 1)
            // or beyond the others is placed after them. For example, with three others and a
            // request beyond them, it is given 4.
            if (newRow.ID != -1)
            {
                // The update writes every field except ID to the row with that ID.
                dbMan.UpdFlt = dbMan.UpdFlt.All ^ TzCOAGridColumnFilter.ID;
                dbMan.Criteria.Add(TzCOAGridColumnFilter.ID,
                                   TzSQLOperator.Equal,
                                   newRow.ID);
                commandError = dbMan.dbUpdate();
                if (commandError != TzCommandError.NoError)
                {
                    return commandError;
                }
            }
            else
            {
                if (newRow[TzCOAGridColumnFilter.Position].IntValue < 1 || newRow[TzCOAGridColumnFilter.Position].IntValue > intCoumnPosition)
                {
                    newRow[TzCOAGridColumnFilter.Position].Value = intCoumnPosition;
                }

                commandError = dbMan.dbInsert();
                if (commandError != TzCommandError.NoError)
                {
                    return commandError;
                }
            }
            return TzCommandError.NoError;
        }
        #endregion
        #endregion

        #endregion
    }
}
