/*
 * Handles the numRange table for import and export. After the base import, Import makes three
 * passes over the fiscal years from the fiscal-year manager. First it adds a "Doc#" range from 1
 * to 1 for any year whose range count is zero. Second it applies the default-range pairs from
 * DefNumberRanges. Third it gives every year still without a default the range with the lowest
 * rangeBegin. OnCheckRow translates imported keys and repairs inverted ranges, and ErrorProcessing
 * fills in the fiscal year of a failed row. The shared dbm object is re-pointed at a table, with
 * its filters and criteria set, before every query.
 */
using System;
using System.Collections.Generic;
using LanviRa;
using TelbeNix;
using ZenveRa;
using IxtaVik;

namespace JalraRex
{
    internal class TzNumRangeManager : TzTableManager
    {
        internal override TzTable TableEnum => TzTable.numRange;

        internal override void Init()
        {
            base.Init();
            // Set after base.Init, so this value holds whatever base.Init assigns.
            isRemoveDuplicatedRows = true;
        }

        internal override TzCommandError Import()
        {
            // The imported ranges are stored first, so the count below sees them and adds a
            // default range only where the import brought none.
            TzCommandError tzCommandError = base.Import();
            if (tzCommandError != TzCommandError.serOK)
            {
                return tzCommandError;
            }
            TzFiscalYearManager tzFiscalYearManager = (TzFiscalYearManager)parent.GetManager(TzTable.FiscalYear);
            System.Data.DataTable DT = null;
            // DT is filled once here and reused by the third pass. Its rows are read before any
            // update below, so they do not show defaults set during this method.
            tzFiscalYearManager.GetData(ref DT);
            foreach (System.Data.DataRow row in DT.Rows)
            {
                TzDataRow fiscalYearRow = new TzDataRow(row);
                int fiscalYearID = fiscalYearRow.ID;
                dbm.Table = TableEnum;
                dbm.SelFlt = dbm.SelFlt.All;
                dbm.Criteria.Add(TzNumRangeFilter.fiscalYear_FID, TzSQLOperator.Equal, fiscalYearID, addNegation: true);
                int rangeCount = 0;
                tzCommandError = dbm.dbCount(out rangeCount);
                if (tzCommandError != TzCommandError.serOK)
                {
                    return tzCommandError;
                }

                // Example: a fiscal year with no number range gets one range, "Doc#" / "Document
                // Number", from 1 to 1.
                if (rangeCount == 0)
                {
                    TzDataRow defaultRange = new TzDataRow(TableEnum);
                    defaultRange[TzNumRangeFilter.prefix].Value = "Doc#";
                    defaultRange[TzNumRangeFilter.description].Value = "Document Number";
                    defaultRange[TzNumRangeFilter.rangeBegin].Value = 1;
                    defaultRange[TzNumRangeFilter.rangeEnd].Value = 1;
                    // This is the fiscal year's database ID, stored as it is: OnImportRow inserts the
                    // row without OnCheckRow, which looks an imported key up in FindID.
                    defaultRange[TzNumRangeFilter.fiscalYear_FID].Value = fiscalYearID;
                    tzCommandError = OnImportRow(defaultRange);
                    if (tzCommandError != TzCommandError.serOK)
                    {
                        return tzCommandError;
                    }
                }
            }
            // Maps an imported fiscal-year key to an imported range key, and both must be
            // translated. For example, pair 3 → 7 becomes the database IDs of year 3 and range 7.
            // A pair with either key unknown is skipped without error.
            System.Collections.Generic.Dictionary<int, int> defNumberRanges = tzFiscalYearManager.DefNumberRanges;
            // Collects the years given a default here, so the third pass leaves them alone even
            // though DT still shows their old value.
            List<int> list = new List<int>();
            foreach (int key in defNumberRanges.Keys)
            {
                int fiscalYearID = -1;
                if (parent.FindID(TzTable.FiscalYear, key, ref fiscalYearID))
                {
                    int rangeKey = defNumberRanges[key];
                    int rangeID = -1;
                    if (parent.FindID(TzTable.numRange, rangeKey, ref rangeID))
                    {
                        list.Add(fiscalYearID);
                        dbm.Table = TzTable.FiscalYear;
                        dbm.DataRow[TzFiscalYearFilter.defNumberRange_FID].Value = rangeID;
                        // Limits the update to the one column, so no other fiscal-year field is
                        // written.
                        dbm.UpdFlt = (dbm.UpdFlt.Empty | TzFiscalYearFilter.defNumberRange_FID);
                        dbm.Criteria.Add(TzFiscalYearFilter.ID, TzSQLOperator.Equal, fiscalYearID);
                        tzCommandError = dbm.dbUpdate();
                        if (tzCommandError != TzCommandError.serOK)
                        {
                            return tzCommandError;
                        }
                    }
                }
            }
            foreach (System.Data.DataRow dataRow in DT.Rows)
            {
                TzDataRow fiscalYearRow = new TzDataRow(dataRow);
                int fiscalYearID = fiscalYearRow.ID;
                // Only years not handled above whose stored default is still -1 (none) get a
                // fallback range.
                if (!list.Contains(fiscalYearID) && fiscalYearRow[TzFiscalYearFilter.defNumberRange_FID].IntValue == -1)
                {
                    dbm.Table = TableEnum;
                    dbm.SelFlt = (dbm.SelFlt.Empty | TzNumRangeFilter.ID);
                    dbm.Criteria.Add(TzNumRangeFilter.fiscalYear_FID, TzSQLOperator.Equal, fiscalYearID);
                    // Sorting by rangeBegin puts the range with the lowest start in Rows[0].
                    dbm.Order.Add(TzNumRangeFilter.rangeBegin);
                    TzDataTable ranges = null;
                    tzCommandError = dbm.dbSelect(out ranges);
                    if (tzCommandError != TzCommandError.serOK)
                    {
                        return tzCommandError;
                    }
                    int lowestRangeID = ranges.Rows[0].ID;
                    // The fiscal-year row from DT is reused as the update row, with only
                    // defNumberRange_FID enabled in UpdFlt.
                    dbm.DataRow = fiscalYearRow;
                    dbm.DataRow[TzFiscalYearFilter.defNumberRange_FID].Value = lowestRangeID;
                    dbm.UpdFlt = (dbm.UpdFlt.Empty | TzFiscalYearFilter.defNumberRange_FID);
                    dbm.Criteria.Add(TzFiscalYearFilter.ID, TzSQLOperator.Equal, fiscalYearID);
                    tzCommandError = dbm.dbUpdate();
                    if (tzCommandError != TzCommandError.serOK)
                    {
                        return tzCommandError;
                    }
                }
            }
            return tzCommandError;
        }

        internal override TzCommandError Export()
        {
            // With no client (-1) nothing is queried. One fixed default range, tied to fiscal year
            // 1, is written to DS_OUT instead.
            if (parent.clientID == -1)
            {
                TzDataRow tzDataRow = new TzDataRow(TableEnum);
                tzDataRow[TzNumRangeFilter.prefix].Value = "Doc#";
                tzDataRow[TzNumRangeFilter.description].Value = "Document Number";
                tzDataRow[TzNumRangeFilter.rangeBegin].Value = 1;
                tzDataRow[TzNumRangeFilter.rangeEnd].Value = 1;
                tzDataRow[TzNumRangeFilter.fiscalYear_FID].Value = 1;
                DS_OUT.Tables.Add(tzDataRow.ExportPrimaryToDataTable());
                return TzCommandError.serOK;
            }
            return base.Export();
        }

        internal override TzCommandError PrepareExportCriteria(TzCriteria criteria)
        {
            // Only one criterion is added, chosen in this order: the current fiscal year, ranges
            // starting on or before the document date, or the selected fiscal years. With none of
            // these, only the base criteria apply.
            if (parent.ExportKind == TzExportKind.fiscalYear)
            {
                criteria.Add(TzNumRangeFilter.fiscalYear_FID, TzSQLOperator.Equal, parent.fiscalYearID, addNegation: true);
            }
            else if (parent.ExportKind == TzExportKind.mandalink)
            {
                criteria.Add(TzNumRangeFrnFilter.START_DATE, TzSQLOperator.LessEqual, parent.mandalinkDocDate, addNegation: true);
            }
            else if (parent.exportDataFilter.FiscalYear_IDs.Count > 0)
            {
                criteria.Add(TzNumRangeFilter.fiscalYear_FID, TzSQLOperator.In, parent.exportDataFilter.FiscalYear_IDs, addNegation: true);
            }
            return base.PrepareExportCriteria(criteria);
        }

        internal override TzCommandError OnCheckRow(TzDataRow row)
        {
            TzCommandError tzCommandError = TzCommandError.serOK;
            int importedKey = row[TzNumRangeFilter.fiscalYear_FID].IntValue;
            int fiscalYearID = -1;
            // The imported fiscal-year key is replaced by its database ID. An unknown key rejects
            // the row before the range check.
            if (parent.FindID(TzTable.FiscalYear, importedKey, ref fiscalYearID))
            {
                row[TzNumRangeFilter.fiscalYear_FID].Value = fiscalYearID;
            }
            else
            {
                return TzCommandError.serFiscalYearNotFoundForNumRange;
            }
            // Example: begin 50, end 10. Local mode rejects the row. Otherwise a warning is added
            // and the range becomes 50–50. If AddError fails, the row is returned before the
            // correction.
            if (row[TzNumRangeFilter.rangeBegin].IntValue > row[TzNumRangeFilter.rangeEnd].IntValue)
            {
                if (parent.IsLocal)
                {
                    return TzCommandError.serNumRangeRangeBeginHigherRangeEnd;
                }

                tzCommandError = AddError(new TzWarningItem(TzCommandError.serNumRangeRangeBeginHigherRangeEndCorrected, row));
                if (tzCommandError != TzCommandError.serOK)
                {
                    return tzCommandError;
                }
                row[TzNumRangeFilter.rangeEnd].Value = row[TzNumRangeFilter.rangeBegin].Value;
            }
            return base.OnCheckRow(row);
        }

        internal override TzCommandError OnUpdateRow(object dbID, TzDataRow row)
        {
            // Outside client verification and local mode, rangeBegin and rangeEnd are updated only
            // when the row carries a non-default value. The |= then ^= pair always clears the bit,
            // whatever its prior state.
            if (!parent.isClientVerify && !parent.IsLocal)
            {
                if (row[TzNumRangeFilter.rangeBegin].IsDefValue)
                {
                    updFilter |= TzNumRangeFilter.rangeBegin;
                    updFilter ^= TzNumRangeFilter.rangeBegin;
                }
                else
                {
                    updFilter |= TzNumRangeFilter.rangeBegin;
                }
                if (row[TzNumRangeFilter.rangeEnd].IsDefValue)
                {
                    updFilter |= TzNumRangeFilter.rangeEnd;
                    updFilter ^= TzNumRangeFilter.rangeEnd;
                }
                else
                {
                    updFilter |= TzNumRangeFilter.rangeEnd;
                }
            }
            return base.OnUpdateRow(dbID, row);
        }

        internal override TzCommandError ErrorProcessing(TzDataRow row, TzCommandError error)
        {
            // For a failed row, looks up the client's fiscal year by the row's fiscalYear_FID. If
            // exactly one is found and the foreign fiscal-year field is unset, it is filled with
            // that year's fiscalYear value before the base handling.
            if (error != TzCommandError.serOK)
            {
                TzDataTable tzDataTable = null;
                dbm.Table = TzTable.FiscalYear;
                dbm.SelFlt = (dbm.SelFlt.Empty | TzFiscalYearFilter.fiscalYear);
                dbm.Criteria.Add(TzFiscalYearFilter.ID, TzSQLOperator.Equal, row[TzNumRangeFilter.fiscalYear_FID].IntValue);
                dbm.Criteria.Add(TzFiscalYearFilter.client_FID, TzSQLOperator.Equal, parent.clientID);
                if (dbm.dbSelect(out tzDataTable) == TzCommandError.serOK && tzDataTable.Rows.Count == 1 && row[TzNumRangeFrnFilter.fiscalYear_FID].IsDefValue)
                {
                    row[TzNumRangeFrnFilter.fiscalYear_FID].Value = tzDataTable.Rows[0][TzFiscalYearFilter.fiscalYear].Value;
                }
            }
            return base.ErrorProcessing(row, error);
        }
    }
}
