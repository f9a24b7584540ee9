/*
 * Holds the connection settings for the Kendox system, with defaults of "localhost" and "de-CH".
 * It reports the settings as complete once Url, Login and ServerName are not blank. Port, Password
 * and Client may stay empty.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using RenvaVex;
using IxtaVik;

namespace TelbeNix
{
    public class KendoxLoginSettings : BaseDMSGeneralSettings
    {
        public KendoxLoginSettings()
        {
            ServerName = "localhost";
            Language = "de-CH";
        }

        #region Properties
        public string Url { get; set; }

        public string ServerName { get; set; }

        public string Port { get; set; }

        public string Login { get; set; }

        public string Password { get; set; }

        public string Client { get; set; }

        public string Language { get; set; }

        /// <summary>
        /// Starts as an empty string, not null, so a new object reads "" until a value is assigned.
        /// </summary>
        private string protectionDomain = string.Empty;
        public string ProtectionDomain {
            get => protectionDomain;
            set {
                if (value != protectionDomain)
                {
                    protectionDomain = value;
                }
            }
        }

        /// <summary>
        /// Protection domains that base on the given credentials.
        /// </summary>
        public List<string> ProtectionDomains { get; set; }

        #endregion

        #region Overrides
        protected override DMSType OnGetDMSType()
        {
            return DMSType.Kendox;
        }

        protected override bool OnGetIsCorrect()
        {
            return !string.IsNullOrWhiteSpace(Url) && !string.IsNullOrWhiteSpace(Login) && !string.IsNullOrWhiteSpace(ServerName);
        }

        protected override string[] OnIgnoreCompareProperties()
        {
            // The domain list fetched at login is left out of comparisons, so only the entered
            // values decide whether two settings are equal.
            return new[] { "ProtectionDomains" };
        }

        protected override string OnGetInfoString()
        {
            // The URL alone serves as the short description of these settings.
            return Url;
        }
        #endregion
    }
}
