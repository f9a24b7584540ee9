/*
 * Adds the current client's country codes, sorted by code, to the zip code view's base schema
 * output. The table is sent only if the select succeeds.
 */
using System.Data;
using IxtaVik;

namespace JalraRex {
  class TzZipCodeDVManager : TzDBDataViewManager {
    internal TzZipCodeDVManager(TzNetClient TZ_CI) : base(TZ_CI) {}

    protected override TzDataViewEnum DataViewType {
      get {
        return TzDataViewEnum.ZipCodeDataView;
      }
    }

    internal override TzCommandError FillSchema() {
      TzDBManager dbm = new TzDBManager(TZ_CI, false);
      TzCommandError cError = base.FillSchema();
      if(cError != TzCommandError.None)
        return cError;

      dbm.Table = TzTable.General_RptCountries;
      // Only the country code column is selected; the foreign field filter is left as the manager
      // set it up.
      dbm.SelFlt = dbm.SelFlt.Empty | TzCountryFilter.CountryCode;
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
