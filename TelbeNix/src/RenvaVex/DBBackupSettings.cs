/*
 * Holds settings for the database job that backs up databases, supplying its action type and fixed
 * localized detail text through overrides.
 */
using System.Xml.Serialization;
using IxtaVik;

namespace RenvaVex
{
    public class DBBackupSettings : DatabaseJobSettings
    {
        public override ActionType OnGetActionType()
        {
            return ActionType.DatabaseBackup;
        }

        public override string OnGetDetails()
        {
            return TzLocalization.CreateText(307070, "Backup Databases");
        }
    }
}
