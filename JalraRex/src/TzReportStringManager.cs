/*
 * Imports and exports report strings for the current report language. Each incoming row must refer
 * to a report that exists in the database. Its language is set to the current one, and its client
 * becomes the current client unless it is -1. GetData does not use the client ID during a
 * migration. A migration export also includes rows with client -1 alongside the current client's
 * rows.
 */
using System;
using System.Collections.Generic;

using IxtaVik;

namespace JalraRex
{
    class TzReportStringManager : TzTableManager
    {
        override internal TzTable TableEnum { get { return TzTable.ReportString; } }
        protected override bool UseClientIDInGetData
        {
            get
            {
                return !parent.isMigration;
            }
        }
        HashSet<Guid> reportIds;
        override internal void Init()
        {
            base.Init();
            isSetClientFID = false;
        }
        override internal TzCommandError OnCheckRow(TzDataRow row)
        {
            // The report IDs are read from the database on the first checked row and reused for
            // every later row. If that select fails, the set stays empty but non-null, so every
            // later row is rejected as UnknownReportID.
            if (reportIds == null)
            {
                reportIds = new HashSet<Guid>();
                dbm.Table = TzTable.Report;
                dbm.SelFlt = dbm.SelFlt.Empty | TzReportFilter.ReportID;
                TzDataTable dreports;
                TzCommandError err = dbm.dbSelect(out dreports);
                if (err != TzCommandError.NoError)
                {
                    return err;
                }
                foreach (TzDataRow row1 in dreports.Rows)
                {
                    reportIds.Add(row1.Guid);
                }

            }
            if (!reportIds.Contains(row[TzReportStringFilter.ReportFID].GuidValue))
            {
                return TzCommandError.UnknownReportID;
            }
            // A client of -1 marks a string shared by all clients and is kept. Any other client is
            // replaced with the current client.
            if (row[TzReportStringFilter.ClientFID].IntValue != -1)
            {
                row[TzReportStringFilter.ClientFID].Value = parent.clientID;
            }
            row[TzReportStringFilter.ReportCatFID].Value = parent.reportLanguageID;
            return base.OnCheckRow(row);
        }

        override internal TzCommandError PrepareExportCriteria(TzCriteria criteria)
        {
            List<int> clientIds = new List<int> { parent.clientID };
            if (parent.isMigration)
            {
                clientIds.Add(-1);
            }
            criteria.Add(TzReportStringFilter.ClientFID, TzSQLOperator.In, clientIds);
            criteria.Add(TzReportStringFilter.ReportCatFID, TzSQLOperator.Equal, parent.reportLanguageID);
            criteria.Add(TzReportStringFrnFilter.ReportCatFilter, TzSQLOperator.Equal, parent.reportLanguageID);
            return base.PrepareExportCriteria(criteria);
        }
    }
}
