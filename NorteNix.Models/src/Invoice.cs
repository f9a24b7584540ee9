/*
 * Invoice data holder plus two flat list rows for receivables and payables invoices. An Invoice
 * owns its payment postings and a Transaction created in the constructor, so both are non-null on
 * a new instance. The two row classes share most fields: receivables adds lastReminderDate and
 * payables adds authorizerName. Neither row class has a constructor, so its int fields start at 0.
 */
using System;
using System.Collections.Generic;

namespace NorteNix.Models
{
    public class Invoice
    {
        /// <summary>
        /// The embedded Transaction gets transactionTypeFID 3, replacing the 2 that the Transaction
        /// constructor sets. personRoleFID starts at 2, while the other listed keys and invoiceNum
        /// start at -1.
        /// </summary>
        public Invoice()
        {
            paymentPostings = new List<Posting>();
            transaction = new Transaction() { transactionTypeFID = 3 };
            authorizerFID = -1;
            partyFID = -1;
            payMethodFID = -1;
            vatFID = -1;
            personRoleFID = 2;
            invoiceNum = -1;
        }

        /// <summary>
        /// id is a Guid left at Guid.Empty; the constructor does not generate one.
        /// </summary>
        public Guid id { get; set; }

        public int authorizerFID { get; set; }

        public int partyFID { get; set; }

        public int payMethodFID { get; set; }

        /// <summary>
        /// payTermFID is not set in the constructor and starts at 0, not -1.
        /// </summary>
        public int payTermFID { get; set; }

        public int vatFID { get; set; }

        public int personRoleFID { get; set; }


        public DateTime invoiceDate { get; set; }

        public DateTime dueDate { get; set; }

        public DateTime modifyDate { get; set; }

        /// <summary>
        /// invoiceNum is an int, and freeInvoiceNum is a separate string; neither is derived from
        /// the other here.
        /// </summary>
        public int invoiceNum { get; set; }

        public int reminderLevel { get; set; }

        public string freeInvoiceNum { get; set; }

        public string text { get; set; }

        public string PayslipCode { get; set; }

        /// <summary>
        /// The amounts, foreign-currency amounts and exchangeRate are stored separately; nothing
        /// here computes totalAmountFC from totalAmount.
        /// </summary>
        public decimal totalAmount { get; set; }

        public decimal totalAmountFC { get; set; }

        public decimal exchangeRate { get; set; }

        public bool IsAuthorized { get; set; }

        public bool noReminders { get; set; }

        public string Remarks { get; set; }

        /// <summary>
        /// From here on the fields hold party, pay term, account and currency codes and names as
        /// readable values next to the keys above.
        /// </summary>
        public int partyNum { get; set; }
        public string partyName { get; set; }
        public string partyShortName { get; set; }
        public string payTermCode { get; set; }
        public string accountCode { get; set; }
        public string currencyCode { get; set; }
        public decimal balance { get; set; }
        public decimal balanceFC { get; set; }
        public string barCode { get; set; }
        public int currentReminderLevel { get; set; }
        /// <summary>
        /// hasDocument is an int here but a bool in both row classes, so copying between them needs
        /// a conversion.
        /// </summary>
        public int hasDocument { get; set; }
        public DateTime currentReminderDate { get; set; }

        // Associations
        public List<Posting> paymentPostings { get; set; }

        /// <summary>
        /// transaction is already set by the constructor. Assigning a new one drops the default
        /// transactionTypeFID of 3 unless the new object sets it.
        /// </summary>
        public Transaction transaction { get; set; }
    }

    /// <summary>
    /// Receivables list row. With no constructor, personRoleFID, currencyFID and partyFID start at
    /// 0 rather than -1.
    /// </summary>
    public class ReceivablesInvoiceDataView
    {
        public Guid invoiceID { get; set; }
        public int personRoleFID { get; set; }
        public int inPaymentRunNum { get; set; }
        public int reminderLevel { get; set; }
        public string payslipCode { get; set; }
        public bool noReminders { get; set; }
        public bool isAuthorized { get; set; }
        public int currencyFID { get; set; }
        /// <summary>
        /// notConfirmedBalance and its FC variant are kept apart from balance and balanceFC; this
        /// class does not relate them.
        /// </summary>
        public decimal notConfirmedBalance { get; set; }
        public decimal notConfirmedBalanceFC { get; set; }
        public int currentReminder { get; set; }
        public string bankName { get; set; }
        public string bankAccountName { get; set; }
        public bool isOpen { get; set; }
        public int invoiceNum { get; set; }
        public string freeInvoiceNum { get; set; }
        public string partyShortName { get; set; }
        public int partyNum { get; set; }
        public DateTime invoiceDate { get; set; }
        public DateTime dueDate { get; set; }
        public string payTermCode { get; set; }
        public string accountCode { get; set; }
        public string text { get; set; }
        public decimal totalAmount { get; set; }
        public decimal balance { get; set; }
        public string currencyCode { get; set; }
        public decimal totalAmountFC { get; set; }
        public decimal balanceFC { get; set; }
        public decimal exchangeRate { get; set; }
        public DateTime modifyDate { get; set; }
        public string userName { get; set; }
        public int docNum { get; set; }
        public int partyFID { get; set; }
        public string freePartyNum { get; set; }
        public string barCode { get; set; }
        public string partyName { get; set; }
        /// <summary>
        /// lastReminderDate appears only in this row type, not in PayablesInvoiceDataView.
        /// </summary>
        public DateTime lastReminderDate { get; set; }
        public bool isDeleted { get; set; }
        public string partyCity { get; set; }
        public DateTime inPaymentDate { get; set; }
        public bool hasDocument { get; set; }
    }
    /// <summary>
    /// Payables list row with the same shape as the receivables row, except for authorizerName here
    /// and no lastReminderDate.
    /// </summary>
    public class PayablesInvoiceDataView
    {
        public Guid invoiceID { get; set; }
        public int personRoleFID { get; set; }
        public int inPaymentRunNum { get; set; }
        public int reminderLevel { get; set; }
        public string payslipCode { get; set; }
        public bool noReminders { get; set; }
        public bool isAuthorized { get; set; }
        public int currencyFID { get; set; }
        public decimal notConfirmedBalance { get; set; }
        public decimal notConfirmedBalanceFC { get; set; }
        public int currentReminder { get; set; }
        public string bankName { get; set; }
        public string bankAccountName { get; set; }
        public bool isOpen { get; set; }
        public int invoiceNum { get; set; }
        public string freeInvoiceNum { get; set; }
        public string partyShortName { get; set; }
        public int partyNum { get; set; }
        public DateTime invoiceDate { get; set; }
        public DateTime dueDate { get; set; }
        public string payTermCode { get; set; }
        public string accountCode { get; set; }
        public string text { get; set; }
        public decimal totalAmount { get; set; }
        public decimal balance { get; set; }
        public string currencyCode { get; set; }
        public decimal totalAmountFC { get; set; }
        public decimal balanceFC { get; set; }
        public decimal exchangeRate { get; set; }
        public DateTime modifyDate { get; set; }
        public string userName { get; set; }
        public int docNum { get; set; }
        public int partyFID { get; set; }
        public string authorizerName { get; set; }
        public string freePartyNum { get; set; }
        public string barCode { get; set; }
        public string partyName { get; set; }
        public bool isDeleted { get; set; }
        public string partyCity { get; set; }
        public DateTime inPaymentDate { get; set; }
        public bool hasDocument { get; set; }
    }
}
