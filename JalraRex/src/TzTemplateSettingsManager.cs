/*
 * Imports template settings, whose content is a binary settings blob rebuilt from the row during
 * each check. Settings without a client are bound to the current user, while client settings are
 * bound to the current client and carry its code in the blob. Original IDs are inserted, duplicate
 * rows are dropped, and the user reference is not set automatically.
 */
using System;

using IxtaVik;
using TelbeNix;

namespace JalraRex 
{
    class TzTemplateSettingsManager : TzTableManager
    {
        override internal TzTable TableEnum { get { return TzTable.TemplateSettings; } }
        override internal bool InsertOriginalID { get { return true; } }

        override internal void Init()
        {
            base.Init();
            isRemoveDuplicatedRows = true;
            isSetUserFID = false;
        }

        override internal TzCommandError OnCheckRow(TzDataRow row)
        {
            TzImportSettings sett = new TzImportSettings();
            sett.FillData(row);
            sett.GUID = row.Guid;
            sett.Name = row[TzTemplateSettingsFilter.SettingsName].StringTrimValue;

            // A client of -1 marks user-level settings: the blob gets an empty client code and the
            // row is assigned to the current user.
            if (row[TzTemplateSettingsFilter.ClientFID].IntValue == -1)
            {
                sett.ImportClient = "";
                row[TzTemplateSettingsFilter.UserFID].Value = parent.userID;
            }
            else
            {
                dbm.Table = TzTable.Client;
                dbm.SelFlt = dbm.SelFlt.Empty | TzClientFilter.ClientCode;
                dbm.Criteria.Add(TzClientFilter.ClientID, TzSQLOperator.Equal, parent.clientID);
                TzDataTable dtablec = null;
                TzCommandError err = dbm.dbSelect(out dtablec);
                if (err != TzCommandError.NoError)
                {
                    return err;
                }
                // The client code goes into the blob only when exactly one client row matches.
                // Otherwise ImportClient is not set here.
                if (dtablec.Rows.Count == 1)
                {
                    sett.ImportClient = dtablec.Rows[0][TzClientFilter.ClientCode].StringTrimValue;
                }
                row[TzTemplateSettingsFilter.ClientFID].Value = parent.clientID;
            }

            row[TzTemplateSettingsFilter.SettingsBinary].Value = sett.Save();
            return base.OnCheckRow(row);
        }

        override internal TzCommandError OnImportRow(TzDataRow row)
        {
            TzImportSettings sett = new TzImportSettings();
            sett.FillData(row);
            // The same new GUID is given to both the row and the settings before the blob is
            // saved, so the stored blob matches the row's new identity.
            row.Guid = sett.GUID = Guid.NewGuid();

            row[TzTemplateSettingsFilter.SettingsBinary].Value = sett.Save();
            return base.OnImportRow(row);
        }
    }
}
