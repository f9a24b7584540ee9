/*
 * Imports party rows and gives each one an address number through a TzNumberArray. PreImport loads
 * the client's existing numbers into that array, so it must run before OnImportRow uses numArray.
 * Each imported row's number, or the next parent.AddressNum when missing, goes through
 * numArray.Add. PostImport stores numArray.MaxNum as the company setting's address number and
 * resolves the default debtor party into the billing address. OnCheckRow swaps imported country
 * and language keys for database IDs.
 */
using System.Data;
using ZenveRa;
using IxtaVik;
using LanviRa;
using TelbeNix;

namespace JalraRex
{
    internal class TzPartyManager : TzTableManager
    {
        private TzNumberArray numArray;

        internal override TzTable TableEnum
        {
            get { return TzTable.Party; }
        }

        internal override void Init()
        {
            // withStatistics is set before base.Init and period after it, so base.Init sees the
            // first and cannot overwrite the second.
            withStatistics = true;
            base.Init();
            period = 5000;
        }

        internal override TzCommandError PreImport()
        {
            TzCommandError tzCommandError = base.PreImport();
            if (tzCommandError != TzCommandError.serOK)
            {
                return tzCommandError;
            }
            numArray = new TzNumberArray();
            dbm.Table = TableEnum;
            dbm.SelFlt = dbm.SelFlt.Empty | TzPartyFilter.ADDResSNUMBER;
            dbm.Criteria.Add(enumClientFID, TzSQLOperator.Equal, parent.clientID);
            DataTable DT = null;
            tzCommandError = dbm.dbSelect(out DT);
            if (tzCommandError != TzCommandError.serOK)
            {
                return tzCommandError;
            }
            foreach (DataRow dtRow in DT.Rows)
            {
                // Column 0 is the only selected column, ADDResSNUMBER.
                numArray.Add((int)dtRow[0]);
            }
            return tzCommandError;
        }

        internal override TzCommandError PostImport()
        {
            TzCommandError tzCommandError = TzCommandError.serOK;
            // The highest number seen during the import becomes the client's current party number
            // in the company settings.
            parent.currPartyNum = numArray.MaxNum;
            
            dbm.Table = TzTable.CompanySetting;
            dbm.DataRow[TzIsDefaultFilter.ADDRESS_NUMBER].Value = parent.currPartyNum;
            dbm.UpdFlt = (dbm.UpdFlt.Empty | TzIsDefaultFilter.ADDRESS_NUMBER);
            dbm.Criteria.Add(TzIsDefaultFilter.ClientFID, TzSQLOperator.Equal, parent.clientID);
            tzCommandError = dbm.dbUpdate();
            if (tzCommandError != TzCommandError.serOK)
            {
                return tzCommandError;
            }

            TzIsDefaultManager tzIsDefaultManager = (parent.GetManager(TzTable.CompanySetting) as TzIsDefaultManager);
            // -1 means no default debtor was imported. If the imported key is not found, a
            // serPartyInvClientNotFound warning with an empty Client row is added instead of an
            // update.
            if (tzIsDefaultManager.DefDebtorPartyFID != -1)
            {
                int ID = -1;
                if (parent.FindID(TzTable.Party, tzIsDefaultManager.DefDebtorPartyFID, ref ID))
                {
                    dbm.Table = TzTable.CompanySetting;
                    dbm.DataRow[TzIsDefaultFilter.BILLADDRESS_FID].Value = ID;
                    dbm.UpdFlt = (dbm.UpdFlt.Empty | TzIsDefaultFilter.BILLADDRESS_FID);
                    dbm.Criteria.Add(TzIsDefaultFilter.ClientFID, TzSQLOperator.Equal, parent.clientID);
                    tzCommandError = dbm.dbUpdate();
                    if (tzCommandError != TzCommandError.serOK)
                    {
                        return tzCommandError;
                    }
                }
                else
                {
                    tzCommandError = AddError(new TzWarningItem(TzCommandError.serPartyInvClientNotFound, new TzDataRow(TzTable.Client)));
                    if (tzCommandError != TzCommandError.serOK)
                    {
                        return tzCommandError;
                    }
                }
            }

            return base.PostImport();
        }

        internal override TzCommandError OnCheckRow(TzDataRow row)
        {
            int iD = row[TzPartyFilter.country_FID].IntValue;
            // -1 means no country was given, so the parent default is used. An unknown key rejects
            // the row. The language check below follows the same rule.
            if (iD == -1)
            {
                row[TzPartyFilter.country_FID].Value = parent.defCountryFID;
            }
            else
            {
                int ID = -1;
                if (parent.FindID(TzTable.Country, iD, ref ID))
                {
                    row[TzPartyFilter.country_FID].Value = ID;
                }
                else
                {
                    return TzCommandError.serPartyCountryNotFound;
                }
            }
            int iD2 = row[TzPartyFilter.language_FID].IntValue;
            if (iD2 == -1)
            {
                row[TzPartyFilter.language_FID].Value = parent.defLanguageFID;
            }
            else
            {
                int ID2 = -1;
                if (parent.FindID(TzTable.Language, iD2, ref ID2))
                {
                    row[TzPartyFilter.language_FID].Value = ID2;
                }
                else
                {
                    return TzCommandError.serPartyLanguageNotFound;
                }
            }
            return base.OnCheckRow(row);
        }

        internal override TzCommandError OnImportRow(TzDataRow row)
        {
            int Key = row[TzPartyFilter.ADDResSNUMBER].IntValue;
            // Example: AddressNum is 500 and the row has no number, so Key becomes 500 and
            // AddressNum becomes 501. If AddressNum is not positive, -1 is passed on.
            if (Key == -1 && parent.AddressNum > 0)
            {
                Key = parent.AddressNum++;
            }
            // The value returned by numArray.Add, not Key itself, is written back to the row.
            row[TzPartyFilter.ADDResSNUMBER].Value = numArray.Add(Key);
            return base.OnImportRow(row);
        }

        /// <summary>
        /// Address numbers are overwritten only in local mode. Otherwise the field is cleared from
        /// the update filter. Deletes are always refused.
        /// </summary>
        internal override TzCommandError OnUpdateRow(object dbID, TzDataRow row)
        {
            if (parent.IsLocal)
            {
                updFilter |= TzPartyFilter.ADDResSNUMBER;
            }
            else
            {
                // OR-ing and then XOR-ing with the same flag clears it whether or not it was set.
                updFilter = (updFilter | TzPartyFilter.ADDResSNUMBER) ^ TzPartyFilter.ADDResSNUMBER;
            }
            // The filter is adjusted before the delete check. A delete action then returns
            // serDeleteNotAllowed without reaching the base update.
            if (parent.dvAction == TzImporterActionEnum.Delete)
            {
                return TzCommandError.serDeleteNotAllowed;
            }
            return base.OnUpdateRow(dbID, row);
        }
    }
}
