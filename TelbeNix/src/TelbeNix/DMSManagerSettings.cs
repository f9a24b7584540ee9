/*
 * Serializable root holding one settings entry per provider, read and written by DMSManager.
 */
using RenvaVex;
using IxtaVik;

namespace TelbeNix
{
    public class DMSManagerSettings : Settings
    {
        public DMSManagerSettings()
        {
            DMSProviderSettings = new SettingsList<DMSProviderSettings>();
        }
        public SettingsList<DMSProviderSettings> DMSProviderSettings { get; set; }
    }
}
