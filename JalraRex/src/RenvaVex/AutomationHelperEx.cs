using System;
using System.Data;
using System.IO;
using System.Linq;
using IxtaVik;

namespace RenvaVex
{
    /// <summary>
    /// Helpers of the server's automation actions and of the report files they store.
    /// </summary>
    public static class AutomationHelperEx
    {
        /// <summary>The message of a failed answer: the server's text, else the text of its result.</summary>
        public static string GetErrorMessage(TzQuery query)
        {
            return query.GetMessage();
        }

        /// <summary>A file name without the characters no file name may hold.</summary>
        public static string RemoveIllegalCharacters(string fileName)
        {
            char[] invalid = Path.GetInvalidFileNameChars();
            return new string((fileName ?? string.Empty).Where(c => !invalid.Contains(c)).ToArray());
        }

        /// <summary>
        /// The placeholder source of a report collection's file names: the current client's row
        /// (table "CurrentClient", with the column "date") and the current date ("Current_Date").
        /// </summary>
        public static TzCommandError GeReportDSBulider(INetClient netClient, int reportCollectionID, out TzReportDSStringBuilder builder)
        {
            builder = new TzReportDSStringBuilder { DS = new DataSet() };
            TzDBManager DBClient = new TzDBManager(netClient) { Table = TzTable.Client };
            DBClient.SelFlt = DBClient.SelFlt.All;
            DBClient.FrnFlt = DBClient.FrnFlt.Empty | TzClientFrnFilter.CurrencyCode;
            DBClient.Criteria.Add(TzClientFilter.ClientID, TzSQLOperator.Equal, netClient.ClientID);
            TzCommandError err = DBClient.dbSelect(out DataTable dt);
            if (err != TzCommandError.None)
                return err;
            dt.Columns.Add("date", typeof(DateTime));
            if (dt.Rows.Count > 0)
                dt.Rows[0]["date"] = DateTime.Now;
            dt.TableName = "CurrentClient";
            builder.DS.Tables.Add(dt);

            DataTable dateTable = new DataTable("Current_Date");
            dateTable.Columns.Add("date", typeof(DateTime));
            dateTable.Rows.Add(DateTime.Now);
            builder.DS.Tables.Add(dateTable);
            return TzCommandError.None;
        }
    }
}
