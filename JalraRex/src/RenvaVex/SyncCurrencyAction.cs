/*
 * Downloads an exchange-rate XML file, turns it into a Currency table plus a rate date, and sends
 * both to the server in a CurrencyCreate query. IsDailyRate picks which of two sources is fetched.
 * GetRatesTable downloads into the temp directory and calls CreateCurrencyTable to parse. Execute
 * then packs a Client GUID table, the currency rows and a Settings date row into one request. The
 * _settings field is overwritten on every Execute call.
 */
using System;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using TelbeNix;
using JalraRex;
using IxtaVik;

namespace RenvaVex
{
    public class SyncCurrencyAction : IAutomationAction
    {
        SyncCurrencySettings _settings = null;

        public string ActionName
        {
            get
            {
                return "Sync currencies";
            }
        }

        public void Execute(AutomationManager manager, ISettings settings, TzNetClient TZ_CI, out string fileSettings)
        {
            fileSettings = null;
            _settings = settings as SyncCurrencySettings;

            // The IsDailyRate setting picks between two source addresses, and only that one file
            // is downloaded.
            string destinationPath = _settings.IsDailyRate ? "http://www.afd.admin.ch/publicdb/newdb/mwst_kurse/wechselkurse.php" : "http://www.afd.admin.ch/publicdb/newdb/mwst_kurse/estv/mittelkurse_xml.php";
            DateTime date;

            // If the download fails, GetRatesTable returns null and ExportToDataSet below fails on
            // it; parse errors are thrown from GetRatesTable.
            var currencyTable = GetRatesTable(new TzHttpWebFileDownloader(), destinationPath, out date);

            using (TzQuery tzQuery = TZ_CI.CreateQuery(TzCommand.CurrencyCreate))
            {
                // The request holds three tables in this order: the client's GUID as a one-row
                // Client table, then the currency rows, then a one-row Settings table with the
                // rate date.
                DataTable dataTable = tzQuery.DS.Tables.Add("Client");

                dataTable.Columns.Add("GUID", typeof(Guid));
                dataTable.Rows.Add(new object[] { TZ_CI.ClientGUID });

                currencyTable.ExportToDataSet(tzQuery.DS);

                DataTable settingsTable = tzQuery.DS.Tables.Add("Settings");

                settingsTable.Columns.Add("date", typeof(DateTime));
                DataRow settingsRow = settingsTable.NewRow();
                settingsRow["date"] = date;
                settingsTable.Rows.Add(settingsRow);

                using (TzQuery query2 = ((IQueryManager)TZ_CI).ProcessQuery(tzQuery))
                {
                    if (query2.Result != TzCommandError.None)
                    {
                        string errorMessage = AutomationHelperEx.GetErrorMessage(query2);
                        // Server failures are rethrown with an "Error: " prefix and the server's
                        // message.
                        throw new Exception("Error: " + errorMessage);
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when the download fails; date then stays at the current time. Parse errors
        /// are passed to the caller.
        /// </summary>
        TzDataTable GetRatesTable(TzFileDownloader fileDownloader, string sourcePath, out DateTime date)
        {
            TzDataTable currencyTable = null;
            // The local file keeps the last segment of the source path. For example, a source
            // ending in "/a/b.php" is saved as "b.php" in the temp directory.
            string destFilename = Path.Combine(TzTypesSettings.GetTempDirectory(), Path.GetFileName(sourcePath));
            string destinationPath = destFilename;
            // The date is set to the current time first, because an out parameter must be assigned
            // even when the download fails.
            date = DateTime.Now;

            if (fileDownloader.Download(sourcePath, destFilename))
            {
                try
                {
                    // The table and date come only from a successful parse, and the downloaded
                    // file is deleted only after that parse succeeds.
                    currencyTable = CreateCurrencyTable(destinationPath, out date);
                    TzUtils.DeleteFile(destinationPath);
                    TzUtils.DeleteFile(destFilename);
                }
                catch
                {
                    throw;
                }
            }

            return currencyTable;
        }

        TzDataTable CreateCurrencyTable(string destinationPath, out DateTime rateDate)
        {
            string sWechselkurse = "wechselkurse";
            string sMonatsmittelkurs = "monatsmittelkurs";

            // Captures the leading digits of the currency text. For example, "100 X" gives unit
            // "100", while text not starting with digits and whitespace gives an empty unit.
            Regex regex = new Regex(@"(?<unit>\d{1,})\s.\w*", RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
            DataSet dataSet = new DataSet();
            // DTDs are ignored and no resolver is set, so reading the file never fetches external
            // resources.
            XmlReaderSettings readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
            using (XmlReader reader = XmlReader.Create(destinationPath, readerSettings))
            {
                // ReadXml infers one DataTable per repeating element name, so the tables checked
                // below exist only if the file contains those elements.
                dataSet.ReadXml(reader);
            }
            var table = new TzDataTable(TzTable.Currency);
            string sDate = string.Empty;

            // The else-if means that when "wechselkurse" exists but has no rows, sDate stays empty
            // even if "monatsmittelkurs" has a date.
            if (dataSet.Tables.Contains(sWechselkurse))
            {
                if (dataSet.Tables[sWechselkurse].Rows.Count > 0)
                    sDate = dataSet.Tables[sWechselkurse].Rows[0]["datum"].ToString();
            }
            else if (dataSet.Tables.Contains(sMonatsmittelkurs) && dataSet.Tables[sMonatsmittelkurs].Rows.Count > 0)
            {
                sDate = dataSet.Tables[sMonatsmittelkurs].Rows[0]["monat"].ToString();
            }

            // If neither table yields a date, sDate stays empty and DateTime.Parse throws, and the
            // error reaches the caller of GetRatesTable.
            rateDate = DateTime.Parse(sDate);

            // Each "devise" row becomes one Currency row. If the file has no "devise" element,
            // this table lookup gives null and the loop throws.
            foreach (DataRow row in dataSet.Tables["devise"].Rows)
            {
                var newRow = table.NewRow();
                // The currency code is uppercased, so "usd" and "USD" end up as the same ID.
                newRow[TzCurrencyFilter.currencyID].Value = row["code"].ToString().ToUpper();
                // The rate value is copied unchanged from the XML row, without any parsing into a
                // number.
                newRow[TzCurrencyFilter.rate].Value = row["kurs"];

                newRow[TzCurrencyFilter.rateUnit].Value = regex.Match(row["waehrung"].ToString()).Groups["unit"].Value;

                table.Rows.Add(newRow);
            }

            return table;
        }
    }
}
