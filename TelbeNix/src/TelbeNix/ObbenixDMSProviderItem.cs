/*
 * Registers the Obbenix archive as a DMS provider: a localized name, its type, its image, a
 * settings factory and a general-settings control. It supplies no transaction, receivables,
 * payables or report control, returning null for each of these.
 */
using System.Drawing;
using System.Windows.Forms;
using TelbeNix.Properties;
using IxtaVik;

namespace TelbeNix
{
    public class ObbenixDMSProviderItem : DMSProviderItem
    {
        protected override string OnGetName()
        {
            // The second argument is the text used alongside the numeric localization id.
            return TzLocalization.CreateText(311500, "Obbenix Archive");
        }

        protected override DMSType OnGetType()
        {
            return DMSType.Obbenix;
        }

        protected override DMSProfileSettings OnCreateProfileSettings()
        {
            return new ObbenixDMSSettings();
        }

        protected override DMSLoginControl OnGetGeneralSettingsControl(IQueryManager clientManager, DMSProfileSettings settings)
        {
            return new ObbenixDMSGeneralSettingsControl(clientManager, settings);
        }

        protected override Control OnGetTransactionControl(IDMSTransactionFileSettings transactionSettigns, bool loadedFromFile)
        {
            return null;
        }

        protected override Control OnGetReceivablesControl(IDMSInvoiceFileSettings receivablesSettings, bool loadedFromFile)
        {
            return null;
        }

        protected override Control OnGetPayablesControl(IDMSInvoiceFileSettings payablesSettings, bool loadedFromFile)
        {
            return null;
        }

        protected override Control OnGetReportControl(IDMSReportFileSettings reportSettings, bool loadedFromFile)
        {
            return null;
        }

        protected override Bitmap OnGetImage()
        {
            // The resource is an icon, so it is converted to a Bitmap for the caller.
            return Resources.Obbenix.ToBitmap();
        }
    }
}
