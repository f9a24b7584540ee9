/*
 * Automation action that writes the instance's database settings to the configured backup file,
 * either as plain XML text or as encrypted bytes, depending on the action's settings.
 */
using System.Text;
using System.Data;
using System.IO;
using TelbeNix;
using JalraRex;
using IxtaVik;
using IxtaVik.Encryption;

namespace RenvaVex
{
    public class BackupDBSettingsAction : IAutomationAction
    {
        #region IAutomationAction Members

        public string ActionName
        {
            get
            {
                return "Backup DB Settings";
            }
        }

        public void Execute(AutomationManager manager, ISettings settings, TzNetClient TZ_CI, out string fileSettings)
        {
            // Settings must be a BackupDBSettingsSettings; any other type yields null here, and
            // the first property read throws NullReferenceException.
            BackupDBSettingsSettings backupSettings = settings as BackupDBSettingsSettings;
            // The out parameter is always left null by this action.
            fileSettings = null;
            // The settings are serialized to XML; with Encrypt set the UTF-8 bytes are encrypted
            // with the configured password, otherwise written as plain text.
            var xml = TZ_CI.InstanceSettings.DBSettings.ToXML(new TzSettingsKey[1]);
            if (backupSettings.Encrypt)
            {
                EncryptionProvider prov = new EncryptionProvider();
                var content = prov.Encrypt(backupSettings.Password, System.Text.Encoding.UTF8.GetBytes(xml));
                // WriteAllBytes replaces any existing file at the path, as WriteAllText does in
                // the plain branch.
                File.WriteAllBytes(backupSettings.BackupFilePath, content);
            }
            else
            {
                File.WriteAllText(backupSettings.BackupFilePath, xml);
            }
        }
        #endregion
    }
}
