/*
 * VAT view manager. Its schema adds the account table to the base output. On import, it checks an
 * incoming VAT period against the target client before the base check runs: it reads the period's
 * owning client in the current database, then moves to the target client's database. There it
 * requires that the period does not start before the target's newest period, that a usable period
 * exists for the same list type, and that both periods hold matching VAT entries. Before export
 * for import, it can overwrite the period start with a date taken from the import settings.
 */
using System;
using System.Data;
using IxtaVik;

namespace JalraRex {
  class TzVATDVManager : TzDBDataViewManager {
    internal TzVATDVManager(TzNetClient TZ_CI) : base(TZ_CI) {}

    protected override TzDataViewEnum DataViewType {
      get {
        return TzDataViewEnum.VATDataView;
      }
    }

    internal override TzCommandError FillSchema() {
      TzDBManager dbm = new TzDBManager(TZ_CI, false);
      TzCommandError cError = base.FillSchema();
      if(cError != TzCommandError.None)
        return cError;

      DataTable cAccountTable = null;
      cError = OnAT.GetAccountTable(TZ_CI, ref cAccountTable, -1);
      if(cError != TzCommandError.None)
        return cError;

      TZ_CI.AddOutTable(cAccountTable, null, true);

      return cError;
    }

    /// <summary>
    /// Runs against the source client first, then switches to the target client database, then
    /// switches back before the base check. Every early return on a failed check after the first
    /// switch leaves the connection on the target client, whose database the caller selects then.
    /// </summary>
    protected override TzCommandError OnCheckImportedDS(TzNetClient TZ_CI, DataSet ds, Guid clientGuid) {
      // Only the first row of the imported VATPeriod table is checked.
      TzDataTable imTable = new TzDataTable(ds.Tables["VATPeriod"]);
      TzDBManager dbm = new TzDBManager(TZ_CI, false);
      TzCommandError cError;

      #region check for foreign client
      dbm.Table = TzTable.Genaral_VATPeriod;
      dbm.SelFlt = dbm.SelFlt.All;
      dbm.FrnFlt = dbm.FrnFlt.Empty | TzVATPeriodFrnFilter.zsCOClient;
      // Looks up the stored period by the imported period's ID, together with its owning client as
      // a foreign field.
      dbm.Criteria.Add(TzVATPeriodFilter.VatPerID, TzSQLOperator.Equal, imTable.Rows[0].ID, true);

      // The stored row is read into its own table, so later checks read the imported row.
      TzDataTable srcTable = null;
      cError = dbm.dbSelect(out srcTable);
      if(cError != TzCommandError.None)
        return cError;
      // The owning client read here is the database that the connection is switched back to after
      // the target checks.
      Guid sClientGuid = srcTable.Rows[0][TzVATPeriodFrnFilter.zsCOClient].GuidValue;
      #endregion

      // From here on, every query runs against the target client's database.
      cError = TZ_CI.sqlHelper.SetClientDB(clientGuid);
      if(cError != TzCommandError.None)
        return cError;

      #region check no open period left
      TzDBManager dbm2 = new TzDBManager(TZ_CI, false);
      TzDataTable lastPeriodTable = null;
      dbm2.Table = TzTable.Genaral_VATPeriod;
      // Top one, sorted by start date descending, gives the target client's newest VAT period.
      dbm2.TopValue = 1;
      dbm2.SelFlt = dbm2.SelFlt.All;
      dbm2.Criteria.Add(TzVATPeriodFrnFilter.zsCOClient, TzSQLOperator.Equal, clientGuid, true);
      dbm2.Order.Add(TzVATPeriodFilter.DateFrom, System.Windows.Forms.SortOrder.Descending);

      cError = dbm2.dbSelect(out lastPeriodTable);
      if(cError != TzCommandError.None)
        return cError;

      // A target client with no periods has nothing to compare against, so the remaining checks
      // are skipped and only the base check runs.
      if(lastPeriodTable.Rows.Count == 0) {
        cError = TZ_CI.sqlHelper.SetClientDB(sClientGuid);
        if(cError != TzCommandError.None)
          return cError;
        return base.OnCheckImportedDS(TZ_CI, ds, clientGuid);
      }

      // An imported period that starts before the target's newest period start is rejected; an
      // equal start date passes.
      if(imTable.Rows[0][TzVATPeriodFilter.DateFrom].DateValue < lastPeriodTable.Rows[0][TzVATPeriodFilter.DateFrom].DateValue) {
        return TzCommandError.VATPeriod_period_for_older_year_is_not_allowed;
      }
      #endregion

      #region check VATPeriodToUse ok
      TzDataTable periodToUseTable = null;
      dbm.Table = TzTable.Genaral_VATPeriod;
      dbm.TopValue = 1;
      dbm.SelFlt = dbm.SelFlt.All;

      // Finds the latest period of the same list type that starts on or before the imported start.
      // This period's VAT entries are then compared with those of the newest period.
      dbm.Criteria.Add(TzVATPeriodFilter.zsCPListType, TzSQLOperator.Equal, imTable.Rows[0][TzVATPeriodFilter.zsCPListType].IntValue, true);
      dbm.Criteria.Add(TzVATPeriodFilter.DateFrom, TzSQLOperator.LessEqual, imTable.Rows[0][TzVATPeriodFilter.DateFrom].DateValue, true);
      dbm.Order.Add(TzVATPeriodFilter.DateFrom, System.Windows.Forms.SortOrder.Descending);

      cError = dbm.dbSelect(out periodToUseTable);
      if(cError != TzCommandError.None)
        return cError;

      // Without such a period there is nothing to take the VAT entries from.
      if(periodToUseTable.Rows.Count == 0) {
        return TzCommandError.VATPeriod_no_open_period_found;
      }
      #endregion

      #region check for identical VATPeriod
      TzDataTable vatExtTable = null;
      dbm.Table = TzTable.Genaral_VATExtended;
      dbm.SelFlt = dbm.SelFlt.All;
      dbm.FrnFlt = dbm.FrnFlt.Empty |
        TzVATFrnFilter.Recoverable |
        TzVATFrnFilter.Rate |
        TzVATFrnFilter.IgnoreDiv |
        TzVATFrnFilter.VATExt;
      // Both entry sets are read with the same foreign fields and are sorted by tag, so that rows
      // can be compared by position.
      dbm.Criteria.Add(TzVATFrnFilter.VatPerID, TzSQLOperator.Equal, periodToUseTable.Rows[0].ID, true);
      dbm.Order.Add(TzVATFilter.Tag);
      cError = dbm.dbSelect(out vatExtTable);
      if(cError != TzCommandError.None)
        return cError;

      TzDataTable lastVatExtTable = null;
      dbm2.Table = TzTable.Genaral_VATExtended;
      dbm2.SelFlt = dbm2.SelFlt.All;
      dbm2.FrnFlt = dbm2.FrnFlt.Empty |
        TzVATFrnFilter.Recoverable |
        TzVATFrnFilter.Rate |
        TzVATFrnFilter.IgnoreDiv |
        TzVATFrnFilter.VATExt;
      dbm2.Criteria.Add(TzVATFrnFilter.VatPerID, TzSQLOperator.Equal, lastPeriodTable.Rows[0].ID, true);
      dbm2.Order.Add(TzVATFilter.Tag);
      cError = dbm2.dbSelect(out lastVatExtTable);
      if(cError != TzCommandError.None)
        return cError;

      // A different entry count fails the check before any row is compared.
      if(lastVatExtTable.Rows.Count != vatExtTable.Rows.Count)
        return TzCommandError.VATPeriod_VATExtendeds_are_not_identical;

      for(int n = 0; n < lastVatExtTable.Rows.Count; n++) {
        TzDataRow lastVatExtRow = lastVatExtTable.Rows[n];
        TzDataRow vatExtRow = vatExtTable.Rows[n];

        // Rows at the same position must match on tag and extension text, with surrounding spaces
        // trimmed, and also on the negative flag, rate, ignore divisor and recoverable flag; the
        // first mismatch fails the check.
        if(lastVatExtRow[TzVATFilter.Tag].StringTrimValue != vatExtRow[TzVATFilter.Tag].StringTrimValue
          || lastVatExtRow[TzVATFrnFilter.VATExt].StringTrimValue != vatExtRow[TzVATFrnFilter.VATExt].StringTrimValue
          || lastVatExtRow[TzVATFilter.MaybeNegative].BooleanValue != vatExtRow[TzVATFilter.MaybeNegative].BooleanValue
          || lastVatExtRow[TzVATFrnFilter.Rate].DecimalValue != vatExtRow[TzVATFrnFilter.Rate].DecimalValue
          || lastVatExtRow[TzVATFrnFilter.IgnoreDiv].DecimalValue != vatExtRow[TzVATFrnFilter.IgnoreDiv].DecimalValue
          || lastVatExtRow[TzVATFrnFilter.Recoverable].BooleanValue != vatExtRow[TzVATFrnFilter.Recoverable].BooleanValue) {
          return TzCommandError.VATPeriod_VATExtendeds_are_not_identical;
        }
      }
      #endregion

      // All checks passed, so the connection goes back to the owning client's database before the
      // base check runs.
      cError = TZ_CI.sqlHelper.SetClientDB(sClientGuid);
      if(cError != TzCommandError.None)
        return cError;

      return base.OnCheckImportedDS(TZ_CI, ds, clientGuid);
    }

    /// <summary>
    /// Only when preparing for import: if the settings row has a non-null DateTime column named
    /// dateFrom, and the data set has a VATPeriod table with that column, the first period row
    /// takes that date. In every case the base preparation runs afterwards.
    /// </summary>
    protected override void OnPrepareExportedDS(TzNetClient TZ_CI, DataRow drImportSettings, DataSet ds, bool isForImport) {
      if(isForImport
        && drImportSettings.Table.Columns.Contains("dateFrom")
        && !drImportSettings.IsNull("dateFrom")
        && drImportSettings.Table.Columns["dateFrom"].DataType == typeof(DateTime)
        && ds.Tables.Contains("VATPeriod")
        && ds.Tables["vatPeriod"].Columns.Contains("dateFrom")) {
        ds.Tables["VATPeriod"].Rows[0]["dateFrom"] = drImportSettings["dateFrom"];
      }
      base.OnPrepareExportedDS(TZ_CI, drImportSettings, ds, isForImport);
    }
  }
}
