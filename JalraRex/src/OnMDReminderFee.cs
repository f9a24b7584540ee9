/*
 * Reads, deletes and saves the per-client reminder fee rows, each carrying a dayOrder position,
 * and returns the affected rows through the client's output tables. Every database access is
 * limited to the current client's ID. Deleting renumbers the remaining fees so their dayOrder
 * values run 1..n without gaps, and inserting appends a new fee at count+1, so the two methods
 * together keep that numbering contiguous. Each step returns the first non-OK error code it meets
 * and skips the rest.
 */
using System;
using Microsoft.SharePoint.Client;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using IxtaVik;

namespace JalraRex
{
    class OnMDReminderFee: SQLTransaction
    {
        /// <summary>
        /// Lets the MDReminderFee data view manager shape the query and fill the table, then
        /// publishes the resulting DataTable as output.
        /// </summary>
        static internal TzCommandError bllGet(TzNetClient TZ_CI)
        {
            TzCommandError ret = TzCommandError.OK;
            TzDBManager db = new TzDBManager(TZ_CI, TzTable.ReminderFee);
            db.Criteria.Add(TzReminderFeeFilter.cmID, TzSQLOperator.Equal, TZ_CI.ClientID, true);

            TzDBDataViewManager dvMan = null;

            if ((ret = TzDBDataViewManager.GetInstance(TZ_CI, TzDataViewEnum.MDReminderFee, ref dvMan)) != TzCommandError.OK)
                return ret;

            if ((ret = dvMan.FillDBManager(db, true)) != TzCommandError.OK)
                return ret;
            DataTable dt = null;
            if ((ret = dvMan.FillDBTable(db, ref dt)) != TzCommandError.OK)
                return ret;

            TZ_CI.AddOutTable(dt, null, true);

            return ret;
        }

        /// <summary>
        /// Removes the posted fees, then rewrites the dayOrder of every remaining fee of the client
        /// in ascending order and returns the renumbered rows.
        /// </summary>
        static internal TzCommandError bllDelete(TzNetClient TZ_CI, DataSet ds_in, DataSet ds_out)
        {
            TzCommandError ret = TzCommandError.OK;
            string cLSTN = "ReminderFee";

            if ((ret = CheckOnInputValues(ds_in, cLSTN, -1, 
                            "reminderfeeID", "System.Int32" )) != TzCommandError.OK)
                return ret;

            TzRemover oCoRe = new TzRemover(TZ_CI.InTables[cLSTN]);

            if ((ret = oCoRe.Remove(TZ_CI, TZ_CI.ds_out)) != TzCommandError.OK)
                return ret;

            DataTable enT = null;
            IDBInfo db = TZ_CI;
            TzDBManager dbManager = new TzDBManager(db, false);

            dbManager.Table = TzTable.ReminderFee;
            dbManager.SelFlt = dbManager.SelFlt.Empty | TzReminderFeeFilter.ReminderFeeID | TzReminderFeeFilter.dayOrder;
            dbManager.Criteria.Add(TzReminderFeeFilter.cmID, TzSQLOperator.Equal, TZ_CI.ClientID, true);
            dbManager.Order.Add(TzReminderFeeFilter.dayOrder, SortOrder.Ascending);

            // This select runs after the removal, so it sees only the fees that remain.
            if ((ret = dbManager.dbSelect(out enT)) != TzCommandError.OK)
                return ret;

            DataTable dt = enT.Clone();
            
            // Example: remaining fees at dayOrder 1, 3, 4 become 1, 2, 3, and dayOrder ends at 4.
            int dayOrder = 1;
            
            foreach (DataRow dr in enT.Rows)
            {
                dr["dayOrder"] = dayOrder;

                // Reset clears the previous row's update criteria so each update touches only the
                // one fee named by its ID.
                dbManager.Reset();
                dbManager.Table = TzTable.ReminderFee;
                dbManager.DataRow[TzReminderFeeFilter.dayOrder].Value = dayOrder;
                dbManager.UpdFlt = dbManager.UpdFlt.Empty | TzReminderFeeFilter.dayOrder;
                dbManager.Criteria.Add(TzReminderFeeFilter.ReminderFeeID, TzSQLOperator.Equal, (int)dr["reminderFeeID"], true);

                if ((ret = dbManager.dbUpdate()) != TzCommandError.OK)
                    return ret;

                // The clone keeps the selected columns, so the output holds exactly the renumbered
                // rows.
                dt.ImportRow(dr);

                dayOrder++;
            }

            TzDataTable enTa = null;
            dbManager.Table = TzTable.Reminder;
            dbManager.SelFlt = dbManager.SelFlt.Empty | TzReminderFilter.dayOrderCron;
            dbManager.TopValue = 1;
            dbManager.Criteria.Add(TzReminderFrnFilter.cmID, TzSQLOperator.Equal, TZ_CI.ClientID, true);
            dbManager.Order.Add(TzReminderFilter.dayOrderCron, SortOrder.Descending);

            if ((ret = dbManager.dbSelect(out enTa)) != TzCommandError.OK)
                return ret;

            // dayOrder - 1 is the count of remaining fees; if the client's highest dayOrderCron on
            // a reminder exceeds it, for example 4 against 3 fees, the error is returned and no
            // output table is added.
            if (enTa.Rows.Count > 0 && enTa.Rows[0][TzReminderFilter.dayOrderCron].IntValue > dayOrder - 1)
                return TzCommandError.TransactionMaxRemindersReached;

            TZ_CI.AddOutTable(dt, null, true);

            return ret;
        }

        /// <summary>
        /// Inserts the single posted fee when its key is -1, otherwise updates it; either way the
        /// saved row is returned.
        /// </summary>
        static internal TzCommandError bllSave(TzNetClient TZ_CI, DataSet ds_in, DataSet ds_out)
        {
            TzCommandError ret = TzCommandError.OK;
            string cLSTN = "ReminderFee";

            if ((ret = CheckOnInputValues(ds_in, cLSTN, 1,
                                "reminderfeeID", "System.Int32",
                                "days", "System.Int32",
                                "fee", "System.Decimal")) != TzCommandError.OK)
                return ret;

            TzDataRow dr = new TzDataRow(TZ_CI.InTables[cLSTN].Rows[0]);
            // The client ID is forced from the connection, overriding any value in the posted row.
            dr[TzReminderFeeFilter.cmID].Value = TZ_CI.ClientID;

            TzDBManager dbManager = new TzDBManager(TZ_CI, false);
            dbManager.Table = TzTable.ReminderFee;

            if (dr.PKey.IntValue == -1)
            {
                int dayOrder = 0;
                dbManager.Criteria.Add(TzReminderFeeFilter.cmID, TzSQLOperator.Equal, TZ_CI.ClientID, true);

                if ((ret = dbManager.dbCount(out dayOrder)) != TzCommandError.OK)
                    return ret;

                // A new fee goes last: with 2 existing fees the count is 2 and the row gets
                // dayOrder 3.
                dr[TzReminderFeeFilter.dayOrder].Value = ++dayOrder;

                dbManager.DataRow = dr;

                if ((ret = dbManager.dbInsert()) != TzCommandError.OK)
                    return ret;
            }
            else
            {
                dbManager.DataRow = dr;
                // Only days and fee are updated, so an edit never changes a fee's dayOrder, and
                // the client criterion stops the update from reaching another client's row.
                dbManager.UpdFlt = dbManager.UpdFlt.Empty | TzReminderFeeFilter.days | TzReminderFeeFilter.fee;
                dbManager.Criteria.Add(TzReminderFeeFilter.ReminderFeeID, TzSQLOperator.Equal, dr.PKey.IntValue, true);
                dbManager.Criteria.Add(TzReminderFeeFilter.cmID, TzSQLOperator.Equal, TZ_CI.ClientID, true);

                if ((ret = dbManager.dbUpdate()) != TzCommandError.OK)
                    return ret;
            }

            TZ_CI.AddOutTable(dr.ExportToDataTable(), null, true);

            return ret;
        }
    }
}
