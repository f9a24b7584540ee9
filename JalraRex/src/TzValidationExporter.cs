using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using IxtaVik;

namespace JalraRex
{
    /// <summary>
    /// Makes an exported data set fit to be validated and imported by another client: the tables of
    /// the export filter that the set lacks are read from the client (limited to the fiscal year and
    /// VAT period given, -1: all), and every table gets its validation columns (the fields marked
    /// TzValidationField: codes and numbers of the rows it refers to), with which the import finds
    /// the referred rows of the other client. Tables of the exclude filter are left as they are.
    /// </summary>
    internal class TzValidationExporter
    {
        private readonly TzNetClient TZ_CI;
        private readonly Guid clientGuid;
        private readonly int fiscalYearID;
        private readonly int vatPeriodID;

        internal TzValidationExporter(TzNetClient TZ_CI, Guid clientGuid, int fiscalYearID, int vatPeriodID)
        {
            this.TZ_CI = TZ_CI;
            this.clientGuid = clientGuid;
            this.fiscalYearID = fiscalYearID;
            this.vatPeriodID = vatPeriodID;
        }

        /// <summary>The data set of the last Export (the one given to it).</summary>
        internal DataSet ExportDataSet { get; private set; }

        internal TzCommandError Export(TzFilter tableFilter, DataSet ds, TzFilter excludeFilter)
        {
            ExportDataSet = ds;
            int clientID;
            TzCommandError err = GetClientID(out clientID);
            if (err != TzCommandError.OK)
                return err;
            foreach (TzTable table in tableFilter.OfType<TzTable>().Distinct())
            {
                if (excludeFilter != null && excludeFilter.Contains(table))
                    continue;
                TzTableInfo info = TzTableProvider.Instance[table];
                if (info == null || info.FilterType == null)
                    continue;
                List<Enum> validation = info.FilterValidation.ToList();
                DataTable dt = ds.Tables[info.TableName];
                if (dt == null)
                    err = AddClientTable(info, validation, clientID, ds);
                else if (validation.Count > 0 && dt.Rows.Count > 0)
                    err = AddValidationColumns(info, validation, dt);
                if (err != TzCommandError.OK)
                    return err;
                // The tables of the rows it refers to that the other client has its own of (found by their coincidence
                // fields, as a party's country and language by their codes) come with it, so the import maps them.
                foreach (TzTableInfo referred in validation.Select(f => TzAttributProvider.GetAttribute<TzReferenceAttribute>(f)).Where(r => r != null && r.Target != null)
                    .Select(r => TzTableProvider.Instance[r.Target]).Distinct().ToList())
                {
                    if (referred == null || referred == info || ds.Tables[referred.TableName] != null || (excludeFilter != null && excludeFilter.Contains(referred.Table))
                        || !referred.CoincedenceFields.Any())
                        continue;
                    err = AddClientTable(referred, referred.FilterValidation.ToList(), clientID, ds);
                    if (err != TzCommandError.OK)
                        return err;
                }
            }
            return err;
        }

        private TzCommandError GetClientID(out int clientID)
        {
            clientID = TZ_CI.ClientID;
            if (clientGuid == Guid.Empty || clientGuid == TZ_CI.ClientGUID)
                return TzCommandError.OK;
            TzDBManager dbm = new TzDBManager(TZ_CI, false);
            dbm.Table = TzTable.Client;
            dbm.SelFlt = dbm.SelFlt.Empty | TzClientFilter.ClientID;
            dbm.Criteria.Add(TzClientFilter.GUID, TzSQLOperator.Equal, clientGuid);
            DataTable dt;
            TzCommandError err = dbm.dbSelect(out dt);
            if (err == TzCommandError.OK && dt.Rows.Count == 0)
                return TzCommandError.NO_DATA;
            if (err == TzCommandError.OK)
                clientID = Convert.ToInt32(dt.Rows[0][0]);
            return err;
        }

        /// <summary>Every row of the client's table (of the fiscal year and VAT period where it has them) with its validation columns.</summary>
        private TzCommandError AddClientTable(TzTableInfo info, List<Enum> validation, int clientID, DataSet ds)
        {
            TzDBManager dbm = new TzDBManager(TZ_CI, info.Table);
            dbm.SelFlt = dbm.SelFlt.All;
            foreach (Enum field in validation)
                dbm.FrnFlt.Add(field);
            Dictionary<string, Enum> fields = info.AllStringEnum;
            AddLimit(dbm, fields, "clientFID", clientID);
            AddLimit(dbm, fields, "fiscalYearFID", fiscalYearID);
            AddLimit(dbm, fields, "vatPeriodFID", vatPeriodID);
            DataTable dt;
            TzCommandError err = dbm.dbSelect(out dt);
            if (err == TzCommandError.OK)
            {
                dt.TableName = info.TableName;
                ds.Tables.Add(dt);
            }
            return err;
        }

        private static void AddLimit(TzDBManager dbm, Dictionary<string, Enum> fields, string column, int value)
        {
            Enum field;
            if (value != -1 && fields.TryGetValue(column, out field))
                dbm.Criteria.Add(field, TzSQLOperator.Equal, value);
        }

        /// <summary>The validation columns of the table's rows, read by their keys and set on the rows.</summary>
        private TzCommandError AddValidationColumns(TzTableInfo info, List<Enum> validation, DataTable dt)
        {
            string key = TzField.Get(info.PKey).Name;
            if (!dt.Columns.Contains(key))
                return TzCommandError.OK;
            List<object> keys = dt.Rows.Cast<DataRow>().Where(r => r.RowState != DataRowState.Deleted && !r.IsNull(key)).Select(r => r[key]).Distinct().ToList();
            if (keys.Count == 0)
                return TzCommandError.OK;

            TzDBManager dbm = new TzDBManager(TZ_CI, info.Table);
            dbm.SelFlt = dbm.SelFlt.Empty | info.PKey;
            foreach (Enum field in validation)
                dbm.FrnFlt.Add(field);
            dbm.Criteria.Add(info.PKey, TzSQLOperator.In, keys);
            DataTable values;
            TzCommandError err = dbm.dbSelect(out values);
            if (err != TzCommandError.OK)
                return err;

            Dictionary<object, DataRow> byKey = new Dictionary<object, DataRow>();
            foreach (DataRow row in values.Rows)
                byKey[row[key]] = row;
            foreach (DataColumn column in values.Columns)
                if (column.ColumnName != key && !dt.Columns.Contains(column.ColumnName))
                    dt.Columns.Add(column.ColumnName, column.DataType);
            foreach (DataRow row in dt.Rows)
            {
                DataRow found;
                if (row.RowState == DataRowState.Deleted || row.IsNull(key) || !byKey.TryGetValue(row[key], out found))
                    continue;
                foreach (DataColumn column in values.Columns)
                    if (column.ColumnName != key)
                        row[column.ColumnName] = found[column];
            }
            return err;
        }
    }
}
