/*
 * Builds the profile for the Obbenix archive from the Local* settings classes for the general,
 * transaction, invoice, report and file parts. Receivables and payables each get their own new
 * LocalDMSInvoiceFileSettings instance, so the two are never the same object.
 */
using System.Windows.Forms;
using RenvaVex;
using IxtaVik;

namespace TelbeNix
{
    public class ObbenixDMSSettings : DMSProfileSettings
    {
        #region Ctor
        public ObbenixDMSSettings()
        { }
        #endregion Ctor

        protected override IDMSGeneralSettings OnCreateGeneralSettings()
        {
            return new LocalDMSGeneralSettings();
        }

        protected override IDMSTransactionFileSettings OnCreateTransactionSettings()
        {
            return new LocalDMSTransactionFileSettings();
        }

        protected override IDMSInvoiceFileSettings OnCreateReceivablesSettings()
        {
            return new LocalDMSInvoiceFileSettings();
        }

        protected override IDMSInvoiceFileSettings OnCreatePayablesSettings()
        {
            return new LocalDMSInvoiceFileSettings();
        }

        protected override IDMSReportFileSettings OnCreateReportSettings()
        {
            return new LocalDMSReportFileSettings();
        }

        protected override IDMSFileSettings OnCreateFileSettings()
        {
            return new LocalDMSFileSettings();
        }
    }
}
