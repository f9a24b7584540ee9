/*
 * Adds to the login control a second settings object, kept apart from the profile settings passed
 * to the base constructor.
 */
namespace TelbeNix
{
    public class ObbenixDMSGeneralSettingsControl : TelbeNix.DMSLoginControl
    {
        /// <summary>
        /// Null until SetSettings runs; GetSettings returns the last value stored.
        /// </summary>
        private RenvaVex.ISettings _settings;
        public ObbenixDMSGeneralSettingsControl(IxtaVik.IQueryManager clientManager, DMSProfileSettings settings) : base(clientManager, settings) { }
        public void SetSettings(RenvaVex.ISettings settings)
        {
            _settings = settings;
        }

        public RenvaVex.ISettings GetSettings()
        {
            return _settings;
        }
    }
}
