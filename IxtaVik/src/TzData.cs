/*
 * Declares two enums: one whose members each carry a field name and field type and which is linked
 * to the PartyTurnover setup table, and a three-way choice between all parties, creditors or
 * debtors.
 */
using IxtaVik;

namespace IxtaVik
{
    [TzSetupTable(TzTable.PartyTurnover)]
    public enum TzPartyTurnoverFilter
    {
        /// <summary>
        /// Each name string matches its member name exactly; count and payment-day members use
        /// Integer0.
        /// </summary>
        [TzField("invoiceCountCY", TzFieldType.Integer0)]
        invoiceCountCY,

        [TzField("invoiceCountPY", TzFieldType.Integer0)]
        invoiceCountPY,

        [TzField("invoiceCountPPY", TzFieldType.Integer0)]
        invoiceCountPPY,

        [TzField("invoiceCountAY", TzFieldType.Integer0)]
        invoiceCountAY,

        [TzField("averagePaymentDaysAY", TzFieldType.Integer0)]
        averagePaymentDaysAY,

        [TzField("averagePaymentDaysCY", TzFieldType.Integer0)]
        averagePaymentDaysCY,

        [TzField("closeInvoiceCountCY", TzFieldType.Integer0)]
        closeInvoiceCountCY,

        [TzField("closeInvoiceCountAY", TzFieldType.Integer0)]
        closeInvoiceCountAY,

        /// <summary>
        /// From here on, turnover and balance members use Decimal0.
        /// </summary>
        [TzField("turnoverCY", TzFieldType.Decimal0)]
        turnoverCY,

        [TzField("turnoverPY", TzFieldType.Decimal0)]
        turnoverPY,

        [TzField("turnoverPPY", TzFieldType.Decimal0)]
        turnoverPPY,

        [TzField("turnoverAY", TzFieldType.Decimal0)]
        turnoverAY,

        [TzField("currentBalance", TzFieldType.Decimal0)]
        currentBalance,
    }

    public enum TzPartyTypeFilter
    {
        /// <summary>
        /// As the first member, All has value 0 and is the default of an unset TzPartyTypeFilter.
        /// </summary>
        All,
        Creditors,
        Debtors
    }
}
