/*
 * Plugs a list-based document-management provider into its base class by supplying a localized
 * display name, a type tag, an icon, a fresh settings object and a login control built for the
 * given settings.
 */
namespace TelbeNix
{
    public class SharePointDMSProviderItem : BaseListDMSProviderItem<RenvaVex.SharePointFilesProxySettings>
    {
        public SharePointDMSProviderItem(IxtaVik.IQueryManager clientManager) : base(clientManager)
        {
        }

        protected override string OnGetName()
        {
            return IxtaVik.TzLocalization.CreateText(312062, "SharePoint");
        }

        protected override DMSType OnGetType()
        {
            return DMSType.SharePoint;
        }

        protected override DMSBaseListLoginControl GetLoginControl(IxtaVik.IQueryManager clientManager, DMSProfileSettings settings)
        {
            // Each call builds a new control bound to the given profile settings, and the
            // control's constructor loads those settings into its input fields right away.
            return new SharePointLoginControl(clientManager, settings);
        }

        protected override DMSProfileSettings OnCreateProfileSettings()
        {
            return new SharePointDMSSettings();
        }

        protected override System.Drawing.Bitmap OnGetImage()
        {
            return TelbeNix.Properties.Resources.sharepoint;
        }
    }
}
