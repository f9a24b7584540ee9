/*
 * Adds the current client's countries, as ID and country code sorted by code, to the base schema
 * output of the bank view. The table is added only if the select succeeds.
 */
using System.Data;
using IxtaVik;

namespace JalraRex {
  class TzBankDVManager : TzDBDataViewManager {
    internal TzBankDVManager(TzNetClient TZ_CI) : base(TZ_CI) {}

    protected override TzDataViewEnum DataViewType {
      get {
        return TzDataViewEnum.BankDataView;
      }
    }

    internal override TzCommandError FillSchema() {
      TzDBManager dbm = new TzDBManager(TZ_CI, false);
      TzCommandError cError = base.FillSchema();
      if(cError != TzCommandError.None)
        return cError;

      // Reads from the report countries table, limited to the current client.
      dbm.Table = TzTable.General_RptCountries;
      dbm.SelFlt = dbm.SelFlt.Empty |
         TzCountryFilter.ID |
         TzCountryFilter.CountryCode;
      dbm.FrnFlt = dbm.FrnFlt.Empty;
      dbm.Criteria.Add(TzCountryFilter.Client, TzSQLOperator.Equal, TZ_CI.ClientID, true);
      dbm.Order.Add(TzCountryFilter.CountryCode);
      DataTable cCountryTable = null;
      cError = dbm.dbSelect(out cCountryTable);
      if(cError != TzCommandError.None)
        return cError;

      TZ_CI.AddOutTable(cCountryTable, null, true);
      return cError;
    }
  }
}
