/*
 * Docuware provider: it fills the list-based provider base, typed on DocuwareFilesProxySettings,
 * with the Docuware type, a localized name, a Docuware login control, DocuwareDMSSettings profiles
 * and an image from resources. The query manager passed in goes to the base constructor.
 */
using System.Drawing;
using System.Windows.Forms;
using RenvaVex;
using TelbeNix.DMS;
using TelbeNix.Properties;
using IxtaVik;

namespace TelbeNix
{
    public class DocuwareDMSProviderItem : BaseListDMSProviderItem<DocuwareFilesProxySettings>
    {
        public DocuwareDMSProviderItem(IQueryManager clientManager)
            : base(clientManager)
        {
        }

        protected override string OnGetName()
        {
            return TzLocalization.CreateText(312060, "Docuware");
        }

        protected override DMSType OnGetType()
        {
            return DMSType.DocuWare;
        }

        /// <summary>
        /// Each call builds a new login control bound to the given profile.
        /// </summary>
        protected override DMSBaseListLoginControl GetLoginControl(IQueryManager clientManager, DMSProfileSettings settings)
        {
            return new DocuwareLoginControl(clientManager, settings);
        }

        protected override DMSProfileSettings OnCreateProfileSettings()
        {
            return new DocuwareDMSSettings();
        }
        protected override Bitmap OnGetImage()
        {
            return Resources.docuware1;
        }
    }
}
