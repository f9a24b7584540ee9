/*
 * Two plain enums, each numbered from zero in declaration order.
 */
namespace IxtaVik {

    public enum TzDWIntegratorAction {
        OPEN,
        DOWNLOAD,
        DOWNLOAD_AND_OPEN
    }

    public enum TzDWIntegratorControl {
        de_InvoiceNum,
        tb_FreeInvoiceNum,
        tb_BarCode
    }
}
