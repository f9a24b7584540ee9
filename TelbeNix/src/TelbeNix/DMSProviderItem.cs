/*
 * Base for a DMS provider: subclasses supply its name, type, image and profile factory, plus a
 * WinForms control for each kind of settings. The item owns a DMSProviderSettings that is created
 * on demand, and whose Type is restamped with the item's Type whenever it is created or assigned.
 * AddProfile creates a profile, names it, registers it and selects it. The Get*Control wrappers
 * turn a NotImplementedException from a hook into a null result. GetByType maps a DMSType to a
 * concrete provider.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;
using RenvaVex;
using TelbeNix.DMS;
using IxtaVik;

namespace TelbeNix
{
    public abstract class DMSProviderItem
    {
        #region Fields
        private DMSProviderSettings _settings;
        #endregion

        #region Constructors
        protected DMSProviderItem()
        {
        }
        #endregion
        #region Methods
        protected abstract string OnGetName();
        protected abstract DMSType OnGetType();
        protected abstract DMSProfileSettings OnCreateProfileSettings();
        protected abstract DMSLoginControl OnGetGeneralSettingsControl(IQueryManager clientManager, DMSProfileSettings settings);
        protected abstract Control OnGetTransactionControl(IDMSTransactionFileSettings transactionSettigns, bool loadedFromFile);
        protected abstract Control OnGetReceivablesControl(IDMSInvoiceFileSettings receivablesSettings, bool loadedFromFile);
        protected abstract Control OnGetPayablesControl(IDMSInvoiceFileSettings payablesSettings, bool loadedFromFile);
        protected abstract Control OnGetReportControl(IDMSReportFileSettings reportSettings, bool loadedFromFile);
        protected abstract Bitmap OnGetImage();
        
        #endregion
        #region Profiles
        /// <summary>
        /// The profile constructor has already made general settings, but they are replaced here,
        /// so the new profile gets a second fresh ID. The name suffix is the profile count plus
        /// one: with two profiles already listed, the name ends in _3 after the localized prefix
        /// and the provider name.
        /// </summary>
        public DMSProfileSettings AddProfile()
        {
            var newProfile = OnCreateProfileSettings();

            newProfile.GeneralSettings = newProfile.CreateGeneralSettings();
            newProfile.GeneralSettings.Name = TzLocalization.CreateText(312034, "Profile_") + Name + "_" + (Settings.DMSProfilesSettings.Count + 1);

            // The profile must be in the list before SetCurrentSettings is called, because the
            // current profile is found by searching that list.
            Settings.DMSProfilesSettings.Add(newProfile);

            SetCurrentSettings(newProfile.GeneralSettings);

            return newProfile;
        }

        
        #endregion

        #region Methods
        protected virtual void OnSetCurrentSettings(IDMSGeneralSettings settings)
        {
            
        }

        /// <summary>
        /// The hook runs after the current profile ID is set, so an override sees the new
        /// selection.
        /// </summary>
        public void SetCurrentSettings(IDMSGeneralSettings settings)
        {
            var current = Settings.GetProfileSettings(settings);

            Settings.SetCurrentSettings(settings);

            OnSetCurrentSettings(settings);
        }

        public Bitmap GetImage()
        {
            return OnGetImage();
        }
        #endregion
        #region Properties
        /// <summary>
        /// The getter creates the settings on demand and the setter restamps Type on any assigned
        /// object, so Settings.Type always equals this provider's Type. Assigning null means the
        /// next read builds a new, empty instance.
        /// </summary>
        public DMSProviderSettings Settings 
        {
            get
            {
                if (_settings == null)
                {
                    _settings = new DMSProviderSettings();

                    _settings.Type = Type;
                }

                return _settings;
            }
            set
            {
                _settings = value;

                if (value != null)
                {
                    _settings.Type = Type;
                }
            }
        }
        #endregion

        #region Creation
        /// <summary>
        /// settings must already be in Settings.DMSProfilesSettings, because the current profile is
        /// found by its general settings ID. Only NotImplementedException, whether from the hook or
        /// from Relogin, becomes a null result; other exceptions propagate.
        /// </summary>
        public DMSLoginControl GetLoginControl(IQueryManager manager, DMSProfileSettings settings, bool autoInit)
        {
            try
            {
                Settings.SetCurrentSettings(settings.GeneralSettings);
                

                if (Settings.CurrentProfileSettings.GeneralSettings == null)
                {
                    Settings.CurrentProfileSettings.GeneralSettings = Settings.CurrentProfileSettings.CreateGeneralSettings();
                }

                var dmsLoginControl = OnGetGeneralSettingsControl(manager, settings);

                if (autoInit)
                {
                    dmsLoginControl.Relogin();
                }

                return dmsLoginControl;
            }
            catch (NotImplementedException)
            {
                return null;
            }
        }

        /// <summary>
        /// Unlike the other control getters, this one does not catch NotImplementedException, and
        /// it passes the provider item itself to the control's Init.
        /// </summary>
        public DMSProfileSettingsControl GetProfileControl(IQueryManager manager, DMSProfileSettings settings, bool autoInit)
        {
            var control = new DMSProfileSettingsControl();

            control.Init(manager, this, settings, autoInit);

            return control;
        }

        /// <summary>
        /// A null result here means the provider's hook threw NotImplementedException for this kind
        /// of settings; the same holds for the three getters below.
        /// </summary>
        public Control GetTransactionControl(IDMSTransactionFileSettings transactionSettings, bool loadedFromFile)
        {
            try
            {
                return OnGetTransactionControl(transactionSettings, loadedFromFile);
            }
            catch (NotImplementedException)
            {
                return null;
            }
        }

        public Control GetReceivablesControl(IDMSInvoiceFileSettings receivablesSettings, bool loadedFromFile)
        {
            try
            {
                return OnGetReceivablesControl(receivablesSettings, loadedFromFile);
            }
            catch (NotImplementedException)
            {
                return null;
            }
        }

        public Control GetPayablesControl(IDMSInvoiceFileSettings payablesSettings, bool loadedFromFile)
        {
            try
            {
                return OnGetPayablesControl(payablesSettings, loadedFromFile);
            }
            catch (NotImplementedException)
            {
                return null;
            }
        }

        public Control GetReportControl(IDMSReportFileSettings reportSettings, bool loadedFromFile)
        {
            try
            {
                return OnGetReportControl(reportSettings, loadedFromFile);
            }
            catch (NotImplementedException)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns null for a DMSType without a case; the Obbenix provider alone takes no query
        /// manager.
        /// </summary>
        public static DMSProviderItem GetByType(DMSType type, IQueryManager queryManager)
        {
            switch (type)
            {
                case DMSType.Obbenix:
                    return new ObbenixDMSProviderItem();
                case DMSType.DocuWare:
                    return new DocuwareDMSProviderItem(queryManager);
                case DMSType.SharePoint:
                    return new SharePointDMSProviderItem(queryManager);
                case DMSType.Kendox:
                    return new KendoxDMSProviderItem(queryManager);
                default:
                    return null;
            }
        }
        #endregion
        #region Settings
        /// <summary>
        /// Type and Name call their hooks on every read; nothing is cached.
        /// </summary>
        public DMSType Type
        {
            get
            {
                return OnGetType();
            }
        }

        public string Name
        {
            get
            {
                return OnGetName();
            }
        }
        #endregion
        #region Overrides

        public override string ToString()
        {
            return Name;
        }
        #endregion
    }
}
