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

        /// <summary>The stored report (table Report) of the reportID, the client's or a common one (client -1); NO_DATA when none.</summary>
        private static TzCommandError SelectStoredReport(TzNetClient TZ_CI, object reportID, out DataTable stored)
        {
            TzDBManager dbm = new TzDBManager(TZ_CI);
            dbm.Table = TzTable.Report;
            dbm.Criteria.Add(TzReportFilter.ReportID, TzSQLOperator.Equal, reportID);
            dbm.Criteria.Add(TzReportFilter.ClientFID, TzSQLOperator.In, new[] { TZ_CI.ClientID, -1 });
            TzCommandError err = dbm.dbSelect(out stored);
            if (err == TzCommandError.OK && stored.Rows.Count == 0)
                err = TzCommandError.NO_DATA;
            return err;
        }

        /// <summary>
        /// The filter of the report of the query's "Report" table (a stored report without its
        /// filterBody is read as ReportCreate reads it: the client's or a common one, by its reportID)
        /// as the answer's "ReportFilter".
        /// </summary>
        internal static TzCommandError GetReportFilter(TzNetClient TZ_CI)
        {
            DataTable dt = TZ_CI.ds_in == null ? null : TZ_CI.ds_in.Tables["Report"];
            if (dt != null && dt.Rows.Count > 0 && !dt.Columns.Contains(TzReportBase.FilterBodyColumn) && dt.Columns.Contains("reportID"))
            {
                TzCommandError selErr = SelectStoredReport(TZ_CI, dt.Rows[0]["reportID"], out dt);
                if (selErr != TzCommandError.OK)
                    return selErr;
            }
            TzReportBase report = null;
            TzCommandError err = CreateReportInstance(dt, ref report);
            if (err == TzCommandError.OK)
                err = report.GetFilter(TZ_CI, null);
            if (err == TzCommandError.OK)
                TzReportBase.GetOutReportFilterTable(TZ_CI, SQLTransaction.fltRep).TableName = SQLTransaction.fltRep;
            return err;
        }

        /// <summary>
        /// The report languages (table RepLanguage), after none (-1: reports of no language, the
        /// session's without a language of its own, as the print setup names it), added to ds.
        /// </summary>
        internal static TzCommandError GetReportLanguages(TzNetClient TZ_CI, DataSet ds)
        {
            TzDBManager dbm = new TzDBManager(TZ_CI);
            dbm.Table = TzTable.RepLanguage;
            dbm.SelFlt = dbm.SelFlt.All;
            dbm.Order.Add(TzRepLanguageFilter.repLanguageID);
            DataTable dt;
            TzCommandError err = dbm.dbSelect(out dt);
            if (err == TzCommandError.OK)
            {
                DataRow none = dt.NewRow();
                none["repLanguageID"] = -1;
                dt.Rows.InsertAt(none, 0);
                ds.Tables.Add(dt);
            }
            return err;
        }

        /// <summary>
        /// The client's report collections and the common ones (client -1) in a report language (the
        /// query's "Report" row may give its repLanguageFID; else the session's) as "ReportCollection",
        /// and the client's reports the user may print (without layouts) as "Report". The row's
        /// clientName (the automation page's client) makes that client the session's, as the page's
        /// storage settings (GetDMSConfig) do.
        /// </summary>
        internal static TzCommandError GetReportCollections(TzNetClient TZ_CI)
        {
            DataTable dt = TZ_CI.ds_in == null ? null : TZ_CI.ds_in.Tables["Report"];
            int repLanguageID = dt != null && dt.Rows.Count > 0 && dt.Columns.Contains("repLanguageFID") && !dt.Rows[0].IsNull("repLanguageFID")
                ? Convert.ToInt32(dt.Rows[0]["repLanguageFID"]) : TZ_CI.RepLanguageID;
            string clientName = dt != null && dt.Rows.Count > 0 && dt.Columns.Contains("clientName") ? Convert.ToString(dt.Rows[0]["clientName"]) : null;
            if (!string.IsNullOrWhiteSpace(clientName))
            {
                Guid clientGuid;
                TzCommandError clientErr = TZ_CI.GetClientID(clientName, out clientGuid);
                if (clientErr == TzCommandError.OK && clientGuid != TZ_CI.ClientGUID)
                    clientErr = TZ_CI.SetClient(clientGuid, null, true, false);
                if (clientErr != TzCommandError.OK)
                    return clientErr;
            }
            TzDBManager dbm = new TzDBManager(TZ_CI);
            dbm.Table = TzTable.ReportCollection;
            dbm.Criteria.Add(TzReportCollectionFilter.ClientFID, TzSQLOperator.In, new[] { TZ_CI.ClientID, -1 });
            dbm.Criteria.Add(TzReportCollectionFilter.repLanguageFID, TzSQLOperator.Equal, repLanguageID);
            dbm.Order.Add(TzReportCollectionFilter.name);
            DataTable collections;
            TzCommandError err = dbm.dbSelect(out collections);
            if (err != TzCommandError.OK)
                return err;
            DataTable reports = null;
            err = SelectReportList(true, new TzDBManager(TZ_CI), TzReportGroup.All, null, TZ_CI.ClientID, TZ_CI.FiscalYearID, TZ_CI.VatPeriodID, repLanguageID,
                TzReportHelper.GetNotAllowedGroups(TZ_CI), TzReportHelper.GetNotAllowedTypes(TZ_CI), ref reports);
            if (err == TzCommandError.OK)
            {
                TZ_CI.AddOutTable(collections);
                TZ_CI.AddOutTable(reports);
            }
            return err;
        }

        /// <summary>
        /// The items of the client's or a common report collection (the query's "ReportCollection" row, by its
        /// ID) as "ReportCollectionItem": each a report (reportFID) with one of its saved filters
        /// (reportFilterFID), in the collection's order.
        /// </summary>
        internal static TzCommandError ReportCollectionGetFilter(TzNetClient TZ_CI)
        {
            TzCommandError err = TzDataManager.CheckInputValues(TZ_CI, TzTable.ReportCollection, 1, TzFilter.EmptyFilter | TzReportCollectionFilter.ID);
            if (err != TzCommandError.OK)
                return err;
            TzDBManager dbm = new TzDBManager(TZ_CI);
            dbm.Table = TzTable.ReportCollection;
            dbm.Criteria.Add(TzReportCollectionFilter.ID, TzSQLOperator.Equal, new TzDataRow(TZ_CI.GetDataTableIn(TzTable.ReportCollection).Rows[0]).ID);
            dbm.Criteria.Add(TzReportCollectionFilter.ClientFID, TzSQLOperator.In, new[] { TZ_CI.ClientID, -1 });
            DataTable collection;
            if ((err = dbm.dbSelect(out collection)) != TzCommandError.OK)
                return err;
            if (collection.Rows.Count == 0)
                return TzCommandError.NO_DATA;
            dbm.Table = TzTable.ReportCollectionItem;
            dbm.Criteria.Add(TzReportCollectionItemFilter.reportCollectionFID, TzSQLOperator.Equal, collection.Rows[0]["ReportCollectionID"]);
            dbm.Order.Add(TzReportCollectionItemFilter.ID);
            DataTable items;
            if ((err = dbm.dbSelect(out items)) == TzCommandError.OK)
                TZ_CI.AddOutTable(items);
            return err;
        }

        /// <summary>
        /// Runs a report of the client (the query's "Report" row, by its reportID): its filter (the
        /// query's "ReportFilter", else the report's saved one, else its own), its data and its row
        /// for printing (name, reportType, dataMember, isLabel, reportBody), answered as the report's
        /// tables ("_Report_" + table: Report, ReportFilter, the data member; the filter's lists as
        /// "_Filter_" tables).
        /// </summary>
        internal static TzCommandError ReportCreate(TzNetClient TZ_CI)
        {
            DataTable dt = TZ_CI.ds_in == null ? null : TZ_CI.ds_in.Tables["Report"];
            if (dt == null || dt.Rows.Count == 0 || !dt.Columns.Contains("reportID"))
                return TzCommandError.CheckInput_TableNotFound;
            DataTable stored;
            TzCommandError err = SelectStoredReport(TZ_CI, dt.Rows[0]["reportID"], out stored);
            if (err != TzCommandError.OK)
                return err;
            TzReportBase report = null;
            DataTable filter = TZ_CI.ds_in.Tables[SQLTransaction.fltRep];
            if ((err = CreateReportInstance(stored, ref report)) == TzCommandError.OK)
                err = report.GetFilter(TZ_CI, filter != null && filter.Rows.Count > 0 ? filter : null);
            if (err == TzCommandError.OK)
                err = report.GetDataMember(TZ_CI);
            if (err != TzCommandError.OK)
                return err;
            DataTable info = stored.Copy();
            info.TableName = TzTableProvider.Instance.GetTableName(TzTable.Report);
            info.Columns.Add("name", typeof(string));
            info.Columns.Add("dataMember", typeof(string));
            info.Columns.Add("isLabel", typeof(bool));
            if (!info.Columns.Contains("reportBody"))
                info.Columns.Add("reportBody", typeof(string));
            info.Rows[0]["name"] = new TzDataRow(stored.Rows[0])[TzReportFilter.ReportName].StringTrimValue;
            info.Rows[0]["dataMember"] = report.DataMember == null ? string.Empty : report.DataMember.TableName;
            info.Rows[0]["isLabel"] = report.IsLabel;
            if (info.Rows[0].IsNull("reportBody"))
                info.Rows[0]["reportBody"] = string.Empty;
            if ((err = report.GetDataTable(TZ_CI, ref info, false)) == TzCommandError.OK && (err = report.FinalyzeDataSet(TZ_CI)) == TzCommandError.OK)
                TzReportBase.AddOutReportTable(TZ_CI, info);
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
