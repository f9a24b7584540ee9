/*
 * Builds one exported file from all reports of a report collection and stores it as an attachment,
 * handing back the attachment's file settings through the out parameter. Execute works in four
 * stages in fixed order. It asks the server for the collection's items, sends one ReportCreate
 * query per report item and keeps each returned data set, exports those data sets to a temporary
 * file, and then sends that file path to an attachment-create command. Any failed server result or
 * failed export ends the action with an exception. The temporary file is deleted after the
 * attachment step, whether or not that step succeeds.
 */
using System;
using System.Collections.Generic;
using System.Data;
using TelbeNix;
using JalraRex;
using IxtaVik;

namespace RenvaVex
{
    public class PrintReportAction : IAutomationAction
    {
        public string ActionName
        {
            get
            {
                return "Print report";
            }
        }

        /// <summary>
        /// Works through the collection, report creation, export and attachment stages in turn, and
        /// returns the attachment's file settings in fileSettings.
        /// </summary>
        public void Execute(AutomationManager manager, ISettings settings, TzNetClient netClient, out string fileSettings)
        {
            fileSettings = null;
            PrintReportSettings printReportSettings = settings as PrintReportSettings;

            // A storage target is required before any server work starts, because the attachment
            // step at the end writes into it.
            if (printReportSettings.StorageID == Guid.Empty)
            {
                throw new Exception(TzLocalization.GetEnumText(TzCommandError.PrintReportActionAttachementIsNotSelected));
            }

            TzNetClient client = netClient;
            // The report language is set on the client before any query below is created from it.
            client.repLanguageID = printReportSettings.ReportLanguage;

            List<DataSet> dataSets = new List<DataSet>();
            List<object> sReportFilters = new List<object>();

            using (TzQuery tzQuery = client.CreateQuery(TzCommand.ReportCollectionGetFilter))
            {
                TzDataRow row = new TzReportCollectionDataRow();

                row[TzReportCollectionFilter.ReportCollectionID].Value = printReportSettings.ReportCollectionID;

                // The single filter row, holding only the collection ID, is turned into a
                // DataTable and becomes the request body of the filter query.
                DataTable dataTable = row.ExportToDataTable();
                tzQuery.DS.Tables.Add(dataTable);

                using (TzQuery query4 = ((IQueryManager)netClient).ProcessQuery(tzQuery, false))
                {
                    // Only a None result is read as success; any other result goes to the error
                    // branch.
                    if (query4.Result == TzCommandError.None)
                    {
                        dataTable = query4.DS.Tables["ReportCollectionItem"];

                        string filePath = "";

                        foreach (DataRow dataRow in dataTable.Rows)
                        {
                            // Each report item names one report and one of its filters; both
                            // go into a ReportFilter row so the next loop can create them in
                            // collection order.
                            Guid reportID = (Guid)dataRow["reportFID"];
                            int reportFilterID = (int)dataRow["reportFilterFID"];

                            filePath = "";

                            // A file item (no report, filter -1) has no report to create; the
                            // export takes report data sets only, so it is passed over.
                            if (reportID == Guid.Empty && reportFilterID == -1)
                            {
                                filePath = System.Convert.ToString(dataRow["filePath"]);
                                continue;
                            }

                            TzDataRow newDataRow = new TzDataRow(TzTable.ReportFilter);
                            newDataRow[TzReportFilterFilter.FID].Value = reportID;
                            newDataRow[TzReportFilterFilter.ID].Value = reportFilterID;
                            sReportFilters.Add(newDataRow);

                        }
                    }
                    else
                    {

                        // An EvalFailed result gets a localized prefix about reading the report
                        // filter ID, while any other failure is thrown with only the server's
                        // message.
                        string errorMessage = AutomationHelperEx.GetErrorMessage(query4);

                        if (query4.Result == TzCommandError.EvalFailed)
                        {
                            throw new Exception(TzLocalization.GetEnumText((TzCommandError.ReportsOfCollectionErrorInGettingReportFilterID)) + " " + errorMessage);
                        }
                        else{ throw new Exception(errorMessage); }
                    }
                }
            }

            // This is reached when the collection has no items or when every item is a file item,
            // so no report can be created.
            if (sReportFilters.Count == 0){
                throw new Exception(TzLocalization.GetEnumText((TzCommandError.ReportsOfCollectionErrorInGettingReportFilterID)) + "\n " + TzLocalization.CreateText(510184, "Can't find reports"));
            }

            // Each report filter costs one ReportCreate round trip, done one after another in
            // collection order. The first failure throws, and data sets already gathered are not
            // exported.
            foreach (TzDataRow reportFilterRow in sReportFilters)
            {
                using (TzQuery tzQuery2 = client.CreateQuery(TzCommand.ReportCreate))
                {
                    tzQuery2.QueryType = TzQueryType.XmlToSQLAndXml;
                    
                    // The request carries a one-row Report table naming the report and filter,
                    // plus a one-row ReportSettings table.
                    DataTable dataTable = tzQuery2.DS.Tables.Add("Report");

                    dataTable.Columns.Add("reportID", typeof(Guid));
                    dataTable.Columns.Add("reportFilterID", typeof(int));

                    DataRow dataRow2 = dataTable.NewRow();

                    dataRow2["reportID"] = reportFilterRow[TzReportFilterFilter.FID].Value;
                    dataRow2["reportFilterID"] = reportFilterRow[TzReportFilterFilter.ID].Value;
                    dataTable.Rows.Add(dataRow2);

                    dataTable = tzQuery2.DS.Tables.Add("ReportSettings");

                    dataRow2 = dataTable.NewRow();
                    dataTable.Columns.Add("saveFilter", typeof(bool));
                    dataTable.Columns.Add("useReportDataview", typeof(bool));
                    // Each report is created with saveFilter false and useReportDataview true.
                    dataRow2["saveFilter"] = false;
                    dataRow2["useReportDataview"] = true;

                    dataTable.Rows.Add(dataRow2);

                    using (TzQuery tzQuery3 = ((IQueryManager)netClient).ProcessQuery(tzQuery2, false))
                    {
                        if (tzQuery3.Result == TzCommandError.None)
                        {
                            // This is set to false before the result DS is added to dataSets,
                            // because those data sets are still used after this using block ends.
                            tzQuery3.AutoDisposingDS = false;
                            dataSets.Add(tzQuery3.DS);
                        }
                        else
                        {
                            string errorMessage = AutomationHelperEx.GetErrorMessage(tzQuery3);

                            if (tzQuery3.Result == TzCommandError.EvalFailed)
                            {
                                throw new Exception(TzLocalization.GetEnumText((TzCommandError.ReportsOfCollectionErrorInExportingReport)) + " " + errorMessage);
                            }
                            else { throw new Exception(errorMessage); }
                        }
                    }
                }
            }
            // The export target is a temporary path that is later handed to the attachment command
            // by path.
            string fileName = TzTypesSettings.GetTempFileName();

            using (TzReportManagerCore tzReportManagerCore = new TzReportManagerCore())
            {
                bool exportSucceeded = false;
                string errorMessage;

                // An empty dataSets list leaves exportSucceeded false, so the check below throws
                // with the "No DataSet Generated" text as its detail.
                if (dataSets.Count == 0)
                {
                    errorMessage = TzLocalization.CreateText(510185, "No DataSet Generated");
                }
                else
                {
                    // A single data set uses the one-set Export overload with an extra false flag,
                    // and two or more use the list overload. Both give back a success flag and an
                    // error message.
                    if (dataSets.Count == 1)
                    {
                        exportSucceeded = tzReportManagerCore.Export(dataSets[0], fileName, printReportSettings.FileType, false, out errorMessage);
                    }
                    else
                    {
                        exportSucceeded = tzReportManagerCore.Export(dataSets, fileName, printReportSettings.FileType, out errorMessage);
                    }
                }

                if (!exportSucceeded)
                {
                    throw new Exception(TzLocalization.GetEnumText(TzCommandError.ReportCreationCommandFailed) + ". " + errorMessage);
                }
            }

            // The finally block deletes the temporary export file once the attachment command has
            // run or failed.
            try
            {
                using (TzQuery tzQuery2 = client.CreateQuery(TzCommand.AttachmentCreateWithFileSettingsByFilePath))
                {
                    tzQuery2.QueryType = TzQueryType.XmlToSQLAndXml;

                    DataTable dataTable = tzQuery2.DS.Tables.Add("Report");

                    DataRow dataRow2 = dataTable.NewRow();
                    // The attachment row gives the report name as the file name and an extension
                    // taken from FileType. It also gives the temp file path, the target storage,
                    // and the collection ID.
                    dataTable.Columns.Add("fileName", typeof(string));
                    dataTable.Columns.Add("fileType", typeof(string));
                    dataTable.Columns.Add("filePath", typeof(string));
                    dataTable.Columns.Add("storageID", typeof(Guid));
                    dataTable.Columns.Add("reportCollectionID", typeof(int));

                    dataRow2["fileName"] = printReportSettings.ReportName;
                    dataRow2["fileType"] = TzListLabelUtils.GetExtension(printReportSettings.FileType);
                    dataRow2["filePath"] = fileName;
                    dataRow2["storageID"] = printReportSettings.StorageID;
                    dataRow2["reportCollectionID"] = printReportSettings.ReportCollectionID;
                    dataTable.Rows.Add(dataRow2);

                    using (TzQuery tzQuery3 = ((IQueryManager)netClient).ProcessQuery(tzQuery2, false))
                    {
                        if (tzQuery3.Result == TzCommandError.None)
                        {
                            // Only the first row of the returned FileSettings table is read, and
                            // its fileSettings value becomes the action's output.
                            fileSettings = tzQuery3.DS.Tables["FileSettings"].Rows[0]["fileSettings"].ToString();
                        }
                        else
                        {
                            string errorMessage = AutomationHelperEx.GetErrorMessage(tzQuery3);

                            if (tzQuery3.Result == TzCommandError.EvalFailed)
                            {
                                throw new Exception(TzLocalization.GetEnumText((TzCommandError.AttachmentExportCommandFailed)) + " " + errorMessage);
                            }
                            else { throw new Exception(errorMessage); }
                        }
                    }
                }
            }
            finally
            {
                TzUtils.DeleteFile(fileName);
            }
        }

        /// <summary>
        /// Reads the sub-settings stored under "Settings" and casts them with as, which gives null
        /// when they are not a FilesProxy.
        /// </summary>
        private FilesProxy GetFilesProxy(ISettings settings)
        {
            return AutomationHelper.GetSubSettingsFromSettings(settings, "Settings", "") as FilesProxy;
        }
    }
}
