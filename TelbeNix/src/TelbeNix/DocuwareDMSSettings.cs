/*
 * Docuware profile settings built on the list-based base, whose general settings are
 * DocuwareLoginSettings objects.
 */
using RenvaVex;

namespace TelbeNix
{
    public class DocuwareDMSSettings : BaseListDMSSettings<DocuwareFilesProxySettings>
    {
        protected override IDMSGeneralSettings OnCreateGeneralSettings()
        {
            return new DocuwareLoginSettings();
        }
    }
}
