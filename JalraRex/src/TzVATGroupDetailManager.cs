/*
 * Imports and exports VAT group detail rows, each linking a VAT code to a VAT group. OnCheckRow
 * replaces both source foreign keys with IDs in this database and rejects the row with its own
 * error when either key is missing. When only the selected fiscal year is exported, only the
 * details of the latest VAT period are selected.
 */
using System.Windows.Forms;
using IxtaVik;

namespace JalraRex
{
    class TzVATGroupDetailManager : TzTableManager
    {
        internal override TzTable TableEnum { get { return TzTable.VATGroupDetail; } }

        internal override TzCommandError OnCheckRow(TzDataRow row)
        {
            int masterDBVATID = row[TzVATGroupDetailFilter.VatFID].IntValue;
            int vatID = -1;
            if (parent.FindID(TzTable.VAT, masterDBVATID, ref vatID))
                row[TzVATGroupDetailFilter.VatFID].Value = vatID;
            else
                return TzCommandError.VatGroupDetailVatNotFound;

            int masterDBPeriodID = row[TzVATGroupDetailFilter.VatGroupFID].IntValue;
            int vatGroupID = -1;
            // VatGroupFID is resolved through the VatPeriodGroup table.
            if (parent.FindID(TzTable.VatPeriodGroup, masterDBPeriodID, ref vatGroupID))
                row[TzVATGroupDetailFilter.VatGroupFID].Value = vatGroupID;
            else
                return TzCommandError.VatGroupDetailVatGroupNotFound;

            return base.OnCheckRow(row);
        }

        internal override TzCommandError PrepareExportCriteria(TzCriteria criteria)
        {
            if (parent.ExportKind == TzExportKind.OnlySelectedFiscalYear)
            {
                TzDataTable dataTable = null;
                // Periods are sorted by DateFrom descending, so the first row is the one with the
                // latest start date.
                TzCommandError err = parent.FindData(ref dataTable, TzTable.VatPeriod, TzVATPeriodFilter.FiscalYearFID, null,
                        new TzOrder(TzVATPeriodFilter.DateFrom, SortOrder.Descending));
                if (err != TzCommandError.NoError)
                    return err;

                // If no period is found, no existing period ID matches, so no details are exported.
                int vatPeriodID = dataTable.Rows.Count > 0 ? dataTable.Rows[0].ID : -1;
                criteria.Add(TzVATGroupDetailFrnFilter.VatPeriodFID, TzSQLOperator.Equal, vatPeriodID, true);
            }

            return base.PrepareExportCriteria(criteria);
        }
    }
}
