/*
 * Holds the DocuWare login settings for the DMS layer: the URL, user, password, organization and
 * Windows-authentication flag. The overrides report the DMS type, require a URL and a user, leave
 * the organization list out of comparisons and use the URL as the info string.
 */
using System.Collections.Generic;
using TelbeNix;

namespace RenvaVex
{
    public class DocuwareLoginSettings : BaseDMSGeneralSettings
    {
        public DocuwareLoginSettings()
            : base()
        {

        }

        #region Properties
        public string Url { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
        public string Organization { get; set; }
        public List<string> Organizations { get; set; }
        public bool WithWindowsAuthentication { get; set; }

        #endregion

        protected override DMSType OnGetDMSType()
        {
            return DMSType.DocuWare;
        }

        protected override bool OnGetIsCorrect()
        {
            // Password and Organization are not checked; blank or whitespace-only Url or User
            // makes the settings incorrect.
            return !(string.IsNullOrWhiteSpace(Url) || string.IsNullOrWhiteSpace(User));
        }

        protected override string[] OnIgnoreCompareProperties()
        {
            // The Organizations list is excluded by name, so two settings that differ only in that
            // list compare as equal.
            return new string[] { "Organizations"};
        }

        protected override string OnGetInfoString()
        {
            return Url;
        }
    }
}
