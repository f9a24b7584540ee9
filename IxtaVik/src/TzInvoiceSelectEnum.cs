/*
 * Names invoice item selection modes, valued 0 to 11 in declared order.
 */
namespace IxtaVik
{
    public enum TzInvoiceSelectEnum
    {
        All,
        NotConfirmedOpen ,
        ConfirmedOpen,
        WholeClient,
        CustomOpen,
        AllItemsAtDate,
        BlockedItemsAtDate,
        cAll,
        cOpen,
        cOpenCustom,
        cOpenFC,
        OpenItemsAtDate
    }
}
