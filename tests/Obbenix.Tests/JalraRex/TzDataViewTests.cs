using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using IxtaVik;
using Xunit;

namespace Obbenix.Tests.JalraRex
{
    public class TzDataViewTests
    {
        private static DataTable Rows(string name, params object[][] rows)
        {
            var dt = new DataTable(name);
            foreach (string column in rows[0])
                dt.Columns.Add(column, column == "itemFID" ? typeof(int) : column.StartsWith("is") ? typeof(bool) : typeof(string));
            foreach (object[] row in rows.Skip(1))
                dt.Rows.Add(row);
            return dt;
        }

        /// <summary>
        /// The reminder view as the client posts it (a level filter, newest first) fills a
        /// TzDBManager as TzDBDataViewManager.FillDBManager does; the select runs on the stand-in.
        /// </summary>
        [Fact]
        public void ReminderViewSelectsTheFilteredRowsInTheViewsOrder()
        {
            TzDBManagerTests.WithSession(session =>
            {
                new SqlCommand("CREATE TABLE [Reminder] ([reminderID] int, [reminderLevel] nvarchar(10), [isPrinted] nvarchar(10), [reminderDate] nvarchar(10));"
                    + " INSERT INTO [Reminder] VALUES (1, '2', '0', '2026-01-05'), (2, '1', '0', '2026-02-01'), (3, '2', '1', '2026-03-01')", session.SQLConnection).ExecuteNonQuery();

                TzDataView dv = TzAttributProvider.GetDataView(TzDataViewEnum.DATAVIEW_REMINDER);
                Assert.Equal(TzTable.Reminder, dv.Table);
                int level = (int)TzReminderDataView.reminderLevel, date = (int)TzReminderDataView.reminderDate;
                Assert.True(dv.RefreshCriteriaFiled(Rows("CriteriaField", new object[] { "itemFID", "singleValue", "firstValue", "lastValue" }, new object[] { level, "2", "", "" })));
                Assert.True(dv.RefreshOrderFiled(Rows("OrderField", new object[] { "itemFID", "isASC", "isOrdered" }, new object[] { date, false, true })));

                var dbm = new TzDBManager(session, dv.Table);
                dv.SetSelectField(dbm.SelFlt, dbm.FrnFlt, true);
                dv.SetCriteriaField(dbm.Criteria, new DateTime(2026, 1, 1), new DateTime(2026, 12, 31));
                dv.SetOrderField(dbm.Order);
                DataTable dt;
                Assert.Equal(TzCommandError.OK, dbm.dbSelect(out dt));

                Assert.Equal(new[] { "2026-03-01", "2026-01-05" }, dt.Rows.Cast<DataRow>().Select(r => (string)r["reminderDate"]));
                Assert.True(dt.Columns.Contains("partyNum"));
                Assert.False(dt.Columns.Contains("reminderID"));
            });
        }
    }
}
