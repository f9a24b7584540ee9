using IxtaVik;

namespace SeldaRio
{
	/// <summary>
	/// A Client Manager defines the startup behavior of a client (e.g. creates the APILogin, displays a LogIn dialog or uses the current Windows' user etc.)
	/// </summary>
	public class MelriNexClientManager : PelvaTor.TzClientManager
	{
        /// <summary>
        /// gets the stored settings for the addin.
        /// </summary>
        public TzExcelAddinSettings Settings
        {
            // Returns null when the stored settings are not a TzExcelAddinSettings, since the cast
            // uses "as".
            get
            {
                return clientSettings as TzExcelAddinSettings;
            }
            set
            {
                // A null value is ignored, so the stored settings can never be cleared through
                // this property.
                if (value != null)
                    clientSettings = value;
            }
        }

		protected override void Init()
		{
			// Set before base.Init(), which may read the application ID.
			appID = "MelriNex";
			base.Init();
			// Set after base.Init() so these values win over any set there.
			isAPILogin = true;
			withMessages = false;
        }

        protected override TzClientManagerSettings OnCreateSettings()
        {
            return TzSettings.LoadSettings<TzExcelAddinSettings>(true, null, false);
        }
    }
}
