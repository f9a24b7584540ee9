/*
 * Table manager for VAT rate rows. On import it resolves each row's VAT, VAT period and account
 * links, and records requested account IDs for later fixing. PreImport loads data from the VAT
 * period and VAT managers and fails with DataDependencies if either table is missing. OnCheckRow
 * translates IDs through parent.FindID and copies the VAT kind and period begin date into foreign
 * columns. When no account is given, it falls back to the VAT manager's cached account or to the
 * client's archiving setting. OnFixRow then maps each requested account ID to the saved rate's
 * database ID in hash_Account, which Accounts exposes.
 */
namespace JalraRex
{
  using System;
  using System.Data;
  using System.Data.Common;
  using System.Data.SqlClient;
  using System.Linq;

  using TelbeNix;
  using IxtaVik;

  internal class TzVATRateManager : TzTableManager
  {
    private DataTable dt_VATPeriods;
    private DataTable dt_VATs;
    /// <summary>
    /// Maps the account ID a rate row requested to the database ID of the saved rate row. OnFixRow
    /// fills it, and it is read through Accounts.
    /// </summary>
    private TzImportHashtable hash_Account;

    internal TzImportHashtable Accounts
    {
      get { return hash_Account; }
    }

    internal override TzTable TableEnum
    {
      get { return TzTable.VATRates; }
    }

    #region Import

    internal override void Init()
    {
      base.Init();

      // Recreated in Init, discarding mappings from any earlier run.
      hash_Account = new TzImportHashtable();
    }

    internal override TzCommandError PreImport()
    {
      TzCommandError cmdError = base.PreImport();
      if (cmdError != TzCommandError.NoError)
      {
        return cmdError;
      }

      TzBaseManager manager = null;
      manager = parent.GetManager(TzTable.VATPeriods);
      if (manager != null)
      {
        (manager as TzVATPeriodManager).GetData(ref dt_VATPeriods);
      }

      manager = parent.GetManager(TzTable.VATs);
      if (manager != null)
      {
        (manager as TzVATManager).GetData(ref dt_VATs);
      }

      // If either table is still null, because its manager is absent or supplied no data, the
      // import stops with DataDependencies.
      if (dt_VATPeriods == null || dt_VATs == null)
      {
        return TzCommandError.DataDependencies;
      }

      return cmdError;
    }

    internal override TzCommandError Import()
    {
      TzCommandError result = TzCommandError.NoError;

      result = base.Import();
      return result;
    }

    #endregion

    #region Export

    internal override TzCommandError PrepareExportCriteria(TzCriteria criteria)
    {
      if (this.parent.ExportKind == TzExportKind.Compact)
      {
        TzDataTable dt = null;
        // The latest VAT period by DateBegin comes first, so a compact export holds only the rates
        // of that period.
        var result = this.parent.FindData(ref dt, TzTable.VATPeriods, TzVATPeriodFilter.ClientID, null, new TzOrder(TzVATPeriodFilter.DateBegin, System.Windows.Forms.SortOrder.Descending));
        if (result != TzCommandError.NoError)
        {
          return result;
        }

        int ID = dt.Rows[0].ID;
        criteria.Add(TzVATRateFilter.VATPeriodID, TzSQLOperator.Equal, ID, true);
      }

      return base.PrepareExportCriteria(criteria);
    }

    #endregion

    #region Event Handler

    internal override TzCommandError OnCheckRow(TzDataRow row)
    {
      int vatID = row[TzVATRateFilter.VATID].IntValue;

      int newID = -1;
      // The VAT link is mandatory. The imported ID must translate through FindID and the
      // translated VAT row must exist, otherwise the rate is rejected with VATRateTypeInvalid.
      bool success = parent.FindID(TzTable.VATs, vatID, ref newID);
      if (!success)
      {
        return TzCommandError.VATRateTypeInvalid;
      }
      vatID = newID;

      TzDataRow dr = null;
      dr = parent.FindRow(TzTable.VATs, TzVATFilter.ID, vatID);
      if (dr == null)
      {
        return TzCommandError.VATRateTypeInvalid;
      }

      row[TzVATRateFilter.VATID].Value = vatID;
      // The VAT kind is copied from the resolved VAT row into the rate's foreign column.
      row[TzVATRateFrnFilter.VATKind].Value = dr[TzVATFilter.Kind].Value;

      int vatPeriodID = row[TzVATRateFilter.VATPeriodID].IntValue;
      // A value of -1 takes the period set by the VAT period manager's OnFixRow. Any other value
      // must translate: for example, imported period 5 mapped to database ID 12 is stored as 12.
      // Otherwise the row is rejected with VATRateInvalidVATPeriodID.
      if (vatPeriodID == -1)
      {
        vatPeriodID = parent.vatPeriodID;
        row[TzVATRateFilter.VATPeriodID].Value = vatPeriodID;
      }
      else
      {                
        int newVATPeriodID = -1;
        success = parent.FindID(TzTable.VATPeriods, vatPeriodID, ref newVATPeriodID);
        if (success)
        {
          vatPeriodID = newVATPeriodID;
          row[TzVATRateFilter.VATPeriodID].Value = vatPeriodID;
        }
        else
        {
          return TzCommandError.VATRateInvalidVATPeriodID;
        }
      }

      TzDataRow vatPeriodRow = parent.FindRow(TzTable.VATPeriods, TzVATPeriodFilter.ID, vatPeriodID);
      if (vatPeriodRow == null)
      {
        return TzCommandError.VATRateInvalidVATPeriodID;
      }

      // Copy DateTime to frn table
      row[TzVATRateFrnFilter.VATPeriodDate].Value = vatPeriodRow[TzVATPeriodFilter.DateBegin].Value;

      // Pre-Check account
      int accountID = row[TzVATRateFilter.AccountID].IntValue;
      // Without an account, the VAT manager's cache, keyed by the translated VAT ID, supplies both
      // the account and the IsInputTax flag.
      if (accountID == -1)
      {
        // get main account from cache
        var manager = this.parent.GetManager(TzTable.VATs);
        var vatManager = manager as TzVATManager;
        if (vatManager != null && vatManager.vatAccounts.ContainsKey(vatID))
        {
          accountID = vatManager.vatAccounts[vatID];
          row[TzVATRateFilter.IsInputTax].Value = vatManager.vatIsInputTax[vatID];
        }
        
      }

      // With still no account, the client's AllowArchivingOfAccounts value decides. If archiving
      // is allowed, a local import fails with VATRateInvalidAccountID and a non-local import only
      // records a VATRateAccountArchived warning. If archiving is not allowed, the row passes
      // without an account.
      if (accountID == -1)
      {
        // Check archive flag and only warning if client is allowed to archive accounts
        // This is our question, we need to check if we are allowed to archive accounts
        TzDataTable dt = null;
        this.dbm.Table = TzTable.Clients;
        this.dbm.SelFlt = this.dbm.SelFlt.Empty | TzClientFilter.AllowArchivingOfAccounts;
        this.dbm.Criteria.Add(TzClientFilter.ID, TzSQLOperator.Equal, parent.clientID, true);
        TzCommandError dbError = this.dbm.dbSelect(out dt);
        if (dbError != TzCommandError.NoError)
        {
          return dbError;
        }

        bool allowArchivingOfAccounts = dt.Rows[0][TzClientFilter.AllowArchivingOfAccounts].BooleanValue;
        if (allowArchivingOfAccounts)
        {
          if (parent.IsLocal)
          {
            return TzCommandError.VATRateInvalidAccountID;
          }
          else
          {
            dbError = this.AddError(new TzWarningItem(TzCommandError.VATRateAccountArchived, row));
            if (dbError != TzCommandError.NoError)
            {
              return dbError;
            }
          }
        }
      }

      // A local import translates any given account ID and fails with VATRateTypeInvalidAccountID
      // when the ID is unknown.
      if (parent.IsLocal)
      {
        // Link to account table
        if (accountID != -1)
        {
          int newAccountID = -1;
          success = parent.FindID(TzTable.Accounts, accountID, ref newAccountID);
          if (!success)
          {
            return TzCommandError.VATRateTypeInvalidAccountID;
          }
          row[TzVATRateFilter.AccountID].Value = newAccountID;
        }
      }
      else
      {
        // External data found, store unknown account ID and adjust later
        if (this.parent.ImportFilter.Contains(TzTable.Accounts))
        {
          row[TzVATRateFilter.AccountID].Value = -1;
        }
        else
        {
          // Link to account table        
          if (accountID != -1)
          {
            int newAccountID = -1;
            success = parent.FindID(TzTable.Accounts, accountID, ref newAccountID);
            if (!success)
            {
              return TzCommandError.VATRateTypeInvalidAccountID;
            }
            row[TzVATRateFilter.AccountID].Value = newAccountID;
          }
        }
      }

      // accountID still holds the untranslated requested value. For example, a requested 7
      // translated to 40 puts 7 into intData1 while the row stores 40.
      if (accountID > 0)
      {
        // Store requested account ID for fixing default book entry -> BookEntryTypeManager.cs
        this.AddFixTag(row, new FixTag() { intData1 = accountID });
      }

      return base.OnCheckRow(row);
    }

    internal override void OnFixRow(FixTag tag)
    {
      // Keyed by the requested account ID, with the database ID of the saved rate row as the
      // value.
      hash_Account.Add(tag.intData1, tag.dbID);
    }

    #endregion
  }
}
