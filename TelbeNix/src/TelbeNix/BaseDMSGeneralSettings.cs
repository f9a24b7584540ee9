/*
 * Abstract base for a DMS profile's general settings: each instance gets a fresh Guid when
 * constructed, and the provider type, validity and info text are each read from an abstract hook
 * that the subclass must implement. AreSame compares this object's properties with another's
 * through a helper, skipping every property name the subclass returns from
 * OnIgnoreCompareProperties.
 */
using System;
using System.Xml.Schema;
using System.Xml.Serialization;
using RenvaVex;
using IxtaVik;

namespace TelbeNix
{
    public abstract class BaseDMSGeneralSettings : Settings, IDMSGeneralSettings
    {
        #region abstracts
        protected abstract DMSType OnGetDMSType();
        #endregion
        public Guid ID { get; set; }
        public BaseDMSGeneralSettings()
        {
            // DMSProfileSettings.CreateGeneralSettings replaces this ID with another fresh one.
            ID = Guid.NewGuid();
        }
        public string Name { get; set; }
        public DMSType DMSSProviderType
        {
            get
            {
                return OnGetDMSType();
            }
        }
        #region IValidationBase
        protected abstract bool OnGetIsCorrect();

        public bool IsCorrect
        {
            get
            {
                return OnGetIsCorrect();
            }
        }

        public bool AreSame(IDMSGeneralSettings comapreSettings)
        {
            return TzIxtaVikHelper.CompareProperties(this, comapreSettings, OnIgnoreCompareProperties());
        }
        #endregion
        #region Overides Object
        protected abstract string OnGetInfoString();

        public string InfoString
        {
            get
            {
                return OnGetInfoString();
            }
        }

        protected abstract string[] OnIgnoreCompareProperties();
        #endregion
    }
}
