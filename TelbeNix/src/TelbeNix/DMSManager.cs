/*
 * Keeps the list of active document-storage providers for a client, built from serialized manager
 * settings and written back by GetDMSManagerSettings. Each provider carries one settings object
 * holding its profiles, and each profile holds general, transaction, receivables, payables and
 * report file settings. Lookups by kind (transaction, receivables or payables) search across all
 * providers and rely on at most one provider holding each kind, which the
 * IsTransactionSettingsCorrect-style checks test. ResetSettings must run before any lookup because
 * it creates Providers; the constructor does this. SetDMSFlags and the static helpers carry the
 * result onto and off a client row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RenvaVex;
using IxtaVik;

namespace TelbeNix
{
    public class DMSManager
    {
        /// <summary>
        /// Only used to build new provider items in Activate.
        /// </summary>
        private IQueryManager _queryManager;

        /// <summary>
        /// Replaced wholesale by ResetSettings; Activate adds an item only when none of the
        /// looked-up type exists, and InActivate and GetProvider use SingleOrDefault on the type.
        /// </summary>
        public List<DMSProviderItem> Providers { get; private set; }

        public DMSManager(IQueryManager queryManager, string settings = null)
        {
            _queryManager = queryManager;
            // The field must be assigned first: ResetSettings calls Activate, which passes
            // _queryManager to each new provider item.
            ResetSettings(settings);
        }

        public bool IsActive(DMSType dmsType)
        {
            return GetProvider(dmsType) != null;
        }

        public void ResetSettings(string settings)
        {
            // Starting from a new list discards every previously activated provider, so this both
            // loads and resets.
            Providers = new List<DMSProviderItem>();
            DMSManagerSettings managerSettings = Settings.Deserialize<DMSManagerSettings>(settings);
            // When deserialization yields null, an empty settings object is used, leaving
            // Providers empty and IsActive false for every type.
            if (managerSettings == null) managerSettings = new DMSManagerSettings();
            foreach (DMSProviderSettings providerSettings in managerSettings.DMSProviderSettings)
            {
                // Each saved provider settings object becomes the whole Settings of its provider
                // item through the DMSProviderSettings overload.
                Activate(providerSettings.Type, providerSettings);
            }
        }

        /// <summary>
        /// Adds one profile to a provider, creating the provider item first when none of the
        /// looked-up type exists; with null settings it only makes sure the provider exists.
        /// </summary>
        public void Activate(DMSType dmsType, DMSProfileSettings settings = null)
        {
            // With a profile, the lookup uses the profile's DocumentProviderType, while a newly
            // created item is built from dmsType.
            DMSType type = settings == null ? dmsType : settings.DocumentProviderType;
            var provider = Providers.Where(p => p.Type == type).SingleOrDefault();
            if (provider == null)
            {
                provider = DMSProviderItem.GetByType(dmsType, _queryManager);
                Providers.Add(provider);
            }
            // Profiles are appended, not replaced, so calling twice with the same profile adds it
            // twice.
            if (settings != null)
                provider.Settings.DMSProfilesSettings.Add(settings);
        }

        /// <summary>
        /// Unlike the profile overload, this replaces the provider's whole settings object,
        /// dropping any profiles it held before.
        /// </summary>
        public void Activate(DMSType dmsType, DMSProviderSettings settings)
        {
            DMSType type = settings == null ? dmsType : settings.Type;
            var provider = Providers.Where(p => p.Type == type).SingleOrDefault();
            if (provider == null)
            {
                provider = DMSProviderItem.GetByType(dmsType, _queryManager);
                Providers.Add(provider);
            }
            if (settings != null)
                provider.Settings = settings;
        }

        /// <summary>
        /// Removing a type that isn't active does nothing.
        /// </summary>
        public void InActivate(DMSType dmsType)
        {
            var provider = Providers.Where(p => p.Type == dmsType).SingleOrDefault();
            if (provider != null)
                Providers.Remove(provider);
        }

        /// <summary>
        /// Serializes the current Settings object of every provider, in Providers order, into one
        /// string that ResetSettings can read back.
        /// </summary>
        public string GetDMSManagerSettings()
        {
            DMSManagerSettings settings = new DMSManagerSettings();
            foreach (var provider in Providers)
            {
                settings.DMSProviderSettings.Add(provider.Settings);
            }
            return Settings.Serialize<DMSManagerSettings>(settings);
        }

        /// <summary>
        /// Combines provider types with bitwise OR, e.g. providers of types X and Y give X | Y; an
        /// empty list gives DMSType.None.
        /// </summary>
        public DMSType GetProviderTypes()
        {
            DMSType dmstypes = DMSType.None;
            foreach (var provider in Providers)
            {
                dmstypes |= provider.Type;
            }
            return dmstypes;
        }

        /// <summary>
        /// True only when a provider of exactly this type holds transaction settings; a provider of
        /// another type holding them doesn't count.
        /// </summary>
        public bool IsTransactionSettingsExists(DMSType dmsType)
        {
            return Providers.Where(p => p.Type == dmsType && p.Settings.TransactionSettings != null).FirstOrDefault() != null;
        }

        /// <summary>
        /// Finds the one provider with transaction settings, then the one profile inside it whose
        /// TransactionSettings is set; SingleOrDefault throws when several providers qualify, and
        /// Single throws when that provider has no such profile or several.
        /// </summary>
        public DMSProfileSettings TransactionProfile
        {
            get
            {
                DMSProviderItem provider = Providers.SingleOrDefault(p => p.Settings.TransactionSettings != null);
                if (provider != null)
                    return provider.Settings.DMSProfilesSettings.Single(ps => ps.TransactionSettings != null);
                return null;
            }
        }

        /// <summary>
        /// Same pattern as TransactionProfile, keyed on receivables settings.
        /// </summary>
        public DMSProfileSettings ReceivalesProfile
        {
            get
            {
                DMSProviderItem provider = Providers.SingleOrDefault(p => p.Settings.ReceivablesSettings != null);
                if (provider != null)
                    return provider.Settings.DMSProfilesSettings.Single(ps => ps.ReceivablesSettings != null);
                return null;
            }
        }

        /// <summary>
        /// Same pattern as TransactionProfile, keyed on payables settings.
        /// </summary>
        public DMSProfileSettings PayablesProfile
        {
            get
            {
                DMSProviderItem provider = Providers.SingleOrDefault(p => p.Settings.PayablesSettings != null);
                if (provider != null)
                    return provider.Settings.DMSProfilesSettings.Single(ps => ps.PayablesSettings != null);
                return null;
            }
        }

        /// <summary>
        /// Returns the provider-level settings rather than a profile, or null when no provider has
        /// them; FindSettings, ActivateSettings, HasAnyStorage and SetDMSFlags all read this.
        /// </summary>
        public IDMSTransactionFileSettings TransactionSettings
        {
            get
            {
                DMSProviderItem provider = Providers.SingleOrDefault(p => p.Settings.TransactionSettings != null);
                if (provider != null)
                    return provider.Settings.TransactionSettings;
                return null;
            }
        }

        public IDMSInvoiceFileSettings ReceivablesSettings
        {
            get
            {
                DMSProviderItem provider = Providers.SingleOrDefault(p => p.Settings.ReceivablesSettings != null);
                if (provider != null)
                    return provider.Settings.ReceivablesSettings;
                return null;
            }
        }

        public IDMSInvoiceFileSettings PayablesSettings
        {
            get
            {
                DMSProviderItem provider = Providers.SingleOrDefault(p => p.Settings.PayablesSettings != null);
                if (provider != null)
                    return provider.Settings.PayablesSettings;
                return null;
            }
        }

        /// <summary>
        /// Guards the lookup properties above: with two or more providers holding transaction
        /// settings, TransactionSettings and TransactionProfile throw instead of returning.
        /// </summary>
        public bool IsTransactionSettingsCorrect()
        {
            return Providers.Count(p => p.Settings.TransactionSettings != null) <= 1;
        }

        /// <summary>
        /// Same guard for ReceivablesSettings and ReceivalesProfile.
        /// </summary>
        public bool IsReceivablesSettingsCorrect()
        {
            return Providers.Count(p => p.Settings.ReceivablesSettings != null) <= 1;
        }

        /// <summary>
        /// Same guard for PayablesSettings and PayablesProfile.
        /// </summary>
        public bool IsPayablesSettingsCorrect()
        {
            return Providers.Count(p => p.Settings.PayablesSettings != null) <= 1;
        }

        public bool IsReceivablesSettingsExists(DMSType dmsType)
        {
            return Providers.Where(p => p.Type == dmsType && p.Settings.ReceivablesSettings != null).FirstOrDefault() != null;
        }

        public bool IsPayablesSettingsExists(DMSType dmsType)
        {
            return Providers.Where(p => p.Type == dmsType && p.Settings.PayablesSettings != null).FirstOrDefault() != null; ;
        }

        public DMSProfileSettings GetProfile(IDMSGeneralSettings settings)
        {
            return GetProfile(settings.ID);
        }

        public DMSProfileSettings GetProfile(IDMSFileSettings settings)
        {
            return GetProfile(settings.ProfileID);
        }

        /// <summary>
        /// Profile IDs must be unique across all providers: Single throws when no provider holds
        /// the ID or when several do, and the inner SingleOrDefault throws when one provider holds
        /// the ID twice.
        /// </summary>
        public DMSProfileSettings GetProfile(Guid ID)
        {
            return Providers.Single(p => p.Settings.DMSProfilesSettings.SingleOrDefault(ps => ps.ID == ID) != null).Settings.DMSProfilesSettings.Single(pf => pf.ID == ID);
        }

        /// <summary>
        /// Returns null for an inactive type, which is what IsActive tests.
        /// </summary>
        public DMSProviderItem GetProvider(DMSType type)
        {
            return Providers.Where(p => p.Type == type).SingleOrDefault();
        }

        /// <summary>
        /// These overloads find the owning provider by profile ID and throw, like GetProfile, when
        /// the ID is missing or held by several providers.
        /// </summary>
        public DMSProviderItem GetProvider(IDMSFileSettings settings)
        {
            return Providers.Single(p => p.Settings.DMSProfilesSettings.SingleOrDefault(ps => ps.ID == settings.ProfileID) != null);
        }

        public DMSProviderItem GetProvider(DMSProfileSettings profile)
        {
            return Providers.Single(p => p.Settings.DMSProfilesSettings.SingleOrDefault(ps => ps.ID == profile.ID) != null);
        }

        public DMSProviderItem GetProvider(IDMSGeneralSettings settings)
        {
            return Providers.Single(p => p.Settings.DMSProfilesSettings.SingleOrDefault(ps => ps.ID == settings.ID) != null);
        }

        /// <summary>
        /// The provider is found before the profile is removed, because afterwards no provider
        /// would hold the ID and the Single lookup would throw. When the last profile goes, the
        /// provider item is dropped too, so IsActive then returns false for its type.
        /// </summary>
        public void DeleteProfile(DMSProfileSettings profile)
        {
            DMSProviderItem provider = GetProvider(profile);
            provider.Settings.DMSProfilesSettings.Remove(profile);
            if (provider.Settings.DMSProfilesSettings.Count == 0)
                Providers.Remove(provider);
        }

        /// <summary>
        /// Unlike GetProfile, returns null instead of throwing when no provider holds the ID;
        /// several providers holding it still throw.
        /// </summary>
        public IDMSGeneralSettings GetGeneralSettings(Guid ID)
        {
            DMSProviderItem provider = Providers.SingleOrDefault(p => p.Settings.DMSProfilesSettings.SingleOrDefault(ps => ps.ID == ID) != null);
            if (provider != null)
                return provider.Settings.DMSProfilesSettings.Single(ps => ps.ID == ID).GeneralSettings;
            return null;
        }

        public IDMSGeneralSettings GetGeneralSettings(IDMSFileSettings settings)
        {
            return GetGeneralSettings(settings.ProfileID);
        }

        /// <summary>
        /// Enumerated lazily; changing Providers while a caller iterates this makes the List
        /// enumerator throw.
        /// </summary>
        public IEnumerable<IDMSReportFileSettings> GetReportSettings()
        {
            foreach (var provider in Providers)
                foreach (var reportSettings in provider.Settings.GetReportSettings())
                    yield return reportSettings;
        }

        /// <summary>
        /// Returns at the first report settings found, so it needn't walk every provider.
        /// </summary>
        public bool IsReportSettingsExists()
        {
            foreach (var provider in Providers)
                foreach (var reportSettings in provider.Settings.GetReportSettings())
                    return true;
            return false;
        }

        /// <summary>
        /// The GetInactive methods below also flatten per-provider results lazily, in Providers
        /// order.
        /// </summary>
        public IEnumerable<IDMSReportFileSettings> GetInactiveReportSettings()
        {
            foreach (var provider in Providers)
                foreach (var reportSettings in provider.Settings.GetInactiveReportSettings())
                    yield return reportSettings;
        }

        public IEnumerable<IDMSTransactionFileSettings> GetInactiveTransactionSettings()
        {
            foreach (var provider in Providers)
                foreach (var transactionSettings in provider.Settings.GetInactiveTransactionSettings())
                    yield return transactionSettings;
        }

        public IEnumerable<IDMSInvoiceFileSettings> GetInactivePayablesSettings()
        {
            foreach (var provider in Providers)
                foreach (var payableSettings in provider.Settings.GetInactivePayablesSettings())
                    yield return payableSettings;
        }

        public IEnumerable<IDMSInvoiceFileSettings> GetInactiveReceivablesSettings()
        {
            foreach (var provider in Providers)
                foreach (var receivableSettings in provider.Settings.GetInactiveReceivables())
                    yield return receivableSettings;
        }

        public IEnumerable<IDMSGeneralSettings> GetGeneralSettings()
        {
            foreach (var provider in Providers)
                foreach (var generalSettings in provider.Settings.GetGeneralSettings())
                    yield return generalSettings;
        }

        public IEnumerable<DMSProfileSettings> GetProfiles()
        {
            foreach (var provider in Providers)
                foreach (var profile in provider.Settings.DMSProfilesSettings)
                    yield return profile;
        }

        /// <summary>
        /// Searches in a fixed order: active transaction, receivables and payables settings, then
        /// report settings, then inactive transaction, payables, receivables and report settings;
        /// the first match wins. Each SingleOrDefault throws if its sequence holds the ID twice.
        /// </summary>
        public IDMSFileSettings FindSettings(Guid ID)
        {
            if (TransactionSettings != null)
                if (TransactionSettings.ID == ID)
                    return TransactionSettings;
            if (ReceivablesSettings != null)
                if (ReceivablesSettings.ID == ID)
                    return ReceivablesSettings;
            if (PayablesSettings != null)
                if (PayablesSettings.ID == ID)
                    return PayablesSettings;
            IDMSFileSettings fileSettings = GetReportSettings().SingleOrDefault(s => s.ID == ID);
            if (fileSettings != null)
                return fileSettings;
            fileSettings = GetInactiveTransactionSettings().SingleOrDefault(s => s.ID == ID);
            if (fileSettings != null)
                return fileSettings;
            fileSettings = GetInactivePayablesSettings().SingleOrDefault(s => s.ID == ID);
            if (fileSettings != null)
                return fileSettings;
            fileSettings = GetInactiveReceivablesSettings().SingleOrDefault(s => s.ID == ID);
            if (fileSettings != null)
                return fileSettings;
            fileSettings = GetInactiveReportSettings().SingleOrDefault(s => s.ID == ID);
            if (fileSettings != null)
                return fileSettings;
            return null;
        }

        /// <summary>
        /// The owning profile is found through the settings' ProfileID, so it must exist or
        /// GetProfile throws.
        /// </summary>
        internal void DeleteSetting(IDMSFileSettings settings)
        {
            GetProfile(settings).DeleteSettings(settings);
        }

        internal void DeactivateSettings(IDMSFileSettings settings)
        {
            GetProfile(settings).DeactivateSettings(settings);
        }

        /// <summary>
        /// Keeps at most one active settings object per kind: before activating, the currently
        /// active one of the same kind is deactivated. The profile is fetched before any
        /// deactivation.
        /// </summary>
        internal void ActivateSettings(IDMSFileSettings settings)
        {
            DMSProfileSettings profile = GetProfile(settings);
            if (settings is IDMSTransactionFileSettings)
                if (TransactionSettings != null)
                    DeactivateSettings(TransactionSettings);
            if (settings is IDMSInvoiceFileSettings)
                if ((settings as IDMSInvoiceFileSettings).PersonRole == TzPersonRole.Sender)
                {
                    if (ReceivablesSettings != null)
                        DeactivateSettings(ReceivablesSettings);
                }
                else
                if ((settings as IDMSInvoiceFileSettings).PersonRole == TzPersonRole.Recipient)
                    if (PayablesSettings != null)
                        DeactivateSettings(PayablesSettings);
            // Activation comes last, so the properties checked above still pointed at the
            // previously active settings.
            profile.ActivateSettings(settings);
        }

        /// <summary>
        /// True when transaction, payables or receivables settings exist or GetReportSettings
        /// yields at least one item.
        /// </summary>
        public bool HasAnyStorage
        {
            get
            {
                return TransactionSettings != null ||
                    PayablesSettings != null ||
                    ReceivablesSettings != null ||
                    GetReportSettings().Any();
            }
        }

        /// <summary>
        /// Sets on the client row the document-storage flags of this manager's storages (the
        /// client's DMS profile): incoming (payables) and outgoing (receivables) invoices, the
        /// postings' documents (transactions) and the reports.
        /// </summary>
        public void SetDMSFlags(TzDataRow clientRow)
        {
            clientRow[TzClientFrnFilter.TrustedDownloadInputDMS].Value = PayablesSettings != null;
            clientRow[TzClientFrnFilter.TrustedDownloadOutputDMS].Value = ReceivablesSettings != null;
            clientRow[TzClientFrnFilter.TrustedDownloadTrustedDMS].Value = TransactionSettings != null;
            // Reports can be many, so this flag comes from IsReportSettingsExists rather than a
            // single property.
            clientRow[TzClientFrnFilter.TrustedDownloadReportDMS].Value = IsReportSettingsExists();
        }

        /// <summary>
        /// True when any of the five flags is set, including the read-only flag, which SetDMSFlags
        /// never writes.
        /// </summary>
        public static bool IsDMSActivated(TzDataRow clientRow)
        {
            return clientRow[TzClientFrnFilter.TrustedDownloadOutputDMS].BooleanValue ||
                clientRow[TzClientFrnFilter.TrustedDownloadInputDMS].BooleanValue ||
                clientRow[TzClientFrnFilter.TrustedDownloadTrustedDMS].BooleanValue ||
                clientRow[TzClientFrnFilter.TrustedDownloadReadOnlyDMS].BooleanValue ||
                clientRow[TzClientFrnFilter.TrustedDownloadReportDMS].BooleanValue;
        }

        /// <summary>
        /// True only when the trusted flag is the sole one set; e.g. trusted plus report gives
        /// false.
        /// </summary>
        public static bool IsDMSReadOnly(TzDataRow clientRow)
        {
            return clientRow[TzClientFrnFilter.TrustedDownloadTrustedDMS].BooleanValue &&
                !clientRow[TzClientFrnFilter.TrustedDownloadReadOnlyDMS].BooleanValue &&
                !clientRow[TzClientFrnFilter.TrustedDownloadReportDMS].BooleanValue &&
                !clientRow[TzClientFrnFilter.TrustedDownloadOutputDMS].BooleanValue &&
                !clientRow[TzClientFrnFilter.TrustedDownloadInputDMS].BooleanValue;
        }
    }
}
