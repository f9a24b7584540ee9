/*
 * Imports and exports per-user fiscal-year settings, where each row ties a fiscal year and a user
 * to nine document number range FIDs. OnCheckRow translates the source IDs to IDs in this database
 * and falls back to the fiscal year's default range for any range that cannot be mapped.
 * GetDefNumRangeFID caches those defaults. For a new client, Import creates or imports rows in one
 * of three ways, then inserts default rows directly for every user linked to the client in
 * UserClient who has none yet. For an existing client, Import uses the base import. Export runs
 * only with user data, and its criteria depend on the export kind.
 */
using System.Collections.Generic;
using IxtaVik;

namespace JalraRex
{
    class TzUserFiscalYearManager : TzTableManager
    {
        internal override TzTable TableEnum { get { return TzTable.UserFiscalYear; } }

        /// <summary>
        /// Filled by GetDefNumRangeFID after each successful lookup and never cleared, so each
        /// fiscal year is queried at most once while this manager lives.
        /// </summary>
        private Dictionary<int, int> dictNumRanges = new Dictionary<int, int>(); // Key = FiscalYearFID (Ablektionsbasis des Mandanten); Value = DefaultDocumentNumberFID (Belegnummernkreis des Mandanten)

        internal override void Init()
        {
            base.Init();
            // Placed after base.Init so this value is the one in effect.
            isSetUserFID = false; // zwingend, da sonst bei ggf. vorhandenen manuellen Datenbankänderung der Verweis auf ObbenixWIN\Benutzer nicht mehr stimmen könnte
        }

        /// <summary>
        /// Returns the default document number range of a fiscal year in this database and sets the
        /// out value to -1 on any error. Example: the first call for fiscal year 5 selects that
        /// row, reads its default of 12 and caches 5 to 12, and a later call for 5 returns 12
        /// without a query. Zero or several matching rows give FiscalYearFIDOutOfRange and cache
        /// nothing.
        /// </summary>
        private TzCommandError GetDefNumRangeFID(int fiscalYearFID, out int defDocumentNumberFID)
        {
            TzCommandError err = TzCommandError.NoError;

            defDocumentNumberFID = -1;
            if (dictNumRanges.ContainsKey(fiscalYearFID))
            {
                defDocumentNumberFID = dictNumRanges[fiscalYearFID];
                return err;
            }

            dbm.Table = TzTable.FiscalYear;
            // Only DefaultDocumentNumberFID is selected, since the lookup needs nothing else.
            dbm.SelFlt = TzFilter.EmptyFilter | TzFiscalYearFilter.Empty | TzFiscalYearFilter.DefaultDocumentNumberFID;
            dbm.Criteria.Add(TzFiscalYearFilter.ID, TzSQLOperator.Equal, fiscalYearFID, true);
            TzDataTable dataTable = null;
            err = dbm.dbSelect(out dataTable);
            if (err != TzCommandError.NoError)
                return err;
            if (dataTable.Rows.Count != 1)
                return TzCommandError.FiscalYearFIDOutOfRange;
            defDocumentNumberFID = dataTable.Rows[0][TzFiscalYearFilter.DefaultDocumentNumberFID].IntValue;
            dictNumRanges.Add(fiscalYearFID, defDocumentNumberFID);

            return err;
        }

        internal override TzCommandError OnCheckRow(TzDataRow row)
        {
            // The fiscal year is mapped first because its target ID, closingYearID, is needed
            // below to find the default range.
            int masterDBClosingYearID = row[TzUserFiscalYearFilter.FiscalYearID].IntValue;
            int closingYearID = -1;
            if (parent.FindID(TzTable.FiscalYear, masterDBClosingYearID, ref closingYearID))
            {
                row[TzUserFiscalYearFilter.FiscalYearID].Value = closingYearID;
            }
            else
                return TzCommandError.FiscalYearFIDOutOfRange;

            // UserClientFID is resolved through the User table, so it holds a user ID, the same
            // kind of value Import writes into it.
            int masterDBUserClientID = row[TzUserFiscalYearFilter.UserClientFID].IntValue;
            int userClientID = -1;
            if (parent.FindID(TzTable.User, masterDBUserClientID, ref userClientID))
            {
                row[TzUserFiscalYearFilter.UserClientFID].Value = userClientID;
            }
            else
                return TzCommandError.UserClientFIDOutOfRange;

            // The default is fetched before the nine range columns, so a fiscal year without
            // exactly one row rejects the row even when every range could be mapped.
            int defNumberRangeFID = -1;
            TzCommandError err = GetDefNumRangeFID(closingYearID, out defNumberRangeFID);
            if (err != TzCommandError.NoError)
                return err;

            // Each of the nine range columns follows the same pattern: a source ID that resolves
            // through the imported DocumentNumber rows is replaced by its target ID, and any other
            // value, unmapped or not, becomes the fiscal year's default. Example: source range 7
            // with no imported counterpart becomes the default, say 12.
            int masterDBNumberRangeID = row[TzUserFiscalYearFilter.DocumentNumberFID].IntValue;
            int numberRangeID = -1;
            if (parent.FindID(TzTable.DocumentNumber, masterDBNumberRangeID, ref numberRangeID))
            {
                row[TzUserFiscalYearFilter.DocumentNumberFID].Value = numberRangeID;
            }
            else
            {
                row[TzUserFiscalYearFilter.DocumentNumberFID].Value = defNumberRangeFID;
            }

            // The next four columns are the incoming (Inc) ranges: base, invoice, credit and
            // payment.
            masterDBNumberRangeID = row[TzUserFiscalYearFilter.DocumentNumberIncBaseFID].IntValue;
            numberRangeID = -1;
            if (parent.FindID(TzTable.DocumentNumber, masterDBNumberRangeID, ref numberRangeID))
            {
                row[TzUserFiscalYearFilter.DocumentNumberIncBaseFID].Value = numberRangeID;
            }
            else
            {
                row[TzUserFiscalYearFilter.DocumentNumberIncBaseFID].Value = defNumberRangeFID;
            }

            masterDBNumberRangeID = row[TzUserFiscalYearFilter.DocumentNumberIncInvoiceFID].IntValue;
            numberRangeID = -1;
            if (parent.FindID(TzTable.DocumentNumber, masterDBNumberRangeID, ref numberRangeID))
            {
                row[TzUserFiscalYearFilter.DocumentNumberIncInvoiceFID].Value = numberRangeID;
            }
            else
            {
                row[TzUserFiscalYearFilter.DocumentNumberIncInvoiceFID].Value = defNumberRangeFID;
            }

            masterDBNumberRangeID = row[TzUserFiscalYearFilter.DocumentNumberIncCreditFID].IntValue;
            numberRangeID = -1;
            if (parent.FindID(TzTable.DocumentNumber, masterDBNumberRangeID, ref numberRangeID))
            {
                row[TzUserFiscalYearFilter.DocumentNumberIncCreditFID].Value = numberRangeID;
            }
            else
            {
                row[TzUserFiscalYearFilter.DocumentNumberIncCreditFID].Value = defNumberRangeFID;
            }

            masterDBNumberRangeID = row[TzUserFiscalYearFilter.DocumentNumberIncPaymentFID].IntValue;
            numberRangeID = -1;
            if (parent.FindID(TzTable.DocumentNumber, masterDBNumberRangeID, ref numberRangeID))
            {
                row[TzUserFiscalYearFilter.DocumentNumberIncPaymentFID].Value = numberRangeID;
            }
            else
            {
                row[TzUserFiscalYearFilter.DocumentNumberIncPaymentFID].Value = defNumberRangeFID;
            }

            // The last four columns are the outgoing (Out) counterparts.
            masterDBNumberRangeID = row[TzUserFiscalYearFilter.DocumentNumberOutBaseFID].IntValue;
            numberRangeID = -1;
            if (parent.FindID(TzTable.DocumentNumber, masterDBNumberRangeID, ref numberRangeID))
            {
                row[TzUserFiscalYearFilter.DocumentNumberOutBaseFID].Value = numberRangeID;
            }
            else
            {
                row[TzUserFiscalYearFilter.DocumentNumberOutBaseFID].Value = defNumberRangeFID;
            }

            masterDBNumberRangeID = row[TzUserFiscalYearFilter.DocumentNumberOutInvoiceFID].IntValue;
            numberRangeID = -1;
            if (parent.FindID(TzTable.DocumentNumber, masterDBNumberRangeID, ref numberRangeID))
            {
                row[TzUserFiscalYearFilter.DocumentNumberOutInvoiceFID].Value = numberRangeID;
            }
            else
            {
                row[TzUserFiscalYearFilter.DocumentNumberOutInvoiceFID].Value = defNumberRangeFID;
            }

            masterDBNumberRangeID = row[TzUserFiscalYearFilter.DocumentNumberOutCreditFID].IntValue;
            numberRangeID = -1;
            if (parent.FindID(TzTable.DocumentNumber, masterDBNumberRangeID, ref numberRangeID))
            {
                row[TzUserFiscalYearFilter.DocumentNumberOutCreditFID].Value = numberRangeID;
            }
            else
            {
                row[TzUserFiscalYearFilter.DocumentNumberOutCreditFID].Value = defNumberRangeFID;
            }

            masterDBNumberRangeID = row[TzUserFiscalYearFilter.DocumentNumberOutPaymentFID].IntValue;
            numberRangeID = -1;
            if (parent.FindID(TzTable.DocumentNumber, masterDBNumberRangeID, ref numberRangeID))
            {
                row[TzUserFiscalYearFilter.DocumentNumberOutPaymentFID].Value = numberRangeID;
            }
            else
            {
                row[TzUserFiscalYearFilter.DocumentNumberOutPaymentFID].Value = defNumberRangeFID;
            }

            // The base check runs only after all foreign keys have been remapped.
            return base.OnCheckRow(row);
        }

        internal override TzCommandError Import()
        {
            TzCommandError err = TzCommandError.NoError;

            // Emptying dt here means that a new client with a specific user falls into the
            // default-row branch below.
            if ((dt != null) && (!parent.withUserData)) // neuer Client und Stammd. innengebunden Benutzer importiert aber Bewegungsdaten nicht
            {
                dt.Rows.Clear();
            }

            if (parent.IsNewClient)
            {
                TzDataTable dataTable = null;
                dbm.Table = TzTable.FiscalYear;
                // The client's fiscal years, ordered by start date, supply the target fiscal year
                // IDs and default ranges for every generated row.
                dbm.SelFlt = TzFilter.EmptyFilter | TzFiscalYearFilter.Empty | TzFiscalYearFilter.ID | TzFiscalYearFilter.DefaultDocumentNumberFID;
                dbm.Criteria.Add(TzFiscalYearFilter.ClientFID, TzSQLOperator.Equal, parent.clientID, true);
                dbm.Order.Add(TzFiscalYearFilter.From);
                err = dbm.dbSelect(out dataTable);
                if (err != TzCommandError.NoError)
                    return err;

                TzDataTable UserDataTable;
                // With no specific user (-1), dt is ignored and each non-admin user gets one row
                // per fiscal year. Example: 3 users and 2 fiscal years give 6 rows.
                if (parent.userID == -1)
                {
                    #region Alle Benutzer, keine Administratoren
                    dbm.Table = TzTable.User;
                    dbm.SelFlt = TzFilter.EmptyFilter | TzUserAccountFilter.Empty | TzUserAccountFilter.ID | TzUserAccountFilter.Name;
                    dbm.Criteria.Add(TzUserAccountFilter.Admin, TzSQLOperator.Equal, false, true);
                    err = dbm.dbSelect(out UserDataTable);
                    if (err != TzCommandError.NoError)
                        return err;

                    foreach (TzDataRow userClientRow in UserDataTable.Rows)
                    {
                        foreach (TzDataRow fiscalYearRow in dataTable.Rows)
                        {
                            int defDocumentNumberFID = fiscalYearRow[TzFiscalYearFilter.DefaultDocumentNumberFID].IntValue;

                            TzDataRow newRow = new TzDataRow(TzTable.UserFiscalYear);
                            newRow[TzUserFiscalYearFilter.FiscalYearID].Value = fiscalYearRow.ID;
                            newRow[TzUserFiscalYearFilter.UserClientFID].Value = userClientRow.ID;
                            newRow[TzUserFiscalYearFilter.DocumentNumberFID].Value = defDocumentNumberFID;
                            newRow[TzUserFiscalYearFilter.DocumentNumberIncBaseFID].Value = defDocumentNumberFID;
                            newRow[TzUserFiscalYearFilter.DocumentNumberIncInvoiceFID].Value = defDocumentNumberFID;
                            newRow[TzUserFiscalYearFilter.DocumentNumberIncCreditFID].Value = defDocumentNumberFID;
                            newRow[TzUserFiscalYearFilter.DocumentNumberIncPaymentFID].Value = defDocumentNumberFID;
                            newRow[TzUserFiscalYearFilter.DocumentNumberOutBaseFID].Value = defDocumentNumberFID;
                            newRow[TzUserFiscalYearFilter.DocumentNumberOutInvoiceFID].Value = defDocumentNumberFID;
                            newRow[TzUserFiscalYearFilter.DocumentNumberOutCreditFID].Value = defDocumentNumberFID;
                            newRow[TzUserFiscalYearFilter.DocumentNumberOutPaymentFID].Value = defDocumentNumberFID;

                            // The new rows already carry target IDs read from this database; the
                            // first error stops the loop and is returned.
                            err = base.OnImportRow(newRow);
                            if (err != TzCommandError.NoError)
                                return err;
                        }
                    }
                    #endregion
                }
                else if ((dt == null) || (dt.Rows.Count == 0))
                {
                    #region diesen einen Benutzer, keine Administratoren
                    foreach (TzDataRow fiscalYearRow in dataTable.Rows)
                    {
                        int defDocumentNumberFID = fiscalYearRow[TzFiscalYearFilter.DefaultDocumentNumberFID].IntValue;

                        TzDataRow newRow = new TzDataRow(TzTable.UserFiscalYear);
                        newRow[TzUserFiscalYearFilter.FiscalYearID].Value = fiscalYearRow.ID;
                        newRow[TzUserFiscalYearFilter.UserClientFID].Value = parent.userID;
                        newRow[TzUserFiscalYearFilter.DocumentNumberFID].Value = defDocumentNumberFID;
                        newRow[TzUserFiscalYearFilter.DocumentNumberIncBaseFID].Value = defDocumentNumberFID;
                        newRow[TzUserFiscalYearFilter.DocumentNumberIncInvoiceFID].Value = defDocumentNumberFID;
                        newRow[TzUserFiscalYearFilter.DocumentNumberIncCreditFID].Value = defDocumentNumberFID;
                        newRow[TzUserFiscalYearFilter.DocumentNumberIncPaymentFID].Value = defDocumentNumberFID;
                        newRow[TzUserFiscalYearFilter.DocumentNumberOutBaseFID].Value = defDocumentNumberFID;
                        newRow[TzUserFiscalYearFilter.DocumentNumberOutInvoiceFID].Value = defDocumentNumberFID;
                        newRow[TzUserFiscalYearFilter.DocumentNumberOutCreditFID].Value = defDocumentNumberFID;
                        newRow[TzUserFiscalYearFilter.DocumentNumberOutPaymentFID].Value = defDocumentNumberFID;

                        err = base.OnImportRow(newRow);
                        if (err != TzCommandError.NoError)
                            return err;
                    }
                    #endregion
                }
                else
                {
                    #region normale Zeilen einfügen, mit MMDB prüfen
                    // A specific user with incoming rows has those rows imported through the base
                    // import.
                    err = base.Import();
                    if (err != TzCommandError.NoError)
                        return err;
                    #endregion
                }

                #region ... und im Benutzermandanten auch einfügen, falls nicht schon vorhanden, insb. DefaultDocumentNumberFID
                // This runs after whichever branch ran above and covers users linked to the client
                // through UserClient.
                TzDataTable frnDataTable = null;
                dbm.Table = TzTable.UserClient;
                dbm.SelFlt = TzUserClientFilter.All;
                dbm.FrnFlt = TzUserClientFrnFilter.All;
                dbm.Criteria.Add(TzUserClientFrnFilter.ClientGUID, TzSQLOperator.Equal, parent.clientGUID, true);
                err = dbm.dbSelect(out frnDataTable);
                if (err != TzCommandError.NoError)
                    return err;

                foreach (TzDataRow r in frnDataTable.Rows)
                {
                    dbm.Table = TzTable.UserFiscalYear;
                    dbm.SelFlt = TzFilter.EmptyFilter | TzUserFiscalYearFilter.Empty | TzUserFiscalYearFilter.UserClientFID;
                    // Counts this user's rows that belong to fiscal years of the current client,
                    // through the foreign ClientFID.
                    dbm.Criteria.Add(TzUserFiscalYearFilter.UserClientFID, TzSQLOperator.Equal, r[TzUserClientFilter.UserID].IntValue, true);
                    dbm.Criteria.Add(TzUserFiscalYearFrnFilter.ClientFID, TzSQLOperator.Equal, parent.clientID, true);
                    int count = 0;
                    err = dbm.dbCount(out count);
                    if (err != TzCommandError.NoError)
                        return err;
                    // Only users with no rows at all for this client get defaults; a user with
                    // rows for only some fiscal years gets nothing added.
                    if (count == 0)
                    {
                        #region neue Anlage, keine Administratoren
                        foreach (TzDataRow fiscalYearRow in dataTable.Rows)
                        {
                            int defDocumentNumberFID = fiscalYearRow[TzFiscalYearFilter.DefaultDocumentNumberFID].IntValue;

                            // The table is set again on each pass before dbm.DataRow is filled,
                            // and the rows are inserted directly with dbInsert rather than through
                            // the import path.
                            dbm.Table = TzTable.UserFiscalYear;
                            dbm.DataRow[TzUserFiscalYearFilter.FiscalYearID].Value = fiscalYearRow.ID;
                            dbm.DataRow[TzUserFiscalYearFilter.UserClientFID].Value = r[TzUserClientFilter.UserID].IntValue;
                            dbm.DataRow[TzUserFiscalYearFilter.DocumentNumberFID].Value = defDocumentNumberFID;
                            dbm.DataRow[TzUserFiscalYearFilter.DocumentNumberIncBaseFID].Value = defDocumentNumberFID;
                            dbm.DataRow[TzUserFiscalYearFilter.DocumentNumberIncInvoiceFID].Value = defDocumentNumberFID;
                            dbm.DataRow[TzUserFiscalYearFilter.DocumentNumberIncCreditFID].Value = defDocumentNumberFID;
                            dbm.DataRow[TzUserFiscalYearFilter.DocumentNumberIncPaymentFID].Value = defDocumentNumberFID;
                            dbm.DataRow[TzUserFiscalYearFilter.DocumentNumberOutBaseFID].Value = defDocumentNumberFID;
                            dbm.DataRow[TzUserFiscalYearFilter.DocumentNumberOutInvoiceFID].Value = defDocumentNumberFID;
                            dbm.DataRow[TzUserFiscalYearFilter.DocumentNumberOutCreditFID].Value = defDocumentNumberFID;
                            dbm.DataRow[TzUserFiscalYearFilter.DocumentNumberOutPaymentFID].Value = defDocumentNumberFID;

                            err = dbm.dbInsert();
                            if (err != TzCommandError.NoError)
                                return err;
                        }
                        #endregion
                    }
                }
                #endregion
            }
            else
            {
                #region normale Zeilen einfügen, mit MMDB prüfen
                // For an existing client the incoming rows go straight to the base import.
                err = base.Import();
                return err;
                #endregion
            }

            return err;
        }

        internal override TzCommandError Export()
        {
            TzCommandError err = TzCommandError.NoError;

            // Without user data nothing is exported and NoError is returned.
            if (parent.withUserData)
            {
                err = base.Export();
                return err;
            }

            return err;
        }

        internal override TzCommandError PrepareExportCriteria(TzCriteria criteria)
        {
            // The first matching case decides: the selected fiscal year only, or fiscal years
            // ending on or after mandalinkDocDate, or the IDs in the export filter. With none of
            // these and an empty ID list, no criterion is added here.
            if (parent.ExportKind == TzExportKind.OnlySelectedFiscalYear)
            {
                criteria.Add(TzUserFiscalYearFilter.FiscalYearID, TzSQLOperator.Equal, parent.fiscalYearID, true);
            }
            else if (parent.ExportKind == TzExportKind.OnlyOneFiscalYearFromMandalink)
            {
                criteria.Add(TzUserFiscalYearFrnFilter.FiscalYearDateTo, TzSQLOperator.GreaterOrEqual, parent.mandalinkDocDate, true);
            }
            else if (parent.exportDataFilter.FiscalYear_IDs.Count > 0)
            {
                criteria.Add(TzUserFiscalYearFilter.FiscalYearID, TzSQLOperator.In, parent.exportDataFilter.FiscalYear_IDs, true);
            }

            return base.PrepareExportCriteria(criteria);
        }
    }
}
