/*
 * Imports and exports report filter rows, and during import also produces report filter body rows
 * from base filters. Import runs only for the integrity, complete and restore kinds, and a restore
 * first deletes the matching existing rows. Each incoming row's report reference is remapped to
 * the report imported earlier in this run; a report absent from the import must already exist in
 * the database. When that report has the base filter type, the row is flagged as a base filter.
 * Its period and numeric value are then copied into a new body row, added to the body manager's
 * incoming data.
 */
using System;

using IxtaVik;

namespace JalraRex
{
    class TzReportFilterManager : TzTableManager
    {
        override internal TzTable TableEnum { get { return TzTable.ReportFilter; } }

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
                // The restore uses the same slice as the body table: base filter type, current
                // client and report language, and dates on or after the threshold.
                dbm.Table = TzTable.ReportFilter;
                dbm.Criteria.Add(TzReportFilterFrnFilter.ReportCatFID, TzSQLOperator.Equal, parent.reportLanguageID);
                dbm.Criteria.Add(TzReportFilterFrnFilter.FilterTypeFID, TzSQLOperator.Equal, TzReportUtils.BaseFilterType);
                dbm.Criteria.Add(TzReportFilterFilter.ClientFID, TzSQLOperator.Equal, parent.clientID);
                dbm.Criteria.Add(TzReportFilterFrnFilter.MandalinkDocDate, TzSQLOperator.GreaterEqual, parent.mandalinkDocDate);

                TzCommandError err = dbm.dbDelete();
                if (err != TzCommandError.NoError)
                {
                    return err;
                }
            }
            return base.PreImport();
        }

        override internal TzCommandError OnCheckRow(TzDataRow row)
        {
            Guid docID = row[TzReportFilterFilter.ReportFID].GuidValue;
            Guid newDocID = Guid.Empty;
            TzDataRow rowReport = null;
            // A report imported in this run is found by its mapped ID, and its row is taken from
            // the parent's imported data so its filter type can be read.
            if (parent.FindID(TzTable.Report, docID, ref newDocID))
            {
                row[TzReportFilterFilter.ReportFID].Value = newDocID;
                rowReport = parent.FindRow(TzTable.Report, TzReportFilter.ReportID, newDocID);
            }
            else
            {
                // Otherwise the report is looked up in the database by its source ID, and
                // ReportFID keeps that value unchanged. A report found in neither place rejects
                // the row with UnknownFilterField.
                dbm.Table = TzTable.Report;
                dbm.SelFlt = dbm.SelFlt.All;
                dbm.Criteria.Add(TzReportFilter.ReportID, TzSQLOperator.Equal, docID);
                TzDataTable t;
                TzCommandError err = dbm.dbSelect(out t);
                if (err != TzCommandError.NoError)
                {
                    return err;
                }
                if (t.Rows.Count > 0)
                {
                    rowReport = t.Rows[0];
                }
                else
                {
                    return TzCommandError.UnknownFilterField;
                }
            }

            // A body row is created only for filters of base-type reports, and only when the row
            // has a non-default numeric value and an accounting period other than -1.
            if (rowReport[TzReportFilter.FilterTypeFID].IntValue == TzReportUtils.BaseFilterType)
            {
                row[TzReportFilterFilter.IsBaseFilter].Value = true;
                if (!row[TzReportFilterFrnFilter.NumValueFID].IsDefValue && row[TzReportFilterFrnFilter.AccPeriodFID].IntValue != -1)
                {
                    TzTableManager fm = parent.GetManager(TzTable.ReportFilterBody) as TzTableManager;
                    // The body row carries this row's own source report filter ID and source
                    // period. The body manager's OnCheckRow later maps both through FindID.
                    TzDataRow rf = new TzReportFilterBodyDataRow();
                    rf[TzReportFilterBodyFilter.AccPeriodFID].Value = row[TzReportFilterFrnFilter.AccPeriodFID].Value;
                    rf[TzReportFilterBodyFilter.NumValueFID].Value = row[TzReportFilterFrnFilter.NumValueFID].Value;
                    rf[TzReportFilterBodyFilter.ReportFilterFID].Value = row[TzReportFilterFilter.ReportFilterID].Value;

                    // When the body manager has no table yet, the body row is added to the
                    // incoming data set as a new table. Otherwise it is appended to the body
                    // manager's existing table.
                    if (fm.dt == null)
                    {
                        DS_IN.Tables.Add(rf.ExportToDataTable());
                    }
                    else
                    {
                        rf.ExportToDataRow(fm.dt);
                    }
                }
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
            // Export uses the same per-kind scoping as the body table, applied to this table's
            // client, period and date fields.
            if (parent.ExportKind == TzExportKind.Margin)
            {
                criteria.Add(TzReportFilterFilter.ClientFID, TzSQLOperator.Equal, parent.clientID);
            }
            if (parent.ExportKind == TzExportKind.All)
            {
                criteria.Add(TzReportFilterFrnFilter.AccPeriodFID, TzSQLOperator.Equal, parent.fiscalYearID);
            }
            if (parent.ExportKind == TzExportKind.Migration)
            {
                criteria.Add(TzReportFilterFilter.ClientFID, TzSQLOperator.Equal, parent.clientID);
                criteria.Add(TzReportFilterFrnFilter.MandalinkDocDate, TzSQLOperator.GreaterEqual, parent.mandalinkDocDate);
            }
            criteria.Add(TzReportFilterFrnFilter.ReportCatFID, TzSQLOperator.Equal, parent.reportLanguageID);
            criteria.Add(TzReportFilterFrnFilter.FilterTypeFID, TzSQLOperator.In, TzReportUtils.GetExportableFitlerTypes());
            return base.PrepareExportCriteria(criteria);
        }
    }
}
