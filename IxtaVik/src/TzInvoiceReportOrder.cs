/*
 * Invoice report sort choices, valued 0 to 7 in declared order.
 */
namespace IxtaVik
{
    public enum TzInvoiceReportOrder
    {
        None,
        PartyNum,
        PartyShortName,
        PartyFreeNum,
        ByClient,
        ByClientNumber,
        ByCustomerNumber,
        NoOrder
    }
}
