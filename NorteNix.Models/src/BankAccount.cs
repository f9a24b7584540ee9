/*
 * BankAccount and Bank data holders. A bank account keeps accountFID and bankFID next to
 * accountCode and bankCode strings, so it carries both the keys and readable codes.
 */
namespace NorteNix.Models
{
    public class BankAccount
    {
        /// <summary>
        /// bankAccountTypeFID starts at 1, not -1 like the other keys, so a new bank account
        /// already has a type value.
        /// </summary>
        public BankAccount()
        {
            id = -1;
            accountFID = -1;
            bankFID = -1;
            bankAccountTypeFID = 1;
        }
        public int id { get; set; }

        public string name { get; set; }

        public string iban { get; set; }

        public string accountNum { get; set; }

        public decimal creditLine { get; set; }

        public int accountFID { get; set; }

        public int bankFID { get; set; }

        public int bankAccountTypeFID { get; set; }

        public string accountCode { get; set; }
        public string bankCode { get; set; }
        public string currencyCode { get; set; }
    }

    public class Bank
    {
        /// <summary>
        /// The constructor sets only id; every string field starts null.
        /// </summary>
        public Bank()
        {
            id = -1;
        }

        public int id { get; set; }

        public string code { get; set; }

        public string name { get; set; }

        public string address { get; set; }

        public string bankPC { get; set; }

        public string city { get; set; }

        public string postAddress { get; set; }

        public string swift { get; set; }

        public string zipCode { get; set; }

    }
}
