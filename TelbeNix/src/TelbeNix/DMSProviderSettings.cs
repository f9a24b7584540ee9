/*
 * Holds all profiles of one provider plus the ID of the current one. The current profile is not
 * stored; each access finds it by matching that ID against the profiles' IDs, which come from
 * their general settings. The provider-wide transaction, payables and receivables properties
 * search across all profiles. The Get* enumerators flatten the per-profile lists in profile order.
 * The Current* accessors go through CurrentProfileSettings and need a current profile to exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using RenvaVex;
using IxtaVik;

namespace TelbeNix
{
    public class DMSProviderSettings : Settings
    {
        #region Constructor
        public DMSProviderSettings()
        {
            DMSProfilesSettings = new SettingsList<DMSProfileSettings>();
        }
        #endregion

        #region Properties
        public SettingsList<DMSProfileSettings> DMSProfilesSettings { get; set; }
        #endregion

        #region Methods
        public DMSType Type { get; set; }
        /// <summary>
        /// This ID holds the selection; CurrentProfileSettings is computed from it.
        /// </summary>
        public Guid CurrentProfileProfileID { get; set; }
        public IDMSTransactionFileSettings TransactionSettings
        {
            get
            {
                // At most one profile may hold an active transaction setting: SingleOrDefault
                // throws InvalidOperationException when two do, and gives null when none does. The
                // payables and receivables properties below follow the same rule.
                var settings = DMSProfilesSettings.SingleOrDefault(s => s.TransactionSettings != null);

                if (settings != null)
                {
                    return settings.TransactionSettings;
                }

                return null;
            }
        }

        public IDMSInvoiceFileSettings PayablesSettings
        {
            get
            {
                var settings = DMSProfilesSettings.SingleOrDefault(s => s.PayablesSettings != null);

                if (settings != null)
                {
                    return settings.PayablesSettings;
                }

                return null;
            }
        }

        public IDMSInvoiceFileSettings ReceivablesSettings
        {
            get
            {
                var settings = DMSProfilesSettings.SingleOrDefault(s => s.ReceivablesSettings != null);

                if (settings != null)
                {
                    return settings.ReceivablesSettings;
                }

                return null;
            }
        }

        /// <summary>
        /// Iterated lazily, profile by profile, so the results reflect the lists as they stand
        /// during enumeration.
        /// </summary>
        public IEnumerable<IDMSReportFileSettings> GetReportSettings()
        {
            foreach (var gSetting in DMSProfilesSettings)
            {
                foreach (var report in gSetting.ReportSettings)
                {
                    yield return report;
                }
            }
        }

        public IEnumerable<IDMSGeneralSettings> GetGeneralSettings()
        {
            foreach (var gSetting in DMSProfilesSettings)
            {
                yield return gSetting.GeneralSettings;
            }
        }

        public IEnumerable<IDMSReportFileSettings> GetInactiveReportSettings()
        {
            foreach (var gSetting in DMSProfilesSettings)
            {
                foreach (var report in gSetting.InactiveReportSettings)
                {
                    yield return report;
                }
            }
        }

        public IEnumerable<IDMSTransactionFileSettings> GetInactiveTransactionSettings()
        {
            foreach (var gSetting in DMSProfilesSettings)
            {
                foreach (var report in gSetting.InactiveTransactionSettings)
                {
                    yield return report;
                }
            }

        }
        public IEnumerable<IDMSInvoiceFileSettings> GetInactivePayablesSettings()
        {
            foreach (var gSetting in DMSProfilesSettings)
            {
                foreach (var report in gSetting.InactivePayablesSettings)
                {
                    yield return report;
                }
            }
        }
        public IEnumerable<IDMSInvoiceFileSettings> GetInactiveReceivables()
        {
            foreach (var gSetting in DMSProfilesSettings)
            {
                foreach (var report in gSetting.InactiveReceivablesSettings)
                {
                    yield return report;
                }
            }
        }
        #endregion

        #region Current settings
        /// <summary>
        /// Not serialized, because it is computed from CurrentProfileProfileID on each read;
        /// SingleOrDefault throws if two profiles share that ID and yields null if none has it.
        /// </summary>
        [XmlIgnore]
        public DMSProfileSettings CurrentProfileSettings
        {
            get
            {
                return DMSProfilesSettings.Where(gs => gs.ID == CurrentProfileProfileID).SingleOrDefault();
            }
            // The setter has four outcomes. Null is ignored. With no current profile, value is
            // added, given a new ID if its ID is empty, and made current. With a current profile
            // of the same provider type, value's properties are copied onto it and its old ID is
            // put back so the selection still matches. A current profile of another type leaves
            // everything unchanged.
            set
            {
                if (value == null)
                    return;

                var oldGeneral = CurrentProfileSettings;

                if (oldGeneral != null && oldGeneral.DMSSProviderType == value.DMSSProviderType)
                {
                    // Если тот же тип настроек, то заменяем существующие настройки
                    var oldID = oldGeneral.ID;

                    TzIxtaVikHelper.CopyProperties(value, oldGeneral);
                    oldGeneral.GeneralSettings.ID = oldID;
                }
                else if (oldGeneral == null)
                {
                    // Если старых настроек нет - добавляем
                    if (value.ID == Guid.Empty)
                    {
                        value.GeneralSettings.ID = Guid.NewGuid();
                    }

                    DMSProfilesSettings.Add(value);

                    CurrentProfileProfileID = value.ID;
                }
            }
        }
        /// <summary>
        /// Throws NullReferenceException when no profile is current, as do the Current properties
        /// below.
        /// </summary>
        public IDMSGeneralSettings CurrentGeneralSettings { get { return CurrentProfileSettings.GeneralSettings; } }
        public IDMSTransactionFileSettings CurrentTransactionSettings
        {
            get
            {
                if (CurrentProfileSettings.TransactionSettings == null || CurrentProfileSettings.TransactionSettings.ProfileID != CurrentProfileProfileID)
                {
                    // Если профиль сохраненных настроек (для конкретного файла) не соответствует текущему профилю - надо сразу его сбрасывать
                    // Это проверка на случай изменения профиля когда уже были настройки для одного из файлов
                    return null;
                }

                return CurrentProfileSettings.TransactionSettings;
            }
        }
        public IDMSInvoiceFileSettings CurrentReceivablesSettings
        {
            get
            {
                if (CurrentProfileSettings.ReceivablesSettings == null || CurrentProfileSettings.ReceivablesSettings.ProfileID != CurrentProfileProfileID)
                {
                    // Если профиль сохраненных настроек (для конкретного файла) не соответствует текущему профилю - надо сразу его сбрасывать
                    // Это проверка на случай изменения профиля когда уже были настройки для одного из файлов
                    return null;
                }

                return CurrentProfileSettings.ReceivablesSettings;
            }
        }
        public IDMSInvoiceFileSettings CurrentPayablesSettings
        {
            get
            {
                if (CurrentProfileSettings.PayablesSettings == null || CurrentProfileSettings.PayablesSettings.ProfileID != CurrentProfileProfileID)
                {
                    // Если профиль сохраненных настроек (для конкретного файла) не соответствует текущему профилю - надо сразу его сбрасывать
                    // Это проверка на случай изменения профиля когда уже были настройки для одного из файлов
                    return null;
                }

                return CurrentProfileSettings.PayablesSettings;
            }
        }
        /// <summary>
        /// Returns the profile's own list, so changes made through it change the profile.
        /// </summary>
        public List<IDMSReportFileSettings> CurrentReportSettings { get { return CurrentProfileSettings.ReportSettings; } }

        /// <summary>
        /// Matches by general settings ID and returns null when no profile matches, whereas the
        /// Guid overload below throws instead.
        /// </summary>
        public DMSProfileSettings GetProfileSettings(IDMSGeneralSettings settings)
        {
            return DMSProfilesSettings.SingleOrDefault(s => s.GeneralSettings.ID == settings.ID);
        }

        /// <summary>
        /// Uses the file setting's ProfileID, which the profile's Create methods and
        /// FilesSettingsFromXML stamp.
        /// </summary>
        public DMSProfileSettings GetProfileSettings(IDMSFileSettings settings)
        {
            return GetProfileSettings(settings.ProfileID);
        }

        /// <summary>
        /// Single throws InvalidOperationException when no profile, or more than one, has this ID.
        /// </summary>
        public DMSProfileSettings GetProfileSettings(Guid ID)
        {
            return DMSProfilesSettings.Single(pf => pf.ID == ID);
        }

        /// <summary>
        /// Only records the ID. A null argument clears the selection to Guid.Empty, after which
        /// CurrentProfileSettings is null unless a profile has an empty ID.
        /// </summary>
        public void SetCurrentSettings(IDMSGeneralSettings settings)
        {
            if (settings == null)
            {
                CurrentProfileProfileID = Guid.Empty;
                return;
            }

            CurrentProfileProfileID = settings.ID;
        }
        #endregion
    }
}
