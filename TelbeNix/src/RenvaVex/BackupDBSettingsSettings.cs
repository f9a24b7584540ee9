/*
 * Holds the settings for the action that backs up the database settings to a file, optionally
 * encrypted with a password. The action does not depend on a client. Its detail text is a
 * localized label followed by the backup path.
 */
using IxtaVik;

namespace RenvaVex
{
    public class BackupDBSettingsSettings : Settings, IActionSettings
    {
        #region Constructor
        public BackupDBSettingsSettings()
            : base()
        {

        }
        #endregion

        #region Properties
        public string BackupFilePath { get; set; }
        public string Password { get; set; }
        public bool Encrypt { get; set; }
        #endregion

        #region IActionSettings Members

        public bool ClientDependent
        {
            get { return false; }
        }

        public ActionType ActionType
        {
            get { return ActionType.BackupDBSettings; }
        }

        public string Details
        {
            get
            {
                // An empty path still yields the label followed by a trailing space.
                return TzLocalization.CreateText(307069, "DB Settings Backup:") + " " + BackupFilePath;
            }
        }

        #endregion
    }
}
