/*
 * Imports and exports the rows that link users to a client, as a TzTableManager for the UserClient
 * table. When user data is excluded, Import discards the incoming rows. Otherwise, for a new
 * client, it imports each row, first clearing four log flags unless the import is a migration or
 * restore. Import then always reads every user-client row for the client GUID into refreshTable
 * and sets LogonLast on the current user's rows, and EndImport hands that table to the client's
 * UserClientCache. OnCheckRow maps user and language IDs to this database and forces client,
 * fiscal year and VAT period IDs to the parent's values.
 */
using System;
using System.Data;
using IxtaVik;

namespace JalraRex
{
    class TzUserClientManager : TzTableManager
    {
        internal override TzTable TableEnum { get { return TzTable.UserClient; } }

        /// <summary>
        /// Filled by the select in Import and read by EndImport, which refreshes the cache only
        /// when this is not null.
        /// </summary>
        private TzDataTable refreshTable;

        internal override void Init()
        {
            base.Init();
            // Set after base.Init so this table keeps isSetUserFID false whatever the base
            // initialization sets.
            isSetUserFID = false;
        }

        internal override TzCommandError Import()
        {
            TzCommandError err = TzCommandError.NoError;

            // siehe auch in TzUserManager.InitImport
            if ((dt != null) && (!parent.withUserData)) // neuer Client und Stammd. innengebunden Benutzer importiert aber Bewegungsdaten nicht
            {
                // With the rows cleared, the new-client loop below imports nothing, but the
                // refresh select still runs.
                dt.Rows.Clear();
            }

            if (parent.IsNewClient)
            {
                if ((dt != null) && (dt.Rows.Count > 0))
                {
                    foreach (DataRow r in dt.Rows)
                    {
                        TzDataRow row = new TzDataRow(r);
                        // Ordinary imports start with these four log flags off, while migration
                        // and restore keep the exported values.
                        if ((!parent.isMigration) && (!parent.isRestore)) // einige Flags zurücksetzen
                        {
                            row[TzUserClientFilter.IsBookkeepingLog].Value = false;
                            row[TzUserClientFilter.IsCheckLog].Value = false;
                            row[TzUserClientFilter.IsPrintLog].Value = false;
                            row[TzUserClientFilter.IsReportLog].Value = false;
                        }
                        // The first row that fails stops the loop and its error is returned; rows
                        // imported before it stay imported.
                        err = base.ImportRow(row, false);
                        if (err != TzCommandError.NoError)
                            return err;
                    }
                }
            }

            // Runs for new and existing clients alike and loads all columns plus foreign fields,
            // because EndImport passes the result to the cache as it is.
            dbm.Table = TzTable.UserClient;
            dbm.AutoSetDBID = true;
            dbm.SelFlt = TzUserClientFilter.All;
            dbm.FrnFlt = TzUserClientFrnFilter.All;
            dbm.Criteria.Add(TzUserClientFrnFilter.ClientGUID, TzSQLOperator.Equal, parent.clientGUID, true);
            err = dbm.dbSelect(out refreshTable);
            if (err != TzCommandError.NoError)
                return err;

            foreach (TzDataRow r in refreshTable.Rows)
            {
                // Only the importing user's rows get the current time, converted through
                // SqlDateTime, in the table that goes to the cache.
                if (r[TzUserClientFilter.UserID].IntValue == parent.userID)
                {
                    r[TzUserClientFilter.LogonLast].Value = TzIxtaVikHelper.SqlDateTime(DateTime.Now);
                }
            }

            return err;
        }

        internal override void EndImport()
        {
            base.EndImport();

            if (refreshTable != null)
                ((TZ_CI as TzNetClient).sqlHelper).UserClientCache.Refresh(refreshTable, false);
        }

        internal override TzCommandError OnCheckRow(TzDataRow row)
        {
            // UserID still holds the source ID here; it must resolve to an imported User row, or
            // the row is rejected with UserFIDOutOfRange.
            int masterDBUserID = row[TzUserClientFilter.UserID].IntValue;
            TzDataRow userRow = parent.FindRow(TzTable.User, masterDBUserID);
            if (userRow == null)
                return TzCommandError.UserFIDOutOfRange;
            row[TzUserClientFilter.UserID].Value = userRow.ID;
            row[TzUserClientFilter.ClientID].Value = parent.clientID; // Sicherheitsmassnahme : siehe auch in Funktion TzTableManager.OnCheckRow
            row[TzUserClientFilter.FiscalYearID].Value = parent.fiscalYearID; // Sicherheitsmassnahme : siehe auch in Funktion TzTableManager.OnCheckRow
            row[TzUserClientFilter.VatPeriodID].Value = parent.vatPeriodID; // Sicherheitsmassnahme : siehe auch in Funktion TzTableManager.OnCheckRow
            // A defRepLanguageFID of -1 leaves LanguageID untouched. FindID's result is not
            // checked, so LanguageID receives languageID as FindID leaves it, starting from -1.
            int masterDBLanguageID = parent.defRepLanguageFID;
            if (masterDBLanguageID != -1)
            {
                int languageID = -1;
                parent.FindID(TzTable.Language, masterDBLanguageID, ref languageID);
                row[TzUserClientFilter.LanguageID].Value = languageID;
            }
            return base.OnCheckRow(row);
        }

        internal override TzCommandError PrepareExportCriteria(TzCriteria criteria)
        {
            // Without user data and with a specific user (not -1), only that user's rows match.
            if ((!parent.withUserData) && (parent.userID != -1))
            {
                criteria.Add(TzUserClientFilter.UserID, TzSQLOperator.Equal, parent.userID, true);
            }

            return base.PrepareExportCriteria(criteria);
        }

        internal override bool OnGetImportCheckLicense()
        {
            return parent.checkLicense;
        }

        internal override TzCommandError Export()
        {
            TzCommandError err = TzCommandError.NoError;

            // Without user data nothing is exported and NoError is returned.
            if (!parent.withUserData)
                return err;

            return base.Export();
        }
    }
}
