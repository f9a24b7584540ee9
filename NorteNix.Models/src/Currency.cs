/*
 * Currency data holder with its dated rates. Each CurrencyRate keeps a start date and a rate, and
 * the currency holds them in dailyRates.
 */
using System;
using System.Collections.Generic;


namespace NorteNix.Models
{
    public class Currency
    {
        /// <summary>
        /// rate and unit stay 0, and dailyRates starts empty, not null.
        /// </summary>
        public Currency()
        {
            id = -1;
            profitAccountFID = -1;
            lossAccountFID = -1;
            dailyRates = new List<CurrencyRate>();
        }

        public int id { get; set; }

        public string isoCode { get; set; }

        public string name { get; set; }

        public decimal rate { get; set; }

        public decimal unit { get; set; }

        public int profitAccountFID { get; set; }

        public int lossAccountFID { get; set; }

        public List<CurrencyRate> dailyRates { get; set; }
    }
    /// <summary>
    /// CurrencyRate has no constructor, so id and currencyFID start at 0.
    /// </summary>
    public class CurrencyRate
    {
        public int id { get; set; }

        public int currencyFID { get; set; }

        public DateTime dateFrom { get; set; }

        public decimal rate { get; set; }
    }
}
