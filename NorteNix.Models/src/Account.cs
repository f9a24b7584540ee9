/*
 * Account record: a plain data holder for one ledger account, with its setting flags, its FID key
 * fields, and balance, credit and debit totals. It has no logic beyond the constructor defaults.
 */
namespace NorteNix.Models
{
    public class Account
    {
        /// <summary>
        /// The constructor moves id and three FID fields to -1 instead of the int default 0.
        /// accTypeFID is not set here and starts at 0.
        /// </summary>
        public Account()
        {
            id = -1;
            currencyFID = -1;
            vatFID = -1;
            costCenterFID = -1;
        }

        public int id { get; set; }
        public int accTypeFID { get; set; }
        public int currencyFID { get; set; }
        public int vatFID { get; set; }
        public int costCenterFID { get; set; }
        public string code { get; set; }
        public string name { get; set; }
        public bool isMoneyAcc { get; set; }
        public bool isCcRequired { get; set; }
        public bool noDirectPosting { get; set; }
        public bool noAccDetails { get; set; }
        public bool inclInValuation { get; set; }
        public bool isInactiv { get; set; }
        /// <summary>
        /// The balance fields are stored as given; nothing here computes them from the credit and
        /// debit totals or the starting balances.
        /// </summary>
        public decimal balance { get; set; }
        public decimal balanceFC { get; set; }
        public decimal balanceCF { get; set; }
        public decimal balanceCFFC { get; set; }
        public string accountTypeName { get; set; }
        public decimal creditAmount { get; set; }
        public int creditPostingsCount { get; set; }
        public decimal debitAmount { get; set; }
        public int debitPostingsCount { get; set; }
        public decimal startingBalance { get; set; }
        public decimal startingBalanceFC { get; set; }
    }
}
