using System;
using System.Collections.Generic;
using System.Data;
using IxtaVik;

namespace JalraRex
{
    /// <summary>
    /// Checks an import's rows before the table managers store them: every field marked
    /// TzValidationField must be set. A row that passes is marked as validated by the server for
    /// the client (its key kept), so the table manager takes it as it is; a row that fails gives an
    /// error, which the manager of its table moves into its protocol (MoveValidationErrors).
    /// </summary>
    internal class TzPreValidator
    {
        private const string MarksKey = "TzPreValidator.Marks";

        private class Mark
        {
            public TzValidatedFrom Source;
            public Guid ClientGuid;
            public int ID;
        }

        private readonly TzNetClient netClient;
        private readonly Guid clientGuid;
        private readonly int fiscalYearID;
        private readonly int vatPeriodID;
        private readonly TzFilter filter;
        private readonly Dictionary<TzTable, List<TzErrorItem>> errors = new Dictionary<TzTable, List<TzErrorItem>>();

        public TzPreValidator(TzNetClient netClient, Guid clientGuid, int fiscalYearID, int vatPeriodID, TzFilter filter)
        {
            this.netClient = netClient;
            this.clientGuid = clientGuid;
            this.fiscalYearID = fiscalYearID;
            this.vatPeriodID = vatPeriodID;
            this.filter = filter;
        }

        /// <summary>The DataSet has at least one table the server knows.</summary>
        public static bool IsValidatable(DataSet ds)
        {
            if (ds == null)
                return false;
            foreach (DataTable table in ds.Tables)
                if (TzTableProvider.Instance[table.TableName] != null)
                    return true;
            return false;
        }

        public TzCommandError Validate(DataSet ds)
        {
            if (ds == null)
                return TzCommandError.DATASET_EMPTY;
            foreach (DataTable table in ds.Tables)
            {
                TzTableInfo info = TzTableProvider.Instance[table.TableName];
                if (info == null)
                    return TzCommandError.CmdErrorDataRowIsNotValid;
                Dictionary<DataRow, Mark> marks = new Dictionary<DataRow, Mark>();
                table.ExtendedProperties[MarksKey] = marks;
                List<DataColumn> columns = new List<DataColumn>();
                foreach (Enum field in info.FilterValidation)
                {
                    DataColumn column = table.Columns[TzField.Get(field).Name];
                    if (column != null)
                        columns.Add(column);
                }
                DataColumn keyColumn = info.PKey == null ? null : table.Columns[TzField.Get(info.PKey).Name];
                foreach (DataRow row in table.Rows)
                {
                    if (row.RowState == DataRowState.Deleted)
                        continue;
                    DataColumn missing = columns.Find(c => row.IsNull(c) || (c.DataType == typeof(string) && ((string)row[c]).Trim().Length == 0));
                    if (missing != null)
                    {
                        List<TzErrorItem> list;
                        if (!errors.TryGetValue(info.Table, out list))
                            errors[info.Table] = list = new List<TzErrorItem>();
                        list.Add(new TzErrorItem(TzCommandError.CmdErrorDataRowIsNotValid, row));
                        continue;
                    }
                    int id = keyColumn != null && !row.IsNull(keyColumn) ? Convert.ToInt32(row[keyColumn]) : -1;
                    marks[row] = new Mark { Source = TzValidatedFrom.Server, ClientGuid = clientGuid, ID = id };
                }
            }
            return TzCommandError.OK;
        }

        /// <summary>Moves the validation errors of the protocol's table into the protocol.</summary>
        public void MoveValidationErrors(TzErrorProtocol protocol)
        {
            List<TzErrorItem> list;
            if (protocol == null || !errors.TryGetValue(protocol.Table, out list))
                return;
            foreach (TzErrorItem item in list)
                protocol.Add(item);
            errors.Remove(protocol.Table);
        }

        private static Mark GetMark(DataRow dr)
        {
            Dictionary<DataRow, Mark> marks = dr == null || dr.Table == null ? null : dr.Table.ExtendedProperties[MarksKey] as Dictionary<DataRow, Mark>;
            Mark mark;
            return marks != null && marks.TryGetValue(dr, out mark) ? mark : null;
        }

        /// <summary>Who validated the row; a row not validated gives (TzValidatedFrom)(-1).</summary>
        public static TzValidatedFrom GetValidationSource(DataRow dr)
        {
            Mark mark = GetMark(dr);
            return mark == null ? (TzValidatedFrom)(-1) : mark.Source;
        }

        public static Guid GetValidationSourceClientGuid(DataRow dr)
        {
            Mark mark = GetMark(dr);
            return mark == null ? Guid.Empty : mark.ClientGuid;
        }

        public static int GetValidationID(DataRow dr)
        {
            Mark mark = GetMark(dr);
            return mark == null ? -1 : mark.ID;
        }
    }
}
