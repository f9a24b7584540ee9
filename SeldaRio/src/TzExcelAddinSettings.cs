/*
 * Fills in the inherited settings base class for the Excel add-in with fixed values: a registry
 * key path, an identifier GUID, a login application name, a settings kind and an XML settings
 * path, plus three balance-loading defaults.
 */
using System;
using IxtaVik;

namespace SeldaRio {
    public class TzExcelAddinSettings : TzClientManagerSettings {
        protected override string REG_KEY {
            get {
                return "Software\\Obbenix Software\\Obbenix\\MelriNex";
            }
        }
        protected override Guid ID {
            get {
                return new Guid("102B306C-A613-42C6-9456-7FA58F88758B");
            }
        }      

        public override string LoginApp {
            get {
                return "MelriNex";
            }
        }

        public override SettingsKind Type {
            get {
                return SettingsKind.TzSettings_ExcelAddin; 
            }
        }

        protected override string SettingsPath {
            get {
                return TzTypesSettings.MelriNexSettingsXML;
            }
        }

        /// <summary>
        /// Plain public fields, so callers can change them; only the mirrors default starts false.
        /// </summary>
        public bool DefLoadCOAMonthsBalance = true;
        public bool DefLoadCOAPlainBalance = true;
        public bool DefLoadCOAMirrorsBalance = false;
    }
}
