/*
 * Settings type for the REST server's client manager, fixed by constant values: its login app
 * name, settings kind, XML settings path and a constant GUID.
 */
using System;
using IxtaVik;

namespace IxvaLia.TelneZa
{
    /// <summary>
    /// IxvaLia manager settings
    /// </summary>
    public class TzRestClientManagerSettings : TzClientManagerSettings
    {
        /// <inheritdoc/>
        public override string LoginApp
        {
            get
            {
                return "IxvaLia";
            }
        }

        public override SettingsKind Type
        {
            get
            {
                return SettingsKind.skRestServerApp;
            }
        }

        /// <inheritdoc/>
        protected override string SettingsPath { get { return TzTypesSettings.NorteNixSettingsXML; } }

        /// <inheritdoc/>
        protected override Guid ID
        {
            get
            {
                // The GUID is parsed on every read; the string is constant, so the parse cannot
                // fail.
                return Guid.Parse("FF2D6F6B-617E-479D-A8B3-3F6D36636467");
            }
        }
    }
}
