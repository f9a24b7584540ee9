/*
 * Profile settings whose general part is created as a SharePointLoginSettings, the type the login
 * control casts to.
 */
namespace TelbeNix
{
    public class SharePointDMSSettings : BaseListDMSSettings<RenvaVex.SharePointFilesProxySettings>
    {
        protected override IDMSGeneralSettings OnCreateGeneralSettings()
        {
            return new RenvaVex.SharePointLoginSettings();
        }
    }
}
