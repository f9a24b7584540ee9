using System;
using System.Collections.Generic;
using System.Linq;
using IxtaVik;

namespace JalraRex
{
    internal static class PaymentOrderHelper
    {
        /// <summary>
        /// The invoices a payment of a payment slip may settle, the likeliest first: the ones with
        /// the slip's reference number, then the ones of the payer's name, then the ones whose
        /// open balance is the amount paid; otherwise in the order given.
        /// </summary>
        internal static List<TzDataRow> GetPreferredInvoices(List<TzDataRow> invoices, string payslip, string partyName, decimal toPay)
        {
            return invoices
                .OrderByDescending(i => string.Equals(i[TzInvoiceFilter.ReferenceNumber].StringTrimValue, payslip, StringComparison.OrdinalIgnoreCase))
                .ThenByDescending(i => string.Equals(i[TzInvoiceFrnFilter.PartyName].StringTrimValue, partyName, StringComparison.OrdinalIgnoreCase))
                .ThenByDescending(i => i[TzInvoiceFilter.Balance].DecimalValue == toPay)
                .ToList();
        }
    }
}
