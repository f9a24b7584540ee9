/*
 * Imports country rows, optionally normalising their ISO codes, and keeps the client's default
 * country references up to date. For a new or verified client with an empty data set, and on
 * export with no client, the built-in default row is imported or exported instead. In verification
 * mode OnCheckRow collects the IDs of rows whose code was corrected, and PostImport first updates
 * the IsDefault record and then deletes the countries with those IDs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using IxtaVik;

namespace JalraRex {
    class TzCountryManager : TzTableManager {
        internal override TzTable TableEnum { get { return TzTable.Country; } }
        TzISOFileConverter converter = new TzCountryFileConverter();
        /// <summary>
        /// Source IDs of rows whose ISO code was corrected during client verification; PostImport
        /// deletes the countries with these IDs.
        /// </summary>
        List<int> convertedIDs = new List<int>();

        /// <summary>
        /// Builds a new row on each read, so a caller that changes it does not affect the next one.
        /// </summary>
        public TzDataRow DefaultRow {
            get {
                TzDataRow row = new TzDataRow(TableEnum);
                row[TzCountryFilter.CountryID].Value = 1;
                row[TzCountryFilter.CountryIsoCode].Value = "CH";
                row[TzCountryFilter.CountryName].Value = "Switzerland";
                return row;
            }
        }

        internal override void Init() {
            base.Init();
            isRemoveDuplicatedRows = true;
            bulkInsert = true;
        }

        internal override TzCommandError OnCheckRow(TzDataRow row) {
            TzCommandError error = TzCommandError.None;
            // With ISO control on, the code is uppercased and checked by the converter: a null
            // result adds an unknown-code warning but keeps the row, and a different value moves
            // the uppercased code into CountryIsoCodeOther, stores the converter's value and adds
            // a correction warning.
            if(parent.controlMDISO) {
                row[TzCountryFilter.CountryIsoCode].Value = row[TzCountryFilter.CountryIsoCode].StringValue.ToUpper();
                string isoCorrect = converter.GetISOValue(row[TzCountryFilter.CountryIsoCode].StringValue);
                if(isoCorrect == null) {
                    error = AddError(new TzWarningItem(TzCommandError.CVCountryControlMDIUnknownIsoCode, new TzDataRow(row, false)));
                    if(error != TzCommandError.None) {
                        return error;
                    }
                } else if(isoCorrect != row[TzCountryFilter.CountryIsoCode].StringValue) {
                    row[TzCountryFrnFilter.CountryIsoCodeOther].Value = row[TzCountryFilter.CountryIsoCode].Value;
                    row[TzCountryFilter.CountryIsoCode].Value = isoCorrect;
                    error = AddError(new TzWarningItem(TzCommandError.CVCountryControlMDIIsoCodeCorrected, new TzDataRow(row, false)));
                    if(error != TzCommandError.None) {
                        return error;
                    }
                    if(parent.isClientVerify) {
                        convertedIDs.Add(row.ID);
                    }
                }
            }
            return base.OnCheckRow(row);
        }

        internal override TzCommandError Import() {
            // For a new or verified client with no rows, only DefaultRow is imported and
            // base.Import is not called.
            if(parent.IsNewClient || parent.isClientVerify) {
                if(dt == null || dt.Rows.Count == 0) {
                    return ImportRow(DefaultRow, false);
                }
            }
            return base.Import();
        }

        internal override TzCommandError PostImport() {
            TzCommandError error = TzCommandError.None;
            if(parent.isUpdateDefaults) {

                // With no default set, the first target ID that hashIDs.Values yields becomes the
                // default; otherwise the stored source ID is translated to its target ID.
                if(parent.defCountryFID == -1) {
                    foreach (int targetID in hashIDs.Values) {
                        parent.defCountryFID = targetID;
                        break;
                    }
                } else {
                    int target = -1;
                    parent.FindID(TzTable.Country, parent.defCountryFID, ref target, true);
                    parent.defCountryFID = target;
                }

                // The party country default falls back to the country default settled just above,
                // so these two blocks must keep this order.
                if(parent.defPartyCountryFID == -1) {
                    parent.defPartyCountryFID = parent.defCountryFID;
                } else {
                    int target = -1;
                    parent.FindID(TzTable.Country, parent.defPartyCountryFID, ref target, true);
                    parent.defPartyCountryFID = target;
                }

                // Both defaults are written to the client's IsDefault record in a single update.
                dbm.Table = TzTable.IsDefault;
                dbm.UpdFlt = dbm.UpdFlt.Empty | TzIsDefaultFilter.IsDefaultCountryFID | TzIsDefaultFilter.IsDefaultPartyCountryFID;
                dbm.DataRow[TzIsDefaultFilter.IsDefaultCountryFID].Value = parent.defCountryFID;
                dbm.DataRow[TzIsDefaultFilter.IsDefaultPartyCountryFID].Value = parent.defPartyCountryFID;
                dbm.Criteria.Add(TzIsDefaultFilter.IsDefaultClientFID, TzSQLOperator.equal, parent.clientID, true);
                error = dbm.dbUpdate();
                if(error != TzCommandError.None) {
                    return error;
                }
            }

            if(convertedIDs.Count > 0 && parent.isClientVerify) {
                dbm.Table = TzTable.Country;
                dbm.Criteria.Add(TzCountryFilter.CountryID, TzSQLOperator.inList, convertedIDs, true);
                error = dbm.dbDelete();
                return error;
            }

            return error;
        }

        internal override TzCommandError Export() {
            // Without a client, only the default country's primary data is exported.
            if(parent.clientID == -1) {
                DS_OUT.Tables.Add(DefaultRow.ExportPrimaryToDataTable());
                return TzCommandError.None;
            }
            return base.Export();
        }
    }
}
