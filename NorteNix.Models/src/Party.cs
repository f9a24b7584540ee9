using System.Collections.Generic;

namespace NorteNix.Models
{
    /// <summary>
    /// A business partner: its address (person) and, when it has them, its debtor and creditor
    /// roles.
    /// </summary>
    public class Party
    {
        public Party()
        {
            // -1 marks a party that has not been saved yet.
            id = -1;
            partyNum = -1;
            person = new Person();
            debtor = new Debtor();
            creditor = new Creditor();
        }

        public int id { get; set; }

        public int partyNum { get; set; }

        public string freePartyNum { get; set; }

        public string name { get; set; }

        public string shortName { get; set; }

        public bool isHaveDebtor { get; set; }

        public bool isHaveCreditor { get; set; }

        public Person person { get; set; }

        public Debtor debtor { get; set; }

        public Creditor creditor { get; set; }
    }

    /// <summary>
    /// Name and address.
    /// </summary>
    public class Person
    {
        public Person()
        {
            id = -1;
            countryFID = -1;
            languageFID = -1;
        }

        public int id { get; set; }

        public string title { get; set; }

        public string firstName { get; set; }

        public string lastName { get; set; }

        public string company { get; set; }

        public string address { get; set; }

        public string zipCode { get; set; }

        public string city { get; set; }

        public int countryFID { get; set; }

        public int languageFID { get; set; }

        public string phone { get; set; }

        public string email { get; set; }
    }

    /// <summary>
    /// How a debtor pays or a creditor is paid: pay type, booking account and bank details.
    /// </summary>
    public class PayMethod
    {
        public PayMethod()
        {
            id = -1;
            payTypeFID = -1;
            accountFID = -1;
            bankFID = -1;
        }

        public int id { get; set; }

        public int payTypeFID { get; set; }

        public int accountFID { get; set; }

        public int bankFID { get; set; }

        public string iban { get; set; }

        public string accountNum { get; set; }

        public bool isDefault { get; set; }
    }

    /// <summary>
    /// The receivables side of a party. partyFID names the party it belongs to.
    /// </summary>
    public class Debtor
    {
        public Debtor()
        {
            id = -1;
            partyFID = -1;
            payTermFID = -1;
            currencyFID = -1;
            person = new Person();
            payMethods = new List<PayMethod>();
        }

        public int id { get; set; }

        public int partyFID { get; set; }

        public int payTermFID { get; set; }

        public int currencyFID { get; set; }

        public decimal creditLimit { get; set; }

        public bool noReminders { get; set; }

        public Person person { get; set; }

        public List<PayMethod> payMethods { get; set; }
    }

    /// <summary>
    /// The payables side of a party. partyFID names the party it belongs to.
    /// </summary>
    public class Creditor
    {
        public Creditor()
        {
            id = -1;
            partyFID = -1;
            payTermFID = -1;
            currencyFID = -1;
            person = new Person();
            payMethods = new List<PayMethod>();
        }

        public int id { get; set; }

        public int partyFID { get; set; }

        public int payTermFID { get; set; }

        public int currencyFID { get; set; }

        public Person person { get; set; }

        public List<PayMethod> payMethods { get; set; }
    }
}
