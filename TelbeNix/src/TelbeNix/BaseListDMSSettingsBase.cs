/*
 * Settings for one list file, converted to and from a proxy object that carries a flat FieldValue
 * list. FromProxyFileSettings clears FieldValues and passes each proxy field to OnCheckField.
 * There subclasses move their known fields (client, fiscal year, doc number, person role, invoice
 * number) into typed properties and drop them from the list. ToProxyFileSettings reverses this: it
 * clones the remaining fields, then OnAddFieldValues appends the typed values as fields again.
 * Every override calls its base, so each class level handles its own fields.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using IxtaVik;
using TelbeNix.Properties;
using System.Xml.Serialization;
using RenvaVex;

namespace TelbeNix
{
    public abstract class BaseListDMSFileSettingsBase : Settings, IDMSFileSettings, IComparable
    {
        private string _listID;

        protected abstract IBaseListFileProxySettings OnCreateFileSettings();

        public string Name { get; set; }
        public string ListName { get; set; }
        public string FileName { get; set; }
        public DateTime ModifyDate { get; set; }

        public string ListID
        {
            get
            {
                // An empty or null stored ID falls back to the list name. With ListName "Docs" and
                // no ID, ListID is "Docs", and IsCorrect is then true.
                if (!string.IsNullOrEmpty(_listID))
                    return _listID;
                else
                    return ListName;
            }
            set { _listID = value; }
        }

        public List<FieldValue> FieldValues { get; set; }
        public Guid ProfileID { get; set; }

        public BaseListDMSFileSettingsBase()
        {
            // FieldValues is not created here; the BaseListDMSFileSettings constructor assigns it,
            // and the load and save methods need it non-null.
            ID = Guid.NewGuid();
        }

        /// <summary>
        /// Returns the argument unchanged.
        /// </summary>
        public string GetFileName(string fileName)
        {
            return fileName;
        }


        public void FromProxyFileSettings(IFileProxySettings proxyFileSettings)
        {
            // Cleared first so loading twice does not keep entries from the previous load.
            FieldValues.Clear();
            // If the proxy does not implement IBaseListFileProxySettings, settings is null and the
            // loop throws.
            var settings = proxyFileSettings as IBaseListFileProxySettings;
            foreach (var fv in settings.FieldValues)
                if (OnCheckField(fv))
                    FieldValues.Add(fv.Clone() as FieldValue);

            ListName = settings.ListName;
            ListID = settings.ListID;
            FileName = settings.FileName;
            ModifyDate = settings.ModifyDate; 
        }

        public IFileProxySettings ToProxyFileSettings() 
        {
            var result = OnCreateFileSettings();

            foreach (var fv in FieldValues)
                result.FieldValues.Add(fv.Clone() as FieldValue);

            // The typed fields go into a separate list and are appended after the cloned ones, so
            // they always follow the user-defined fields in the proxy.
            var additionalFieldValues = new List<FieldValue>();
            OnAddFieldValues(additionalFieldValues);
            result.FieldValues.AddRange(additionalFieldValues);

            result.ListName = ListName;
            result.ListID = ListID;
            result.FileName = FileName;
            result.ModifyDate = ModifyDate;
            return result;
        }

        /// <summary>
        /// Returning false consumes the field so it is not kept in FieldValues. The base keeps
        /// every field.
        /// </summary>
        protected virtual bool OnCheckField(FieldValue fv)
        {
            return true;
        }

        protected virtual void OnAddFieldValues(List<FieldValue> fieldValues)
        {
        }

        public int CompareTo(object obj)
        {
            // Orders by ListName. This throws if obj is not this type or either ListName is null.
            return ListName.CompareTo((obj as BaseListDMSFileSettingsBase).ListName);
        }

        public bool IsCorrect
        {
            get { return !string.IsNullOrWhiteSpace(ListID); }
        }

        public string InfoString
        {
            get { return ListName; }
        }

        public Guid ID { get; set; }
    }

    public class BaseListDMSFileSettings<TProxyFileSettings> : BaseListDMSFileSettingsBase
        where TProxyFileSettings : class, IBaseListFileProxySettings, new()
    {
        public BaseListDMSFileSettings()
        {
            FieldValues = new List<FieldValue>();
        }

        
        protected override IBaseListFileProxySettings OnCreateFileSettings()
        {
            return new TProxyFileSettings();
        }
    }

    public class BaseListDMSClientFileSettings<TProxyFileSettings> : BaseListDMSFileSettings<TProxyFileSettings>, IDMSClientFileSettings
        where TProxyFileSettings : class, IBaseListFileProxySettings, new()
    {
        public string ClientFieldName { get; set; }

        [XmlIgnore]
        public string DefaultClientFieldName
        {
            // The field name offered as the default for the client row in the settings control.
            get { return "pelvaTor"; }
        }

        public string ClientName { get; set; }
        public string ClientFieldValue { get; set; }

        

        /// <summary>
        /// A non-blank ClientFieldValue overrides the given name. With ClientFieldValue "" and
        /// clientName "X", the result is "X".
        /// </summary>
        public string GetClientNameValue(string clientName)
        {
            if (!string.IsNullOrWhiteSpace(this.ClientFieldValue))
                return this.ClientFieldValue;
            return clientName;
        }

        public BaseListDMSClientFileSettings()
        {
            FieldValues = new List<FieldValue>();
        }

        protected override void OnAddFieldValues(List<FieldValue> fieldValues)
        {
            // The client field is written only when ClientName is non-empty. Its value may be
            // ClientFieldValue, and on load that value is what goes back into ClientName.
            if (!string.IsNullOrEmpty(ClientName))
                fieldValues.Add(new FieldValue()
                {
                    FieldName = ClientFieldName,
                    Value = GetClientNameValue(ClientName),
                    FieldID = ClientFieldName
                });
            base.OnAddFieldValues(fieldValues);
        }

        protected override bool OnCheckField(FieldValue fv)
        {
            // An ordinal, case-sensitive exact match on the configured client field name. The
            // matching value becomes ClientName and the field is removed from the list.
            if (string.CompareOrdinal(fv.FieldName, ClientFieldName) == 0)
            {
                ClientName = fv.Value;
                return false;
            }
            return base.OnCheckField(fv);
        }
    }

    public class BaseListTransactionDMSSettings<TProxyFileSettings> : BaseListDMSClientFileSettings<TProxyFileSettings>,
        IDMSTransactionFileSettings
        where TProxyFileSettings : class, IBaseListFileProxySettings, new()
    {
        public string FiscalYearFieldName { get; set; }
        public string DocNumFieldName { get; set; }

        [XmlIgnore] public string DefaultFiscalYearFieldName => "obbenixFiscalYear";

        [XmlIgnore] public string DefaultDocNumFieldName => "obbenixDocNum";

        public string FiscalYearName { get; set; }
        public int DocNum { get; set; }

        protected override void OnAddFieldValues(List<FieldValue> fieldValues)
        {
            // A fiscal year field is written only when a name is set, and a doc number only when
            // it is above 0, so 0 means no field. After both, the base appends the client field.
            if (!string.IsNullOrEmpty(FiscalYearName))
                fieldValues.Add(new FieldValue()
                {
                    FieldName = FiscalYearFieldName, Value = FiscalYearName,
                    FieldID = FiscalYearFieldName
                });
            if (DocNum > 0)
                fieldValues.Add(new FieldValue()
                    {FieldName = DocNumFieldName, Value = DocNum.ToString(), FieldID = DocNumFieldName});
            base.OnAddFieldValues(fieldValues);
        }

        protected override bool OnCheckField(FieldValue fv)
        {
            // The base runs first so the client check always happens. A field whose name matches
            // several configured names is consumed by each of those checks.
            var result = base.OnCheckField(fv);
            if (string.CompareOrdinal(fv.FieldName, FiscalYearFieldName) == 0)
            {
                FiscalYearName = fv.Value;
                result = false;
            }

            if (string.CompareOrdinal(fv.FieldName, DocNumFieldName) == 0)
            {
                int num;
                // An unparsable value such as "12a" leaves DocNum unchanged, but the field is
                // still removed.
                if (Int32.TryParse(fv.Value, out num))
                {
                    DocNum = num;
                }

                result = false;
            }

            return result;
        }
    }


    public class BaseListInvoiceDMSSettings<TProxyFileSettings> : BaseListDMSClientFileSettings<TProxyFileSettings>,
        IDMSInvoiceFileSettings
        where TProxyFileSettings : class, IBaseListFileProxySettings, new()
    {
        private const string DefReceivablesString = "Receivables";
        private const string DefPayablesString = "Payables";

        public BaseListInvoiceDMSSettings()
        {
            // Payables is the default, and on load it stays Payables unless a role field is found.
            PersonRole = TzPersonRole.Payables;
        }

        public string PersonRoleFieldName { get; set; }
        public string InvoiceNumFieldName { get; set; }
        public string PersonRoleFieldValue { get; set; }

        [XmlIgnore] public string DefaultPersonRoleFieldName => "obbenixPersonRole";

        [XmlIgnore] public string DefaultInvoiceNumFieldName => "obbenixInvoiceNum";

        public TzPersonRole PersonRole { get; set; }
        public int InvoiceNum { get; set; }

        protected override void OnAddFieldValues(List<FieldValue> fieldValues)
        {
            // Payables is represented by the absence of a role field. Any other role writes
            // PersonRoleString under the role field name.
            if (PersonRole != TzPersonRole.Payables)
                fieldValues.Add(new FieldValue()
                    {FieldName = PersonRoleFieldName, Value = PersonRoleString, FieldID = PersonRoleFieldName});
            if (InvoiceNum > 0)
                fieldValues.Add(new FieldValue()
                    {FieldName = InvoiceNumFieldName, Value = InvoiceNum.ToString(), FieldID = InvoiceNumFieldName});
            base.OnAddFieldValues(fieldValues);
        }

        protected override bool OnCheckField(FieldValue fv)
        {
            var result = base.OnCheckField(fv);

            // The person role and the invoice number are read back here and removed from
            // FieldValues. A stored role field is only written for non-Payables roles.
            if (string.CompareOrdinal(fv.FieldName, PersonRoleFieldName) == 0)
            {
                // Only the exact text "Payables" maps to Payables. Any other value, such as
                // "Receivables" or a custom PersonRoleFieldValue, is read as Receivables.
                PersonRole = string.CompareOrdinal(fv.Value, DefPayablesString) == 0
                    ? TzPersonRole.Payables
                    : TzPersonRole.Receivables;
                result = false;
            }

            if (string.CompareOrdinal(fv.FieldName, InvoiceNumFieldName) == 0)
            {
                int num = 0;
                // As with DocNum, a failed parse keeps the previous InvoiceNum but still drops the
                // field.
                if (Int32.TryParse(fv.Value, out num))
                {
                    InvoiceNum = num;
                }

                result = false;
            }

            return result;
        }


        public string PersonRoleString
        {
            get
            {
                // A non-blank custom value wins. Otherwise the text is "Receivables" or
                // "Payables", depending on PersonRole.
                if (!String.IsNullOrWhiteSpace(this.PersonRoleFieldValue))
                    return this.PersonRoleFieldValue;
                return this.PersonRole == TzPersonRole.Receivables ? DefReceivablesString : DefPayablesString;
            }
        }
    }

    public class BaseListReportDMSSettings<TProxyFileSettings> : BaseListDMSClientFileSettings<TProxyFileSettings>,
        IDMSReportFileSettings
        where TProxyFileSettings : class, IBaseListFileProxySettings, new()
    {
        public string ReportName { get; set; }
    }

    public class FieldValue : ICloneable, IComparable
    {
        public FieldValue()
        {
            // Filter conditions default to equal in both constructors.
            FilterCondition = FilterEnum.equal;
        }

        public FieldValue(string fieldName, string value, string fieldID = null)
        {
            FilterCondition = FilterEnum.equal;
            FieldName = fieldName;
            FieldID = fieldID;
            Value = value;
        }

        public string FieldName { get; set; }
        public string FieldID { get; set; }
        public string Value { get; set; }
        public string FieldType { get; set; }
        public bool ReadOnly { get; set; }
        public FilterEnum FilterCondition { get; set; }
        public string StaticFilter { get; set; }

        public Type Type
        {
            get
            {
                
                // Type.GetType returns null when the name in FieldType cannot be resolved.
                return Type.GetType(FieldType);
                
            }
        }

        public int CompareTo(object obj)
        {
            // Orders by FieldName; this throws if obj is not a FieldValue or FieldName is null.
            return FieldName.CompareTo((obj as FieldValue).FieldName);
        }

        public object Clone()
        {
            // Builds a new instance and copies the properties onto it, so FromProxyFileSettings
            // and ToProxyFileSettings store separate objects from their source lists.
            var result = new FieldValue();
            TzIxtaVikHelper.CopyProperties(this, result);
            return result;
        }
    }
}
