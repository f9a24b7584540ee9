/*
 * Builds DMS list-file settings for transactions, invoices and reports, and maps filled settings
 * back to data-set column names, for a provider parameterised by a files-proxy type and a
 * file-settings type. Each Fill*Settings method casts its interface arguments to the generic
 * BaseList settings types and may load a DataSet of client, date and document rows. It resolves
 * localized field templates against that DataSet through FillFields, then appends the list name,
 * list ID and fixed fields. Transaction and invoice fills finish with FillSearchFields, which adds
 * static filters, empty placeholders and filter values. The files proxy is created lazily and kept
 * for the life of the instance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RenvaVex;
using TelbeNix;
using IxtaVik;

namespace JalraRex
{
  /// <summary>
  /// Subclasses only choose the types; TFilesProxy needs a parameterless constructor for FileProxy,
  /// and TFileSettings needs one for CreateFileSettings.
  /// </summary>
  public abstract class BaseListDocumentProvider<TFilesProxy, TFileSettings> : IDocumentProvider
    where TFilesProxy : FilesProxy, new()
    where TFileSettings : class, IBaseListFileProxySettings, new()
  {
    private BaseListDMSSettings<TFileSettings> _settings;
    /// <summary>
    /// Reassigned onto the proxy every time FileProxy is read, not only when the proxy is created.
    /// </summary>
    private readonly bool _cacheConnection;
    private TFilesProxy _fileProxy;

    public BaseListDocumentProvider(bool cacheConnection) {
      _cacheConnection = cacheConnection;
    }

    public void SetProviderSettings(DMSProfileSettings settings) {
      // The as-cast leaves _settings null when the profile settings are not
      // BaseListDMSSettings<TFileSettings>.
      _settings = settings as BaseListDMSSettings<TFileSettings>;
    }

    #region Fill

    /// <summary>
    /// Adds two tables to builder.DS: the current client's row as "CurrentClient" with an extra
    /// "date" column, and a one-row "Current_Date" table. If the client select fails, its error is
    /// returned and nothing is added.
    /// </summary>
    private TzCommandError FillBaseDS(INetClient netClient, TzDSStringBuilder builder) {
      TzDBManager DBClient = new TzDBManager(netClient) { Table = TzTable.Client };
      DBClient.SelFlt = DBClient.SelFlt.All;
      // All own client columns are selected, but the only foreign field is the currency code.
      DBClient.FrnFlt = DBClient.FrnFlt.Empty | TzClientFrnFilter.CurrencyCode;
      DBClient.Criteria.Add(TzClientFilter.ClientID, TzSQLOperator.Equal, netClient.ClientID);
      TzCommandError errID = DBClient.dbSelect(out DataTable dt);

      if (errID != TzCommandError.None) return errID;

      dt.Columns.Add("date", typeof(DateTime));
      // The date is written only when the client query returned a row; with no rows the column
      // exists but stays empty.
      if (dt.Rows.Count > 0) dt.Rows[0]["date"] = DateTime.Now;

      dt.TableName = "CurrentClient";
      builder.DS.Tables.Add(dt);


      // Unlike CurrentClient, this table always has exactly one row, holding the current time.
      DataTable dateTable = new DataTable("Current_Date");
      dateTable.Columns.Add("date", typeof(DateTime));
      dateTable.Rows.Add(dateTable.NewRow());
      dateTable.Rows[0]["date"] = DateTime.Now;

      builder.DS.Tables.Add(dateTable);
      return TzCommandError.None;
    }

    /// <summary>
    /// The builder and its DataSet are assigned before any query, so the out value is non-null even
    /// when an error code is returned. Base tables come first, then the transaction row with debit
    /// and credit account fields is exported into the same DataSet.
    /// </summary>
    private TzCommandError GetTransactionDSBulider(INetClient netClient, Guid transactionID, out TzTransactionDSStringBuilder builder) {
      builder = new TzTransactionDSStringBuilder { DS = new DataSet() };
      FillBaseDS(netClient, builder);

      #region FillTransaction

      // With Guid.Empty, only the base tables are present in the DataSet.
      if (transactionID != Guid.Empty) {
        TzDBManager DBTransaction = new TzDBManager(netClient) { Table = TzTable.Transaction };
        DBTransaction.SelFlt = DBTransaction.SelFlt.All;
        DBTransaction.FrnFlt = DBTransaction.FrnFlt.Empty | TzTransactionFrnFilter.DebitAccount | TzTransactionFrnFilter.CreditAccount;
        DBTransaction.Criteria.Add(TzTransactionFilter.TransactionID, TzSQLOperator.Equal, transactionID);
        TzCommandError errID = DBTransaction.dbSelect(out TzDataTable dtTransaction);
        if (errID != TzCommandError.None) return errID;
        dtTransaction.ExportToDataSet(builder.DS);
      }

      #endregion

      return TzCommandError.None;
    }

    /// <summary>
    /// Invoice counterpart of GetTransactionDSBulider: base tables plus, for a non-empty invoiceID,
    /// the invoice row selected for the client's fiscal year, with an open amount and open/paid
    /// text added before export.
    /// </summary>
    private TzCommandError GeInvoiceDSBulider(INetClient netClient, Guid invoiceID, out TzInvoiceDSStringBuilder builder) {
      builder = new TzInvoiceDSStringBuilder { DS = new DataSet() };
      FillBaseDS(netClient, builder);


      if (invoiceID != Guid.Empty) {
        TzDBManager DBClient = new TzDBManager(netClient) { Table = TzTable.Invoice };
        DBClient.SelFlt = DBClient.SelFlt.All;
        DBClient.FrnFlt = DBClient.FrnFlt.Empty | TzInvoiceFrnFilter.PersonName | TzInvoiceFrnFilter.CurrencyCode | TzInvoiceFrnFilter.CurrencyName | TzInvoiceFrnFilter.PersonNumber | TzInvoiceFrnFilter.PaymentTerm | TzInvoiceFrnFilter.FCMode | TzInvoiceFrnFilter.IsOpenInvoice | TzInvoiceFrnFilter.PaidAmount | TzInvoiceFrnFilter.CashdiscAmountFC | TzInvoiceFrnFilter.AmountFC | TzInvoiceFrnFilter.DunningLevel | TzInvoiceFrnFilter.DocTypeName | TzInvoiceFrnFilter.ClientName;
        DBClient.Criteria.Add(TzInvoiceFilter.InvoiceID, TzSQLOperator.Equal, invoiceID);
        DBClient.SetParam(TzFieldParam.MRD_FiscalYearID, netClient.FiscalYearID);
        TzCommandError errID = DBClient.dbSelect(out TzDataTable dt);
        if (errID != TzCommandError.None) return errID;
        // The foreign-currency amount and cash discount are converted with the row's exchange rate
        // and FC mode unless the rate is exactly 1. Both are then subtracted, together with the
        // paid amount, from Amount. Example: Amount 100, PaidAmount 30, AmountFC 10,
        // CashdiscAmountFC 5 and ExRate 1 give 100 - 30 - 10 - 5 = 55.
        foreach (TzDataRow dr in dt.Rows) {
          decimal AmountDoc = dr[TzInvoiceFrnFilter.AmountFC].DecimalValue;
          decimal CashdiscAmountDoc = dr[TzInvoiceFrnFilter.CashdiscAmountFC].DecimalValue;
          if (dr[TzInvoiceFilter.ExRate].DecimalValue != 1) {
            AmountDoc = TzFormat.CalcFCAmount(AmountDoc, dr[TzInvoiceFilter.ExRate].DecimalValue, dr[TzInvoiceFrnFilter.FCMode].DecimalValue);
            CashdiscAmountDoc = TzFormat.CalcFCAmount(CashdiscAmountDoc, dr[TzInvoiceFilter.ExRate].DecimalValue, dr[TzInvoiceFrnFilter.FCMode].DecimalValue);
          }
          dr[TzInvoiceFrnFilter.DunningIvcOpenAmount].Value = dr[TzInvoiceFilter.Amount].DecimalValue - dr[TzInvoiceFrnFilter.PaidAmount].DecimalValue - AmountDoc - CashdiscAmountDoc;
          // Only an IsOpenInvoice value of exactly 0 gives the Paid text; any other value gives
          // Open.
          if (dr[TzInvoiceFrnFilter.IsOpenInvoice].DecimalValue == 0) dr[TzInvoiceFrnFilter.Open_Or_Paid].Value = TzLocalization.GetEnumText(TzInvoiceState.Paid);
          else dr[TzInvoiceFrnFilter.Open_Or_Paid].Value = TzLocalization.GetEnumText(TzInvoiceState.Open);
        }
        dt.ExportToDataSet(builder.DS);
      }

      return TzCommandError.None;
    }

    /// <summary>
    /// Handles template fields only: each DMS entry with a non-blank Value and a blank StaticFilter
    /// is appended to fileList, with its Value resolved through builder.ParseLocalizedText. Entries
    /// that carry a static filter are left to FillSearchFields.
    /// </summary>
    private void FillFields(List<FieldValue> dmsList, List<FieldValue> fileList, TzDSStringBuilder builder) {
      foreach (FieldValue fv in dmsList) {
        if (!string.IsNullOrWhiteSpace(fv.Value) && string.IsNullOrWhiteSpace(fv.StaticFilter)) {
          fileList.Add(new FieldValue { FieldName = fv.FieldName, Value = builder.ParseLocalizedText(fv.Value) });
        }
      }
    }

    /// <summary>
    /// Fills fileSettings in place and returns fileName unchanged. The order is: template fields
    /// (only for a set transactionID and a successful load), then list name and ID, client, fiscal
    /// year, document number and search fields. fileSettings and dmsSettings must be the BaseList
    /// types for TFileSettings, because the as-casts otherwise yield null. filterSettings may be
    /// null.
    /// </summary>
    public string FillTransactionSettings(INetClient netClient, string fileName, IDMSTransactionFileSettings transactionDMSSettings, ISettings transactionFileSettings, string clientName, string fiscalYearName, string docNum, Guid transactionID, IDMSTransactionFileSettings filterSettings = null) {

      TFileSettings fileSettings = transactionFileSettings as TFileSettings;
      BaseListTransactionDMSSettings<TFileSettings> dmsSettings = transactionDMSSettings as BaseListTransactionDMSSettings<TFileSettings>;
      BaseListTransactionDMSSettings<TFileSettings> filterDMSSettings = filterSettings as BaseListTransactionDMSSettings<TFileSettings>;

      if (transactionID != Guid.Empty) {
        TzCommandError errID = GetTransactionDSBulider(netClient, transactionID, out TzTransactionDSStringBuilder builder);
        if (errID == TzCommandError.None && builder != null) FillFields(dmsSettings.FieldValues, fileSettings.FieldValues, builder);
      }

      fileSettings.ListName = dmsSettings.ListName;
      fileSettings.ListID = dmsSettings.ListID;

      // The client value goes through GetClientNameValue rather than being the raw clientName.
      fileSettings.FieldValues.Add(new FieldValue { FieldName = dmsSettings.ClientFieldName, Value = dmsSettings.GetClientNameValue(clientName) });

      fileSettings.FieldValues.Add(new FieldValue { FieldName = dmsSettings.FiscalYearFieldName, Value = fiscalYearName });

      fileSettings.FieldValues.Add(new FieldValue { FieldName = dmsSettings.DocNumFieldName, Value = docNum });

      // Runs last, so its presence checks see every field added above.
      FillSearchFields(fileSettings, dmsSettings, filterDMSSettings);

      return fileName;
    }

    /// <summary>
    /// Invoice counterpart of FillTransactionSettings, in the same order. It adds a person-role
    /// field and the invoice number in place of fiscal year and document number.
    /// </summary>
    public string FillInvoiceSettings(INetClient netClient, string fileName, IDMSInvoiceFileSettings invoiceDMSSettings, ISettings invoiceFileSettings, string clientName,TzPersonRole personRole, string invoiceNum, Guid invoiceID, IDMSInvoiceFileSettings filterSettings = null) {

      TFileSettings fileSettings = invoiceFileSettings as TFileSettings;
      BaseListInvoiceDMSSettings<TFileSettings> dmsSettings = invoiceDMSSettings as BaseListInvoiceDMSSettings<TFileSettings>;
      BaseListInvoiceDMSSettings<TFileSettings> filterDMSSettings = filterSettings as BaseListInvoiceDMSSettings<TFileSettings>;

      if (invoiceID != Guid.Empty) {
        TzCommandError errID = GeInvoiceDSBulider(netClient, invoiceID, out TzInvoiceDSStringBuilder builder);
        if (errID == TzCommandError.None && builder != null) FillFields(dmsSettings.FieldValues, fileSettings.FieldValues, builder);
      }

      fileSettings.ListName = dmsSettings.ListName;
      fileSettings.ListID = dmsSettings.ListID;


      fileSettings.FieldValues.Add(new FieldValue { FieldName = dmsSettings.ClientFieldName, Value = dmsSettings.GetClientNameValue(clientName) });

      // The person-role field is left out entirely for TzPersonRole.DistAgency.
      if (personRole != TzPersonRole.DistAgency) fileSettings.FieldValues.Add(new FieldValue { FieldName = dmsSettings.PersonRoleFieldName, Value = dmsSettings.PersonRoleString });

      fileSettings.FieldValues.Add(new FieldValue { FieldName = dmsSettings.InvoiceNumFieldName, Value = invoiceNum });

      FillSearchFields(fileSettings, dmsSettings, filterDMSSettings);

      return fileName;
    }

    /// <summary>
    /// First pass, over the DMS fields: a field with no value but a StaticFilter is added with the
    /// filter as its value. Any field still absent by case-insensitive name is added with a null
    /// value, so every DMS field ends up present. Second pass, over the optional filter fields:
    /// absent ones are copied whole, and existing ones with an empty value take the filter's Value
    /// and FilterCondition. Fields that already have a value keep it.
    /// </summary>
    private void FillSearchFields(TFileSettings fileSettings, BaseListDMSFileSettings<TFileSettings> dmsSettings, BaseListDMSFileSettings<TFileSettings> dmsFilerSettings) {
      foreach (FieldValue fv in dmsSettings.FieldValues) {
        if (string.IsNullOrEmpty(fv.Value) && !string.IsNullOrEmpty(fv.StaticFilter)) {
          fileSettings.FieldValues.Add(new FieldValue {
            FieldName = fv.FieldName, Value = fv.StaticFilter
          });
        }
        // SingleOrDefault throws if fileSettings already holds two entries whose names differ only
        // in case.
        if (fileSettings.FieldValues.Where(f => f.FieldName.ToLower() == fv.FieldName.ToLower()).SingleOrDefault() == null) {
          fileSettings.FieldValues.Add(new FieldValue {
            FieldName = fv.FieldName, Value = null
          });
        }
      }

      if (dmsFilerSettings != null) {
        foreach (FieldValue fv in dmsFilerSettings.FieldValues) {
          FieldValue foundFieldValue = fileSettings.FieldValues.Where(f => f.FieldName.ToLower() == fv.FieldName.ToLower()).SingleOrDefault();
          if (foundFieldValue == null) {
            FieldValue newFieldValue = new FieldValue();
            // The filter entry is copied into a new FieldValue, so later changes to fileSettings
            // do not alter the filter settings' own list.
            TzIxtaVikHelper.CopyProperties(fv, newFieldValue);
            fileSettings.FieldValues.Add(newFieldValue);
          }
          else if (string.IsNullOrEmpty(foundFieldValue.Value)) {
            foundFieldValue.Value = fv.Value;
            foundFieldValue.FilterCondition = fv.FilterCondition;
          }
        }
      }
    }

    /// <summary>
    /// Report variant: loads the report data set for reportCollectionID through AutomationHelperEx
    /// and resolves template fields if a builder came back. It then sets the list name, list ID and
    /// client field, and adds no search fields.
    /// </summary>
    public string FillReportSettings(INetClient netClient, string fileName, IDMSReportFileSettings reportDMSSettings, ISettings reportFileSettings, string clientName, int reportCollectionID) {
      TFileSettings fileSettings = reportFileSettings as TFileSettings;
      BaseListReportDMSSettings<TFileSettings> dmsSettings = reportDMSSettings as BaseListReportDMSSettings<TFileSettings>;

      AutomationHelperEx.GeReportDSBulider(netClient, reportCollectionID, out TzReportDSStringBuilder builder);
      if (builder != null) FillFields(dmsSettings.FieldValues, fileSettings.FieldValues, builder);

      fileSettings.ListName = dmsSettings.ListName;
      fileSettings.ListID = dmsSettings.ListID;


      fileSettings.FieldValues.Add(new FieldValue { FieldName = dmsSettings.ClientFieldName, Value = dmsSettings.GetClientNameValue(clientName) });

      return fileName;
    }

    #endregion

    /// <summary>
    /// Creates the proxy on first access and returns the same instance afterwards.
    /// </summary>
    public FilesProxy FileProxy {
      get {
        if (_fileProxy == null) _fileProxy = new TFilesProxy();
        _fileProxy.CacheConnection = _cacheConnection;
        return _fileProxy;
      }
    }

    public IFileProxySettings CreateFileSettings() {
      // Returns a new, empty TFileSettings on every call.
      return new TFileSettings();
    }

    public Dictionary<string, string> GetInvoiceMetaData(IDMSInvoiceFileSettings dmsSettings, ISettings fileSettings) {
      // The fresh invoice builder serves only as a source of public alias definitions; no DataSet
      // is assigned to it here.
      return GetDocumentMetadata(dmsSettings, fileSettings, new TzInvoiceDSStringBuilder());
    }

    /// <summary>
    /// For each non-blank file field, the DMS field with the same trimmed, case-insensitive name
    /// supplies a template. Square brackets are stripped from it and the lowercased result is
    /// matched against each alias's localized name or its alias list. Example: a template "[Name]"
    /// becomes "name"; a matching alias gives its ColumnName as the key, with the file value as the
    /// value. The first value per column wins, and unmatched fields are dropped.
    /// </summary>
    private Dictionary<string, string> GetDocumentMetadata(IDMSFileSettings dmsSettings, ISettings fileSettings, TzDSStringBuilder stringBuilder) {
      var metadatas = new Dictionary<string, string>();
      System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"[\[\]]");

      // Aliase prüfen
      List<TzDSStringAlias> aliases = stringBuilder.GetPublicAliases();
      foreach (FieldValue fv in (fileSettings as TFileSettings).FieldValues) {
        if (!string.IsNullOrWhiteSpace(fv.Value)) {
          FieldValue correspondingField = (dmsSettings as BaseListDMSClientFileSettings<TFileSettings>).FieldValues.Where(f => f.FieldName.ToLower().Trim() == fv.FieldName.ToLower().Trim()).SingleOrDefault();
          if (correspondingField != null) {
            string columnName = regex.Replace(correspondingField.Value ?? string.Empty, string.Empty).ToLower();
            // SingleOrDefault throws if more than one alias matches the same stripped name.
            TzDSStringAlias sqlAlias = aliases.Where(a => a.LocName.ToLower() == columnName || a.Aliases.Count(aa => aa.ToLower() == columnName) > 0).SingleOrDefault();
            if (sqlAlias != null && !metadatas.ContainsKey(sqlAlias.ColumnName)) {
              metadatas.Add(sqlAlias.ColumnName, fv.Value);
            }
          }
        }
      }
      return metadatas;
    }

    public Dictionary<string, string> GetTransactionMetaData(IDMSTransactionFileSettings dmsSettings, ISettings fileSettings) {
      // Transaction counterpart of GetInvoiceMetaData, using transaction aliases.
      return GetDocumentMetadata(dmsSettings, fileSettings, new TzTransactionDSStringBuilder());
    }
  }
}
