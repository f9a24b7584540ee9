using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using IxtaVik;

namespace JalraRex
{
    /// <summary>
    /// Finds the report class of a report type (each report says its type) and lists the stored
    /// reports (table Report) of a client.
    /// </summary>
    internal static class TzReportsManager
    {
        private static readonly Lazy<Dictionary<TzReportType, Type>> reportTypes = new Lazy<Dictionary<TzReportType, Type>>(() =>
        {
            Dictionary<TzReportType, Type> result = new Dictionary<TzReportType, Type>();
            foreach (Type type in typeof(TzReportBase).Assembly.GetTypes())
                if (typeof(TzReportBase).IsAssignableFrom(type) && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null)
                {
                    TzReportBase report = (TzReportBase)Activator.CreateInstance(type);
                    if (!result.ContainsKey(report.Type))
                        result.Add(report.Type, type);
                }
            return result;
        });

        /// <summary>A new report of the type, or null when no report has it.</summary>
        internal static TzReportBase GetReportByType(TzReportType reportType)
        {
            Type type;
            return reportTypes.Value.TryGetValue(reportType, out type) ? (TzReportBase)Activator.CreateInstance(type) : null;
        }

        /// <summary>The report of the query's "Report" table (its reportType), with that row as its stored report.</summary>
        internal static TzCommandError CreateReportInstance(TzNetClient TZ_CI, ref TzReportBase report)
        {
            return CreateReportInstance(TZ_CI.ds_in == null ? null : TZ_CI.ds_in.Tables["Report"], ref report);
        }

        private static TzCommandError CreateReportInstance(DataTable dt, ref TzReportBase report)
        {
            if (dt == null || dt.Rows.Count == 0 || !dt.Columns.Contains("reportType") || dt.Rows[0].IsNull("reportType"))
                return TzCommandError.InvalidParameter;
            report = GetReportByType((TzReportType)Convert.ToInt32(dt.Rows[0]["reportType"]));
            if (report == null)
                return TzCommandError.InvalidParameter;
            report.RefreshFromTable(dt);
            return TzCommandError.OK;
        }

        /// <summary>
        /// The filter of the report of the query's "Report" table (a stored report without its
        /// filterBody is read from the table Report by its reportID) as the answer's "ReportFilter".
        /// </summary>
        internal static TzCommandError GetReportFilter(TzNetClient TZ_CI)
        {
            DataTable dt = TZ_CI.ds_in == null ? null : TZ_CI.ds_in.Tables["Report"];
            if (dt != null && dt.Rows.Count > 0 && !dt.Columns.Contains(TzReportBase.FilterBodyColumn) && dt.Columns.Contains("reportID"))
            {
                TzDBManager dbm = new TzDBManager(TZ_CI);
                dbm.Table = TzTable.Report;
                dbm.SelFlt = dbm.SelFlt.All;
                dbm.Criteria.Add(TzReportFilter.ReportID, TzSQLOperator.Equal, dt.Rows[0]["reportID"]);
                DataTable stored;
                TzCommandError selErr = dbm.dbSelect(out stored);
                if (selErr != TzCommandError.OK)
                    return selErr;
                if (stored.Rows.Count == 0)
                    return TzCommandError.NO_DATA;
                dt = stored;
            }
            TzReportBase report = null;
            TzCommandError err = CreateReportInstance(dt, ref report);
            if (err == TzCommandError.OK)
                err = report.GetFilter(TZ_CI, null);
            if (err == TzCommandError.OK)
                TzReportBase.GetOutReportFilterTable(TZ_CI, SQLTransaction.fltRep).TableName = SQLTransaction.fltRep;
            return err;
        }

        /// <summary>The report languages (table RepLanguage), added to ds.</summary>
        internal static TzCommandError GetReportLanguages(TzNetClient TZ_CI, DataSet ds)
        {
            TzDBManager dbm = new TzDBManager(TZ_CI);
            dbm.Table = TzTable.RepLanguage;
            dbm.SelFlt = dbm.SelFlt.All;
            dbm.Order.Add(TzRepLanguageFilter.repLanguageID);
            DataTable dt;
            TzCommandError err = dbm.dbSelect(out dt);
            if (err == TzCommandError.OK)
                ds.Tables.Add(dt);
            return err;
        }

        /// <summary>
        /// The stored reports of the client (and the common ones, client -1) of the given types that
        /// belong to group (all for TzReportGroup.All) and are not in the groups or types not allowed
        /// to the user; withoutBody leaves out the layouts (reportBody). The list has no fiscal year,
        /// VAT period or language of its own, so those select nothing here.
        /// </summary>
        internal static TzCommandError SelectReportList(bool withoutBody, TzDBManager dbm, TzReportGroup group, TzReportType[] types, int clientID, int fiscalYearID, int vatPeriodID, int repLanguageID, IEnumerable<TzReportGroup> notAllowedGroups, IEnumerable<TzReportType> notAllowedTypes, ref DataTable dt)
        {
            List<TzReportGroup> refusedGroups = notAllowedGroups == null ? new List<TzReportGroup>() : notAllowedGroups.ToList();
            List<TzReportType> allowed = (types ?? reportTypes.Value.Keys.ToArray()).Where(t =>
            {
                if (notAllowedTypes != null && notAllowedTypes.Contains(t))
                    return false;
                TzReportBase report = GetReportByType(t);
                TzReportGroup reportGroup = report == null ? TzReportGroup.All : report.Group;
                return (group == TzReportGroup.All || report == null || reportGroup == group || reportGroup == TzReportGroup.All) && !refusedGroups.Contains(reportGroup);
            }).ToList();
            dbm.Table = TzTable.Report;
            dbm.Criteria.Add(TzReportFilter.Type, TzSQLOperator.In, allowed.Select(t => (int)t).ToList());
            dbm.Criteria.Add(TzReportFilter.ClientFID, TzSQLOperator.In, new[] { clientID, -1 });
            TzCommandError err = dbm.dbSelect(out dt);
            if (err == TzCommandError.OK && withoutBody && dt.Columns.Contains("reportBody"))
                dt.Columns.Remove("reportBody");
            return err;
        }
    }
}
