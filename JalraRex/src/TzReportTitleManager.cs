/*
 * Imports report titles, dropping duplicate rows and inserting in bulk. Each title's report
 * reference is remapped through the layout table, so layouts must be imported first; an unmapped
 * reference rejects the row.
 */
using IxtaVik;

namespace JalraRex
{
    class TzReportTitleManager : TzTableManager
    {
        override internal TzTable TableEnum { get { return TzTable.ReportTitle; } }

        override internal void Init()
        {
            base.Init();
            isRemoveDuplicatedRows = true;
            bulkInsert = true;
        }

        override internal TzCommandError OnCheckRow(TzDataRow row)
        {
            int ID = row[TzReportTitleFilter.ReportFID].IntValue;
            int newID = -1;
            if (parent.FindID(TzTable.Layout, ID, ref newID))
            {
                row[TzReportTitleFilter.ReportFID].Value = newID;
            }
            else
            {
                return TzCommandError.RepCritNoReportID;
            }

            return base.OnCheckRow(row);
        }
    }
}
