/*
 * Maps a file-settings object to a storage type by testing which settings interface it implements,
 * first match winning; a null or unmatched object gives None.
 */
using IxtaVik;

namespace TelbeNix.DMS
{
    public static class DMSHelper
    {
        public static DMSStorageType GetDMSType(this IDMSFileSettings storage)
        {
            if (storage is IDMSTransactionFileSettings) return DMSStorageType.Transaction;
            if (storage is IDMSInvoiceFileSettings)
            {
                // The Customer role gives Receivables, and any other role gives Payables.
                return (storage as IDMSInvoiceFileSettings).PersonRole == TzPersonRole.Customer
                              ? DMSStorageType.Receivables
                              : DMSStorageType.Payables;
            }
            if (storage is IDMSReportFileSettings) return DMSStorageType.Report;
            return DMSStorageType.None;
        }
    }
}
