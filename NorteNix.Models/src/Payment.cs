using System;
using System.Collections.Generic;

namespace NorteNix.Models
{
    /// <summary>
    /// A manual payment of a debtor (personRoleFID 2) or to a creditor (3), booked as its own
    /// transaction; its details say which invoices it pays.
    /// </summary>
    public class Payment
    {
        public Payment()
        {
            partyFID = -1;
            personRoleFID = 2;
            accountFID = -1;
            currencyFID = -1;
            transaction = new Transaction();
            paymentDetails = new List<PaymentDetail>();
        }

        public Guid id { get; set; }

        public int partyFID { get; set; }

        public int personRoleFID { get; set; }

        public int accountFID { get; set; }

        public int currencyFID { get; set; }

        public decimal amount { get; set; }

        public decimal amountFC { get; set; }

        public string text { get; set; }

        public Transaction transaction { get; set; }

        public List<PaymentDetail> paymentDetails { get; set; }
    }

    /// <summary>
    /// The part of a payment that settles one invoice.
    /// </summary>
    public class PaymentDetail
    {
        public Guid id { get; set; }

        public Guid paymentFID { get; set; }

        public Guid invoiceFID { get; set; }

        public decimal amount { get; set; }

        public decimal amountFC { get; set; }

        public decimal discount { get; set; }
    }
}
