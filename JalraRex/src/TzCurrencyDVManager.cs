/*
 * Extends the currency view's schema with an account table. The table is fetched after the base
 * schema succeeds and is added to the client's output.
 */
using System.Data;
using IxtaVik;

namespace JalraRex {
  class TzCurrencyDVManager : TzDBDataViewManager {
    internal TzCurrencyDVManager(TzNetClient TZ_CI) : base(TZ_CI) {}

    protected override TzDataViewEnum DataViewType {
      get {
        return TzDataViewEnum.CurrencyDataView;
      }
    }

    internal override TzCommandError FillSchema() {
      TzDBManager dbm = new TzDBManager(TZ_CI, false);
      TzCommandError cError = base.FillSchema();
      if(cError != TzCommandError.None)
        return cError;

      DataTable cAccountTable = null;
      // Passes null and false to this account table overload; whatever the call puts into the
      // table is sent as is.
      cError = OnAT.GetAccountTable(TZ_CI, null, false, ref cAccountTable);
      if(cError != TzCommandError.None)
        return cError;

      TZ_CI.AddOutTable(cAccountTable, null, true);

      return cError;
    }
  }
}
