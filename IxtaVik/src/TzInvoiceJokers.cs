/*
 * Pairs invoice fields with the tokens "$1" to "$9": each member's TzFieldJoker attribute holds a
 * number, the token, a display label and the related TzInvoiceFilter or TzInvoiceFrnFilter field.
 */
namespace IxtaVik
{
    public enum TzInvoiceJokers
    {
        [TzFieldJoker(530000, "$1", "Debtor-/Creditor#", TzInvoiceFrnFilter.partyNum)]
        partyNum = 1,
        [TzFieldJoker(530001, "$2", "Party Short Name", TzInvoiceFrnFilter.partyShortName)]
        partyShortName,
        [TzFieldJoker(530002, "$3", "Party Name", TzInvoiceFrnFilter.partyName)]
        partyName,
        [TzFieldJoker(530003, "$4", "Invoice#", TzInvoiceFilter.invoiceNum)]
        invoiceNum,
        [TzFieldJoker(530004, "$5", "Free#", TzInvoiceFilter.freeInvoiceNum)]
        invoiceFreeNum,
        [TzFieldJoker(530005, "$6", "Currency code", TzInvoiceFrnFilter.currencyCode)]
        currencyCode,
        [TzFieldJoker(530007, "$7", "Invoice Amount", TzInvoiceFilter.totalAmount)]
        invoiceAmount,
        [TzFieldJoker(258000, "$8", "Person Role", TzInvoiceFilter.personRoleFID)]
        personRole,
        [TzFieldJoker(530008, "$9", "Doc-No", TzInvoiceFrnFilter.docNum)]
        docNum,
    }
}
