/*
 * Reads and writes the current client's rows of the tables EncryptionHelper lists as encrypted,
 * and the client's machine-key hash, through TzDBManager using the TzNetClient's ClientID. The get
 * methods select rows and add them as output tables. The save methods take rows from the input
 * DataSet ds_in and update only the listed fields. Each method returns at the first database
 * error, leaving any work done before it in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TelbeNix;
using IxtaVik;
using IxtaVik.Encryption;

namespace JalraRex
{
  public static class EncryptionSettings {

    /// <summary>
    /// Virtual tables are skipped. For every other table, the select is limited to the primary key
    /// plus the table's listed fields, for the current client's rows.
    /// </summary>
    internal static TzCommandError GetSettingsTables(TzNetClient TZ_CI)
    {
      TzCommandError Result = TzCommandError.None;
      IList<EncryptionTable> encryptedTables = EncryptionHelper.GetEncryptedTables();
      var dbManager = new TzDBManager(TZ_CI);

      foreach (EncryptionTable tbl in encryptedTables)
      {
        if (TzTableProvider.Instance.dictTablesByEnum[tbl.Table].Settings.IsVirtual) continue;
        var row = new TzDataRow(tbl.Table);

        dbManager.Table = tbl.Table;
        // Starting from Empty discards the previous table's filter. The primary key is included
        // because SaveSettingsTables identifies rows by it.
        dbManager.SelFlt = dbManager.SelFlt.Empty | row.PKeyEnum;
        foreach (var f in tbl.Fields)
        {
          dbManager.SelFlt |= f as Enum;
        }

        dbManager.Criteria.Add(tbl.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
        Result = dbManager.dbSelect(out TzDataTable dtTable);
        if (Result != TzCommandError.None)
          return Result;

        TZ_CI.AddOutTable(dtTable);
      }
      return TzCommandError.None;
    }

    /// <summary>
    /// Each input table is matched to an encrypted table by case-insensitive name; unlisted or
    /// virtual tables are ignored. Each row is updated by primary key and client ID, writing only
    /// the listed fields.
    /// </summary>
    internal static TzCommandError SaveSettingsTables(TzNetClient TZ_CI)
    {
      TzCommandError Result = TzCommandError.None;
      IList<EncryptionTable> encryptedTables = EncryptionHelper.GetEncryptedTables();
      var dbManager = new TzDBManager(TZ_CI);
      foreach (System.Data.DataTable dt in TZ_CI.ds_in.Tables)
      {
        // SingleOrDefault throws if two encrypted tables resolve to the same name.
        EncryptionTable table = encryptedTables.SingleOrDefault(t => TzTableProvider.Instance.GetTableName(t.Table).ToLower() == dt.TableName.ToLower());
        if (table == null || TzTableProvider.Instance.dictTablesByEnum[table.Table].Settings.IsVirtual) continue;

        foreach (System.Data.DataRow dr in dt.Rows)
        {
          var row = new TzDataRow(dr);
          // A row without an assigned key (an integer ID of -1 or an empty Guid) ends the save
          // with RecordIDNotAssigned, after earlier rows have already gone through dbUpdate.
          if ((row.IsInt && row.ID == -1) || (row.IsGuid && row.Guid == Guid.Empty))
            return TzCommandError.RecordIDNotAssigned;

          dbManager.DataRow = row;
          dbManager.UpdFlt = dbManager.UpdFlt.Empty;
          foreach (var f in table.Fields)
          {
            dbManager.UpdFlt |= f as Enum;
          }

          // The key criterion follows the row's key type, either Guid or integer ID.
          if (row.IsGuid)
            dbManager.Criteria.Add(row.PKeyEnum, TzSQLOperator.Equal, row.Guid);
          else
            dbManager.Criteria.Add(row.PKeyEnum, TzSQLOperator.Equal, row.ID);

          dbManager.Criteria.Add(table.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);

          Result = dbManager.dbUpdate();
          if (Result != TzCommandError.None)
            return Result;
        }
      }
      return TzCommandError.None;
    }

    /// <summary>
    /// Selects only the MachineKeyHash column of the current client's row.
    /// </summary>
    internal static TzCommandError GetHash(TzNetClient TZ_CI)
    {
      var dbManager = new TzDBManager(TZ_CI) { Table = TzTable.Client };
      dbManager.SelFlt = dbManager.SelFlt.Empty | TzClientFilter.MachineKeyHash;
      dbManager.Criteria.Add(TzClientFilter.ClientID, TzSQLOperator.Equal, TZ_CI.ClientID);
      TzCommandError Result = dbManager.dbSelect(out TzDataTable dtTable);
      if (Result != TzCommandError.None)
        return Result;

      TZ_CI.AddOutTable(dtTable);
      return TzCommandError.None;
    }

    /// <summary>
    /// Validates the input Client table with CheckInputValues, then updates MachineKeyHash from its
    /// first row and returns the updated table as output.
    /// </summary>
    internal static TzCommandError SaveHash(TzNetClient TZ_CI)
    {
      TzCommandError Result = TzDataManager.CheckInputValues(TZ_CI, TzTable.Client, 1, new TzFilter(typeof(TzClientFilter)).Empty | TzClientFilter.MachineKeyHash);
      if (Result != TzCommandError.None) return Result;

      var dr = new TzDataRow(TZ_CI.ds_in.Tables[TzTable.Client.ToString()].Rows[0]);
      var dbManager = new TzDBManager(TZ_CI) { DataRow = dr };
      dbManager.UpdFlt = dbManager.UpdFlt.Empty | TzClientFilter.MachineKeyHash;
      // The ClientID comes from the session, so a different ID in the input row does not change
      // which client is updated.
      dbManager.Criteria.Add(TzClientFilter.ClientID, TzSQLOperator.Equal, TZ_CI.ClientID);
      Result = dbManager.dbUpdate(out TzDataTable dtTable);
      if (Result != TzCommandError.None)
        return Result;

      TZ_CI.AddOutTable(dtTable);
      return TzCommandError.None;
    }

  }
}
