/*
 * Imports and exports report filter body rows as one step of a table-by-table transfer driven by
 * the parent object. The parent carries the import and export kinds, the client, fiscal year and
 * report language, and a threshold date. Import runs only for the integrity, complete and restore
 * kinds. A restore first deletes the matching existing rows, so the imported set takes their
 * place. Each incoming row has its report filter and accounting period references remapped to IDs
 * assigned earlier in the run, so the report filter and fiscal year tables must be imported before
 * this one.
 */
using IxtaVik;

namespace JalraRex
{
    class TzReportFilterBodyManager : TzTableManager
    {
        override internal TzTable TableEnum { get { return TzTable.ReportFilterBody; } }

        override internal void Init()
        {
            base.Init();
            bulkInsert = true;
        }

        override internal TzCommandError Import()
        {
            if (parent.ImportKind == TzImportKind.Integrity || parent.ImportKind == TzImportKind.Complete || parent.ImportKind == TzImportKind.Restore)
            {
                return base.Import();
            }
            return TzCommandError.NoError;
        }

        override internal TzCommandError PreImport()
        {
            if (parent.ImportKind == TzImportKind.Restore)
            {
                // The delete covers only one slice: rows of the base filter type for the current
                // report language and client, dated on or after the threshold date.
                dbm.Table = TzTable.ReportFilterBody;
                dbm.Criteria.Add(TzReportFilterBodyFrnFilter.ReportCatFID, TzSQLOperator.Equal, parent.reportLanguageID);
                dbm.Criteria.Add(TzReportFilterBodyFrnFilter.FilterTypeFID, TzSQLOperator.Equal, TzReportUtils.BaseFilterType);
                dbm.Criteria.Add(TzReportFilterBodyFrnFilter.ClientFID, TzSQLOperator.Equal, parent.clientID);
                dbm.Criteria.Add(TzReportFilterBodyFrnFilter.MandalinkDocDate, TzSQLOperator.GreaterEqual, parent.mandalinkDocDate);

                TzCommandError err = dbm.dbDelete();
                // A failed delete returns its error at once, and base.PreImport is not reached.
                if (err != TzCommandError.NoError)
                {
                    return err;
                }
            }
            return base.PreImport();
        }
        override internal TzCommandError OnCheckRow(TzDataRow row)
        {
            int docID = row[TzReportFilterBodyFilter.ReportFilterFID].IntValue;
            int newDocID = -1;
            // FindID maps the source report filter ID to the one that filter received in this run.
            // An unmapped filter rejects the row with UnknownFilterField before its period is
            // looked at.
            if (parent.FindID(TzTable.ReportFilter, docID, ref newDocID))
            {
                row[TzReportFilterBodyFilter.ReportFilterFID].Value = newDocID;
            }
            else
            {
                return TzCommandError.UnknownFilterField;
            }

            int pID = row[TzReportFilterBodyFilter.AccPeriodFID].IntValue;
            int newpID = -1;
            // The accounting period is mapped the same way through the fiscal year table, and a
            // miss rejects the row.
            if (parent.FindID(TzTable.FiscalYear, pID, ref newpID))
            {
                row[TzReportFilterBodyFilter.AccPeriodFID].Value = newpID;
            }
            else
            {
                return TzCommandError.InvalidQueryFilter;
            }

            return base.OnCheckRow(row);
        }

        override internal TzCommandError Export()
        {
            if (parent.ExportKind == TzExportKind.Margin || parent.ExportKind == TzExportKind.All || parent.ExportKind == TzExportKind.Migration)
            {
                return base.Export();
            }
            return TzCommandError.NoError;
        }

        override internal TzCommandError PrepareExportCriteria(TzCriteria criteria)
        {
            // Margin limits the export to the current client, All to the current fiscal year, and
            // Migration to the current client from the threshold date on. Every kind is then
            // further limited to the current report language and the exportable filter types.
            if (parent.ExportKind == TzExportKind.Margin)
            {
                criteria.Add(TzReportFilterBodyFrnFilter.ClientFID, TzSQLOperator.Equal, parent.clientID);
            }
            if (parent.ExportKind == TzExportKind.All)
            {
                criteria.Add(TzReportFilterBodyFilter.AccPeriodFID, TzSQLOperator.Equal, parent.fiscalYearID);
            }

            if (parent.ExportKind == TzExportKind.Migration)
            {
                criteria.Add(TzReportFilterBodyFrnFilter.ClientFID, TzSQLOperator.Equal, parent.clientID);
                criteria.Add(TzReportFilterBodyFrnFilter.MandalinkDocDate, TzSQLOperator.GreaterEqual, parent.mandalinkDocDate);
            }
            criteria.Add(TzReportFilterBodyFrnFilter.ReportCatFID, TzSQLOperator.Equal, parent.reportLanguageID);
            criteria.Add(TzReportFilterBodyFrnFilter.FilterTypeFID, TzSQLOperator.In, TzReportUtils.GetExportableFitlerTypes());
            return base.PrepareExportCriteria(criteria);
        }
    }
}
