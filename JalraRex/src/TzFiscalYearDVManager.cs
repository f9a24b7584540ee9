/*
 * Fiscal year view manager that always sends its schema. After the base schema succeeds, it adds
 * the full account table to the client's output.
 */
using System.Data;
using IxtaVik;

namespace JalraRex {
  class TzFiscalYearDVManager : TzDBDataViewManager {
    internal TzFiscalYearDVManager(TzNetClient TZ_CI) : base(TZ_CI) {}

    /// <summary>
    /// Forces schema output for this view regardless of the base default.
    /// </summary>
    protected override bool AlwaysWithSchema { get { return true; } }

    protected override TzDataViewEnum DataViewType {
      get {
        return TzDataViewEnum.FiscalYearDataView;
      }
    }

    internal override TzCommandError FillSchema() {
      TzCommandError cError = base.FillSchema();
      if(cError != TzCommandError.None)
        return cError;

      TzDBManager dbm = new TzDBManager(TZ_CI, false);

      DataTable cAccountTable = null;
      // Requests the full account type; an error stops the fill before anything is added.
      cError = OnAT.GetAccountTable(TZ_CI, TzAccountTypeEnum.Full, ref cAccountTable);
      if(cError != TzCommandError.None)
        return cError;

      TZ_CI.AddOutTable(cAccountTable, null, true);

      return cError;
    }
  }
}
