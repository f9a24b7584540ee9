/*
 * Posting view manager built on the transaction view base and marked as virtual. Its schema sends
 * five lookup tables, read in order: accounts, the client's VAT tags, its currency codes, cost
 * centers, and user login names. Any failed read returns at once, and the tables are added to the
 * output only when all reads have succeeded. After each base table fill, the view merges
 * information from the client's output data set.
 */
using System.Data;
using System.Windows.Forms;
using IxtaVik;

namespace JalraRex {
  class TzPostingDVManager : TzTransactionDVManager {
    internal TzPostingDVManager(TzNetClient TZ_CI) : base(TZ_CI) {}

    protected override TzDataViewEnum DataViewType {
      get {
        return TzDataViewEnum.PostingDataView;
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

      // get VAT table
      dbm.Table = TzTable.Genaral_VATExtended;
      dbm.SelFlt = dbm.SelFlt.Empty | TzVATFilter.Tag;
      dbm.FrnFlt = dbm.FrnFlt.Empty;
      dbm.Criteria.Add(TzVATFilter.Client, TzSQLOperator.Equal, TZ_CI.ClientID, true);
      dbm.Order.Add(TzVATFilter.Tag);
      DataTable cVATTable = null;
      cError = dbm.dbSelect(out cVATTable);
      if(cError != TzCommandError.None)
        return cError;

      // get Currency table
      dbm.Table = TzTable.General_Currency;
      dbm.SelFlt = dbm.SelFlt.Empty | TzCurrencyFilter.CurrencyCode;
      dbm.FrnFlt = dbm.FrnFlt.Empty;
      dbm.Criteria.Add(TzCurrencyFilter.Client, TzSQLOperator.Equal, TZ_CI.ClientID, true);
      dbm.Order.Add(TzCurrencyFilter.CurrencyCode);
      DataTable cCurrencyTable = null;
      cError = dbm.dbSelect(out cCurrencyTable);
      if(cError != TzCommandError.None)
        return cError;

      DataTable cCostCenterTable = null;
      // The cost center table comes from the client object rather than from the shared manager.
      cError = TZ_CI.GetCostCenterTable(true, null, true, ref cCostCenterTable);
      if(cError != TzCommandError.None)
        return cError;

      // Login names only, sorted by name.
      dbm.Table = TzTable.General_UserAccount;
      dbm.SelFlt = dbm.SelFlt.Empty | TzUserAccountFilter.LogInName;
      dbm.FrnFlt = dbm.FrnFlt.Empty;
      dbm.Order.Add(TzUserAccountFilter.LogInName);
      DataTable cUserAccoundTable = null;
      cError = dbm.dbSelect(out cUserAccoundTable);
      if(cError != TzCommandError.None)
        return cError;

      TZ_CI.AddOutTable(cAccountTable, null, true);
      TZ_CI.AddOutTable(cVATTable, null, true);
      TZ_CI.AddOutTable(cCurrencyTable, null, true);
      TZ_CI.AddOutTable(cCostCenterTable, null, true);
      TZ_CI.AddOutTable(cUserAccoundTable, null, true);

      return cError;
    }

    internal override bool IsVirtualView { get { return true; } }

    /// <summary>
    /// True when the cost account criterion has any of its single, first or last values set. For
    /// example, a range with only a last value still turns the filter on.
    /// </summary>
    internal bool UseCCFilter {
      get {
        return m_dataView[TzPostingDataView.CostAccountNr].CriteriaField.SingleValue != null
            || m_dataView[TzPostingDataView.CostAccountNr].CriteriaField.FirstValue != null
            || m_dataView[TzPostingDataView.CostAccountNr].CriteriaField.LastValue != null;
      }
    }

    /// <summary>
    /// The merge runs only after a successful base fill, so the view takes in information from the
    /// output data set that the fill has just produced.
    /// </summary>
    internal override TzCommandError FillDBTable(TzDBManager dbm, ref DataTable dtTable) {
      TzCommandError cError = base.FillDBTable(dbm, ref dtTable);
      if(cError != TzCommandError.None)
        return cError;

      m_dataView.MergeInfo(TZ_CI.ds_out);
      return cError;
    }
  }
}
