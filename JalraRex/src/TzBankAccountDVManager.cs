/*
 * Fills the bank account view's schema with four lookup tables. These are the client's banks, its
 * bank connection settings, the account table, and the bank account types localised to the current
 * language and fiscal year. One manager instance is reconfigured for each select, and each step
 * returns its error as soon as it fails. All four tables are added to the output only after every
 * read has succeeded.
 */
using System.Data;
using IxtaVik;

namespace JalraRex {
  class TzBankAccountDVManager : TzDBDataViewManager {
    internal TzBankAccountDVManager(TzNetClient TZ_CI) : base(TZ_CI) {}

    protected override TzDataViewEnum DataViewType {
      get {
        return TzDataViewEnum.BankAccountDataView;
      }
    }

    internal override TzCommandError FillSchema() {
      TzDBManager dbm = new TzDBManager(TZ_CI, false);
      TzCommandError cError = base.FillSchema();
      if(cError != TzCommandError.None)
        return cError;

      // Bank identity and code columns for the current client, sorted by bank name.
      dbm.Table = TzTable.General_Bank;
      dbm.SelFlt = dbm.SelFlt.Empty |
         TzBankFilter.ID |
         TzBankFilter.Name |
         TzBankFilter.BankCode |
         TzBankFilter.SWIFTCode |
         TzBankFilter.BIC |
         TzBankFilter.Reference;
      dbm.FrnFlt = dbm.FrnFlt.Empty;
      dbm.Criteria.Add(TzBankFilter.Client, TzSQLOperator.Equal, TZ_CI.ClientID, true);
      dbm.Order.Add(TzBankFilter.Name);
      DataTable cBankTable = null;
      cError = dbm.dbSelect(out cBankTable);
      if(cError != TzCommandError.None)
        return cError;

      // The same manager is pointed at the connection settings table; only the server and id
      // columns are selected, sorted by server.
      dbm.Table = TzTable.General_BankConnectionSettings;
      dbm.SelFlt = dbm.SelFlt.Empty |
         TzBankConnectionSettingsFilter.Server |
         TzBankConnectionSettingsFilter.Id;
      dbm.Criteria.Add(TzBankConnectionSettingsFilter.Client, TzSQLOperator.Equal, TZ_CI.ClientID, true);
      dbm.Order.Add(TzBankConnectionSettingsFilter.Server);
      DataTable cConnectionTable = null;
      cError = dbm.dbSelect(out cConnectionTable);
      if(cError != TzCommandError.None)
        return cError;

      DataTable cAccountTable = null;
      cError = OnAT.GetAccountTable(TZ_CI, ref cAccountTable, -1);
      if(cError != TzCommandError.None)
        return cError;

      // Selects every column and foreign field of the account type table. The language and fiscal
      // year parameters set the localised texts and year context of the result, and rows are
      // sorted by account type.
      dbm.Table = TzTable.General_BankAccountTypeInit;
      dbm.SelFlt = dbm.SelFlt.All;
      dbm.FrnFlt = dbm.FrnFlt.All;
      dbm.Order.Add(TzBankAccountTypeFilter.AccountType);
      dbm.SetParam(TzFieldParam.LanguageID, TZ_CI.LocLanguageID);
      dbm.SetParam(TzFieldParam.FiscalYearID, TZ_CI.FiscalYearID);
      DataTable cBankAccountTypeTable = null;
      cError = dbm.dbSelect(out cBankAccountTypeTable);
      if(cError != TzCommandError.None)
        return cError;

      // The output order matches the read order: banks, connections, accounts, account types.
      TZ_CI.AddOutTable(cBankTable, null, true);
      TZ_CI.AddOutTable(cConnectionTable, null, true);
      TZ_CI.AddOutTable(cAccountTable, null, true);
      TZ_CI.AddOutTable(cBankAccountTypeTable, null, true);
      return cError;
    }
  }
}
