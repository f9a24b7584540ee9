/*
 * Settings for the bank synchronisation action. Details reports Path when it holds non-blank text
 * and otherwise the fixed DefaultPath address, and ClientDependent is always true.
 */
using System.IO;
using System.Xml.Serialization;
using TelbeNix;

namespace RenvaVex
{
    public class SyncBankSettings : Settings, IActionSettings
    {
        public string Path { get; set; }

        public string DefaultPath
        {
            get
            {
                return "https://www.six-group.com/interbank-clearing/dam/downloads/bc-bank-master/bcbankenstamm.zip";
            }
        }



        #region IActionSettings Members

        public bool ClientDependent
        {
            get { return true; }
        }

        public string Details
        {
            get
            {
                // A whitespace-only Path counts as unset, so " " also falls back to DefaultPath.
                if (!string.IsNullOrWhiteSpace(Path))
                {
                    return Path;
                }
                return DefaultPath;
            }
        }

        public ActionType ActionType
        {
            get { return ActionType.SyncBanks; }
        }

        #endregion
    }
}
