/*
 * Table manager for VAT period rows that imports them, records which periods changed so a client
 * cache can be refreshed, and exports either the latest period or a synthetic one. Import inserts
 * DefaultRow when a new or verified client supplies no rows, and otherwise runs the base import.
 * OnImportRow and OnUpdateRow collect the affected IDs in toRefreshIDs. Import then selects those
 * rows into refreshTable, and EndImport pushes that table into the client cache. OnCheckRow fills
 * the client, begin date and report link, and registers a fix tag whose OnFixRow stores the saved
 * ID in parent.vatPeriodID.
 */
namespace JalraRex
{
  using System;
  using System.Collections.Generic;
  using System.Data;
  using System.Data.Common;
  using System.Data.SqlClient;
  using System.Linq;

  using TelbeNix;
  using IxtaVik;

  internal class TzVATPeriodManager : TzTableManager
  {
    /// <summary>
    /// IDs of inserted or updated periods collected during import. Because it is a set, a period
    /// touched twice is reloaded once.
    /// </summary>
    private HashSet<int> toRefreshIDs = new HashSet<int>();
    /// <summary>
    /// Rows reloaded after a successful import. It stays null when no IDs were collected or the
    /// import failed first, and EndImport then skips the cache refresh.
    /// </summary>
    private TzDataTable refreshTable;

    internal override TzTable TableEnum
    {
      get { return TzTable.VATPeriods; }
    }

    /// <summary>
    /// Builds a fresh row on every call, with only DateBegin set, to the date part of
    /// parent.DateBegin.
    /// </summary>
    public TzDataRow DefaultRow
    {
      get
      {
        TzDataRow row = new TzDataRow(this.TableEnum);
        row[TzVATPeriodFilter.DateBegin].Value = parent.DateBegin.Date;

        return row;
      }
    }

    #region Import

    internal override TzCommandError Import()
    {
      TzCommandError result = TzCommandError.NoError;

      // With no incoming rows, a new or verified client still receives one period built from
      // DefaultRow.
      if ((parent.IsNewClient || parent.isClientVerify) && (dt == null || dt.Rows.Count == 0))
      {
        result = ImportRow(DefaultRow, false);
      }
      else
      {
        result = base.Import();
      }

      // Refresh Cache
      if (result == TzCommandError.NoError && toRefreshIDs.Count > 0)
      {
        var IDs = toRefreshIDs.ToArray();

        dbm.Table = this.TableEnum;
        dbm.SelFlt = dbm.SelFlt.All;
        dbm.FrnFlt = dbm.FrnFlt.All;
        dbm.Criteria.Add(TzVATPeriodFilter.ID, TzSQLOperator.In, IDs, true);

        result = dbm.dbSelect(out refreshTable);
        return result;
      }

      return result;
    }

    internal override void EndImport()
    {
      base.EndImport();

      // refreshTable is set only by Import's reload step, so the cache refresh is skipped when no
      // period was inserted or updated.
      if (this.refreshTable != null)
      {
        (this.TZ_CI as TzNetClient).sqlHelper.ClientCache.GetData(parent.clientGUID).RefreshVATPeriods(this.refreshTable);
      }
    }

    #endregion

    #region Export

    internal override TzCommandError PrepareExportCriteria(TzCriteria criteria)
    {
      if (this.parent.ExportKind == TzExportKind.Compact)
      {
        TzDataTable dt = null;
        // The latest period by DateBegin comes first, so a compact export contains only that one
        // period.
        var result = this.parent.FindData(ref dt, TzTable.VATPeriods, TzVATPeriodFilter.ClientID, null, new TzOrder(TzVATPeriodFilter.DateBegin, System.Windows.Forms.SortOrder.Descending));
        if (result != TzCommandError.NoError)
        {
          return result;
        }

        int ID = dt.Rows[0].ID;
        criteria.Add(TzVATPeriodFilter.ID, TzSQLOperator.Equal, ID, true);
      }

      return base.PrepareExportCriteria(criteria);
    }

    #endregion

    #region Event Handler

    internal override TzCommandError OnCheckRow(TzDataRow row)
    {
      row[TzVATPeriodFilter.ClientID].Value = parent.clientID;
      // Writes DateBegin back as its DateValue, so the column holds a date whatever form the
      // incoming value had.
      row[TzVATPeriodFilter.DateBegin].Value = row[TzVATPeriodFilter.DateBegin].DateValue;

      // An empty report GUID is filled with the ID of the report whose Code is 32 in the client's
      // report language. If no such report is found, the GUID stays empty and the row is still
      // accepted.
      if (row[TzVATPeriodFilter.ReportID].GuidValue == Guid.Empty)
      {
        TzDataTable dt = null;
        this.dbm.Table = TzTable.Reports;
        this.dbm.SelFlt = this.dbm.SelFlt.Empty | TzReportFilter.ID;
        this.dbm.Criteria.Add(TzReportFilter.Code, TzSQLOperator.Equal, 32, true);
        this.dbm.Criteria.Add(TzReportFrnFilter.LanguageID, TzSQLOperator.Equal, parent.reportLanguageID, true);
        TzCommandError dbError = this.dbm.dbSelect(out dt);
        if (dbError != TzCommandError.NoError)
        {
          return dbError;
        }
        if (dt.Rows.Count > 0)
        {
          row[TzVATPeriodFilter.ReportID].Value = dt.Rows[0][TzReportFilter.ID].Value;
        }
      }
      // Registers a fix tag for this row, and OnFixRow later receives it with dbID set.
      this.AddFixTag(row, new FixTag());

      return base.OnCheckRow(row);
    }

    internal override void OnFixRow(FixTag tag)
    {
      parent.vatPeriodID = tag.dbID;
    }

    internal override TzCommandError OnImportRow(TzDataRow row)
    {
      // Any insert or update of a period flags that global data must be sent, even if the base
      // step then fails.
      parent.isSendGlobalDataNeeded = true;

      TzCommandError cmdError = base.OnImportRow(row);
      if (cmdError != TzCommandError.NoError)
      {
        return cmdError;
      }

      // Add ID to refresh cache
      this.toRefreshIDs.Add(this.insertedRow.ID);

      return cmdError;
    }

    internal override TzCommandError OnUpdateRow(object dbID, TzDataRow row)
    {
      parent.isSendGlobalDataNeeded = true;

      TzCommandError cmdError = base.OnUpdateRow(dbID, row);
      if (cmdError != TzCommandError.NoError)
      {
        return cmdError;
      }

      // Add ID to refresh cache
      this.toRefreshIDs.Add((int)dbID);

      return cmdError;
    }

    internal override TzCommandError Export()
    {
      // When clientID is -1, the base export is skipped. A single row with ID 1 and DateBegin on
      // January 1 of the current year is added to DS_OUT instead.
      if (parent.clientID == -1)
      {
        DateTime startOfYear = new DateTime(DateTime.Now.Year, 1, 1);
        TzDataRow dr = new TzDataRow(this.TableEnum);
        dr[TzVATPeriodFilter.ID].Value = 1;
        dr[TzVATPeriodFilter.DateBegin].Value = startOfYear;
        DS_OUT.Tables.Add(dr.ExportPrimaryToDataTable());

        return TzCommandError.NoError;
      }

      return base.Export();
    }

    #endregion
  }
}
