/*
 * Flat row type for a balance posting list. Each instance carries a posting's document number and
 * date, contra account code, VAT, currency, party, invoice and cost center values side by side, so
 * one row holds everything a list line shows. It has no constructor, so unset ints are 0, strings
 * null and dates DateTime.MinValue.
 */
using System;

namespace NorteNix.Models
{
    /// <summary>
    /// A balance posting holds the data required to 
    /// display a list of balance 
    /// </summary>
    public class BalancePosting
    {
        /// <summary>
        /// transactionFID is a Guid, the same type as Transaction.id.
        /// </summary>
        public Guid transactionFID { get; set; }

        public int docNum { get; set; }

        public DateTime docDate { get; set; }

        public string text { get; set; }

        public string contraAccountCode { get; set; }

        /// <summary>
        /// Debit and credit are separate fields rather than one signed amount, and balance is
        /// carried as given, not summed here.
        /// </summary>
        public decimal debitAmount { get; set; }

        public decimal creditAmount { get; set; }

        public decimal vatAmount { get; set; }

        public string vatCode { get; set; }

        public decimal vatPercent { get; set; }

        public decimal balance { get; set; }

        public string currencyCode { get; set; }

        public decimal fcAmount { get; set; }

        public decimal exchangeRate { get; set; }

        public decimal debitFcAmount { get; set; }

        public decimal creditFcAmount { get; set; }

        public decimal balanceFC { get; set; }

        public int partyNum { get; set; }

        public string partyName { get; set; }

        public int InvoiceNum { get; set; }

        public string freeInvoiceNum { get; set; }

        public string costCenterCode { get; set; }

        public string userName { get; set; }

        public DateTime modifyDate { get; set; }

        public bool isCFPosting { get; set; }

        public int vatFID { get; set; }

        public int currencyFID { get; set; }

        public int postingTypeFID { get; set; }
    }
}
