/*
 * Builds the settings controls for a list-based DMS provider. Each of the transaction,
 * receivables, payables and report overrides casts its settings object to the matching generic
 * BaseList type and describes its mandatory fields as BaseListMandatoryField entries. It then
 * passes these, a login control and a kind-specific string builder to
 * BaseListCustomSettingsControl. The login control is cached for one profile ID and is rebuilt
 * through the abstract factory when a different profile is requested. Requesting the general
 * settings control replaces the stored client manager.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using IxtaVik;

namespace TelbeNix
{
    /// <summary>
    /// One mandatory field row: a caption, the default field name, and an expression for the
    /// settings property that holds the chosen field name. The optional second group does the same
    /// for a fixed value written into that field. Neither constructor sets NewValue or
    /// PropertyValueNewValue, so both stay null.
    /// </summary>
    public class BaseListMandatoryField
    {
        public string Caption { get; set; }
        public string DefaultValue { get; set; }
        public string NewValue { get; set; }
        /// <summary>
        /// Held as an expression tree, so it can be compiled to read the current value or inspected
        /// for the member it refers to.
        /// </summary>
        public System.Linq.Expressions.Expression<Func<string>> Property { get; set; }
        
        public System.Linq.Expressions.Expression<Func<string>> PropertyValueProperty { get; set; }
        public string PropertyValueDefaultValue { get; set; }
        public string PropertyValueNewValue { get; set; }
        
  

        public BaseListMandatoryField(string caption, string defaultValue, System.Linq.Expressions.Expression<Func<string>> property)
        {
           
            Caption = caption;
            DefaultValue = defaultValue;
            Property = property;
        }

        
        /// <summary>
        /// The default fixed value comes before its property expression, the reverse of the first
        /// pair. For the client row, String.Empty is the default and s.ClientFieldValue is the
        /// bound property.
        /// </summary>
        public BaseListMandatoryField(string caption, string defaultValue, System.Linq.Expressions.Expression<Func<string>> property,  string propertyValueDefaultValue,  System.Linq.Expressions.Expression<Func<string>> propertyValueProperty)
        {
            Caption = caption;
            DefaultValue = defaultValue;
            Property = property;

            PropertyValueProperty = propertyValueProperty;
            PropertyValueDefaultValue = propertyValueDefaultValue;
        }
    }

    /// <summary>
    /// The type parameter has the same constraints as the settings classes, so the casts in the
    /// control overrides match the settings those classes create.
    /// </summary>
    public abstract class BaseListDMSProviderItem<TFilePoxySettings> : DMSProviderItem
        where TFilePoxySettings : class, IBaseListFileProxySettings, new()
    {
        /// <summary>
        /// A single cached login control, shared by the transaction, receivables, payables and
        /// report controls while they use the same profile.
        /// </summary>
        private DMSBaseListLoginControl _loginControl;
        private IQueryManager _clientManager;

        public BaseListDMSProviderItem(IQueryManager clientManager)
        {
            _clientManager = clientManager;
        }


        protected abstract DMSBaseListLoginControl GetLoginControl(IQueryManager clientManager, DMSProfileSettings setting);

        protected override DMSLoginControl OnGetGeneralSettingsControl(IQueryManager clientManager, DMSProfileSettings settings)
        {
            // Stored before the factory call, because the profile overload passes this field to
            // the abstract GetLoginControl.
            _clientManager = clientManager;
            return GetLoginControl(settings);
        }

        private BaseListDMSSettings<TFilePoxySettings> BaseListSettings =>
            Settings as BaseListDMSSettings<TFilePoxySettings>;

        private DMSBaseListLoginControl GetLoginControl(DMSProfileSettings profile)
        {
            // Reuses the cached control only when its profile's ID matches. Asking twice for the
            // same profile returns the same instance, while a different ID replaces the cache and
            // drops the previous control.
            if ((_loginControl != null) && (_loginControl.Settings.GeneralSettings.ID == profile.ID))
                return _loginControl;
            _loginControl = GetLoginControl(_clientManager, profile);
            // Assigned right after creation so the ID check above has a profile to compare on
            // later calls.
            _loginControl.Settings = profile;
            return _loginControl;
        }

        private DMSBaseListLoginControl GetLoginControl(IDMSFileSettings settings)
        {
            // Resolves the profile that owns these file settings, then goes through the cached
            // path.
            var profile = Settings.GetProfileSettings(settings);
            return GetLoginControl(profile);
        }


        protected override Control OnGetTransactionControl(IDMSTransactionFileSettings transactionSettings,
            bool loadedFromFile)
        {
            // The as-cast gives null for any other settings type, and the first member access on s
            // then throws.
            var s = transactionSettings as BaseListTransactionDMSSettings<TFilePoxySettings>;
            // The lambdas capture s, so they read the live settings object rather than a snapshot.
            // Only the client row binds a fixed value; the fiscal year and doc number rows bind
            // just field names.
            var mandatoryFields = new List<BaseListMandatoryField>
            {
                new BaseListMandatoryField(TzLocalization.CreateText(312063, "Client Field"),
                    s.DefaultClientFieldName, () => s.ClientFieldName, String.Empty, ()=> s.ClientFieldValue),
                new BaseListMandatoryField(TzLocalization.CreateText(312064, "Fiscal Year Field"),
                    s.DefaultFiscalYearFieldName, () => s.FiscalYearFieldName),
                new BaseListMandatoryField(TzLocalization.CreateText(312066, "Doc# Field"),
                    s.DefaultDocNumFieldName, () => s.DocNumFieldName)
            };
            // GetLoginControl(s) looks up the profile that owns s, so controls for files of one
            // profile share the cached login control.
            return new BaseListCustomSettingsControl(GetLoginControl(s), s, mandatoryFields, s.FieldValues,
                new TzTransactionDSStringBuilder(), loadedFromFile);
        }

        protected override Control OnGetReceivablesControl(IDMSInvoiceFileSettings receivablesSettings,
            bool loadedFromFile)
        {
            // Same null behaviour as the transaction cast when the settings are not
            // BaseListInvoiceDMSSettings.
            var s = receivablesSettings as BaseListInvoiceDMSSettings<TFilePoxySettings>;
            // The person role row defaults its fixed value to the localized "Receivables" text.
            // The payables override uses "Payables" instead.
            var mandatoryFields = new List<BaseListMandatoryField>
            {
                new BaseListMandatoryField(TzLocalization.CreateText(312063, "Client Field"),
                    s.DefaultClientFieldName, () => s.ClientFieldName, String.Empty, ()=> s.ClientFieldValue),
                new BaseListMandatoryField(TzLocalization.CreateText(312065, "Person Role Field"),
                    s.DefaultPersonRoleFieldName, () => s.PersonRoleFieldName, TzLocalization.CreateText(312079, "Receivables"), ()=> s.PersonRoleFieldValue),
                new BaseListMandatoryField(TzLocalization.CreateText(312067, "Invoice# Field"),
                    s.DefaultInvoiceNumFieldName, () => s.InvoiceNumFieldName)
            };
            return new BaseListCustomSettingsControl(GetLoginControl(s), s, mandatoryFields, s.FieldValues,
                new TzInvoiceDSStringBuilder(), loadedFromFile);
        }
        
       
        protected override Control OnGetPayablesControl(IDMSInvoiceFileSettings payablesSettings, bool loadedFromFile)
        {
            var s = payablesSettings as BaseListInvoiceDMSSettings<TFilePoxySettings>;
            var mandatoryFields = new List<BaseListMandatoryField>
            {
                new BaseListMandatoryField(TzLocalization.CreateText(312063, "Client Field"),
                    s.DefaultClientFieldName, () => s.ClientFieldName, String.Empty, ()=> s.ClientFieldValue),
                new BaseListMandatoryField(TzLocalization.CreateText(312065, "Person Role Field"),
                    s.DefaultPersonRoleFieldName, () => s.PersonRoleFieldName, TzLocalization.CreateText(312080, "Payables"), ()=> s.PersonRoleFieldValue),
                new BaseListMandatoryField(TzLocalization.CreateText(312067, "Invoice# Field"),
                    s.DefaultInvoiceNumFieldName, () => s.InvoiceNumFieldName)
            };
            return new BaseListCustomSettingsControl(GetLoginControl(s), s, mandatoryFields, s.FieldValues,
                new TzInvoiceDSStringBuilder(), loadedFromFile);
        }
        
        protected override Control OnGetReportControl(IDMSReportFileSettings reportSettings, bool loadedFromFile)
        {
            var s = reportSettings as BaseListReportDMSSettings<TFilePoxySettings>;
            // Reports carry only the client row, with no number or role fields.
            var mandatoryFields = new List<BaseListMandatoryField>
            {
                new BaseListMandatoryField(TzLocalization.CreateText(312063, "Client Field"),
                    s.DefaultClientFieldName, () => s.ClientFieldName, String.Empty, ()=> s.ClientFieldValue)
            };
            return new BaseListCustomSettingsControl(GetLoginControl(s), s, mandatoryFields, s.FieldValues,
                new TzReportDSStringBuilder(), loadedFromFile);
        }
    }
}
