/*
 * Imports template records, dropping duplicate rows and inserting in bulk. Each record's template
 * reference is remapped to the GUID its template received earlier in this run, so templates must
 * be imported first. An unmapped reference rejects the row with UnexpectedInputValue. The update
 * and use overrides only pass through to the base class.
 */
using System;

using IxtaVik;

namespace JalraRex
{
    class TzTemplateRecordManager : TzTableManager
    {
        override internal TzTable TableEnum { get { return TzTable.TemplateRecord; } }

        override internal void Init()
        {
            base.Init();
            isRemoveDuplicatedRows = true;
            bulkInsert = true;
        }

        override internal TzCommandError OnCheckRow(TzDataRow row)
        {
            Guid tID = row[TzTemplateRecordFilter.TemplateFID].GuidValue;
            Guid tUID = Guid.Empty;
            if (parent.FindID(TzTable.Template, tID, ref tUID))
            {
                row[TzTemplateRecordFilter.TemplateFID].Value = tUID;
            }
            else
            {
                return TzCommandError.UnexpectedInputValue;
            }

            return base.OnCheckRow(row);
        }

        override internal TzCommandError OnUpdateRow(Object dbID, TzDataRow row)
        {
            return base.OnUpdateRow(dbID, row);
        }
        override internal TzCommandError OnUseRow(Object sourceID, Object dbID)
        {
            return base.OnUseRow(sourceID, dbID);
        }
    }
}
