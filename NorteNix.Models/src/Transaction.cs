/*
 * A Transaction groups Posting entries under one document number and date. PostingDataView is a
 * flat row that places a posting next to its transaction, account, party and VAT values for
 * display. Transaction and Posting set their key fields to -1 in their constructors, while
 * PostingDataView has no constructor, so its keys start at 0.
 */
using System;
using System.Collections.Generic;

namespace NorteNix.Models
{
    public class Transaction
    {
        /// <summary>
        /// transactionTypeFID defaults to 2, and Invoice replaces it with 3 on the transaction it
        /// creates. isConfirmed starts true, so a new transaction is confirmed unless a caller
        /// clears it.
        /// </summary>
        public Transaction()
        {
            fiscalYearFID = -1;
            userFID = -1;
            transactionTypeFID = 2;
            numRangeFID = -1;
            postings = new List<Posting>();
            isConfirmed = true;
            docNum = -1;
        }

        /// <summary>
        /// id is a Guid left at Guid.Empty; nothing here generates it.
        /// </summary>
        public Guid id { get; set; }

        public int fiscalYearFID { get; set; }

        public int userFID { get; set; }

        public int transactionTypeFID { get; set; }

        public string docType { get; set; }

        public int docNum { get; set; }

        public DateTime docDate { get; set; }

        public DateTime modifyDate { get; set; }

        public bool isConfirmed { get; set; }

        public int numRangeFID { get; set; }

        /// <summary>
        /// postings starts empty, not null. Each Posting's transactionFID is a Guid of the same
        /// type as id.
        /// </summary>
        public List<Posting> postings { get; set; }
    }

    public class Posting
    {
        /// <summary>
        /// postingTypeFID starts at 1 while the other keys start at -1. Amounts and flags keep
        /// their defaults, so isDebit is false on a new posting.
        /// </summary>
        public Posting()
        {
            accountFID = -1;
            vatFID = -1;
            vatAccountFID = -1;
            postingTypeFID = 1;
            costCenterFID = -1;
            contraAccountFID = -1;
        }

        public Guid id { get; set; }

        public Guid transactionFID { get; set; }

        public Guid invoiceFID { get; set; }

        public int accountFID { get; set; }

        public int contraAccountFID { get; set; }

        public int vatFID { get; set; }

        public int vatAccountFID { get; set; }

        public int costCenterFID { get; set; }

        public int postingTypeFID { get; set; }

        /// <summary>
        /// amount, fcAmount, vatAmount and vatFcAmount are stored as given; no VAT or currency
        /// conversion happens in this class.
        /// </summary>
        public decimal amount { get; set; }

        public decimal fcAmount { get; set; }

        public decimal exchangeRate { get; set; }

        public decimal vatAmount { get; set; }

        public decimal vatFcAmount { get; set; }

        public decimal vatPercent { get; set; }

        public decimal vatQuote { get; set; }

        public string text { get; set; }

        public string freeCode { get; set; }

        public bool isDebit { get; set; }

        public bool isInclusive { get; set; }

        public bool isInvisible { get; set; }

        public int postingIndex { get; set; }

        /// <summary>
        /// These six properties have no setter, so code outside the class cannot assign them.
        /// </summary>
        public int partyNum { get; }
        public string freepartyNum { get; }
        public string partyName { get; }
        public int invoiceNum { get; }
        public string freeInvoiceNum { get; }
        public DateTime invoiceDate { get; }
    }
    /// <summary>
    /// Flat posting row that holds debit and credit gross and FC amounts next to amount and
    /// isDebit; this class does not derive one from another.
    /// </summary>
    public class PostingDataView
    {
        public Guid postingID { get; set; }

        public Guid transactionFID { get; set; }

        public Guid invoiceFID { get; set; }

        public int vatFID { get; set; }

        public int costCenterFID { get; set; }

        public int currencyFID { get; set; }

        public decimal amount { get; set; }

        public decimal fcAmount { get; set; }

        public decimal vatFcAmount { get; set; }

        public bool isDebit { get; set; }

        public decimal grossAmount { get; set; }

        public int personRoleFID { get; set; }

        public int postingIndex { get; set; }

        public int docNum { get; set; }

        public DateTime docDate { get; set; }

        public string docType { get; set; }

        public string accountCode { get; set; }
        public string contraAccount { get; set; }

        public string costCenterCode { get; set; }

        public int partyNum { get; set; }

        public int invoiceNum { get; set; }

        public string text { get; set; }

        public decimal debitGrossAmount { get; set; }

        public decimal creditGrossAmount { get; set; }

        public decimal vatAmount { get; set; }

        public string vatCode { get; set; }

        public string currencyCode { get; set; }

        public decimal grossFcAmount { get; set; }

        public decimal exchangeRate { get; set; }

        public string freeCode { get; set; }

        public string userName { get; set; }

        public DateTime modifyDate { get; set; }

        public bool isConfirmed { get; set; }

        public bool isInvisible { get; set; }

        public decimal vatPercent { get; set; }

        public DateTime invoiceDate { get; set; }

        public string partyName { get; set; }

        public int transactionTypeFID { get; set; }

        public string freeInvoiceNum { get; set; }

        public string freePartyNum { get; set; }

        public decimal debitFcAmount { get; set; }

        public decimal creditFcAmount { get; set; }

        public int accountFID { get; set; }

        public int vatAccountFID { get; set; }

        public int userFID { get; set; }

        public int postingTypeFID { get; set; }
        /// <summary>
        /// isDeleted and isConfirmed are independent flags that this class only carries.
        /// </summary>
        public bool isDeleted { get; set; }
    }
}
