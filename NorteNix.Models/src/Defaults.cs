/*
 * Holds default settings as nine pairs of ints, each pairing a NumRangeFID field with a CurrNum
 * field that shares its name prefix.
 */
namespace NorteNix.Models
{
    public class Defaults
    {
        public int defSimpleNumRangeFID { get; set; }
        public int defCompoundNumRangeFID { get; set; }
        public int defPurchaseInvoiceNumRangeFID { get; set; }
        public int defSalesInvoiceNumRangeFID { get; set; }
        public int defPurchaseManualNumRangeFID { get; set; }
        public int defSalesManualNumRangeFID { get; set; }
        public int defPurchasePaymentRunNumRangeFID { get; set; }
        public int defSalesPaymentRunNumRangeFID { get; set; }
        public int defESRPaymentNumRangeFID { get; set; }
        public int defSimpleCurrNum { get; set; }
        public int defCompoundCurrNum { get; set; }
        public int defPurchaseInvoiceCurrNum { get; set; }
        public int defSalesInvoiceCurrNum { get; set; }
        public int defPurchaseManualCurrNum { get; set; }
        public int defSalesManualCurrNum { get; set; }
        public int defPurchasePaymentRunCurrNum { get; set; }
        public int defSalesPaymentRunCurrNum { get; set; }
        public int defESRPaymentCurrNum { get; set; }

        /// <summary>
        /// The empty constructor leaves every field at 0, unlike the -1 starting values other types
        /// in this namespace use.
        /// </summary>
        public Defaults()
        {
        }
    }
}
