/*
 * Holds the settings for the client-dependent action that synchronizes currency rates. One flag
 * chooses between daily and average monthly rates. The detail text names the chosen kind.
 */
using RenvaVex;
using IxtaVik;

namespace RenvaVex
{
    public class SyncCurrencySettings : Settings, IActionSettings
    {
        #region IActionSettings Members
        public bool IsDailyRate { get; set; }
        public ActionType ActionType
        {
            get { return ActionType.SyncCurrency; }
        }

        public bool ClientDependent
        {
            get { return true; }
        }

        public string Details
        {
            get
            {
                // True gives the daily-rates text; false, which is the default, gives average
                // monthly rates.
                return IsDailyRate ? TzLocalization.CreateText(301102, "Daily Rates") : TzLocalization.CreateText(301103, "Average Monthly Rates");
            }
        }
        #endregion
    }
}
