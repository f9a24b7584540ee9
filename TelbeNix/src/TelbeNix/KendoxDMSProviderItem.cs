namespace TelbeNix
{
    /// <summary>
    /// Storage option for a Kendox server; ties the generic list provider to the Kendox proxy
    /// settings, login control and profile settings.
    /// </summary>
    public class KendoxDMSProviderItem : BaseListDMSProviderItem<KendoxFilesProxySettings>
    {
        public KendoxDMSProviderItem(IxtaVik.IQueryManager clientManager) : base(clientManager)
        {
        }

        protected override string OnGetName()
        {
            return IxtaVik.TzLocalization.CreateText(312061, "Kendox");
        }

        protected override DMSType OnGetType()
        {
            return DMSType.Kendox;
        }

        protected override DMSBaseListLoginControl GetLoginControl(IxtaVik.IQueryManager clientManager, DMSProfileSettings settings)
        {
            return new KendoxLoginControl(clientManager, settings);
        }

        protected override DMSProfileSettings OnCreateProfileSettings()
        {
            return new KendoxDMSSettings();
        }

        protected override System.Drawing.Bitmap OnGetImage()
        {
            return TelbeNix.Properties.Resources.kendox;
        }
    }

    public class KendoxDMSSettings : BaseListDMSSettings<KendoxFilesProxySettings>
    {
        /// <summary>
        /// The login control casts GeneralSettings to this type.
        /// </summary>
        protected override IDMSGeneralSettings OnCreateGeneralSettings()
        {
            return new KendoxLoginSettings();
        }
    }
}
