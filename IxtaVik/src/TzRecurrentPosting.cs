/*
 * Declares the recurrent-posting metadata as three attribute-annotated enums.
 * TzRecurrentPostingFilter lists the posting's own columns and their joins.
 * TzRecurrentPostingFrnFilter lists columns reached through those joins or computed via criteria
 * filters. TzRecurrentPostingDataView picks members of both and marks which ones can be selected,
 * ordered or filtered. The enums depend on one another by member reference: a view item points at
 * a filter member, and a foreign member points at a local link field plus a column on the joined
 * table. Renaming or reordering members here therefore ripples into the attributes that cite them.
 */
using System;

namespace IxtaVik {
  /// <summary>
  /// Members carry no explicit values, so they are numbered in declaration order from
  /// recurrentPostingID = 0 to postingTypeFID = 13. Inserting a member anywhere above renumbers
  /// every later member and alias.
  /// </summary>
  [TzSetupTable (TzTable.RecurrentPosting)]
  public enum TzRecurrentPostingFilter {

    [TzDescription ("Recurrent posting unique identifier", TzRequieredState.optional)]
    [TzField ("recurrentPostingID", TzFieldType.Guid)]
    recurrentPostingID,

    /// <summary>
    /// Links the posting to its parent recurrent transaction. The Frn enum reaches the
    /// transaction's client, dates, user and accounts through this field, so it is the path for
    /// most foreign columns.
    /// </summary>
    [TzDescription ("Link to transaction", TzRequieredState.requiered)]
    [TzField ("recurrentTransactionFID", TzFieldType.Guid)]
    [TzJoin (TzRecurrentTransactionFilter.recurrentTransactionID, TzRemoveConstraint.Auto)]
    [TzExportField (TzExportFieldKind.AlwaysExportable)]
    recurrentTransactionFID,

    /// <summary>
    /// The join target sits on the same line as the field, and its remove constraint is Abort, not
    /// the Auto used for the transaction link.
    /// </summary>
    [TzDescription ("Link toorigin  invoice", TzRequieredState.requiered)]
    [TzField ("invoiceFID", TzFieldType.Guid), TzJoin (TzInvoiceFilter.invoiceID, TzRemoveConstraint.Abort)]
    [TzExportField (TzExportFieldKind.AlwaysExportable)]
    invoiceFID,

    /// <summary>
    /// Account links are Integer1m, while the posting, transaction and invoice links above are
    /// Guid.
    /// </summary>
    [TzDescription ("Link to account", TzRequieredState.requiered)]
    [TzField ("accountFID", TzFieldType.Integer1m)]
    [TzJoin (TzAccountFilter.accountID)]
    accountFID,

    /// <summary>
    /// accountFID already joins TzAccountFilter.accountID, so this second join to the same key is
    /// given the extra name "Contra". The -1 case in the description is rendered by the
    /// contraAccount expression in the Frn enum.
    /// </summary>
    [TzDescription ("Link to contra account if  = -1 then 'Div.'", TzRequieredState.both)]
    [TzField ("contraAccountFID", TzFieldType.Integer1m)]
    [TzJoin (TzAccountFilter.accountID, "Contra")]
    contraAccountFID,

    [TzDescription ("Link to cost center", TzRequieredState.both)]
    [TzField ("costCenterFID", TzFieldType.Integer1m)]
    [TzJoin (TzCostCenterFilter.costcenterID)]
    costCenterFID,

    /// <summary>
    /// amount and fcAmount use Decimal0, while exchangeRate below uses Decimal1.
    /// </summary>
    [TzDescription ("Amount of posting", TzRequieredState.requiered)]
    [TzField ("amount", TzFieldType.Decimal0)]
    amount,

    [TzDescription ("Amount of recurrent posting in foreign currency", TzRequieredState.requiered)]
    [TzField ("fcAmount", TzFieldType.Decimal0)]
    fcAmount,

    [TzDescription ("Exchange rate of recurrent posting (If posting in foreign currency)", TzRequieredState.both)]
    [TzField ("exchangeRate", TzFieldType.Decimal1)]
    exchangeRate,

    /// <summary>
    /// The text (up to 255) and freeCode (up to 13) fields are the only members of this enum marked
    /// as anonymized.
    /// </summary>
    [TzDescription ("Recurrent posting text", TzRequieredState.optional)]
    [TzField ("text", TzFieldType.String, 0, 255)]
    [TzAnonymizedField]
    text,

    /// <summary>
    /// Here TzField comes before TzDescription, unlike the other members. Attribute order in C#
    /// does not change which attributes apply.
    /// </summary>
    [TzField ("freeCode", TzFieldType.String, 0, 13)]
    [TzDescription ("Free code of posting", TzRequieredState.optional)]
    [TzLocalization (34619, "free code")]
    [TzAnonymizedField]
    freeCode,

    /// <summary>
    /// The description maps true to debit (1) and false to credit (0).
    /// </summary>
    [TzDescription ("Shows is posting debit (true = 1) or credit (false = 0)", TzRequieredState.requiered)]
    [TzField ("isDebit", TzFieldType.False)]
    isDebit,

    [TzDescription ("Index of recurrent posting within recurrent transaction", TzRequieredState.both)]
    [TzField ("postingIndex", TzFieldType.Integer0)]
    postingIndex,

    /// <summary>
    /// The description lists the type codes 1 to 8, from Compound = 1 to SubPosting = 8.
    /// </summary>
    [TzDescription ("Type of posting(Compound = 1, Invoice = 2, Payment = 3, WriteOff = 4, Discount = 5, Fee = 6, Difference = 7, SubPosting = 8)", TzRequieredState.requiered)]
    [TzField ("postingTypeFID", TzFieldType.Integer1)]
    postingTypeFID,
    /// <summary>
    /// These bare members carry no attributes and continue the numbering: BookingText = 14 through
    /// TransactionFID = 27.
    /// </summary>
    BookingText,
    CostFID,
    CounterAccountFID,
    Currency,
    EAmount,
    Empty,
    ID,
    IncomeFlag,
    MwstFID,
    RecurrentInvoiceFID,
    ReferenceID,
    TaxKey,
    TaxKeyFID,
    TransactionFID,
    /// <summary>
    /// Each alias shares its value with the lowercase member, e.g. Amount == amount == 6, and
    /// RecurrentTransactionFID == recurrentTransactionFID == 1. Enum.ToString on such a value may
    /// return either name, and only the lowercase member has attributes.
    /// </summary>
    AccountFID = accountFID,
    Amount = amount,
    PostingIndex = postingIndex,
    RecurrentTransactionFID = recurrentTransactionFID
  }

  /// <summary>
  /// Same table as TzRecurrentPostingFilter, with the extra true flag. Most members are TzReference
  /// entries of the form (column name, local link field, target member). The rest are TzField
  /// entries computed through a TzCriteriaFilter.
  /// </summary>
  [TzSetupTable (TzTable.RecurrentPosting, true)]
  public enum TzRecurrentPostingFrnFilter {

    /// <summary>
    /// The client is not stored on the posting; it is read from the parent transaction through
    /// recurrentTransactionFID.
    /// </summary>
    [TzReference ("clientFID", TzRecurrentPostingFilter.recurrentTransactionFID, TzRecurrentTransactionFilter.clientFID)]
    clientFID,

    /// <summary>
    /// The member name invoiceFiscalYearFID differs from its column name fiscalYearFID, which is
    /// read from the invoice's Frn enum.
    /// </summary>
    [TzReference ("fiscalYearFID", TzRecurrentPostingFilter.invoiceFID, TzInvoiceFrnFilter.fiscalYearFID)]
    invoiceFiscalYearFID,

    [TzReference ("dateValue", TzRecurrentPostingFilter.recurrentTransactionFID, TzRecurrentTransactionFilter.dateValue)]
    dateValue,

    [TzReference ("dateFrom", TzRecurrentPostingFilter.recurrentTransactionFID, TzRecurrentTransactionFilter.dateFrom)]
    dateFrom,

    [TzReference ("dateUntil", TzRecurrentPostingFilter.recurrentTransactionFID, TzRecurrentTransactionFilter.dateUntil)]
    dateUntil,

    [TzReference ("docType", TzRecurrentPostingFilter.recurrentTransactionFID, TzRecurrentTransactionFilter.docType)]
    [TzLocalization (34600, "Doc. type")]
    docType,

    [TzReference ("modifyDate", TzRecurrentPostingFilter.recurrentTransactionFID, TzRecurrentTransactionFilter.modifyDate)]
    modifyDate,

    /// <summary>
    /// Two hops: this reference targets TzRecurrentTransactionFrnFilter.userName, which itself goes
    /// through the transaction's userFID to the user account name.
    /// </summary>
    [TzReference ("userName", TzRecurrentPostingFilter.recurrentTransactionFID, TzRecurrentTransactionFrnFilter.userName)]
    [TzDescription ("Name of linked user", TzRequieredState.optional)]
    [TzLocalization (34620, "user name")]
    userName,

    /// <summary>
    /// The party and invoice fields from here through invoiceText are all reached through
    /// invoiceFID. partyNum, invoiceNum, freeInvoiceNum and invoiceText are also marked as
    /// validation fields.
    /// </summary>
    [TzReference ("partyNum", TzRecurrentPostingFilter.invoiceFID, TzInvoiceFrnFilter.partyNum)]
    [TzDescription ("Number of linked invoice party", TzRequieredState.optional)]
    [TzValidationField]
    partyNum,

    [TzReference ("partyName", TzRecurrentPostingFilter.invoiceFID, TzInvoiceFrnFilter.partyName)]
    [TzDescription ("Name of linked invoice party", TzRequieredState.optional)]
    partyName,

    [TzReference ("partyShortName", TzRecurrentPostingFilter.invoiceFID, TzInvoiceFrnFilter.partyShortName)]
    [TzDescription ("Short name of linked invoice party", TzRequieredState.optional)]
    partyShortName,

    [TzReference ("invoiceNum", TzRecurrentPostingFilter.invoiceFID, TzInvoiceFilter.invoiceNum)]
    [TzDescription ("Number of linked invoice", TzRequieredState.optional)]
    [TzValidationField]
    invoiceNum,

    [TzReference ("freeInvoiceNum", TzRecurrentPostingFilter.invoiceFID, TzInvoiceFilter.freeInvoiceNum)]
    [TzDescription ("Free Number of linked invoice", TzRequieredState.optional)]
    [TzValidationField]
    freeInvoiceNum,

    [TzReference ("invoiceText", TzRecurrentPostingFilter.invoiceFID, TzInvoiceFilter.text)]
    [TzDescription ("Text of linked invoice", TzRequieredState.optional)]
    [TzValidationField]
    invoiceText,

    [TzReference ("costCenterCode", TzRecurrentPostingFilter.costCenterFID, TzCostCenterFilter.code)]
    costCenterCode,

    /// <summary>
    /// Currency comes from the posting's account (accountFID), not from a column on the posting. So
    /// currencyFID, currencyCode and currencyUnit all follow the account.
    /// </summary>
    [TzReference ("currencyFID", TzRecurrentPostingFilter.accountFID, TzAccountFilter.currencyFID)]
    currencyFID,

    [TzReference ("currencyCode", TzRecurrentPostingFilter.accountFID, TzAccountFrnFilter.currencyCode)]
    currencyCode,

    [TzReference ("accountCode", TzRecurrentPostingFilter.accountFID, TzAccountFrnFilter.code)]
    [TzDescription ("Code of linked account", TzRequieredState.optional)]
    [TzValidationField]
    accountCode,

    [TzReference ("accountName", TzRecurrentPostingFilter.accountFID, TzAccountFrnFilter.name)]
    accountName,

    /// <summary>
    /// Uses an expression template: the referenced account code fills &lt;?&gt;, and IsNull returns
    /// 'Div.' when there is no joined code. This matches the -1 note on contraAccountFID.
    /// </summary>
    [TzReference ("contraAccount","IsNull(<?>, 'Div.')", TzRecurrentPostingFilter.contraAccountFID, TzAccountFrnFilter.code)]
    contraAccount,

    [TzReference ("currencyUnit", TzRecurrentPostingFilter.accountFID, TzAccountFrnFilter.currencyUnit)]
    currencyUnit,

    /// <summary>
    /// debitAmount and creditAmount are declared as Decimal1 fields with their own criteria
    /// filters, not as references, so no link field is named for them.
    /// </summary>
    [TzField ("debitAmount", TzFieldType.Decimal1, TzCriteriaFilter.recurrentDebitAmount)]
    debitAmount,

    [TzField ("creditAmount", TzFieldType.Decimal1, TzCriteriaFilter.recurrentCreditAmount)]
    creditAmount,

    /// <summary>
    /// Both codes come from TzRecurrentTransactionFrnFilter, whose own references wrap the code in
    /// IsNull(&lt;?&gt;, ''). An unset account therefore yields an empty string.
    /// </summary>
    [TzReference ("deferralAccountCode", TzRecurrentPostingFilter.recurrentTransactionFID, TzRecurrentTransactionFrnFilter.deferralAccountCode)]
    deferralAccountCode,

    [TzReference ("accrualAccountCode", TzRecurrentPostingFilter.recurrentTransactionFID, TzRecurrentTransactionFrnFilter.accrualAccountCode)]
    accrualAccountCode,

    /// <summary>
    /// isExecuted and transactionPersonRoleFID point at criteria-filter fields on the transaction's
    /// Frn enum, not at stored transaction columns.
    /// </summary>
    [TzReference ("isExecuted", TzRecurrentPostingFilter.recurrentTransactionFID, TzRecurrentTransactionFrnFilter.isExecuted)]
    isExecuted,

    [TzReference ("transactionPersonRoleFID", TzRecurrentPostingFilter.recurrentTransactionFID, TzRecurrentTransactionFrnFilter.personRoleFID)]
    transactionPersonRoleFID,

    /// <summary>
    /// lastExecutionDate, accrualAmount and accrualFCAmount are computed through recurrent_*
    /// criteria filters. The two accrual amounts mirror the Decimal0 type of amount and fcAmount.
    /// </summary>
    [TzField ("lastExecutionDate", TzFieldType.SqlDateMin, TzCriteriaFilter.recurrent_lastExecutionDate)]
    lastExecutionDate,

    [TzField ("accrualAmount", TzFieldType.Decimal0, TzCriteriaFilter.recurrent_accrualAmount)]
    accrualAmount,

    [TzField ("accrualFCAmount", TzFieldType.Decimal0, TzCriteriaFilter.recurrent_accrualFCAmount)]
    accrualFCAmount,

    /// <summary>
    /// docNum and numRangeFID pass an extra false flag to TzField, as the legacy string date fields
    /// in the transaction Frn enum do.
    /// </summary>
    [TzField ("docNum", TzFieldType.Integer1m, false)]
    docNum,

    [TzField ("numRangeFID", TzFieldType.Integer1m, false)]
    numRangeFID,
    /// <summary>
    /// These trailing members carry no attributes. ClientFID is an alias sharing clientFID's value,
    /// which is 0 in this enum.
    /// </summary>
    FiscalYear,
    IsDeleted,
    NextPostingDate,
    RecurrentPostingGenerationSourceFilter,
    ValidFromDate,
    ValidToDate,
    ClientFID = clientFID
  }

  /// <summary>
  /// Has no TzSetupTable. Each member maps through TzItem to a member of either the base or the Frn
  /// posting filter. The numbers in TzSelectField run from 0 to 22 but are not in declaration order
  /// (dateFrom is 0, deferralAccountCode 3, docType 5). Moving members does not change those
  /// numbers.
  /// </summary>
  public enum TzRecurrentPostingDataView {

    /// <summary>
    /// The identifier and other technical columns use TzSelectField(true, false, -1), the same
    /// three-argument form used for postingTypeFID and transactionPersonRoleFID.
    /// </summary>
    [TzItem ( TzRecurrentPostingFilter.recurrentPostingID)]
    [TzSelectField (true, false, -1)]
    recurrentPostingID,

    [TzOrderField]
    [TzCriteriaField (TzFilterDependentType.Client)]
    [TzItem (TzRecurrentPostingFilter.recurrentTransactionFID)]
    [TzSelectField (true, false, -1)]
    recurrentTransactionFID,

    /// <summary>
    /// This is the only view member with TzLinkCriteria rather than TzCriteriaField, and it has no
    /// TzSelectField.
    /// </summary>
    [TzItem (TzRecurrentPostingFilter.costCenterFID)]
    [TzLinkCriteria (TzFilterDependentType.Client)]
    costCenterFID,

    [TzItem (TzRecurrentPostingFrnFilter.currencyFID)]
    [TzSelectField (true, false, -1)]
    currencyFID,

    [TzCriteriaField (TzFilterDependentType.Client)]
    [TzItem (TzRecurrentPostingFilter.amount)]
    [TzSelectField (true, true, -1)]
    amount,

    [TzItem (TzRecurrentPostingFilter.isDebit)]
    [TzSelectField (true, false, -1)]
    isDebit,

    [TzOrderField]
    [TzItem (TzRecurrentPostingFilter.postingIndex)]
    [TzSelectField (true, false, -1)]
    postingIndex,

    /// <summary>
    /// Each date names recurrentTransactionFID and postingIndex as further order keys after itself.
    /// The first key is taken from the filter enum and the second from this view enum.
    /// </summary>
    [TzDateTimeJockerCriteria]
    [TzItem (TzRecurrentPostingFrnFilter.dateFrom)]
    [TzSelectField (true, true, 0)]
    [TzOrderField (TzRecurrentPostingFilter.recurrentTransactionFID, TzRecurrentPostingDataView.postingIndex)]
    dateFrom,

    [TzDateTimeJockerCriteria]
    [TzItem (TzRecurrentPostingFrnFilter.dateUntil)]
    [TzSelectField (true, true, 1)]
    [TzOrderField (TzRecurrentPostingFilter.recurrentTransactionFID, TzRecurrentPostingDataView.postingIndex)]
    dateUntil,

    [TzDateTimeJockerCriteria]
    [TzItem (TzRecurrentPostingFrnFilter.dateValue)]
    [TzSelectField (true, true, 2)]
    [TzOrderField (TzRecurrentPostingFilter.recurrentTransactionFID, TzRecurrentPostingDataView.postingIndex)]
    dateValue,

    /// <summary>
    /// docType and text use TzTextCriteria instead of TzCriteriaField; only docType passes the
    /// extra true.
    /// </summary>
    [TzOrderField]
    [TzTextCriteria (TzFilterDependentType.Client, true)]
    [TzItem (TzRecurrentPostingFrnFilter.docType)]
    [TzSelectField (true, 5)]
    docType,

    [TzOrderField]
    [TzItem (TzRecurrentPostingFrnFilter.accountCode)]
    [TzCriteriaField (TzFilterDependentType.Client)]
    [TzSelectField (true, 6)]
    accountCode,

    [TzOrderField]
    [TzItem (TzRecurrentPostingFrnFilter.contraAccount)]
    [TzCriteriaField (TzFilterDependentType.Client)]
    [TzSelectField (true, 7)]
    contraAccount,

    [TzOrderField]
    [TzItem (TzRecurrentPostingFrnFilter.costCenterCode)]
    [TzCriteriaField (TzFilterDependentType.Client)]
    [TzSelectField (false, 8)]
    costCenterCode,

    [TzOrderField]
    [TzItem (TzRecurrentPostingFilter.text)]
    [TzSelectField (true, 9)]
    [TzTextCriteria (TzFilterDependentType.Client)]
    text,

    [TzOrderField]
    [TzItem (TzRecurrentPostingFrnFilter.currencyCode)]
    [TzCriteriaField (TzFilterDependentType.Client)]
    [TzSelectField (false, 10)]
    currencyCode,

    [TzOrderField]
    [TzItem (TzRecurrentPostingFrnFilter.debitAmount)]
    [TzCriteriaField (TzFilterDependentType.Client)]
    [TzSelectField (true, 11)]
    debitAmount,

    [TzOrderField]
    [TzItem (TzRecurrentPostingFrnFilter.creditAmount)]
    [TzCriteriaField (TzFilterDependentType.Client)]
    [TzSelectField (true, 12)]
    creditAmount,

    [TzOrderField]
    [TzItem (TzRecurrentPostingFilter.exchangeRate)]
    [TzCriteriaField (TzFilterDependentType.Client)]
    [TzSelectField (true, true, -1)]
    exchangeRate,

    [TzOrderField]
    [TzItem (TzRecurrentPostingFilter.fcAmount)]
    [TzCriteriaField (TzFilterDependentType.Client)]
    [TzSelectField (true, true, -1)]
    fcAmount,

    [TzOrderField]
    [TzItem (TzRecurrentPostingFilter.freeCode)]
    [TzCriteriaField (TzFilterDependentType.Client)]
    [TzSelectField (false, 15)]
    freeCode,

    /// <summary>
    /// The later order fields pass two false flags, and both extra keys come from this view enum.
    /// </summary>
    [TzOrderField (false, false, TzRecurrentPostingDataView.recurrentTransactionFID, TzRecurrentPostingDataView.postingIndex)]
    [TzItem (TzRecurrentPostingFrnFilter.userName)]
    [TzCriteriaField (TzFilterDependentType.Client)]
    [TzSelectField (false, 16)]
    userName,

    [TzOrderField (false, false, TzRecurrentPostingDataView.recurrentTransactionFID, TzRecurrentPostingDataView.postingIndex)]
    [TzDateTimeJockerCriteria]
    [TzItem (TzRecurrentPostingFrnFilter.modifyDate)]
    [TzSelectField (false, 17)]
    modifyDate,

    [TzOrderField (false, false, TzRecurrentPostingDataView.recurrentTransactionFID, TzRecurrentPostingDataView.postingIndex)]
    [TzItem (TzRecurrentPostingFrnFilter.deferralAccountCode)]
    [TzCriteriaField (TzFilterDependentType.Client)]
    [TzSelectField (true, 3)]
    deferralAccountCode,

    [TzOrderField (false, false, TzRecurrentPostingDataView.recurrentTransactionFID, TzRecurrentPostingDataView.postingIndex)]
    [TzItem (TzRecurrentPostingFrnFilter.accrualAccountCode)]
    [TzCriteriaField (TzFilterDependentType.Client)]
    [TzSelectField (true, 4)]
    accrualAccountCode,

    [TzItem (TzRecurrentPostingFilter.postingTypeFID)]
    [TzSelectField (true, false, -1)]
    postingTypeFID,

    [TzItem (TzRecurrentPostingFrnFilter.isExecuted)]
    [TzSelectField (true, true, -1)]
    isExecuted,

    /// <summary>
    /// invoiceFID is declared with TzSelectField(false, false, -1) and carries no order or criteria
    /// attributes.
    /// </summary>
    [TzSelectField (false, false, -1)]
    [TzItem (TzRecurrentPostingFilter.invoiceFID)]
    invoiceFID,

    /// <summary>
    /// The select and order attributes share one bracket here; splitting them would not change what
    /// is applied.
    /// </summary>
    [TzItem (TzRecurrentPostingFrnFilter.invoiceNum)]
    [TzCriteriaField (TzFilterDependentType.Client)]
    [TzSelectField (true, true, 18), TzOrderField (false, false, TzRecurrentPostingDataView.recurrentTransactionFID, TzRecurrentPostingDataView.postingIndex)]
    invoiceNum,

    [TzItem (TzRecurrentPostingFrnFilter.freeInvoiceNum)]
    [TzCriteriaField (TzFilterDependentType.Client)]
    [TzSelectField (true, true, 19), TzOrderField (false, false, TzRecurrentPostingDataView.recurrentTransactionFID, TzRecurrentPostingDataView.postingIndex)]
    freeInvoiceNum,

    [TzOrderField (false, false, TzRecurrentPostingDataView.recurrentTransactionFID, TzRecurrentPostingDataView.postingIndex)]
    [TzItem (TzRecurrentPostingFrnFilter.transactionPersonRoleFID)]
    [TzCriteriaField (TzFilterDependentType.Client)]
    [TzSelectField (true, false, -1)]
    transactionPersonRoleFID,

    /// <summary>
    /// The last three columns come from the criteria-filter fields in the Frn enum (positions 20 to
    /// 22), so they have no base column.
    /// </summary>
    [TzDateTimeJockerCriteria]
    [TzItem (TzRecurrentPostingFrnFilter.lastExecutionDate)]
    [TzSelectField (true, 20)]
    lastExecutionDate,

    [TzItem (TzRecurrentPostingFrnFilter.accrualAmount)]
    [TzSelectField (true, true, 21)]
    accrualAmount,

    [TzItem (TzRecurrentPostingFrnFilter.accrualFCAmount)]
    [TzSelectField (true, true, 22)]
    accrualFCAmount,
  }
}
