/*
 * Client manager for sessions opened by the REST server. The constructor fixes the base-class
 * login flags for an unattended client with no GUI and picks the application id from whether the
 * caller is the web application. Its settings are loaded as TzRestClientManagerSettings.
 */
using TelneZaClient;
using IxtaVik;

namespace IxvaLia.TelneZa
{
    /// <summary>
    /// OBBENIX Server manager
    /// </summary>
    public class RestClientManager : TelneZaClient.TzClientManager
    {
        /// <summary>
        /// Is web client
        /// </summary>
        public bool IsWebApplication
        {
            get;
            private set;
        }

        /// <summary>
        /// Server login settings
        /// </summary>
        public TzRestClientManagerSettings Settings
        {
            get
            {
                return clientSettings as TzRestClientManagerSettings;
            }

            set
            {
                // A null assignment is ignored and the current settings are kept; the getter
                // returns null if the stored settings are of another type.
                if (value != null)
                {
                    clientSettings = value;
                }
            }
        }

        /// <summary>
        /// Restapi constructor
        /// </summary>
        /// <param name="isWebApplication"></param>
        public RestClientManager(bool isWebApplication)
            : base()
        {
            IsDropUser = true;
            WithGUI = false;
            AllowNonCompatibleLogin = true;
            UseDefaults = true;
            IsAsyncCommands = true;
            AutoResetBalanceCache = true;

            IsWebApplication = isWebApplication;

            // The app id follows the flag passed in: one value for the web application and another
            // for every other caller.
            if (isWebApplication)
                appID = "OBBENIX WEB";
            else
                appID = "OBBENIX REST API";
        }

        protected override TzClientManagerSettings OnCreateSettings()
        {
            return TzSettings.LoadSettings<TzRestClientManagerSettings>(true, null, false);
        }
    }
}
