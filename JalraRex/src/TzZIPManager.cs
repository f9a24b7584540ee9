/*
 * Table manager for ZIP code rows, imported in bulk. Before the import it removes duplicates and
 * rows without a state code, both from the database table and from the incoming data. Import first
 * scans existing database rows and deletes any whose trimmed state, country and ZIP combination
 * was already seen, or whose state code is blank. It then filters the incoming table against the
 * same key set, so an incoming row matching a kept database row is dropped. Each kind of removal
 * raises at most one warning per pass, and OnCheckRow also rejects blank state codes.
 */
namespace JalraRex
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Data.Common;
  using System.Data.SqlClient;
  using System.Linq;

  using TelbeNix;
  using IxtaVik;

  internal class TzZIPManager : TzTableManager
  {
    internal override TzTable TableEnum
    {
      get { return TzTable.ZipCodes; }
    }

    internal override void Init()
    {
      base.Init();

      this.isRemoveDuplicatedRows = true;
      this.bulkInsert = true;
    }

    #region Import

    internal override TzCommandError Import()
    {
      // Remove duplicated databse entries
      dbm.Table = this.TableEnum;
      TzDataTable dt = null;
      dbm.SelFlt = dbm.SelFlt.All;
      TzCommandError result = dbm.dbSelect(out dt);
      if (result != TzCommandError.NoError)
      {
        return result;
      }

      // Keys are compared case-insensitively, so "zh|ch|8000" and "ZH|CH|8000" count as the same
      // entry.
      HashSet<string> hs_zips = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
      ArrayList list_IDs = new ArrayList();
      bool found_duplicated = false;
      bool found_empty = false;
      foreach (TzDataRow row in dt.Rows)
      {
        string combinedString = this.GetCombineString(row);
        // The first row with a given key is kept and later rows with that key are deleted. The
        // duplicate test runs before the blank test, and a blank-state row's key never enters the
        // set.
        if (hs_zips.Contains(combinedString))
        {
          found_duplicated = true;
          list_IDs.Add(row.ID);
        }
        else if (String.IsNullOrEmpty(row[TzZipCodeFilter.StateCode].StringTrimValue))
        {
          found_empty = true;
          list_IDs.Add(row.ID);
        }
        else
        {
          hs_zips.Add(combinedString);
        }
      }
      if (list_IDs.Count > 0)
      {
        dbm.Table = this.TableEnum;
        dbm.Criteria.Add(TzZipCodeFilter.ID, TzSQLOperator.In, list_IDs, true);
        // Deletion happens before any warning is added, so a failing warning still leaves the
        // removed database rows deleted.
        result = dbm.dbDeleteSplit(list_IDs);
        if (result != TzCommandError.NoError)
        {
          return result;
        }

        if (found_duplicated)
        {
          result = this.AddError(new TzWarningItem(TzCommandError.ZipImportDuplicatedEntryFound, new TzDataRow(TzTable.ZipCodes)));
          if (result != TzCommandError.NoError)
          {
            return result;
          }
        }
        if (found_empty)
        {
          result = this.AddError(new TzWarningItem(TzCommandError.ZipImportEmptyStateCodeFound, new TzDataRow(TzTable.ZipCodes)));
          if (result != TzCommandError.NoError)
          {
            return result;
          }
        }

      }

      found_duplicated = false;
      found_empty = false;
      // Remove duplicated import table entries
      if (this.dt != null)
      {
        TzDataTable dt_import = new TzDataTable(this.TableEnum, this.dt);
        int index = 0;
        // The index advances only when a row is kept, because RemoveAt shifts the next row into
        // the current position.
        while (index < dt_import.Rows.Count)
        {
          TzDataRow row = dt_import.Rows[index];
          string combinedString = this.GetCombineString(row);
          if (hs_zips.Contains(combinedString))
          {
            found_duplicated = true;
            dt_import.Rows.RemoveAt(index);
          }
          else if (String.IsNullOrEmpty(row[TzZipCodeFilter.StateCode].StringTrimValue))
          {
            found_empty = true;
            dt_import.Rows.RemoveAt(index);
          }
          else
          {
            hs_zips.Add(combinedString);
            index++;
          }
        }

        if (found_duplicated)
        {
          result = this.AddError(new TzWarningItem(TzCommandError.ZipImportDuplicatedEntryFound, new TzDataRow(TzTable.ZipCodes)));
          if (result != TzCommandError.NoError)
          {
            return result;
          }
        }
        if (found_empty)
        {
          result = this.AddError(new TzWarningItem(TzCommandError.ZipImportEmptyStateCodeFound, new TzDataRow(TzTable.ZipCodes)));
          if (result != TzCommandError.NoError)
          {
            return result;
          }
        }

        // The filtered rows replace this.dt, so the base import sees only unique rows that have a
        // state code.
        this.dt = dt_import.Export(  TzFilter.EmptyFilter | dt_import.TableInfo.FilterPrimary);
      }

      return base.Import();
    }

    internal override TzCommandError OnCheckRow(TzDataRow row)
    {
      if (String.IsNullOrEmpty(row[TzZipCodeFilter.StateCode].StringTrimValue))
      {
        return TzCommandError.ZipImportInvalidStateCode;
      }

      return base.OnCheckRow(row);
    }

    /// <summary>
    /// Builds the key from the trimmed state, country and ZIP joined by "|"; for example " ZH",
    /// "CH" and "8000 " give "ZH|CH|8000".
    /// </summary>
    private string GetCombineString(TzDataRow dr)
    {
      return String.Format("{0}|{1}|{2}", dr[TzZipCodeFilter.StateCode].StringTrimValue, dr[TzZipCodeFilter.CountryCode].StringTrimValue, dr[TzZipCodeFilter.ZipCode].StringTrimValue);
    }

    #endregion
  }
}
