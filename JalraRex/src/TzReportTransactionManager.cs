/*
 * Imports and exports the links between reports and transactions. The transaction reference is
 * remapped through the transaction manager's own map, and the report reference through FindID, so
 * both tables must be imported first. Export is narrowed by client, by fiscal year, or by client
 * and date, depending on the export kind, and always by report language.
 */
using System;

using IxtaVik;

namespace JalraRex
{
    class TzReportTransactionManager : TzTableManager
    {
        override internal TzTable TableEnum { get { return TzTable.ReportTransaction; } }

        override internal void Init()
        {
            base.Init();
            isRemoveDuplicatedRows = true;
            bulkInsert = true;
        }

        override internal TzCommandError OnCheckRow(TzDataRow row)
        {
            Guid docID = row[TzReportTransactionFilter.TransactionFID].GuidValue;
            TzTransactionManager tm = parent.GetManager(TzTable.Transaction) as TzTransactionManager;
            // The transaction map is read directly from the transaction manager instead of through
            // FindID. A missing transaction rejects the row before the report is checked.
            if (tm.hashTransactions.ContainsKey(docID))
            {
                row[TzReportTransactionFilter.TransactionFID].Value = tm.hashTransactions[docID];
            }
            else
            {
                return TzCommandError.InvalidTransactionID;
            }

            Guid pID = row[TzReportTransactionFilter.ReportFID].GuidValue;
            Guid newpID = Guid.Empty;
            if (parent.FindID(TzTable.Report, pID, ref newpID))
            {
                row[TzReportTransactionFilter.ReportFID].Value = newpID;
            }
            else
            {
                return TzCommandError.InvalidReportID;
            }

            return base.OnCheckRow(row);
        }

        override internal TzCommandError PrepareExportCriteria(TzCriteria criteria)
        {
            // The scoping filters here are foreign filters named after the report's client, period
            // and category, not columns of this table.
            if (parent.ExportKind == TzExportKind.Margin)
            {
                criteria.Add(TzReportTransactionFrnFilter.ClientReportFilter, TzSQLOperator.Equal, parent.clientID);
            }
            if (parent.ExportKind == TzExportKind.All)
            {
                criteria.Add(TzReportTransactionFrnFilter.AccPeriodReportFilter, TzSQLOperator.Equal, parent.fiscalYearID);
            }
            if (parent.ExportKind == TzExportKind.Migration)
            {
                criteria.Add(TzReportTransactionFrnFilter.ClientReportFilter, TzSQLOperator.Equal, parent.clientID);
                criteria.Add(TzReportTransactionFrnFilter.MandalinkDocDate, TzSQLOperator.GreaterEqual, parent.mandalinkDocDate);
            }
            criteria.Add(TzReportTransactionFrnFilter.ReportCatFilter, TzSQLOperator.Equal, parent.reportLanguageID);
            return base.PrepareExportCriteria(criteria);
        }
    }
}
