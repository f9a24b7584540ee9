/*
 * Byte-sized invoice validation status: OK is 0, each INVALID_ code is a separate bit from 1 to
 * 16, and INVALID is 255 with all bits set.
 */
namespace IxtaVik
{
    public enum TzInvoiceStatus:byte
    {
        OK = 0,
        INVALID = 255,
        INVALID_PARTY_NUM = 1,
        INVALID_INVOICE_NUM = 2,
        INVALID_FREE_PARTY_NUM = 4,
        INVALID_FREE_INVOICE_NUM = 8,
        INVALID_REFERENCE_NUM = 16,
        /// <summary>
        /// The mixed-case names and None are aliases for the values above.
        /// </summary>
        InvalidFreeInvoiceNum = INVALID_FREE_INVOICE_NUM,
        InvalidInvoiceNum = INVALID_INVOICE_NUM,
        InvalidPartyFreeNum = INVALID_FREE_PARTY_NUM,
        InvalidPartyNum = INVALID_PARTY_NUM,
        InvalidSlipNum = INVALID_REFERENCE_NUM,
        None = OK
    }
}
