/*
 * Imports VAT codes after checking that each has a rate. After each successful row import, it
 * records account links for use by other parts of the import: Accounts maps a positive source
 * account FID to the inserted row's ID. When the foreign account field is assigned, vatAccounts
 * and vatIsInputTax store that account FID and the input tax flag, keyed by row ID.
 */
using System.Collections.Generic;
using IxtaVik;

namespace JalraRex
{
    class TzVATManager : TzTableManager
    {
        internal override TzTable TableEnum { get { return TzTable.VAT; } }

        /// <summary>
        /// Both dictionaries use Add, so a second row with the same row.ID throws an
        /// ArgumentException.
        /// </summary>
        public Dictionary<int, int> vatAccounts = new Dictionary<int, int>();
        public Dictionary<int, bool> vatIsInputTax = new Dictionary<int, bool>();

        /// <summary>The new codes by the source ID of their account, which the account import sets to its new ID.</summary>
        internal TzImportHashtable Accounts { get; } = new TzImportHashtable();

        internal override TzCommandError OnImportRow(TzDataRow row)
        {
            TzCommandError err = base.OnImportRow(row);
            if (err != TzCommandError.NoError)
                return err;
            // Only positive account FIDs are recorded, and only when the base import left
            // insertedRow set.
            if (row[TzVATFilter.AccountFID].IntValue > 0 && insertedRow != null)
                Accounts.Add(row[TzVATFilter.AccountFID].IntValue, insertedRow.ID);

            if (row[TzVATFrnFilter.AccountFID].Assigned)
            {
                vatAccounts.Add(row.ID, row[TzVATFrnFilter.AccountFID].IntValue);
                vatIsInputTax.Add(row.ID, row[TzVATFrnFilter.IsInputTax].BooleanValue);
            }

            return err;
        }

        internal override TzCommandError OnCheckRow(TzDataRow row)
        {
            // An empty or whitespace-only rate is rejected before the base check runs.
            if (string.IsNullOrEmpty(row[TzVATFilter.Rate].StringTrimValue))
                return TzCommandError.VATRateEmpty;
            
            return base.OnCheckRow(row);
        }
    }
}
