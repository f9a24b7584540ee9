/*
 * Declares the reminder metadata. A data view over the reminder filters (declared elsewhere) sets
 * which reminder columns are selected, ordered or filtered. A detail table links each reminder to
 * its invoices with a per-invoice level. A fee table holds per-client reminder levels, with days
 * and fee, plus its own data view. Detail and fee each have base and Frn filters, in the same
 * layout as the recurrent-posting enums.
 */
using System;

namespace IxtaVik {
  /// <summary>
  /// The select positions run from 0 (partyNum) to 5 (isPrinted). The address and party columns use
  /// -1.
  /// </summary>
  public enum TzReminderDataView {

    [TzItem (TzReminderFilter.reminderID)]
    [TzSelectField (true, false, -1)]
    reminderID,

    /// <summary>
    /// partyNum and partyShortName each name currencyCode as a further order key.
    /// </summary>
    [TzItem (TzReminderFrnFilter.partyNum)]
    [TzSelectField (true, 0)]
    [TzCriteriaField (TzFilterDependentType.Client), TzOrderField (TzReminderDataView.currencyCode)]
    partyNum,

    [TzItem (TzReminderFrnFilter.partyShortName)]
    [TzSelectField (true, 1)]
    [TzOrderField (TzReminderDataView.currencyCode)]
    [TzTextCriteria (TzFilterDependentType.Client)]
    partyShortName,

    /// <summary>
    /// reminderDate is the only member here that passes two flags to TzOrderField, (true, false).
    /// </summary>
    [TzItem (TzReminderFilter.reminderDate)]
    [TzSelectField (true, 3)]
    [TzOrderField (true, false)]
    [TzDateTimeJockerCriteria]
    reminderDate,

    [TzItem (TzReminderFilter.reminderLevel)]
    [TzSelectField (true, 4)]
    [TzOrderField]
    [TzCriteriaField (TzFilterDependentType.Client)]
    reminderLevel,

    [TzItem (TzReminderFilter.isPrinted)]
    [TzSelectField (true, 5)]
    [TzOrderField]
    [TzCriteriaField (TzFilterDependentType.Client)]
    isPrinted,

    [TzSelectField (true, 2)]
    [TzOrderField]
    [TzCriteriaField (TzFilterDependentType.Client)]
    [TzItem (TzReminderFrnFilter.currencyCode)]
    currencyCode,

    [TzOrderField]
    [TzCriteriaField (TzFilterDependentType.Client)]
    [TzItem (TzReminderFrnFilter.freePartyNum)]
    [TzSelectField (false, false, -1)]
    freePartyNum,

    [TzItem (TzReminderFrnFilter.partyCountry)]
    [TzSelectField (true, false, -1)]
    [TzOrderField]
    [TzCriteriaField (TzFilterDependentType.Client)]
    partyCountry,

    [TzItem (TzReminderFrnFilter.partyLine1)]
    [TzSelectField (true, false, -1)]
    [TzOrderField]
    [TzCriteriaField (TzFilterDependentType.Client)]
    partyLine1,

    [TzItem (TzReminderFrnFilter.partyLine2)]
    [TzSelectField (true, false, -1)]
    [TzOrderField]
    [TzCriteriaField (TzFilterDependentType.Client)]
    partyLine2,

    /// <summary>
    /// isMaxReminder can be used as a criterion but has no select or order attribute.
    /// </summary>
    [TzItem (TzReminderFrnFilter.isMaxReminder)]
    [TzCriteriaField (TzFilterDependentType.Client)]
    isMaxReminder,
  }



  /// <summary>
  /// Values run from reminderDetailID = 0 to reminderLevel = 3, then ceInvoiceFID = 4. The aliases
  /// reuse 2 and 1.
  /// </summary>
  [TzSetupTable (TzTable.ReminderDetail)]
  public enum TzReminderDetailFilter {

    [TzDescription ("ReminderDetail unique identifier", TzRequieredState.requiered)]
    [TzField ("reminderDetailID", TzFieldType.Guid)]
    reminderDetailID,

    /// <summary>
    /// reminderFID and invoiceFID are both marked TzCoincedenceField. Only the reminder join passes
    /// a remove constraint (Auto).
    /// </summary>
    [TzDescription ("Link to reminder", TzRequieredState.requiered)]
    [TzField ("reminderFID", TzFieldType.Guid)]
    [TzJoin (TzReminderFilter.reminderID, TzRemoveConstraint.Auto)]
    [TzExportField (TzExportFieldKind.AlwaysExportable)]
    [TzCoincedenceField]
    reminderFID,

    [TzDescription ("Link to invoice", TzRequieredState.requiered)]
    [TzField ("invoiceFID", TzFieldType.Guid), TzJoin (TzInvoiceFilter.invoiceID)]
    [TzCoincedenceField]
    invoiceFID,

    /// <summary>
    /// This level is stored per invoice line, separately from any level on the reminder.
    /// </summary>
    [TzDescription ("Level of invoice within reminder", TzRequieredState.requiered)]
    [TzField ("reminderLevel", TzFieldType.Integer0)]
    reminderLevel,
    ceInvoiceFID,
    InvoiceFID = invoiceFID,
    ReminderFID = reminderFID
  }
  
  [TzSetupTable (TzTable.ReminderDetail, true)]
  public enum TzReminderDetailFrnFilter {

    /// <summary>
    /// The client is read through the invoice link, not the reminder link. The reminder dates and
    /// isPrinted come through reminderFID.
    /// </summary>
    [TzReference ("clientFID", TzReminderDetailFilter.invoiceFID, TzInvoiceFilter.clientFID)]
    clientFID,

    [TzReference ("reminderDate", TzReminderDetailFilter.reminderFID, TzReminderFilter.reminderDate)]
    reminderDate,

    [TzReference ("reminderValueDate", TzReminderDetailFilter.reminderFID, TzReminderFilter.valueDate)]
    reminderValueDate,

    [TzReference ("invoiceFiscalYear", TzReminderDetailFilter.invoiceFID, TzInvoiceFrnFilter.fiscalYearFID)]
    invoiceFiscalYear,

    [TzReference ("invoiceDate", TzReminderDetailFilter.invoiceFID, TzInvoiceFilter.invoiceDate)]
    invoiceDate,

    [TzReference ("isPrinted", TzReminderDetailFilter.reminderFID, TzReminderFilter.isPrinted)]
    isPrinted,

    [TzReference ("invoiceNum", TzReminderDetailFilter.invoiceFID, TzInvoiceFilter.invoiceNum)]
    invoiceNum,

    [TzReference ("freeInvoiceNum", TzReminderDetailFilter.invoiceFID, TzInvoiceFilter.freeInvoiceNum)]
    freeInvoiceNum,
    FiscalYear,
    ClientFID = clientFID
  }

  /// <summary>
  /// Unlike the Guid identifiers of the detail table, the fee identifier is an Integer1m.
  /// </summary>
  [TzSetupTable (TzTable.ReminderFee)]
  public enum TzReminderFeeFilter {

    [TzDescription ("ReminderFee unique identifier", TzRequieredState.requiered)]
    [TzField ("reminderFeeID", TzFieldType.Integer1m)]
    reminderFeeID,

    [TzDescription ("Link to Client", TzRequieredState.optional)]
    [TzField ("clientFID", TzFieldType.Integer1m)]
    [TzJoin (TzClientFilter.clientID, TzRemoveConstraint.Auto)]
    [TzCoincedenceField]
    clientFID,

    /// <summary>
    /// The description calls dayorder the reminder level. It and clientFID are the two fields
    /// marked TzCoincedenceField.
    /// </summary>
    [TzDescription ("Reminder level", TzRequieredState.requiered)]
    [TzField ("dayorder", TzFieldType.Integer0)]
    [TzCoincedenceField]
    dayorder,

    [TzDescription ("Count of days before following reminder will run", TzRequieredState.requiered)]
    [TzField ("days", TzFieldType.Integer0)]
    days,

    [TzDescription ("Fee of reminder ", TzRequieredState.optional)]
    [TzField ("fee", TzFieldType.Decimal0)]
    fee,
    /// <summary>
    /// ReminderBarLevel gets value 5. ClientFID, ClientID and cmID all equal clientFID (1), and
    /// dayOrder equals dayorder (2), differing only in case.
    /// </summary>
    ReminderBarLevel,
    ClientFID = clientFID,
    ClientID = clientFID,
    cmID = clientFID,
    dayOrder = dayorder,
    ReminderFeeID = reminderFeeID
  }

  /// <summary>
  /// The select positions are 0 (dayorder), 1 (days) and 2 (fee). reminderFeeID is at -1.
  /// </summary>
  public enum TzReminderFeeDataView {

    [TzSelectField (true, false, -1)]
    [TzItem (TzReminderFeeFilter.reminderFeeID)]
    reminderFeeID,

    /// <summary>
    /// clientFID has only a TzItem, with no select, order or criteria attribute.
    /// </summary>
    [TzItem (TzReminderFeeFilter.clientFID)]
    clientFID,

    [TzCriteriaField (TzFilterDependentType.Client), TzOrderField]
    [TzItem (TzReminderFeeFilter.dayorder)]
    [TzSelectField (true, 0)]
    dayorder,

    [TzCriteriaField (TzFilterDependentType.Client), TzOrderField]
    [TzItem (TzReminderFeeFilter.days)]
    [TzSelectField (true, 1)]
    days,

    [TzItem (TzReminderFeeFilter.fee), TzSelectField (true, 2)]
    [TzOrderField]
    [TzCriteriaField (TzFilterDependentType.Client)]
    fee,
  }
}
