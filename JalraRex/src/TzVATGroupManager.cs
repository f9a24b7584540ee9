/*
 * Checks imported VAT group rows against existing rows that have the same ID but a different GUID.
 * Rows keep their source IDs on insert. A clashing row without a GUID takes the existing row's
 * GUID, and a clashing row with its own GUID is rejected with StandardKeyNotTimed when its ID is
 * the name of a TzVatGroup member. Export criteria are passed on unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using IxtaVik;

namespace JalraRex
{
    class TzVATGroupManager : TzTableManager
    {
        internal override TzTable TableEnum { get { return TzTable.VatGroup; } }

        /// <summary>
        /// Rows are inserted with their source IDs, which is why an existing row with the same ID
        /// must be checked in OnCheckRow.
        /// </summary>
        internal override bool InsertOriginalID { get { return true; } }

        internal override TzCommandError OnCheckRow(TzDataRow row)
        {
            TzDataTable dataTable = null;
            dbm.Table = TzTable.VatGroup;
            dbm.SelFlt = TzVATGroupFilter.All;
            // Finds a stored row with this ID whose GUID differs from the incoming one; for a row
            // without a GUID this matches any stored row with that ID.
            dbm.Criteria.Add(TzVATGroupFilter.ID, TzSQLOperator.Equal, row[TzVATGroupFilter.ID].Value, true);
            dbm.Criteria.Add(TzVATGroupFilter.Guid, TzSQLOperator.NotEqual, row.Guid, true);
            TzCommandError err = dbm.dbSelect(out dataTable);
            if (err != TzCommandError.NoError)
                return err;

            if (dataTable.Rows.Count > 0) // muss GUID haben! sonst gäbe es ihn noch nicht oder es sollte rausgeworden werden und geht hier nicht ohne GUID
            {
                if (row.Guid == Guid.Empty) // und dann auch die GUID dranhängen!!!
                {
                    row.Guid = dataTable.Rows[0].Guid;
                }
                else                        // keine Standardmerkmale, jub in Import-Boxen möglich
                {
                    // The check compares the trimmed ID with the TzVatGroup member names,
                    // case-sensitively; a clashing ID that matches no member passes on to the base
                    // check.
                    List<string> names = new List<string>(Enum.GetNames(typeof(TzVatGroup)));
                    if (names.Contains(row[TzVATGroupFilter.ID].StringTrimValue))
                        return TzCommandError.StandardKeyNotTimed;
                }
            }

            return base.OnCheckRow(row);
        }

        internal override TzCommandError PrepareExportCriteria(TzCriteria criteria)
        {
            TzExportKind exportKind = parent.ExportKind;
            return base.PrepareExportCriteria(criteria);
        }
    }
}
