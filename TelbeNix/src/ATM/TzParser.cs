/*
 * Runs an import parse on a background thread and saves the parsed rows to an XML file with its
 * schema. Start builds one empty result table and one TableParseInfo for each table of the default
 * table filter. It then starts an STA worker running Process and returns as soon as the worker
 * signals that it has begun. Process sets the culture and calls the ThreadMethod override, which
 * adds rows through InsertRow and fetches lookup tables through OnNeedData. It then trims filtered
 * columns, writes the file and raises DataParsed or BreakParsed. Abort, Dispose and ReloadDS all
 * act on this same shared state.
 */
using System;
using System.Collections;
using System.Data;
using System.Threading;
using System.Data.OleDb;
using System.Windows.Forms;
using System.Globalization;
using System.IO;

using IxtaVik;
using TelbeNix;

namespace ATM
{
	public abstract class TzParser : IDisposable
	{
		#region Payment variant

		/// <summary>
		/// Payment kinds in separate groups that reuse the same numbers: 1 to 3 appear twice, and 9
		/// is both LSV9 and IBAN. A value can therefore be read only together with the group it
		/// comes from.
		/// </summary>
		public const int ZAHLUNGSART_MANUAL = 0;
		public const int ZAHLUNGSART_LSV1 = 1;
		public const int ZAHLUNGSART_LSV2 = 2;
		public const int ZAHLUNGSART_LSV3 = 3;
		public const int ZAHLUNGSART_LSV9 = 9;

		public const int ZAHLUNGSART_ESR15 = 1;
		public const int ZAHLUNGSART_ESR16 = 2;
		public const int ZAHLUNGSART_ESR27 = 3;

		public const int ZAHLUNGSART_ROTER_BANK = 4;
		public const int ZAHLUNGSART_ROTER_POST = 5;
		public const int ZAHLUNGSART_ROTER_TRUEHAND = 6;
		public const int ZAHLUNGSART_POSTMANDANT = 7;
		public const int ZAHLUNGSART_FREMDWAEHRUNG = 8;
		public const int ZAHLUNGSART_IBAN = 9;
		#endregion

		#region parser events
		public event TzParserNeedDataEventHandler NeedData;
		/// <summary>
		/// DataParsed, BreakParsed, MessageAppeared and InfoShowed are raised from Process, so
		/// their handlers run on the worker thread, not on the thread that called Start.
		/// </summary>
		public event NullEventHandler DataParsed;
		public event ParserExceptionEventHandler BreakParsed;
		public event ParserMessageEventHandler MessageAppeared;
		public event StringEventHandler InfoShowed;
		#endregion

		protected Thread importThread;
		protected string errMessage;
		/// <summary>
		/// Result tables keyed by table name; rebuilt by Start, written to filePath by Process and
		/// replaced by ReloadDS.
		/// </summary>
		protected DataSet resultDS;
		public PelriDor.TzForm OwnerForm;
		protected string filePath;
		protected string docFilePath;
		protected string logFilePath;
		protected OleDbConnection connection;

		public DataSet ResultDS
		{
			get { return resultDS; }
		}
		protected bool successful;

		public Hashtable Data
		{
			get { return hashTables; }
		}

		public TzFilter TableFilter
		{
			get { return settings.TableFilter; }
		}

		public string FilePath
		{
			get { return filePath; }
		}

		public string LogFilePath
		{
			get { return logFilePath; }
		}

		/// <summary>
		/// Maps each TzTable of the default table filter to its TableParseInfo; Process and
		/// InsertRow look entries up by table, so a table outside the default filter has no entry
		/// here.
		/// </summary>
		protected Hashtable hashTables;
		/// <summary>
		/// Set once by Process so that the WaitOne in Start can return.
		/// </summary>
		protected AutoResetEvent threadSync;

		protected TzImportSettings settings;
		public TzImportSettings Settings
		{
			get { return settings; }
		}

		/// <summary>
		/// Passed to TzUtils.IncreaseDataSetDateYear just before the result is written, and only in
		/// debug mode.
		/// </summary>
		public int IncreaseDateYearsValue = 0;

		public bool AllowUnknownObjects
		{
			get { return allowUnknownObjects; }
			set { allowUnknownObjects = value; }
		}

		public bool isVATSwissRounded = true;

		public bool Success
		{
			// errMessage is null until Process runs, so Success is already true before any parse
			// has started.
			get { return (string.IsNullOrEmpty(errMessage)); }
		}

		/// <summary>
		/// -1 until set; InsertRow writes this value into the client FID column of every row it
		/// adds to a table that has one.
		/// </summary>
		protected int clientFID = -1;
		public int ClientFID
		{
			get { return clientFID; }
			set { clientFID = value; }
		}
		public Guid ClientGuid { get; set; }

		protected Guid defClientGuid = Guid.Empty;
		public Guid DefClientGuid
		{
			get { return defClientGuid; }
			set { defClientGuid = value; }
		}

		protected bool allowUnknownObjects = true;
		/// <summary>
		/// Filled by ThreadMethod implementations; Process empties it before each run and passes it
		/// to MessageAppeared when it is not empty afterwards.
		/// </summary>
		protected string unknownColumns = string.Empty;
		/// <summary>
		/// Cache of lookup tables keyed by table name, filled by OnNeedData and searched by
		/// GetNeededVAT; recreated empty by each Start.
		/// </summary>
		protected DataSet neededDS;

		public string DocsFilePath
		{
			get { return docFilePath; }
			protected set { docFilePath = value; }
		}

		#region fiscal year
		protected TzDataRow fiscalYear = null;
		public TzDataRow FiscalYear
		{
			get { return fiscalYear; }
			set { fiscalYear = value; }
		}
		#endregion

		#region Constructors
		public TzParser(TzImportSettings settings)
		{
			this.settings = settings;
		}
		#endregion

		/// <summary>
		/// Worker body. It sets threadSync first, so Start unblocks before any parsing happens, and
		/// every run ends in exactly one of OnDataImported or OnBreakImported.
		/// </summary>
		private void Process()
		{
			Exception ex = null;
			errMessage = string.Empty;
			bool byUser = false;
			threadSync.Set();
			try
			{
				// Files go under the temp directory's Parsing folder unless settings keep them in
				// settings.ParsingFolder; both file names come from settings.parserName, so
				// parsers sharing a name overwrite each other's files.
				string parsingFolder = Path.Combine(TzTypesSettings.GetTempDirectory(), "Parsing");
				if (settings.IsSaveParsingFiles)
					parsingFolder = settings.ParsingFolder;

				if (!Directory.Exists(parsingFolder))
					Directory.CreateDirectory(parsingFolder);

				filePath = string.Format(@"{0}\{1}.xml", parsingFolder, settings.parserName);
				logFilePath = string.Format(@"{0}\{1}.log", parsingFolder, settings.parserName);

				unknownColumns = string.Empty;
				// The culture applies only to this worker thread and is in place before
				// ThreadMethod runs, so number and date handling during the parse follows
				// settings.CultureName.
				System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo(settings.CultureName);

				this.ThreadMethod();

				if (!string.IsNullOrEmpty(unknownColumns) && MessageAppeared != null)
					MessageAppeared(TzLocalization.CreateText(156509, "There are unknown columns in datasource"),
													TzLocalization.CreateText(156509, "There are unknown columns in datasource") + ":",
													unknownColumns);

				// Only tables in the settings filter are trimmed; each column listed in
				// RemoveColumnFilter is dropped if present, and names the table lacks are ignored.
				foreach (TzTable enumTable in settings.TableFilter)
				{
					TableParseInfo parseInfo = (TableParseInfo)hashTables[enumTable];
					DataTable dataTable = resultDS.Tables[parseInfo.TableName];
					if (dataTable != null)
					{
						foreach (Enum enumColumn in parseInfo.RemoveColumnFilter)
						{
							string columnName = enumColumn.ToString();
							if (dataTable.Columns.Contains(columnName))
								dataTable.Columns.Remove(columnName);
						}
					}
				}

				if (TzTypesSettings.isDebugMode)
					TzUtils.IncreaseDataSetDateYear(resultDS, IncreaseDateYearsValue);
				// WriteSchema keeps the column types in the file so that ReloadDS can read them
				// back.
				resultDS.WriteXml(filePath, XmlWriteMode.WriteSchema);
			}
			catch (ThreadAbortException)
			{
				// Abort lands here; ResetAbort stops the exception from being raised again at the
				// end of the catch, so the thread goes on to report the cancellation.
				System.Threading.Thread.ResetAbort();
				byUser = true;
				errMessage = TzLocalization.CreateText(156503, "Parsing cancelled by user");
			}
			catch (TzParserUserException)
			{
				// ThreadMethod throws TzParserUserException to report a cancel by the user, and it
				// is reported the same way as Abort.
				byUser = true;
				errMessage = TzLocalization.CreateText(156503, "Parsing cancelled by user");
			}
			catch (Exception exc)
			{
				errMessage = exc.Message;
				ex = exc;
			}
			if (string.IsNullOrEmpty(errMessage))
			{
				OnInfoShowed(TzLocalization.CreateText(150410, "Parsing completed"));
				OnDataImported();
			}
			else
			{
				OnInfoShowed(TzLocalization.CreateText(150411, "Parsing cancelled"));
				OnBreakImported(errMessage, byUser, ex);
			}
		}

		#region Virtual Methods

		/// <summary>
		/// Parsing procedure
		/// </summary>
		public virtual void Start()
		{
            // Replaces all shared state, so calling Start again drops the previous result and the
            // lookup cache.
            resultDS = new DataSet();
            neededDS = new DataSet();
            hashTables = new Hashtable();

            foreach (TzTable enumTable in TzTypesSettings.DefaultTableFilter)
            {
                TzTableInfo tableInfo = TzTableProvider.Instance[enumTable];

                // Each result table gets the schema of its primary columns plus its validation
                // columns; TableParseInfo keeps the combined filter and the validation filter
                // separately.
                TzFilter filter = new TzFilter(tableInfo.FilterPrimary) | tableInfo.FilterValidation;

                // Hashtable.Add throws if DefaultTableFilter lists a table twice.
                hashTables.Add(enumTable, new TableParseInfo(enumTable, filter, new TzFilter(tableInfo.FilterValidation), tableInfo.TableName, 0));

                DataTable dataTable = new TzDataRow(enumTable).CreateTableSchema(filter);
                resultDS.Tables.Add(dataTable);
            }

            successful = true;
            threadSync = new AutoResetEvent(false);
            importThread = new Thread(this.Process);
            // STA apartment for the worker, and IsBackground so that a running parse does not keep
            // the process alive at exit.
            importThread.SetApartmentState(ApartmentState.STA);
            importThread.IsBackground = true;
            importThread.Start();
            // Waits only until Process starts, so Start returns while parsing is still running;
            // the outcome is reported only through the events.
            threadSync.WaitOne();
        }

        /// <summary>
        /// Override point for the actual parse, run on the worker thread after the culture and file
        /// paths are set; the base does nothing, so the result tables stay empty.
        /// </summary>
        protected virtual void ThreadMethod()
        {
        }

        #endregion

        #region needded DataRows
        /// <summary>
        /// Picks the VAT row in force at date. Among rows with the code, in table order, it keeps
        /// the last one dated before date and stops at the first that is not, so the rows must be
        /// in ascending date order. Example: for rows dated D1 &lt; D2 &lt; D3 and a date between
        /// D2 and D3, it returns the D2 row. It returns null if the first row is not earlier, or if
        /// the VAT table was never fetched through OnNeedData.
        /// </summary>
        public TzDataRow GetNeededVAT(string vatCode, DateTime date)
        {
            DataTable dataTable = neededDS.Tables["VAT"];
            if (dataTable != null)
            {
                string codeField = TzAttributProvider.GetShortName(TzVATFilter.enumCode);
                // CurrentRows leaves out deleted rows; the empty sort keeps table order, which the
                // date scan below depends on.
                DataRow[] dataRows = dataTable.Select(codeField + " = '" + vatCode + "'", "", DataViewRowState.CurrentRows);
                if ((dataRows != null) && (dataRows.Length > 0))
                {
                    TzDataRow result = null;
                    foreach (DataRow dataRow in dataRows)
                    {
                        TzDataRow row = new TzDataRow(dataRow);
                        if (row[TzVATFrnFilter.enumDatum].DateValue < date)
                        {
                            result = row;
                            continue;
                        }
                        break;
                    }

                    return result;
                }
            }
            return null;
        }
        #endregion

        #region Event Raisers
        protected virtual void OnInfoShowed(string msg)
        {
            if (InfoShowed != null)
                InfoShowed(msg);
        }

        protected virtual void OnDataImported()

        {
            if (DataParsed != null)
                DataParsed();
        }

        protected virtual void OnBreakImported(string message, bool byUser, Exception ex)
        {
            if (BreakParsed != null)
                BreakParsed(message, byUser, ex);

        }
        #endregion

        #region Destructors
        /// <summary>
        /// The connection is closed only while successful is true; the worker is aborted before
        /// the DataSets it writes to are disposed.
        /// </summary>
        protected virtual void Done()
        {
            if (successful && connection != null)
            {
                if (connection.State != ConnectionState.Closed)
                    connection.Close();
                connection.Dispose();
                connection = null;
            }
            if (importThread != null)
            {
                Abort();
                importThread = null;
            }
            if (resultDS != null)
            {
                resultDS.Dispose();
                resultDS = null;
            }
            if (neededDS != null)
            {
                neededDS.Dispose();
                neededDS = null;
            }
            if (threadSync != null)
            {
                threadSync.Close();
                threadSync = null;
            }
        }

        #endregion

        /// <summary>
        /// Adds a parsed row to the result. Rows of tables outside the settings filter are dropped
        /// silently, and the client FID is stamped in when the table has that column.
        /// TableParseInfo.AddRow can still reject the row, in which case nothing is added. Start
        /// must have run first, since hashTables and resultDS come from it.
        /// </summary>
        protected void InsertRow(TzDataRow row)
        {
            if (!Settings.TableFilter.Contains(row.TableEnum))
                return;

            Enum enumFID = row.TableInfo.enumClientFID;
            if (enumFID != null)
                row[enumFID].Value = clientFID;

            TableParseInfo parseInfo = (TableParseInfo)hashTables[row.TableEnum];
            if (!parseInfo.AddRow(row))
                return;

            DataTable dtRow = resultDS.Tables[row.TableName];

            DataRow insertRow = dtRow.NewRow();
            row.CopyToDataRow(insertRow, true);
            dtRow.Rows.Add(insertRow);
        }

        /// <summary>
        /// Serves lookup tables from neededDS by table name; only the first request for a name
        /// raises NeedData, and a table the handler returns is cached for all later requests. With
        /// no handler, or when the handler leaves DataTable null, nothing is cached and the next
        /// request asks again. A returned table must not already belong to another DataSet, since
        /// DataSet.Tables.Add throws for that.
        /// </summary>
        public void OnNeedData(TzParserEventArgs args)
        {
            string name = TzTableProvider.Instance[args.TableEnum].TableName;
            if (neededDS.Tables.Contains(name))
            {
                args.DataTable = neededDS.Tables[name];
            }
            else
            {
                if (NeedData != null)
                    NeedData(args);

                if (args.DataTable != null)
                    neededDS.Tables.Add(args.DataTable);
            }
        }

        /// <summary>
        /// Aborts a live worker; Process catches the ThreadAbortException and reports the run
        /// through BreakParsed as cancelled by the user.
        /// </summary>
        public virtual void Abort()
        {
            if (importThread != null)
                if (importThread.IsAlive)
                    importThread.Abort();
        }

        /// <summary>
        /// Replaces the result with the contents of the XML file last written by Process; if that
        /// file is missing, ResultDS becomes an empty DataSet.
        /// </summary>
        public void ReloadDS()
        {
            if (resultDS != null)
                resultDS.Dispose();

            resultDS = new DataSet();

            if (File.Exists(filePath))
                resultDS.ReadXml(filePath);
        }

        #region IDisposable Members

        /// <summary>
        /// Done aborts the worker and frees both DataSets, so ResultDS is null afterwards.
        /// </summary>
        public virtual void Dispose()
        {
            Done();
            GC.SuppressFinalize(this);
        }

        #endregion
    }

    /// <summary>
    /// Thrown from parsing code to stop a parse; Process reports it as a cancel by the user rather
    /// than as an error.
    /// </summary>
    public class TzParserUserException : Exception
    {

    }

    /// <summary>
    /// Request passed to NeedData: TableEnum names the wanted table, and the handler returns it in
    /// DataTable, which OnNeedData then caches.
    /// </summary>
    public class TzParserEventArgs : EventArgs
    {
        public Guid ClientGuid = Guid.Empty;
        public DateTime Date = DateTime.MinValue;
        public TzTable TableEnum;
        public DataTable DataTable;
        public DataSet DataSet;
    }
}
