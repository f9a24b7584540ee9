using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using IxtaVik;

namespace JalraRex
{
    /// <summary>
    /// Base of the reports. A report keeps its filter as one row of the table "ReportFilter"
    /// (CreateFilter makes it, the subclasses add their columns) and builds its data in
    /// m_dataMember (GetDataMember). The tables it sends go to the answer's DataSet named
    /// "_Report_" + name (data) and "_Filter_" + name (filter and its lookup lists). A stored report
    /// (a row of the table Report, RefreshFromTable) carries its saved filter as XML in filterBody.
    /// </summary>
    internal abstract class TzReportBase
    {
        internal const string ReportTablePrefix = "_Report_";
        internal const string FilterTablePrefix = "_Filter_";
        internal const string FilterBodyColumn = "filterBody";

        protected DataTable m_reportFilter;
        protected DataTable m_dataMember;
        private DataTable storedFilter;
        private readonly List<DataColumn[]> relations = new List<DataColumn[]>();

        /// <summary>Whether the last GetDataTable was for editing.</summary>
        internal bool LastGetForEdit { get; private set; }
        /// <summary>The client asked for the typed form of the report (ReportSettings.isTyped).</summary>
        internal bool IsTyped { get; set; }

        internal abstract TzReportType Type { get; }

        /// <summary>The row of the stored report (table Report), set by RefreshFromTable.</summary>
        internal TzDataRow DataRow { get; private set; }
        /// <summary>The key of the stored report (-1 before RefreshFromTable).</summary>
        internal int ID { get { return DataRow == null ? -1 : DataRow.ID; } }
        internal DataTable ReportFilter { get { return m_reportFilter; } }
        internal DataTable DataMember { get { return m_dataMember; } }
        internal DataRow FilterRow { get { return m_reportFilter.Rows[0]; } }

        internal virtual TzReportGroup Group { get { return TzReportGroup.All; } }
        internal virtual bool IsLabel { get { return false; } }
        internal virtual bool Singleton { get { return false; } }
        internal virtual bool AlwaysShowProperties { get { return false; } }
        internal virtual bool FilteredSource { get { return false; } }
        protected virtual bool SingleSavedFilter => false;
        public virtual bool IsFiscalYearDependentFilter => true;

        /// <summary>The filter columns taken over when a saved filter is copied to another fiscal year.</summary>
        protected virtual List<string> GetAutoCopiedCoumns() { return new List<string>(); }
        /// <summary>Filter columns whose value is the fiscal year's, by the fiscal year column they follow.</summary>
        protected virtual Dictionary<string, string> GetAutoCopyFYDictionary() { return new Dictionary<string, string>(); }
        protected virtual void OnGetColumnsForRemove(List<string> colmns) { }

        #region Filter and data
        /// <summary>A new filter: the table "ReportFilter" with one row.</summary>
        internal virtual TzCommandError CreateFilter(TzNetClient TZ_CI)
        {
            m_reportFilter = new DataTable(SQLTransaction.fltRep);
            // The report's default filter, none the user saved (the financial statement recalculates a default one each time).
            m_reportFilter.Columns.Add("isDefault", typeof(bool)).DefaultValue = true;
            m_reportFilter.Rows.Add(m_reportFilter.NewRow());
            return TzCommandError.OK;
        }

        /// <summary>
        /// Makes the filter and takes the values of dtFilter (without one: the stored report's
        /// saved filter, else the query's "ReportFilter" table) for the columns it has, then sends it.
        /// </summary>
        internal virtual TzCommandError GetFilter(TzNetClient TZ_CI, DataTable dtFilter)
        {
            TzCommandError err = CreateFilter(TZ_CI);
            if (err != TzCommandError.OK)
                return err;
            DataTable source = dtFilter ?? storedFilter ?? (TZ_CI.ds_in == null ? null : TZ_CI.ds_in.Tables[SQLTransaction.fltRep]);
            // A report that builds no filter of its own (the saved VAT return) takes the given or saved one as it is; without one it has nothing to show.
            if (m_reportFilter == null)
            {
                if (source == null || source.Rows.Count == 0)
                    return TzCommandError.NO_DATA;
                m_reportFilter = source.Copy();
                m_reportFilter.TableName = SQLTransaction.fltRep;
            }
            else if (source != null && source.Rows.Count > 0)
                TakeValues(source.Rows[0]);
            err = OnAfterSelectFilter(TZ_CI);
            if (err == TzCommandError.OK)
                AddOutReportFilterTable(TZ_CI, m_reportFilter.Copy());
            return err;
        }

        private void TakeValues(DataRow source)
        {
            foreach (DataColumn column in m_reportFilter.Columns)
                if (source.Table.Columns.Contains(column.ColumnName) && !source.IsNull(column.ColumnName))
                    FilterRow[column] = Convert.ChangeType(source[column.ColumnName], column.DataType);
        }

        /// <summary>After the filter got its values (GetFilter).</summary>
        internal virtual TzCommandError OnAfterSelectFilter(TzNetClient TZ_CI)
        {
            return TzCommandError.OK;
        }

        /// <summary>The report's data, in m_dataMember.</summary>
        internal virtual TzCommandError GetDataMember(TzNetClient TZ_CI)
        {
            return TzCommandError.OK;
        }

        /// <summary>
        /// Sends the filter and the data as report tables, with the relations (AddRelation) between
        /// tables that are in the answer.
        /// </summary>
        internal virtual TzCommandError FinalyzeDataSet(TzNetClient TZ_CI)
        {
            if (m_reportFilter != null)
                AddOutReportTable(TZ_CI, m_reportFilter.Copy());
            if (m_dataMember != null)
                AddOutReportTable(TZ_CI, m_dataMember);
            foreach (DataColumn[] relation in relations)
            {
                DataSet ds = relation[0].Table.DataSet;
                if (ds != null && ds == relation[1].Table.DataSet)
                    ds.Relations.Add(relation[0].Table.TableName + "_" + relation[1].Table.TableName + "_" + relation[0].ColumnName, relation[0], relation[1], false);
            }
            relations.Clear();
            return TzCommandError.OK;
        }

        /// <summary>A relation of the report's tables (master column, detail column), made by FinalyzeDataSet.</summary>
        protected void AddRelation(DataColumn parentColumn, DataColumn childColumn)
        {
            relations.Add(new DataColumn[] { parentColumn, childColumn });
        }

        /// <summary>Sorted ids as ranges of consecutive ids: 3, 4, 5, 9 give [3, 5] and [9, 9].</summary>
        protected static List<int[]> GetInteravls(List<int> ids)
        {
            List<int[]> intervals = new List<int[]>();
            foreach (int id in ids.Distinct().OrderBy(i => i))
            {
                if (intervals.Count > 0 && intervals[intervals.Count - 1][1] == id - 1)
                    intervals[intervals.Count - 1][1] = id;
                else
                    intervals.Add(new int[] { id, id });
            }
            return intervals;
        }

        /// <summary>The SQL condition that field lies in one of the ranges (nothing for no range).</summary>
        protected static string GetCriteria(string field, List<int[]> intervals)
        {
            if (intervals.Count == 0)
                return "1 = 0";
            return "(" + string.Join(" OR ", intervals.Select(r => r[0] == r[1]
                ? field + " = " + r[0].ToString(CultureInfo.InvariantCulture)
                : field + " BETWEEN " + r[0].ToString(CultureInfo.InvariantCulture) + " AND " + r[1].ToString(CultureInfo.InvariantCulture))) + ")";
        }

        /// <summary>Takes the filter the client sends (the query's "ReportFilter" table) as the report's filter.</summary>
        internal virtual TzCommandError SaveReportFilter(TzNetClient TZ_CI)
        {
            DataTable sent = TZ_CI.ds_in == null ? null : TZ_CI.ds_in.Tables[SQLTransaction.fltRep];
            if (sent == null || sent.Rows.Count == 0)
                return TzCommandError.CheckInput_TableNotFound;
            if (m_reportFilter == null)
            {
                TzCommandError err = CreateFilter(TZ_CI);
                if (err != TzCommandError.OK)
                    return err;
            }
            TakeValues(sent.Rows[0]);
            return TzCommandError.OK;
        }
        #endregion

        #region Stored report
        /// <summary>The stored report of the first row of dt, with its saved filter.</summary>
        internal void RefreshFromTable(DataTable dt)
        {
            DataRow = dt == null || dt.Rows.Count == 0 ? null : new TzDataRow(dt.Rows[0]);
            storedFilter = null;
            if (DataRow != null && dt.Columns.Contains(FilterBodyColumn) && dt.Rows[0][FilterBodyColumn] is byte[])
            {
                DataTable filter = null;
                if (SQLTransaction.GetTableFromBytes((byte[])dt.Rows[0][FilterBodyColumn], SQLTransaction.fltRep, ref filter) == TzCommandError.TopOK)
                    storedFilter = filter;
            }
        }

        /// <summary>The stored report's row to save: the report's filter as its filterBody.</summary>
        internal virtual TzCommandError PrepareToSave(TzNetClient TZ_CI, IDBInfo dbInfo, DataTable dtReport)
        {
            RefreshFromTable(dtReport);
            if (DataRow == null)
                return TzCommandError.CheckInput_RowsCountNotMatch;
            if (m_reportFilter != null && dtReport.Columns.Contains(FilterBodyColumn))
                dtReport.Rows[0][FilterBodyColumn] = FilterBytes();
            return TzCommandError.OK;
        }

        /// <summary>The stored report's table for the client (with the present filter when editing).</summary>
        internal virtual TzCommandError GetDataTable(TzNetClient TZ_CI, ref DataTable dtReport, bool getForEdit)
        {
            LastGetForEdit = getForEdit;
            if (dtReport == null)
                return TzCommandError.CheckInput_TableNotFound;
            // The report's layout: no column keeps one (List & Label's stand-in prints without it).
            if (!dtReport.Columns.Contains("reportBody"))
                dtReport.Columns.Add("reportBody", typeof(string));
            if (getForEdit && m_reportFilter != null)
            {
                if (!dtReport.Columns.Contains(FilterBodyColumn))
                    dtReport.Columns.Add(FilterBodyColumn, typeof(byte[]));
                foreach (DataRow row in dtReport.Rows)
                    row[FilterBodyColumn] = FilterBytes();
            }
            return TzCommandError.OK;
        }

        private byte[] FilterBytes()
        {
            DataSet ds = new DataSet();
            ds.Tables.Add(m_reportFilter.Copy());
            using (MemoryStream stream = new MemoryStream())
            {
                ds.WriteXml(stream, XmlWriteMode.WriteSchema);
                return stream.ToArray();
            }
        }
        #endregion

        #region Tables of the answer
        internal static void AddOutReportTable(TzNetClient TZ_CI, DataTable dt)
        {
            dt.TableName = ReportTablePrefix + dt.TableName;
            TZ_CI.AddOutTable(dt);
        }

        internal static void AddOutReportFilterTable(TzNetClient TZ_CI, DataTable dt)
        {
            dt.TableName = FilterTablePrefix + dt.TableName;
            TZ_CI.AddOutTable(dt);
        }

        internal static DataTable GetOutReportFilterTable(TzNetClient TZ_CI, string tableName)
        {
            return TZ_CI.ds_out.Tables[FilterTablePrefix + tableName];
        }

        internal static void RemoveOutReportFilterTable(TzNetClient TZ_CI, string tableName)
        {
            if (TZ_CI.ds_out.Tables.Contains(FilterTablePrefix + tableName))
                TZ_CI.ds_out.Tables.Remove(FilterTablePrefix + tableName);
        }
        #endregion
    }
}
