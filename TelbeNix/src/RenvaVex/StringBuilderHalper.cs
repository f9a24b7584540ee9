/*
 * Builds a report data builder whose DataSet carries three single-row tables: the report name with
 * the fiscal year text, the current client's code, name, address and currency, and today's date.
 * Every value read from the two source rows is taken through StringTrimValue.
 */
using System;
using System.Data;
using IxtaVik;

namespace RenvaVex
{
    public class StringBuilderHalper
    {
        public static TzAutomationDSStringBuilder CreateBuilder(TzDataRow clientRow, TzDataRow fiscalYearRow, string reportName)
        {
            TzAutomationDSStringBuilder builder = new TzAutomationDSStringBuilder();
            DataSet ds = new DataSet();

            DataTable reportFilterTable = ds.Tables.Add("ReportFilter");
            reportFilterTable.Columns.Add("reportName", typeof(string));
            reportFilterTable.Columns.Add("fiscalYearName", typeof(string));
            // Values are positional and follow the column order just added: reportName first, then
            // fiscalYearName.
            reportFilterTable.Rows.Add(reportName, fiscalYearRow[TzFiscalYearFilter.Text].StringTrimValue);

            DataTable CurrentClientTable = ds.Tables.Add("CurrentClient");
            CurrentClientTable.Columns.Add("code", typeof(string));
            CurrentClientTable.Columns.Add("name", typeof(string));
            CurrentClientTable.Columns.Add("street", typeof(string));
            CurrentClientTable.Columns.Add("zip", typeof(string));
            CurrentClientTable.Columns.Add("city", typeof(string));
            CurrentClientTable.Columns.Add("currency", typeof(string));

            // clientRow is indexed with both TzClientFilter and TzClientFrnFilter columns, and the
            // currency comes from the latter.
            CurrentClientTable.Rows.Add(clientRow[TzClientFilter.Text].StringTrimValue,
                           clientRow[TzClientFilter.Name].StringTrimValue,
                           clientRow[TzClientFilter.Street].StringTrimValue,
                           clientRow[TzClientFilter.Zip].StringTrimValue,
                           clientRow[TzClientFilter.City].StringTrimValue,
                           clientRow[TzClientFrnFilter.Curren].StringTrimValue);

            DataTable current_date = ds.Tables.Add("Current_Date");
            current_date.Columns.Add("date", typeof(string));
            // Stored as text in the current culture's short date pattern, so the same day reads
            // differently under other cultures.
            current_date.Rows.Add(DateTime.Today.ToShortDateString());

            builder.DS = ds;

            return builder;
        }
    }
}
