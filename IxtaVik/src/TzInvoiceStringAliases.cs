/*
 * Names the invoice values that can be referenced by a string alias. Each member carries three
 * attributes: TzAliasLocName with a number and the alias name, TzLocalization with a number and
 * display text, and TzDSStringAlias, which links the member itself to a field of TzInvoiceFilter
 * or TzInvoiceFrnFilter plus a string name. The members run from 0 to 23 in declared order.
 */
namespace IxtaVik
{
    public enum TzInvoiceStringAliases
    {
        [TzAliasLocName(537300, "InvoiceDate")]
        [TzLocalization(537301, "Invoice Date")]
        [TzDSStringAlias(TzInvoiceStringAliases.invoiceDate, TzInvoiceFilter.invoiceDate, "InvoiceDate")]
        invoiceDate = 0,
        [TzAliasLocName(537302, "InvoiceNum")]
        [TzLocalization(537303, "Invoice#")]
        [TzDSStringAlias(TzInvoiceStringAliases.invoiceNum, TzInvoiceFilter.invoiceNum, "InvoiceNum")]
        invoiceNum,
        [TzAliasLocName(537342, "InvoiceFreeNum")]
        [TzLocalization(537343, "Free Invoice#")]
        [TzDSStringAlias(TzInvoiceStringAliases.freeInvoiceNum, TzInvoiceFilter.freeInvoiceNum, "InvoiceFreeNum")]
        freeInvoiceNum,
        /// <summary>
        /// Maps to TzInvoiceFilter.dueDate rather than to a field named after the member.
        /// </summary>
        [TzAliasLocName(537304, "InvoiceDueDate")]
        [TzLocalization(537305, "Invoice Due Date")]
        [TzDSStringAlias(TzInvoiceStringAliases.invoiceDueDate, TzInvoiceFilter.dueDate, "InvoiceDueDate")]
        invoiceDueDate,
        /// <summary>
        /// The member and its filter field are named payslipCode, while the alias ReferenceNum and
        /// the display text call it a reference number.
        /// </summary>
        [TzAliasLocName(537344, "ReferenceNum")]
        [TzLocalization(537345, "Reference Number")]
        [TzDSStringAlias(TzInvoiceStringAliases.payslipCode, TzInvoiceFilter.payslipCode, "ReferenceNum")]
        payslipCode,
        /// <summary>
        /// From partyNum to partyName the fields come from TzInvoiceFrnFilter. The members before
        /// them, and totalAmount through exchangeRate, use TzInvoiceFilter.
        /// </summary>
        [TzAliasLocName(537306, "PartyNum")]
        [TzLocalization(537307, "Party#")]
        [TzDSStringAlias(TzInvoiceStringAliases.partyNum, TzInvoiceFrnFilter.partyNum, "PartyNum")]
        partyNum,
        [TzAliasLocName(537308, "PartyFreeNum")]
        [TzLocalization(537309, "Party Free#")]
        [TzDSStringAlias(TzInvoiceStringAliases.freePartyNum, TzInvoiceFrnFilter.freePartyNum, "PartyFreeNum")]
        freePartyNum,
        [TzAliasLocName(537310, "PartyShortName")]
        [TzLocalization(537311, "Party Short Name")]
        [TzDSStringAlias(TzInvoiceStringAliases.partyShortName, TzInvoiceFrnFilter.partyShortName, "PartyShortName")]
        partyShortName,
        [TzAliasLocName(537312, "PartyName")]
        [TzLocalization(537313, "Party Name")]
        [TzDSStringAlias(TzInvoiceStringAliases.partyName, TzInvoiceFrnFilter.partyName, "PartyName")]
        partyName,
        [TzAliasLocName(537314, "TotalAmount")]
        [TzLocalization(537315, "Total Amount")]
        [TzDSStringAlias(TzInvoiceStringAliases.totalAmount, TzInvoiceFilter.totalAmount, "TotalAmount")]
        totalAmount,
        [TzAliasLocName(537316, "TotalAmountFC")]
        [TzLocalization(537317, "Total Amount FC")]
        [TzDSStringAlias(TzInvoiceStringAliases.totalAmountFC, TzInvoiceFilter.totalAmountFC, "TotalAmountFC")]
        totalAmountFC,
        [TzAliasLocName(537318, "Text")]
        [TzLocalization(537319, "Text")]
        [TzDSStringAlias(TzInvoiceStringAliases.text, TzInvoiceFilter.text, "Text")]
        text,
        [TzAliasLocName(537320, "Barcode")]
        [TzLocalization(537321, "Barcode")]
        [TzDSStringAlias(TzInvoiceStringAliases.barCode , TzInvoiceFilter.barCode, "Barcode")]
        barCode,
        [TzAliasLocName(537322, "ExchangeRate")]
        [TzLocalization(537323, "Exchange Rate")]
        [TzDSStringAlias(TzInvoiceStringAliases.exchangeRate, TzInvoiceFilter.exchangeRate, "ExchangeRate")]
        exchangeRate,
        /// <summary>
        /// From here on every member maps to TzInvoiceFrnFilter. In TzDSStringAlias the string name
        /// starts lower-case, so it differs in case from the TzAliasLocName name. fiscalYearName is
        /// the exception and uses FiscalYearName in both places.
        /// </summary>
        [TzAliasLocName(537324, "CurrencyCode")]
        [TzLocalization(537325, "Currency Code")]
        [TzDSStringAlias(TzInvoiceStringAliases.currencyCode, TzInvoiceFrnFilter.currencyCode, "currencyCode")]
        currencyCode,
        [TzAliasLocName(537326, "Balance")]
        [TzLocalization(537327, "Balance")]
        [TzDSStringAlias(TzInvoiceStringAliases.balance, TzInvoiceFrnFilter.balance, "balance")]
        balance,
        [TzAliasLocName(537328, "BalanceFC")]
        [TzLocalization(537329, "FC Balance")]
        [TzDSStringAlias(TzInvoiceStringAliases.balanceFC, TzInvoiceFrnFilter.balanceFC, "balanceFC")]
        balanceFC,
        /// <summary>
        /// discount and writeOff map to the total amount fields totalDiscountAmount and
        /// totalWriteOffAmount.
        /// </summary>
        [TzAliasLocName(537330, "Discount")]
        [TzLocalization(537331, "Discount")]
        [TzDSStringAlias(TzInvoiceStringAliases.discount, TzInvoiceFrnFilter.totalDiscountAmount, "discount")]
        discount,
        [TzAliasLocName(537332, "WriteOff")]
        [TzLocalization(537333, "Write Off")]
        [TzDSStringAlias(TzInvoiceStringAliases.writeOff, TzInvoiceFrnFilter.totalWriteOffAmount, "writeOff")]
        writeOff,
        /// <summary>
        /// The alias is ToPay, but the display text reads Paid Amount.
        /// </summary>
        [TzAliasLocName(537334, "ToPay")]
        [TzLocalization(537335, "Paid Amount")]
        [TzDSStringAlias(TzInvoiceStringAliases.toPay, TzInvoiceFrnFilter.toPay, "toPay")]
        toPay,
        /// <summary>
        /// Maps to TzInvoiceFrnFilter.inPaymentDate.
        /// </summary>
        [TzAliasLocName(537336, "PaymentDate")]
        [TzLocalization(537337, "Payment Date")]
        [TzDSStringAlias(TzInvoiceStringAliases.paymentDate, TzInvoiceFrnFilter.inPaymentDate, "paymentDate")]
        paymentDate,
        [TzAliasLocName(537338, "PayTermCode")]
        [TzLocalization(537339, "Payment Term Code")]
        [TzDSStringAlias(TzInvoiceStringAliases.payTermCode, TzInvoiceFrnFilter.payTermCode, "payTermCode")]
        payTermCode,
        [TzAliasLocName(537340, "State")]
        [TzLocalization(537341, "State")]
        [TzDSStringAlias(TzInvoiceStringAliases.state, TzInvoiceFrnFilter.state, "state")]
        state,
        /// <summary>
        /// The last member, value 23. Its display text names the current fiscal year rather than a
        /// field of the invoice itself.
        /// </summary>
        [TzAliasLocName(537102, "FiscalYearName")]
        [TzLocalization(537103, "Current fiscal year name")]
        [TzDSStringAlias(TzInvoiceStringAliases.fiscalYearName, TzInvoiceFrnFilter.fiscalYearName, "FiscalYearName")]
        fiscalYearName

    }
}
