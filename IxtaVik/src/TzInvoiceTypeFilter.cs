/*
 * Invoice type filter values: All is 0, then Sales through DebitNote run 1 to 4.
 */
namespace IxtaVik
{
    public enum TzInvoiceTypeFilter
    {
        All = 0,
        Sales,
        CreditNote,
        Purchase,
        DebitNote
    }
} 
