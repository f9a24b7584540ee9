/*
 * Declares the recurrent-transaction metadata: a base filter of stored columns and joins, and a
 * foreign filter of columns reached through those joins or computed by criteria filters. The
 * posting file reads this enum's dates, client, userName, account codes, isExecuted and
 * personRoleFID through each posting's recurrentTransactionFID.
 */
using System;

namespace IxtaVik {
  /// <summary>
  /// Implicit numbering runs from recurrentTransactionID = 0 to accrualAccountFID = 9.
  /// </summary>
  [TzSetupTable (TzTable.RecurrentTransaction)]
  public enum TzRecurrentTransactionFilter {

    [TzDescription ("Recurrent transaction unique identifier", TzRequieredState.requiered)]
    [TzField ("recurrentTransactionID", TzFieldType.Guid)]
    recurrentTransactionID,

    [TzDescription ("Link to Client", TzRequieredState.optional)]
    [TzField ("clientFID", TzFieldType.Integer1m)]
    [TzJoin (TzClientFilter.clientID, TzRemoveConstraint.Auto)]
    clientFID,

    /// <summary>
    /// The client join uses Auto, but the user join uses Resolve, a third remove constraint beside
    /// Auto and Abort.
    /// </summary>
    [TzDescription ("Link to user which edit recurrent transaction last time", TzRequieredState.optional)]
    [TzField ("userFID", TzFieldType.Integer1m)]
    [TzJoin (TzUserAccountFilter.userID, TzRemoveConstraint.Resolve)]
    userFID,

    [TzDescription ("Recurrent transaction document type", TzRequieredState.optional)]
    [TzField ("docType", TzFieldType.String, 0, 2)]
    docType,

    /// <summary>
    /// The dates are SqlDateMin fields. The string beginDate, endDate and valueDate in the Frn enum
    /// are described as their predecessors.
    /// </summary>
    [TzDescription ("Begin Date of recurrent transaction", TzRequieredState.both)]
    [TzField ("dateFrom", TzFieldType.SqlDateMin)]
    dateFrom,

    [TzDescription ("End Date of recurrent transaction", TzRequieredState.both)]
    [TzField ("dateUntil", TzFieldType.SqlDateMin)]
    dateUntil,

    [TzDescription ("Value Date of recurrent transaction", TzRequieredState.both)]
    [TzField ("dateValue", TzFieldType.SqlDateMin)]
    [TzLocalization (35702, "value date")]
    dateValue,

    /// <summary>
    /// modifyDate is the only DateTime field here and carries TzDateFieldIncrease(false).
    /// </summary>
    [TzDescription ("Date of last recurrent transaction modifying", TzRequieredState.optional)]
    [TzField ("modifyDate", TzFieldType.DateTime)]
    [TzDateFieldIncrease (false)]
    modifyDate,

    /// <summary>
    /// Both deferral and accrual join TzAccountFilter.accountID, so each join is given its own name
    /// ("Deferral", "Accrual") to tell the two apart.
    /// </summary>
    [TzDescription ("Link to deferral account which will used in posting", TzRequieredState.optional)]
    [TzField ("deferralAccountFID", TzFieldType.Integer1m)]
    [TzJoin (TzAccountFilter.accountID, "Deferral")]
    deferralAccountFID,

    [TzDescription ("Link to accrual account which will used in posting", TzRequieredState.optional)]
    [TzField ("accrualAccountFID", TzFieldType.Integer1m)]
    [TzJoin (TzAccountFilter.accountID, "Accrual")]
    accrualAccountFID,
    /// <summary>
    /// These bare members get values 10 to 18. The lowercase beginDate, endDate and valueDate here
    /// are separate from the Frn enum's members of the same names.
    /// </summary>
    AccountFID1,
    AccountFID2,
    beginDate,
    Description,
    endDate,
    RecurrentGuid,
    RecurrentTransactionFID,
    TimeStamp,
    valueDate,
    /// <summary>
    /// The aliases share values with their lowercase members, e.g. DateFrom == dateFrom == 4.
    /// </summary>
    ClientFID = clientFID,
    DateFrom = dateFrom,
    DateUntil = dateUntil,
    DateValue = dateValue,
    RecurrentTransactionID = recurrentTransactionID,
    UserFID = userFID
  }

  [TzSetupTable (TzTable.RecurrentTransaction, true)]
  public enum TzRecurrentTransactionFrnFilter {

    [TzReference ("userName", TzRecurrentTransactionFilter.userFID, TzUserAccountFilter.name)]
    [TzDescription ("Name of linked user", TzRequieredState.optional)]
    [TzValidationField]
    [TzLocalization (510135, "user name")]
    userName,

    /// <summary>
    /// An unset deferral or accrual account yields '' through IsNull, whereas the posting's
    /// contraAccount yields 'Div.'.
    /// </summary>
    [TzReference ("deferralAccountCode", "IsNull(<?>, '')", TzRecurrentTransactionFilter.deferralAccountFID, TzAccountFrnFilter.code)]
    [TzDescription ("Code of linked deferral account", TzRequieredState.optional)]
    [TzValidationField]
    deferralAccountCode,

    [TzReference ("accrualAccountCode", "IsNull(<?>, '')", TzRecurrentTransactionFilter.accrualAccountFID, TzAccountFrnFilter.code)]
    [TzDescription ("Code of linked accrual account", TzRequieredState.optional)]
    [TzValidationField]
    accrualAccountCode,

    /// <summary>
    /// These legacy date strings are typed String, 0 to 64 long, and marked required and validated.
    /// </summary>
    [TzDescription ("Previously Begin Date of recurrent transaction(stay for compatibility)", TzRequieredState.requiered)]
    [TzValidationField]
    [TzField ("beginDate", TzFieldType.String, 0, 64, false)]
    beginDate,

    [TzDescription ("Previously End Date of recurrent transaction(stay for compatibility)", TzRequieredState.requiered)]
    [TzField ("endDate", TzFieldType.String, 0, 64, false)]
    [TzValidationField]
    endDate,

    [TzDescription ("Previously Value Date of recurrent transaction(stay for compatibility)", TzRequieredState.requiered)]
    [TzField ("valueDate", TzFieldType.String, 0, 64, false)]
    [TzValidationField]
    valueDate,

    /// <summary>
    /// The flags and personRoleFID are computed through recurrent_* criteria filters and are not
    /// stored columns.
    /// </summary>
    [TzField ("isExecuted", TzFieldType.False, TzCriteriaFilter.recurrent_Executed)]
    isExecuted,

    [TzField ("isGenerated", TzFieldType.False, TzCriteriaFilter.recurrent_Generated)]
    isGenerated,

    [TzField ("personRoleFID", TzFieldType.Integer1, TzCriteriaFilter.recurrent_personRoleFID)]
    personRoleFID,
    /// <summary>
    /// The aliases map BeginDate, EndDate and ValueDate onto the legacy string members, values 3 to
    /// 5.
    /// </summary>
    IsLastGenerated,
    BeginDate = beginDate,
    EndDate = endDate,
    ValueDate = valueDate
  }
}
