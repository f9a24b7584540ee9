/*
 * Table manager for VAT period group rows. On import it remaps each row's links to the VAT period
 * and VAT group tables, then hands the row to the base check. On compact export it restricts the
 * exported rows to a single VAT period. OnCheckRow uses parent.FindID to translate imported IDs,
 * and falls back to parent.vatPeriodID, which the VAT period manager's OnFixRow sets, for rows
 * without a period link. The export period is the first row from parent.FindData over VAT periods
 * sorted by DateBegin descending.
 */
namespace JalraRex
{
  using System;
  using System.Data.Common;
  using System.Data.SqlClient;

  using TelbeNix;
  using IxtaVik;

  internal class TzVATPeriodGroupManager : TzTableManager
  {
    internal override TzTable TableEnum
    {
      get { return TzTable.VATPeriodGroups; }
    }

    #region Event Handler

    internal override TzCommandError OnCheckRow(TzDataRow row)
    {
      TzCommandError cmdError = TzCommandError.NoError;

      // A value of -1 is treated as no period link. Any other value is an imported ID that must
      // translate to a database ID, or the row is rejected with NoVATPeriodType.
      int vatPeriodID = row[TzVATPeriodGroupFilter.VATPeriodID].IntValue;
      if (vatPeriodID != -1)
      {
        int newVATPeriodID = -1;
        bool success = parent.FindID(TzTable.VATPeriods, vatPeriodID, ref newVATPeriodID);
        if (success)
        {
          row[TzVATPeriodGroupFilter.VATPeriodID].Value = newVATPeriodID;
        }
        else
        {
          return TzCommandError.NoVATPeriodType;
        }
      }
      else
      {
        // Import external data, modify link to vat period table
        if (parent.IsNewClient)
        {
          // Only a new client gets parent.vatPeriodID filled in. For an existing client the -1
          // stays in the row.
          row[TzVATPeriodGroupFilter.VATPeriodID].Value = parent.vatPeriodID;
        }
      }

      // link to vat group frn table
      Guid links1 = row[TzVATPeriodGroupFilter.VATGroupLinks1].GuidValue;
      Guid newID1 = Guid.Empty;
      // If the group GUID is not among the imported IDs, the row is still accepted when a VAT
      // group with that GlobalID already exists in the database. A count of zero rejects it, and a
      // failed count returns the database error.
      if (parent.FindID(TzTable.VATGroups, links1, ref newID1))
      {
        row[TzVATPeriodGroupFilter.VATGroupLinks1].Value = newID1;
      }
      else
      {
        int count = 0;
        
        dbm.Table = TzTable.VATGroups;
        dbm.Criteria.Add(TzVATGroupFilter.GlobalID, TzSQLOperator.Equal, links1, true);
        cmdError = dbm.dbCount(out count);
        if (cmdError != TzCommandError.NoError)
        {
          return cmdError;
        }

        if (count == 0)
        {
          return TzCommandError.VATPeriodGroupVATGregInvalid;
        }
      }

      return base.OnCheckRow(row);
    }

    #endregion

    #region Export

    internal override TzCommandError PrepareExportCriteria(TzCriteria criteria)
    {
      if (this.parent.ExportKind == TzExportKind.Compact)
      {
        TzDataTable dt = null;
        // Sorting by DateBegin descending puts the latest period first, so only groups of that
        // period are exported.
        var result = this.parent.FindData(ref dt, TzTable.VATPeriods, TzVATPeriodFilter.ClientID, null, new TzOrder(TzVATPeriodFilter.DateBegin, System.Windows.Forms.SortOrder.Descending));
        if (result != TzCommandError.NoError)
        {
          return result;
        }

        int ID = dt.Rows[0].ID;
        criteria.Add(TzVATPeriodGroupFilter.VATPeriodID, TzSQLOperator.Equal, ID, true);
      }

      return base.PrepareExportCriteria(criteria);
    }

    #endregion
  }
}
