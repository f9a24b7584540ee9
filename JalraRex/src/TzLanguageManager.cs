/*
 * Imports and exports the language table. When the ISO check on `parent` is on, codes are
 * normalized to the converter's ISO values with warnings. A default row is supplied when a new or
 * verified client brings no languages. After import, the company's default and party language IDs
 * are resolved to the imported rows and written back to the settings table. During client
 * verification, rows whose code was replaced are deleted afterwards, their IDs having been
 * collected while rows were checked.
 */
using System;
using System.Collections.Generic;
using IxtaVik;
using System.Windows.Forms;
using ZenveRa;
using System.Data.Common;

namespace JalraRex
{
    internal class TzLanguageManager : TzTableManager
    {
        internal override TzTable TableEnum { get { return TzTable.Language; } }

        /// <summary>
        /// `converter` returns the ISO value for a code, or null when the code is unknown;
        /// `convertedIDs` collects, during client verification, the IDs of rows whose code was
        /// replaced.
        /// </summary>
        TzISOFileConverter converter = new TzLanguageFileConverter();
        List<int> convertedIDs = new List<int>();

        /// <summary>
        /// Builds a new row on each get, so changing one returned row does not affect later calls;
        /// used both for an empty import and for the template export.
        /// </summary>
        public TzDataRow DefaultRow
        {
            get
            {
                TzDataRow row = new TzDataRow(TableEnum);
				row[TzLanguageFilter.IsDefault].Value = 1;
				row[TzLanguageFilter.ISOCode].Value = "DE";
                row[TzLanguageFilter.Language].Value = "German";
                return row;
            }
        }

        internal override void Init()
        {
            base.Init();

            // Sets base-class switches for duplicate removal and bulk insert on this table.
            isRemoveDuplicatedRows = true;
            bulkInsert = true;
        }

        internal override TzCommandError OnCheckRow(TzDataRow row)
        {       
            // Code checking runs only when the company setting loaded into `parent.controlMDISO`
            // is on.
            if (parent.controlMDISO)
            {
                // Fix wrong symbol 
                row[TzLanguageFilter.ISOCode].Value = row[TzLanguageFilter.ISOCode].StringValue.ToUpper();
                TzCommandError check = TzCommandError.NoError;
                // The converter gets the uppercased code, and its result is compared with that
                // same uppercased value, so a code differing only in case is not counted as
                // converted.
                string symbol = converter.GetISOValue(row[TzLanguageFilter.ISOCode].StringValue);
                if (symbol == null) // Symbol is unknown
                {
                    // A nonzero result from `AddError` stops the check and is returned; zero lets
                    // the row continue with its unknown code.
                    check = AddError(new TzWarningItem(TzCommandError.UnknownLanguageSymbol, row));
                    if (check != 0) return check;
                }
                else if (symbol != row[TzLanguageFilter.ISOCode].StringValue) // Symbol dediated
                {
                    // The submitted code is kept in the foreign ISO column before being
                    // overwritten, and the warning receives a new row built from the converted
                    // one.
                    row[TzLanguageFrnFilter.ISOCode].Value = row[TzLanguageFilter.ISOCode].Value;
                    row[TzLanguageFilter.ISOCode].Value = symbol;
                    check = AddError(new TzWarningItem(TzCommandError.IsDedicatedLanguageSymbol, new TzDataRow(row, false)));
                    if (check != 0) return check;
                    if (parent.isClientVerify) 
                    {
                        // During client verification, rows whose code was converted are collected
                        // so PostImport can delete them (the row with the converted code takes their place).
                        convertedIDs.Add(row.ID);
                    }   
                }
            }

            return base.OnCheckRow(row);
        }

        internal override TzCommandError Import()
        {
            // A new or verified client with no incoming languages still gets the default row, so
            // that client ends up with at least that one language.
            if ((parent.IsNewClient || parent.isClientVerify) && (dt == null || dt.Rows.Count == 0))
            {
                return this.ImportRow(DefaultRow, false);
            }

            else
            {
                return base.Import();
            }
        }

        internal override TzCommandError PostImport()
        {
            TzCommandError ce = TzCommandError.NoError;

            if (parent.isUpdateDefaults)
            {
                // The first value enumerated from `hashIDs` is taken; which ID that is depends on
                // the collection's enumeration order.
                if (parent.defLanguageFID == -1)
                {
                    // if no language specified, set first one in table
                    foreach (int id in hashIDs.Values) 
                    {
                        parent.defLanguageFID = id;
                        break;
                    }
                }
                else
                {
                    int language = -1;
                    // `FindID`'s return value is not checked; whatever it leaves in `language`,
                    // which starts at -1, becomes the new default.
                    parent.FindID(TzTable.Language, parent.defLanguageFID, ref language, true);
                    parent.defLanguageFID = language;
                }

                // The party language falls back to the company language just resolved, so this
                // block must run after the one above.
                if (parent.defPartyLanguageFID == -1)
                {
                    parent.defPartyLanguageFID = parent.defLanguageFID;
                }
                else
                {
                    int language = -1;
                    parent.FindID(TzTable.Language, parent.defPartyLanguageFID, ref language, true);
                    parent.defPartyLanguageFID = language;
                }

                dbm.Table = TzTable.CompanySetting;
                // Only the two language columns of the client's settings row are written.
                dbm.UpdFlt = dbm.UpdFlt.Empty | TzIsDefaultFilter.IsDefaultLanguageFID | TzIsDefaultFilter.IsDefaultPartyLanguageFID;

                dbm.Criteria.Add(TzIsDefaultFilter.IsDefaultClientFID, TzSQLOperator.IsEqual, parent.clientID, true);
                dbm.DataRow[TzIsDefaultFilter.IsDefaultLanguageFID].Value = parent.defLanguageFID;
                dbm.DataRow[TzIsDefaultFilter.IsDefaultPartyLanguageFID].Value = parent.defPartyLanguageFID;
                ce = dbm.dbUpdate();
                if (ce != TzCommandError.NoError) return ce;
            }

            // During verification the rows recorded by `OnCheckRow` are deleted by ID, and the
            // delete's result is returned directly.
            if (convertedIDs.Count > 0 && parent.isClientVerify)
            {
                dbm.Table = TzTable.Language;
                dbm.Criteria.Add(TzLanguageFilter.ID, TzSQLOperator.IsInList, convertedIDs, true);
                ce = dbm.dbDelete();
                return ce;
            }


            return ce;
        }

        internal override TzCommandError Export() 
        {
            if (parent.clientID == -1)
            {
                DS_OUT.Tables.Add(DefaultRow.ExportPrimaryToDataTable());
                return TzCommandError.NoError;
            }
            else return base.Export();
        }

    }
}
