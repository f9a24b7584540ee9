/*
 * Invoice states valued 0 to 3; only Open has no localized display text.
 */
namespace IxtaVik
{
    public enum TzInvoiceState 
    {
        [TzLocalization(537400, "Not Processed")]
        NotProcessed = 0,
        [TzLocalization(537401, "Processed")]
        Processed,
        [TzLocalization(537402, "Paid")]
        Paid,
        Open
    }
}
