/*
 * Imports templates without bulk insert, dropping duplicate rows and giving every row a unique,
 * non-empty name before the base checks. Names taken so far are remembered for the life of this
 * manager instance.
 */
using System.Collections.Generic;

using IxtaVik;
using TelbeNix;

namespace JalraRex
{
    class TzTemplateManager : TzTableManager
    {
        /// <summary>
        /// Maps each name already used to the last numeric suffix tried for it. Names that received
        /// a suffix are stored with 0.
        /// </summary>
        Dictionary<string, int> dictElements = new Dictionary<string, int>();
        override internal TzTable TableEnum { get { return TzTable.Template; } }

        override internal void Init()
        {
            base.Init();
            isRemoveDuplicatedRows = true;
            bulkInsert = false;
        }

        override internal TzCommandError OnCheckRow(TzDataRow row)
        {
            // A blank name is replaced with a localized default and reported as a warning. If
            // AddError returns an error, checking of the row stops there.
            if (string.IsNullOrEmpty(row[TzTemplateFilter.Name].StringTrimValue))
            {
                row[TzTemplateFilter.Name].Value = TzLocalization.CreateText(520107, "Empty");
                TzCommandError err_all_moved_row = AddError(new TzWarningItem(TzCommandError.ImExEmptyName, row));
                if (err_all_moved_row != TzCommandError.NoError)
                {
                    return err_all_moved_row;
                }
            }
            string name = row[TzTemplateFilter.Name].StringTrimValue;
            // Example: a second "Invoice" raises its counter to 1 and becomes "Invoice#1". If
            // "Invoice#1" is already taken, the loop moves on to "Invoice#2".
            if (dictElements.ContainsKey(name))
            {
                string newName;
                do
                {
                    int i = ++dictElements[name];
                    newName = name + "#" + i;
                } while (dictElements.ContainsKey(newName));
                row[TzTemplateFilter.Name].Value = newName;
                dictElements.Add(newName, 0);
            }
            else
            {
                dictElements.Add(name, 0);
            }
            return base.OnCheckRow(row);
        }
    }
}
