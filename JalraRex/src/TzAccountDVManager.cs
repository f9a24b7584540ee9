/*
 * Builds the schema output for the account view. The base schema is filled first. The method then
 * reads two tables: the accounts that pass the view's own filter criteria, and the current
 * client's currency codes. Both tables are added to the client's output only after every query has
 * succeeded, and the first failing step's error is returned.
 */
using System.Data;
using IxtaVik;

namespace JalraRex {
  /// <summary>
  /// Account view. Sends the accounts of the view's filter and the client's currency codes.
  /// </summary>
  class TzAccountDVManager : TzDBDataViewManager {
    internal TzAccountDVManager(TzNetClient TZ_CI) : base(TZ_CI) {}
    protected override TzDataViewEnum DataViewType {
      get {
        return TzDataViewEnum.AccountDataView;
      }
    }

    internal override TzCommandError FillSchema() {
      TzDBManager dbm = new TzDBManager(TZ_CI, false);
      TzCommandError cError = base.FillSchema();
      if(cError != TzCommandError.None)
        return cError;

      // The accounts that the view's filter lets through.
      TzDBManager accountDbm = new TzDBManager(TZ_CI);
      cError = FillDBManagerCriteria(accountDbm);
      if(cError != TzCommandError.None)
        return cError;
      DataTable cAccountTable = null;
      cError = OnAT.GetAccountTable(TZ_CI, accountDbm, TzTransactionType.None, null, false, true, null, ref cAccountTable);
      if(cError != TzCommandError.None)
        return cError;

      dbm.Table = TzTable.General_Currency;
      // Selects only the currency code column with no foreign fields, for the current client,
      // sorted by code.
      dbm.SelFlt = dbm.SelFlt.Empty | TzCurrencyFilter.CurrencyCode;
      dbm.FrnFlt = dbm.FrnFlt.Empty;
      dbm.Criteria.Add(TzCurrencyFilter.Client, TzSQLOperator.Equal, TZ_CI.ClientID, true);
      dbm.Order.Add(TzCurrencyFilter.CurrencyCode);
      DataTable cCurrencyTable = null;
      cError = dbm.dbSelect(out cCurrencyTable);
      if(cError != TzCommandError.None)
        return cError;

      // Output tables are added only here, so a failed select earlier returns before either table
      // reaches the output.
      TZ_CI.AddOutTable(cAccountTable, null, true);
      TZ_CI.AddOutTable(cCurrencyTable, null, true);

      return cError;
    }
  }
}
