/*
 * Holds one DMS profile: a general settings object whose ID doubles as the profile's ID, one
 * active transaction, receivables and payables file setting, a list of active report settings, and
 * an inactive list for each of the four kinds. Subclasses supply the concrete objects through the
 * OnCreate hooks; the transaction, invoice and report Create methods stamp them with the profile
 * ID, and the invoice ones also stamp the person role. The active file settings are written
 * together as one XML list and read back by matching each item against the type the factories
 * produce. DeleteSettings, DeactivateSettings and ActivateSettings move settings between the
 * active slots and the inactive lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RenvaVex;
using IxtaVik;

namespace TelbeNix
{
    public abstract class DMSProfileSettings : Settings
    {
        #region Constructor
        /// <summary>
        /// OnCreateGeneralSettings is called here, before any subclass constructor body has run, so
        /// an override must not rely on state that body sets. TransactionSettings,
        /// ReceivablesSettings and PayablesSettings start null, and the lists start empty.
        /// </summary>
        public DMSProfileSettings()
        {
            GeneralSettings = CreateGeneralSettings();

            ReportSettings = new SettingsList<IDMSReportFileSettings>();
            InactiveTransactionSettings = new SettingsList<IDMSTransactionFileSettings>();
            InactiveReceivablesSettings = new SettingsList<IDMSInvoiceFileSettings>();
            InactivePayablesSettings = new SettingsList<IDMSInvoiceFileSettings>();
            InactiveReportSettings = new SettingsList<IDMSReportFileSettings>();
        }
        #endregion

        #region Overridable Members

        protected abstract IDMSGeneralSettings OnCreateGeneralSettings();
        protected abstract IDMSTransactionFileSettings OnCreateTransactionSettings();
        protected abstract IDMSInvoiceFileSettings OnCreateReceivablesSettings();
        protected abstract IDMSInvoiceFileSettings OnCreatePayablesSettings();
        protected abstract IDMSReportFileSettings OnCreateReportSettings();
        protected abstract IDMSFileSettings OnCreateFileSettings();
        #endregion

        #region Properties
        public DMSType DocumentProviderType { get; set; }
        public IDMSGeneralSettings GeneralSettings { get; set; }
        public IDMSTransactionFileSettings TransactionSettings { get; set; }
        IDMSInvoiceFileSettings _receivablesSettings;
        /// <summary>
        /// Both accessors stamp the customer role onto the stored object, so any object assigned
        /// here reports PR_CUSTOMER, even one read from XML or changed after assignment.
        /// </summary>
        public IDMSInvoiceFileSettings ReceivablesSettings
        {
            get
            {
                if (_receivablesSettings != null)
                    _receivablesSettings.PersonRole = TzPersonRole.PR_CUSTOMER;

                return _receivablesSettings;
            }
            set
            {
                _receivablesSettings = value;
                if (_receivablesSettings != null)
                    _receivablesSettings.PersonRole = TzPersonRole.PR_CUSTOMER;
            }
        }
        private IDMSInvoiceFileSettings _payablesSettings;
        /// <summary>
        /// Works like ReceivablesSettings, but with the supplier role.
        /// </summary>
        public IDMSInvoiceFileSettings PayablesSettings
        {
            get
            {
                if (_payablesSettings != null)
                    _payablesSettings.PersonRole = TzPersonRole.PR_SUPPLIER;

                return _payablesSettings;
            }
            set
            {
                _payablesSettings = value;
                if (_payablesSettings != null)
                    _payablesSettings.PersonRole = TzPersonRole.PR_SUPPLIER;
            }
        }
        public SettingsList<IDMSReportFileSettings> ReportSettings { get; set; }
        public SettingsList<IDMSTransactionFileSettings> InactiveTransactionSettings { get; set; }
        public SettingsList<IDMSInvoiceFileSettings> InactiveReceivablesSettings { get; set; }
        public SettingsList<IDMSInvoiceFileSettings> InactivePayablesSettings { get; set; }
        public SettingsList<IDMSReportFileSettings> InactiveReportSettings { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Replaces whatever ID the factory object had with a fresh Guid. Because the profile's own
        /// ID is read from its general settings, assigning the result to GeneralSettings gives the
        /// profile a new identity.
        /// </summary>
        public IDMSGeneralSettings CreateGeneralSettings()
        {
            var settings = OnCreateGeneralSettings();

            settings.ID = Guid.NewGuid();
            return settings;
        }

        /// <summary>
        /// ProfileID is read from GeneralSettings.ID, so GeneralSettings must be set before this or
        /// any other Create method that stamps it is called.
        /// </summary>
        public IDMSTransactionFileSettings CreateTransactionSettings()
        {
            var settings = OnCreateTransactionSettings();

            settings.ProfileID = ID;
            return settings;
        }

        /// <summary>
        /// The role is set here as well as by the ReceivablesSettings setter, so the object carries
        /// PR_CUSTOMER even before it is assigned.
        /// </summary>
        public IDMSInvoiceFileSettings CreateReceivablesSettings()
        {
            var settings = OnCreateReceivablesSettings();

            settings.ProfileID = ID;
            settings.PersonRole = TzPersonRole.PR_CUSTOMER;
            return settings;
        }

        public IDMSInvoiceFileSettings CreatePayablesSettings()
        {
            var settings = OnCreatePayablesSettings();

            settings.ProfileID = ID;
            settings.PersonRole = TzPersonRole.PR_SUPPLIER;
            return settings;
        }

        public IDMSReportFileSettings CreateReportSettings()
        {
            var settings = OnCreateReportSettings();

            settings.ProfileID = ID;
            return settings;
        }

        /// <summary>
        /// Unlike the other factories, the result is not stamped with this profile's ID.
        /// </summary>
        public IDMSFileSettings CreateFileSettings()
        {
            return OnCreateFileSettings();
        }

        /// <summary>
        /// Writes only the active settings, in the order transaction, receivables, payables, then
        /// reports; the inactive lists are not part of the XML. ReportSettings is passed to
        /// AddRange without a null check.
        /// </summary>
        public string FilesSettingsToXML()
        {
            var settings = new SettingsList<IDMSFileSettings>();

            if (TransactionSettings != null)
            {
                settings.Add(TransactionSettings);
            }

            if (ReceivablesSettings != null)
            {
                settings.Add(ReceivablesSettings);
            }

            if (PayablesSettings != null)
            {
                settings.Add(PayablesSettings);
            }

            settings.AddRange(ReportSettings);

            return Settings.Serialize(settings);
        }

        /// <summary>
        /// Clears the active slots and the report list before reading, so XML with no items leaves
        /// the profile with no active file settings; the inactive lists are untouched. An exception
        /// partway through leaves the slots filled from earlier items and the rest empty.
        /// </summary>
        public void FilesSettingsFromXML(string xml)
        {
            TransactionSettings = null;
            ReceivablesSettings = null; ;
            PayablesSettings = null;
            ReportSettings.Clear();

            var fSettings = Settings.Deserialize<SettingsList<IDMSFileSettings>>(xml);

            foreach (var item in fSettings)
            {
                // Every item is rebound to this profile, whatever profile ID it was saved with.
                item.ProfileID = ID;

                // The checks run in the order transaction, invoice, report, and an item is handled
                // by the first interface it implements; an item implementing none of them is
                // skipped without error.
                if (item is IDMSTransactionFileSettings)
                {
                    // A throwaway object from the factory gives the exact runtime type this
                    // profile expects, so an object of any other class, including a subclass of
                    // it, is rejected. If the list holds several transaction items, the last one
                    // wins.
                    if (item.GetType().Equals(CreateTransactionSettings().GetType()))
                    {
                        TransactionSettings = item as IDMSTransactionFileSettings;
                    }
                    else
                    {
                        throw new InvalidCastException("Wrong DMS type");
                    }

                    continue;
                }

                if (item is IDMSInvoiceFileSettings)
                {
                    // Invoice items are told apart only by their saved PersonRole: PR_CUSTOMER
                    // goes to ReceivablesSettings, PR_SUPPLIER goes to PayablesSettings, and any
                    // other role throws.
                    if ((item as IDMSInvoiceFileSettings).PersonRole == TzPersonRole.PR_CUSTOMER)
                    {
                        if (item.GetType().Equals(CreateReceivablesSettings().GetType()))
                        {
                            ReceivablesSettings = item as IDMSInvoiceFileSettings;
                        }
                        else
                        {
                            throw new InvalidCastException("Wrong DMS type");
                        }
                    }
                    else if ((item as IDMSInvoiceFileSettings).PersonRole == TzPersonRole.PR_SUPPLIER)
                    {
                        if (item.GetType().Equals(CreatePayablesSettings().GetType()))
                        {
                            PayablesSettings = item as IDMSInvoiceFileSettings;
                        }
                        else
                        {
                            throw new InvalidCastException("Wrong DMS type");
                        }
                    }
                    else
                    {
                        throw new InvalidCastException("Wrong person role");
                    }

                    continue;
                }

                if (item is IDMSReportFileSettings)
                {
                    if (item.GetType().Equals(CreateReportSettings().GetType()))
                    {
                        // Report items accumulate rather than replace one another, so the list
                        // order follows the XML.
                        ReportSettings.Add(item as IDMSReportFileSettings);
                    }
                    else
                    {
                        throw new InvalidCastException("Wrong DMS type");
                    }

                    continue;
                }
            }
        }
        #endregion

        #region GeneralSettings
        /// <summary>
        /// The profile has no ID of its own; this returns its general settings ID. It throws
        /// NullReferenceException when GeneralSettings is null, and replacing GeneralSettings
        /// changes the profile's ID.
        /// </summary>
        public Guid ID
        {
            get
            {
                return GeneralSettings.ID;
            }
        }

        public string Name
        {
            get
            {
                return GeneralSettings.Name;
            }
        }

        public DMSType DMSSProviderType
        {
            get
            {
                return GeneralSettings.DMSSProviderType;
            }
        }
        #endregion

        #region Castom settings
        /// <summary>
        /// Removes the setting from every place it is found, whether an active slot or an inactive
        /// list. Slots are compared with Equals and lists with Contains; a setting found nowhere
        /// leaves the profile unchanged.
        /// </summary>
        public void DeleteSettings(IDMSFileSettings setting)
        {
            if (TransactionSettings != null && TransactionSettings.Equals(setting))
            {
                TransactionSettings = null;
            }

            if (ReceivablesSettings != null && ReceivablesSettings.Equals(setting))
            {
                ReceivablesSettings = null;
            }

            if (PayablesSettings != null && PayablesSettings.Equals(setting))
            {
                PayablesSettings = null;
            }

            if (ReportSettings.Contains(setting))
            {
                ReportSettings.Remove(setting as IDMSReportFileSettings);
            }

            if (InactivePayablesSettings.Contains(setting))
            {
                InactivePayablesSettings.Remove(setting as IDMSInvoiceFileSettings);
            }

            if (InactiveReceivablesSettings.Contains(setting))
            {
                InactiveReceivablesSettings.Remove(setting as IDMSInvoiceFileSettings);
            }

            if (InactiveTransactionSettings.Contains(setting))
            {
                InactiveTransactionSettings.Remove(setting as IDMSTransactionFileSettings);
            }

            if (InactiveReportSettings.Contains(setting))
            {
                InactiveReportSettings.Remove(setting as IDMSReportFileSettings);
            }
        }

        /// <summary>
        /// Moves the matching active setting into the inactive list of its kind and clears the
        /// slot. A setting that is not active, including one that is already inactive, is ignored.
        /// </summary>
        public void DeactivateSettings(IDMSFileSettings setting)
        {
            if (TransactionSettings != null && TransactionSettings.Equals(setting))
            {
                InactiveTransactionSettings.Add(TransactionSettings);
                TransactionSettings = null;
            }

            if (ReceivablesSettings != null && ReceivablesSettings.Equals(setting))
            {
                InactiveReceivablesSettings.Add(ReceivablesSettings);
                ReceivablesSettings = null;
            }

            if (PayablesSettings != null && PayablesSettings.Equals(setting))
            {
                InactivePayablesSettings.Add(PayablesSettings);
                PayablesSettings = null;
            }

            if (ReportSettings.Contains(setting))
            {
                InactiveReportSettings.Add(setting as IDMSReportFileSettings);
                ReportSettings.Remove(setting as IDMSReportFileSettings);
            }
        }

        /// <summary>
        /// Looks the setting up by ID in each inactive list, not by reference; SingleOrDefault
        /// throws InvalidOperationException if a list holds two entries with that ID. For each list
        /// where it is found, the slot's current occupant is deactivated first, then the passed
        /// object takes the slot and the found entry leaves the list. Example: with active
        /// transaction B and inactive [A], ActivateSettings(A) makes A active and leaves inactive
        /// [B].
        /// </summary>
        public void ActivateSettings(IDMSFileSettings setting)
        {
            IDMSFileSettings inactiveSetting = InactiveTransactionSettings.SingleOrDefault(s => s.ID == setting.ID);

            if (inactiveSetting != null)
            {
                // Deactivating before the Remove below puts the old occupant into this same
                // inactive list. The Remove still targets the found entry, so the old occupant
                // stays in the list.
                if (TransactionSettings != null)
                {
                    DeactivateSettings(TransactionSettings);
                }

                TransactionSettings = setting as IDMSTransactionFileSettings;
                InactiveTransactionSettings.Remove(inactiveSetting as IDMSTransactionFileSettings);
            }

            inactiveSetting = InactiveReceivablesSettings.SingleOrDefault(s => s.ID == setting.ID);

            if (inactiveSetting != null)
            {
                if (ReceivablesSettings != null)
                {
                    DeactivateSettings(ReceivablesSettings);
                }

                ReceivablesSettings = setting as IDMSInvoiceFileSettings;
                InactiveReceivablesSettings.Remove(inactiveSetting as IDMSInvoiceFileSettings);
            }

            inactiveSetting = InactivePayablesSettings.SingleOrDefault(s => s.ID == setting.ID);

            if (inactiveSetting != null)
            {
                if (PayablesSettings != null)
                {
                    DeactivateSettings(PayablesSettings);
                }

                PayablesSettings = setting as IDMSInvoiceFileSettings;
                InactivePayablesSettings.Remove(inactiveSetting as IDMSInvoiceFileSettings);
            }

            // Reports have no single slot, so nothing is deactivated; the setting simply joins
            // ReportSettings.
            inactiveSetting = InactiveReportSettings.SingleOrDefault(s => s.ID == setting.ID);

            if (inactiveSetting != null)
            {
                InactiveReportSettings.Remove(inactiveSetting as IDMSReportFileSettings);
                ReportSettings.Add(setting as IDMSReportFileSettings);
            }
        }
        #endregion
    }
}
