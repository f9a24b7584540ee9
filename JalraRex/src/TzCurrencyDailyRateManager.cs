using System;
using System.Collections.Generic;
using IxtaVik;

namespace JalraRex
{
    /// <summary>
    /// The exchange rate of a currency on a day: the daily rate (table CurrencyRates) valid on that
    /// day, else the currency's own rate.
    /// </summary>
    internal class TzCurrencyDailyRateManager
    {
        private readonly Dictionary<int, decimal> currentRates = new Dictionary<int, decimal>();
        private readonly Dictionary<int, SortedList<DateTime, decimal>> dailyRates = new Dictionary<int, SortedList<DateTime, decimal>>();

        /// <summary>
        /// Takes the currencies (currencyID, rate) and their daily rates (currencyFID, dateFrom,
        /// rate; may be null).
        /// </summary>
        internal void AddData(TzDataTable dtCurrency, TzDataTable dtRates)
        {
            foreach (TzDataRow currency in dtCurrency.Rows)
                currentRates[currency[TzCurrencyFilter.CurrencyID].IntValue] = currency[TzCurrencyFilter.Rate].DecimalValue;
            if (dtRates == null)
                return;
            foreach (TzDataRow rate in dtRates.Rows)
            {
                int currencyID = rate[TzCurrencyRateFilter.CurrencyFID].IntValue;
                SortedList<DateTime, decimal> rates;
                if (!dailyRates.TryGetValue(currencyID, out rates))
                    dailyRates.Add(currencyID, rates = new SortedList<DateTime, decimal>());
                rates[rate[TzCurrencyRateFilter.DateFrom].DateValue.Date] = rate[TzCurrencyRateFilter.Rate].DecimalValue;
            }
        }

        /// <summary>The rate of the latest daily rate from on or before date; the currency's rate when there is none (0 for an unknown currency).</summary>
        internal decimal GetRate(int currencyID, DateTime date)
        {
            SortedList<DateTime, decimal> rates;
            if (dailyRates.TryGetValue(currencyID, out rates))
                for (int i = rates.Count - 1; i >= 0; i--)
                    if (rates.Keys[i] <= date.Date)
                        return rates.Values[i];
            decimal current;
            return currentRates.TryGetValue(currencyID, out current) ? current : decimal.Zero;
        }
    }
}
