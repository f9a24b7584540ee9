/*
 * Shows the progress of an import run that is driven by the manager's QueryProcessed event. The
 * event handlers wrap each importer query's DataSet in a queue item tagged INIT, START, PROCESS or
 * END and enqueue it. ImportProcess, called from outside, drains that queue and turns the items
 * into per-table rows of the process grid, rows of the error grid, log lines and an overall
 * ProgressValue. CreateLog writes a text protocol from a statistics DataSet plus the error grid.
 * Setup subscribes to the event, and handle creation registers the control with the manager;
 * Dispose undoes both and saves the grid layouts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using PelriDor;
using TelbeNix;
using IxtaVik;

namespace PelvaTor
{
	/// <summary>
	/// Tab control with a process grid, an error grid and a rich-text log page; the log page is
	/// added first and SelectedIndex is 0, so it is the tab shown initially.
	/// </summary>
	public class TzImportProtocol : TzTabControl
	{
		#region Private members

		private RichTextBox rtb_Log;
		private TzTabPage tab_Log;
		private TzTabPage tab_ImportProcess;
		private TzGrid grid_ImportProcess;
		private TzTabPage tab_ImportErrors;
		private TzGrid grid_ImportErrors;
		/// <summary>
		/// Serializes whole ImportProcess runs; the queue is guarded separately by locking on the
		/// queue object itself.
		/// </summary>
		private readonly object syncObj = new Object();

		/// <summary>
		/// Filled by the Manager_OnImporter* handlers and drained by ImportProcess; every access
		/// locks on this instance.
		/// </summary>
		Queue<ImportQueueItem> importQueue;
		TzBaseClientManager manager;
		/// <summary>
		/// Set by MigrateBegin and read back by MigrateBeginEnd, so MigrateBegin must run first for
		/// the closing log line to name the client and database.
		/// </summary>
		string name;
		string db;

		#endregion

		#region Public properties

		/// <summary>
		/// Percentage (0–100) of process rows whose result no longer holds a '%' sign, recomputed
		/// at the end of each ImportProcess.
		/// </summary>
		public int ProgressValue { get; set; }
		public RichTextBox Log { get { return rtb_Log; } }

		#endregion

		#region Constructor / Destructor

		/// <summary>
		/// A null manager is accepted; then no event is subscribed and handle registration is
		/// skipped.
		/// </summary>
		public TzImportProtocol(TzBaseClientManager manager)
		{
			this.manager = manager;
			InitControl();
		}

		#endregion

		#region Init controls

		/// <summary>
		/// Columns are defined between BeginUpdate and EndUpdate and only then is LoadConfig
		/// called, so the stored grid configuration is applied to columns that already exist.
		/// </summary>
		private void InitControl()
		{
			InitializeComponent();

			// The log box is created here rather than in InitializeComponent, so it must be built
			// after the designer pages exist.
			rtb_Log = new RichTextBox();
			rtb_Log.Dock = DockStyle.Fill;
			tab_Log.Controls.Add(rtb_Log);

			//---------------------------
			//-- Charge de l'affichage --
			//---------------------------
			grid_ImportProcess.BeginUpdate();
			TzGridNumberEdit num_editor = new TzGridNumberEdit { InputType = TzInputType.PositiveIntegersOnly };
			TzColumn col;
			col = new TzColumn("num", "#") {
				CaptionID = 150213, EditControl = num_editor, Width = 40 };
			col.CaptionID = 150192;
			grid_ImportProcess.Columns.Add(col);
			col = new TzColumn("table", "Table") { CaptionID = 150215, Width = 120 };
			col.CaptionID = 150193;
			grid_ImportProcess.Columns.Add(col);
			col = new TzColumn("start", "Start") { CaptionID = 150220, Width = 80 };
			col.CaptionID = 150196;
			grid_ImportProcess.Columns.Add(col);
			col = new TzColumn("end", "End") { CaptionID = 150221, Width = 80 };
			col.CaptionID = 150197;
			grid_ImportProcess.Columns.Add(col);
			TzGridNumberEdit rows_editor = new TzGridNumberEdit { InputType = TzInputType.PositiveIntegersOnly };
			col = new TzColumn("rows", "Rows") {
				CaptionID = 150219, EditControl = rows_editor, Width = 60 };
			col.CaptionID = 150194;
			grid_ImportProcess.Columns.Add(col);
			TzGridNumberEdit curr_editor = new TzGridNumberEdit { InputType = TzInputType.PositiveIntegersOnly };
			col = new TzColumn("curr", "Curr") {
				CaptionID = 150222, EditControl = curr_editor, Width = 60 };
			col.CaptionID = 150198;
			grid_ImportProcess.Columns.Add(col);
			TzGridNumberEdit errors_editor = new TzGridNumberEdit { InputType = TzInputType.PositiveIntegersOnly };
			col = new TzColumn("errors", "Errors") {
				CaptionID = 150218, EditControl = errors_editor, Width = 60 };
			col.CaptionID = 150195;
			grid_ImportProcess.Columns.Add(col);
			col = new TzColumn("result", "Result") { CaptionID = 150223, Width = 50 };
			col.CaptionID = 150199;
			grid_ImportProcess.Columns.Add(col);

			grid_ImportProcess.LoadConfig();
			grid_ImportProcess.EndUpdate();

			grid_ImportErrors.BeginUpdate();

			num_editor = new TzGridNumberEdit { InputType = TzInputType.PositiveIntegersOnly };
			col = new TzColumn("num", "#") {
				CaptionID = 150213, EditControl = num_editor, Width = 40 };
			col.CaptionID = 150192;
			grid_ImportErrors.Columns.Add(col);
			col = new TzColumn("errorType", "ErrorType") { CaptionID = 150224, Width = 80 };
			col.CaptionID = 150200;
			grid_ImportErrors.Columns.Add(col);
			col = new TzColumn("description", "Description") { CaptionID = 150216, Width = 200 };
			col.CaptionID = 150201;
			grid_ImportErrors.Columns.Add(col);
			col = new TzColumn("details", "Details") { CaptionID = 150214, Width = 400 };
			col.CaptionID = 150202;
			grid_ImportErrors.Columns.Add(col);

			grid_ImportErrors.LoadConfig();
			grid_ImportErrors.EndUpdate();

			tab_ImportProcess.TextID = 150167;
			tab_ImportErrors.TextID = 150168;

			// In the designer no queue is created and no event is subscribed, so the queue-using
			// paths only work at run time.
			if (!DesignMode)
			{
				importQueue = new Queue<ImportQueueItem>();

				if (manager != null)
					manager.QueryProcessed += Manager_QueryProcessed;
			}
		}

		/// <summary>
		/// Unsubscribes before clearing the queue so no handler can enqueue after it is emptied,
		/// then saves both grid layouts; called only from Dispose(true).
		/// </summary>
		private void DoneControl()
		{
			if (!DesignMode)
			{
				if (manager != null)
					manager.QueryProcessed -= Manager_QueryProcessed;
				
				if (importQueue != null)
				{
					importQueue.Clear();
					importQueue = null;
				}

				if (grid_ImportProcess != null)
					grid_ImportProcess.SaveConfig();

				if (grid_ImportErrors != null)
					grid_ImportErrors.SaveConfig();
			}
		}

		#endregion

		#region Utils

		/// <summary>
		/// Turns an error table into rows of the error grid and coloured log lines, via
		/// TzErrorProtocol for the given table; a null or empty table does nothing. Numbering
		/// continues from the existing rows: with 3 rows already shown, the next item gets number
		/// 4.
		/// </summary>
		void PutErrors(TzTable tableEnum, DataTable dt)
		{
			if (dt != null && dt.Rows.Count > 0)
			{
				grid_ImportErrors.BeginUpdate();

				TzErrorProtocol ep = new TzErrorProtocol(tableEnum);
				ep.RefreshFromTable(dt);

				foreach (TzErrorItem ei in ep)
				{
					TzRow row = grid_ImportErrors.NewRow();
					row["num"].Value = grid_ImportErrors.Rows.Count + 1;
					string errorType;
					// Errors are shown in red and warnings in yellow-green, with localized labels
					// that fall back to the English text.
					if (ei.IsError)
					{
						row["errorType"].ForeColor = Color.Red;
						row["errorType"].Value = errorType = TzLocalization.CreateText(500010, "Error");
					}
					else
					{
						row["errorType"].ForeColor = Color.YellowGreen;
						row["errorType"].Value = errorType = TzLocalization.CreateText(500004, "Warning");
					}
					row["description"].Value = ei.ErrorMessage;
					row["details"].Value = ei.ItemInfo;
					grid_ImportErrors.Rows.Add(row);

					// The same item goes to the log as a time-stamped, coloured type prefix,
					// followed by the message and the item info in brackets.
					rtb_Log.AppendTimeText(string.Format("{0}: ", errorType), ei.IsError ? Color.Red : Color.YellowGreen, false, false);
					rtb_Log.AppendText(string.Format("{0} [{1}]", ei.ErrorMessage, ei.ItemInfo), Color.Black, false, true);
				}

				grid_ImportErrors.EndUpdate();
			}
		}

		/// <summary>
		/// Builds tab-separated text with one line per list item: the item text, then the text of
		/// every entry in SubItems, each followed by a tab.
		/// </summary>
		private void CopyToClipboard(ListView listView)
		{
			var stringBuilder = new StringBuilder();
			foreach (ListViewItem item in listView.Items)
			{
				stringBuilder.Append(item.Text + "\t");
				foreach (ListViewItem.ListViewSubItem subItem in item.SubItems)
					stringBuilder.Append(subItem.Text + "\t");
				stringBuilder.Append(Environment.NewLine);
			}
			TzUtils.SetClipboardText(stringBuilder.ToString());
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Besides answering, switches the visible tab to the errors page when errors exist and to
		/// the process page otherwise.
		/// </summary>
		public bool IsExistErrors()
		{
			bool exist = grid_ImportErrors.Rows.Count > 0;
			SelectedTab = exist ? tab_ImportErrors : tab_ImportProcess;
			return exist;
		}

		/// <summary>
		/// Writes the protocol file into the temp logs directory and returns its full path. The
		/// client name is stripped of invalid file name characters and its spaces become
		/// underscores, so "My: Client" gives "ObbenixImport_My_Client" plus the "_yyMMddHHmmss"
		/// stamp and ".log".
		/// </summary>
		public string CreateLog(TzImportSettings settings, DataSet ds)
		{
			bool isErrors = IsExistErrors();

			string importClientNormalized = System.IO.Path.GetInvalidFileNameChars()
				.Aggregate(settings.ImportClient, (current, c) => current.Replace(c.ToString(), string.Empty));

			string fileName = Path.Combine(
				TzTypesSettings.TempLogsDirectory,
				String.Format(
					"ObbenixImport{0}{1}.log",
					string.IsNullOrEmpty(importClientNormalized) ? String.Empty : String.Format("_{0}", importClientNormalized.Replace(' ', '_')),
					DateTime.Now.ToString("_yyMMddHHmmss")
				)
			);
			string importFileName = settings.DataPath;

			TextWriter txt = null;
			try
			{
				// File.CreateText creates the file, or overwrites an existing file of the same
				// name.
				txt = File.CreateText(fileName);
				txt.WriteLine(TzLocalization.CreateText(158000, "Obbenix Import-Protocol"));
				txt.WriteLine();

				txt.WriteLine(String.Format("{0,-32}{1}", TzLocalization.CreateText(158001, "Date and Time:"), DateTime.Now.ToString()));
				txt.WriteLine(String.Format("{0,-32}{1}", TzLocalization.CreateText(158002, "Import File Name:"), importFileName));
				txt.WriteLine(String.Format("{0,-32}{1}", TzLocalization.CreateText(158003, "Client Name:"), settings.ImportClient));
				txt.WriteLine();

				txt.WriteLine(TzLocalization.CreateText(158004, "Import Statistics"));
				txt.WriteLine();
				// Only the first row of Statistics is read. A missing column counts as 0, and a
				// present column is cast straight to int, so it must hold an int.
				DataTable table = ds.Tables["Statistics"];
				if (table != null && table.Rows.Count > 0)
				{
					DataRow r = table.Rows[0];
					int partyNew = table.Columns.Contains("partyNew") ? (int)r["partyNew"] : 0;
					int partyChanged = table.Columns.Contains("partyChanged") ? (int)r["partyChanged"] : 0;
					int debtorNew = table.Columns.Contains("debtorNew") ? (int)r["debtorNew"] : 0;
					int debtorChanged = table.Columns.Contains("debtorChanged") ? (int)r["debtorChanged"] : 0;
					int creditorNew = table.Columns.Contains("creditorNew") ? (int)r["creditorNew"] : 0;
					int creditorChanged = table.Columns.Contains("creditorChanged") ? (int)r["creditorChanged"] : 0;
					int transactionNew = table.Columns.Contains("transactionNew") ? (int)r["transactionNew"] : 0;
					int transactionChanged = table.Columns.Contains("transactionChanged") ? (int)r["transactionChanged"] : 0;
					int invoiceNew = table.Columns.Contains("invoiceNew") ? (int)r["invoiceNew"] : 0;
					int invoiceChanged = table.Columns.Contains("invoiceChanged") ? (int)r["invoiceChanged"] : 0;

					txt.WriteLine(String.Format("{0,-32}{1}", TzLocalization.CreateText(158005, "Addresses new:"), partyNew));
					txt.WriteLine(String.Format("{0,-32}{1}", TzLocalization.CreateText(158006, "Addresses changed:"), partyChanged));
					txt.WriteLine(String.Format("{0,-32}{1}", TzLocalization.CreateText(158007, "Debtors new:"), debtorNew));
					txt.WriteLine(String.Format("{0,-32}{1}", TzLocalization.CreateText(158008, "Debtors changed:"), debtorChanged));
					txt.WriteLine(String.Format("{0,-32}{1}", TzLocalization.CreateText(158009, "Creditors new:"), creditorNew));
					txt.WriteLine(String.Format("{0,-32}{1}", TzLocalization.CreateText(158010, "Creditors changed:"), creditorChanged));
					txt.WriteLine(String.Format("{0,-32}{1}", TzLocalization.CreateText(158011, "Transactions new:"), transactionNew));
					txt.WriteLine(String.Format("{0,-32}{1}", TzLocalization.CreateText(158012, "Transactions changed:"), transactionChanged));
					txt.WriteLine(String.Format("{0,-32}{1}", TzLocalization.CreateText(158013, "Invoices new:"), invoiceNew));
					txt.WriteLine(String.Format("{0,-32}{1}", TzLocalization.CreateText(158014, "Invoices changed:"), invoiceChanged));
					txt.WriteLine();
				}

				txt.WriteLine();
				// Each StatisticsBalance row is cast field by field: strings for code and name,
				// decimals for debit and credit, ints for the two counts.
				table = ds.Tables["StatisticsBalance"];
				if (table != null && table.Rows.Count > 0)
				{
					// Header widths line up with the row format: after the 15-wide debit, the
					// header's " " plus 22 equals the rows' " " + 6 + " " + 15, so "Credit" ends
					// where the credit amounts end.
					txt.WriteLine(String.Format("{0,-22} {1,-60} {2,15} {3,22}",
						TzLocalization.CreateText(158015, "Account"),
						TzLocalization.CreateText(158016, "Name"),
						TzLocalization.CreateText(158017, "Debit"),
						TzLocalization.CreateText(158018, "Credit")));
					txt.WriteLine(F('-', 130));

					Decimal sumDebit = 0m;
					Decimal sumCredit = 0m;

					foreach (DataRow row in table.Rows)
					{
						string accountCode = (string)row["accountCode"];
						string accountName = (string)row["accountName"];
						Decimal debit = (decimal)row["debit"];
						Decimal credit = (decimal)row["credit"];
						int numDebit = (int)row["numDebit"];
						int numCredit = (int)row["numCredit"];

						sumDebit += debit;
						sumCredit += credit;

						txt.WriteLine(String.Format("{0,-22} {1,-60} {2,15:N} {3,6} {4,15:N} {5,6}", accountCode, accountName, debit, numDebit, credit, numCredit));
					}

					txt.WriteLine(F('-', 130));
					// Totals align with the row columns: 81 + 18 = 99 is where debit ends
					// (22+1+60+1+15), and 99 + 5 + 18 = 122 is where credit ends (99+1+6+1+15).
					txt.WriteLine(String.Format("{0,81}{1,18:N}{2,5}{3,18:N}", " ", sumDebit, " ", sumCredit));
					txt.WriteLine(F('-', 130));
					txt.WriteLine();
					txt.WriteLine();
				}

				if (isErrors)
				{
					//-- Erreurs --
					txt.WriteLine(TzLocalization.CreateText(158019, "Errors and Warnings:"));
					txt.WriteLine();

					// Each column's width is the longest of its caption and all its trimmed cell
					// texts, plus 4; a "Details" caption (7) with a longest cell of 30 gives 34.
					Dictionary<string, int> cols = new Dictionary<string, int>();
					foreach (TzColumn col in grid_ImportErrors.Columns)
					{
						int max = col.Caption.Length;
						foreach (TzRow row in grid_ImportErrors.Rows)
						{
							int l = row[col].StringTrimValue.Length;
							if (l > max)
								max = l;
						}
						max += 4;
						cols.Add(col.Name, max);
					}

					foreach (TzRow row in grid_ImportErrors.Rows)
					{
						var sb = new StringBuilder();
						foreach (TzColumn col in grid_ImportErrors.Columns)
						{
							// Cells are left-aligned and padded to the computed width, which gives
							// a fixed-width text table.
							sb.Append(String.Format("{0,-" + cols[col.Name] + "}", row[col].StringTrimValue));
						}
						txt.WriteLine(sb.ToString());
					}
				}
			}
			catch (Exception exc)
			{
				// The exception is shown and then rethrown, and the finally block closes the
				// writer whether or not writing succeeded.
				MessageBox.Show("DEBUG: "+exc.Message);
				throw;
			}
			finally
			{
				if (txt != null)
					txt.Close();
			}

			return fileName;
		}

		/// <summary>
		/// Returns ch repeated count times, e.g. F('-', 3) is "---"; a count of zero or less gives
		/// an empty string.
		/// </summary>
		private string F(char ch, int count)
		{
			var sb = new StringBuilder(count);
			while (count-- > 0)
				sb.Append(ch);
			return sb.ToString();
		}

		/// <summary>
		/// Right-aligns the value in size characters, formatting decimals with "N" in the current
		/// culture. Text longer than size gets no padding and is not cut.
		/// </summary>
		private string F1(object obj, int size)
		{
			string s = null;
			if (obj.GetType() == typeof(decimal))
				s = ((decimal)obj).ToString("N");
			else
				s = obj.ToString();

			return F(' ', size - s.Length) + s;
		}

		/// <summary>
		/// Left-aligned counterpart of F1, with the padding after the text.
		/// </summary>
		private string F2(object obj, int size)
		{
			string s = null;
			if (obj.GetType() == typeof(decimal))
				s = ((decimal)obj).ToString("N");
			else
				s = obj.ToString();

			return s + F(' ', size - s.Length);
		}

		/// <summary>
		/// Empties both grids only; the log text and the pending queue are kept.
		/// </summary>
		public void Clear()
		{
			grid_ImportProcess.Rows.Clear();
			grid_ImportErrors.Rows.Clear();
		}

		/// <summary>
		/// Drains the queue, then applies the items in a fixed order: INIT rows, then START,
		/// PROCESS and END. That order lets START find rows that INIT created in the same batch,
		/// and lets an END result replace a percentage written earlier in the batch. Within one
		/// batch only the last INIT item is kept.
		/// </summary>
		public void ImportProcess()
		{
			lock (syncObj)
			{
				// The grid may be gone once the control is torn down, so the call becomes a no-op.
				if (grid_ImportProcess == null || grid_ImportProcess.Rows == null)
					return;
				bool changed = false;

				grid_ImportProcess.BeginUpdate();
				ImportQueueItem itemInit = null;
				List<ImportQueueItem> listStarted = new List<ImportQueueItem>();
				List<ImportQueueItem> listProcess = new List<ImportQueueItem>();
				List<ImportQueueItem> listEnded = new List<ImportQueueItem>();

				// The queue lock is held only while dequeuing and reading each DataSet, not during
				// the grid updates below.
				lock (importQueue)
				{
					while (importQueue.Count > 0)
					{
						List<ImportQueueItem> list = null;
						ImportQueueItem item = importQueue.Dequeue();

						// A local that hides the manager field: the first row of the DataSet's
						// "Manager" table carries the command's values.
						DataTable manager = item.DS.Tables["Manager"];

						switch (item.Type)
						{
							case ImportQueueType.INIT:
								itemInit = item;
								break;
							case ImportQueueType.START:
								list = listStarted;
								item.currTable = (TzTable)manager.Rows[0]["table"];
								item.countRows = (int)manager.Rows[0]["rows"];
								break;
							case ImportQueueType.PROCESS:
								list = listProcess;
								item.currTable = (TzTable)manager.Rows[0]["table"];
								item.counter = (int)manager.Rows[0]["counter"];
								item.countErrors = (int)manager.Rows[0]["errors"];
								break;
							case ImportQueueType.END:
								list = listEnded;
								item.currTable = (TzTable)manager.Rows[0]["table"];
								item.err = (TzCommandError)((int)manager.Rows[0]["err"]);
								break;
						}
						// The error table is detached before the DataSet is disposed, so it
						// survives as dt_Errors for PutErrors.
						item.dt_Errors = item.DS.Tables["ErrorProtocol"];
						if (item.dt_Errors != null)
							item.DS.Tables.Remove(item.dt_Errors);

						// INIT items go into no list; their DataSet is kept until its rows are
						// read below and disposed there.
						if (list != null)
						{
							list.Add(item);
							item.DS.Dispose();
							item.DS = null;
						}
					}
				}

				// Adds one row per table listed in the INIT data, with the table enum stored in
				// Tag; the START, PROCESS and END steps find rows by that Tag.
				if (itemInit != null)
				{
					DataTable init = itemInit.DS.Tables["Manager"];
					if (init != null)
					{
						foreach (DataRow r in init.Rows)
						{
							TzTable tableEnum = (TzTable)(int)r["table"];
							string table = TzAttributProvider.GetName(tableEnum);

							TzRow row = grid_ImportProcess.NewRow();
							row["num"].Value = grid_ImportProcess.Rows.Count + 1;
							row["table"].Value = table;
							row.Tag = tableEnum;
							grid_ImportProcess.Rows.Add(row);
							grid_ImportProcess.SelectedRow = row;
							changed = true;
						}
					}
					itemInit.DS.Dispose();
					itemInit.DS = null;
				}

				// Finds the row for the started table, or appends one, then resets its counters,
				// shows the start time and "0%", and colours the counts blue when the table has
				// rows.
				foreach (ImportQueueItem item in listStarted)
				{
					string table = TzAttributProvider.GetName(item.currTable);

					TzRow row = null;
					foreach (TzRow r in grid_ImportProcess.Rows)
					{
						if ((TzTable)r.Tag == item.currTable)
						{
							row = r;
							break;
						}
					}
					if (row == null)
					{
						row = grid_ImportProcess.NewRow();
						row["num"].Value = grid_ImportProcess.Rows.Count + 1;
						row["table"].Value = table;
						grid_ImportProcess.Rows.Add(row);
					}

					row["start"].Value = System.DateTime.Now.ToLongTimeString();
					row["end"].Value = "";
					row["rows"].Value = item.countRows;
					row["curr"].Value = 0;
					row["errors"].Value = 0;
					row["result"].Value = "0%";

					row["rows"].ForeColor = item.countRows == 0 ? Color.Black : Color.Blue;
					row["curr"].ForeColor = item.countRows == 0 ? Color.Black : Color.Blue;
					row["errors"].ForeColor = Color.Black;
					row.Tag = item.currTable;

					grid_ImportProcess.SelectedRow = row;
					changed = true;
				}

				// Percentage is integer math: counter 37 of 120 rows gives 3700/120 = 30, so
				// "30%"; zero rows gives 100%. Reported errors are added to the count already in
				// the grid (2 shown + 3 reported = 5), and a cell changes only when its value
				// differs.
				foreach (ImportQueueItem item in listProcess)
				{
					int p = 0;
					TzAttributProvider.GetName(item.currTable);

					foreach (TzRow row in grid_ImportProcess.Rows)
					{
						if ((TzTable)row.Tag == item.currTable)
						{
							int rows = row["rows"].IntValue;
							item.countErrors += row["errors"].IntValue;

							if (rows != 0)
								p = (item.counter * 100) / rows;
							else
								p = 100;

							if (row["curr"].IntValue != item.counter)
							{
								row["curr"].Value = item.counter;
								row["curr"].ForeColor = Color.Blue;
								changed = true;
							}
							if (row["errors"].IntValue != item.countErrors)
							{
								row["errors"].Value = item.countErrors;
								row["errors"].ForeColor = Color.Red;
								changed = true;
							}
							if (row["result"].StringValue != (p + "%"))
							{
								row["result"].Value = p + "%";
								changed = true;
							}

							break;
						}
					}

					// Runs for every PROCESS item, whether or not a matching row was found.
					PutErrors(item.currTable, item.dt_Errors);
				}

				// Writes the end time and the error enum's name as the result; because the name
				// holds no '%', the row then counts as finished below.
				foreach (ImportQueueItem item in listEnded)
				{
					foreach (TzRow r in grid_ImportProcess.Rows)
					{
						if ((TzTable)r.Tag == item.currTable)
						{
							r["end"].Value = System.DateTime.Now.ToLongTimeString();
							r["result"].Value = item.err.ToString();
							changed = true;
							break;
						}
					}
				}

				listStarted.Clear();
				listProcess.Clear();
				listEnded.Clear();

				// Rows with an empty result, such as INIT rows not yet started, count as
				// unfinished; 3 finished of 4 rows gives 75.
				int count = grid_ImportProcess.Rows.Count;
				int end = 0;
				foreach (TzRow row in grid_ImportProcess.Rows)
				{
					string result = row["result"].StringValue;
					if (!string.IsNullOrEmpty(result) && !result.Contains('%'))
						end++;
				}

				if (count == 0)
					ProgressValue = 0;
				else
					ProgressValue = end * 100 / count;

				// Redraws only when some cell actually changed.
				grid_ImportProcess.EndUpdate(changed ? TzGridRedrawObjectType.Drawing : TzGridRedrawObjectType.None);
			}
		}

		/// <summary>
		/// Appends copies of another protocol's process and error rows. Values and colours are
		/// matched by column name, which both instances share because InitControl defines them.
		/// </summary>
		public void ImportFrom(TzImportProtocol importControl)
		{
			List<TzRow> list = new List<TzRow>();
			foreach (TzRow row1 in importControl.grid_ImportProcess.Rows)
			{
				TzRow row2 = grid_ImportProcess.NewRow();
				foreach (TzColumn col in importControl.grid_ImportProcess.Columns)
				{
					row2[col.Name].Value = row1[col.Name].Value;
					row2[col.Name].ForeColor = row1[col.Name].ForeColor;
				}
				list.Add(row2);
			}
			grid_ImportProcess.Rows.AddRange(list);

			list = new List<TzRow>();
			foreach (TzRow row1 in importControl.grid_ImportErrors.Rows)
			{
				TzRow row2 = grid_ImportErrors.NewRow();
				foreach (TzColumn col in importControl.grid_ImportErrors.Columns)
				{
					row2[col.Name].Value = row1[col.Name].Value;
					row2[col.Name].ForeColor = row1[col.Name].ForeColor;
				}
				list.Add(row2);
			}
			grid_ImportErrors.Rows.AddRange(list);

			if (grid_ImportErrors.Rows.Count > 0)
				SelectedTab = tab_ImportErrors;
		}

		/// <summary>
		/// Stores the name and database for the closing line, then logs the start with both values
		/// in blue.
		/// </summary>
		public void MigrateBegin(string name, string db)
		{
			this.name = name;
			this.db = db;

			rtb_Log.AppendTimeText("Migrate client '", false);
			rtb_Log.AppendText(this.name, Color.Blue, false, false);
			rtb_Log.AppendText("' to database '");
			rtb_Log.AppendText(this.db, Color.Blue, false, false);
			rtb_Log.AppendText("'", Color.Black, false, true);
		}

		/// <summary>
		/// Logs the stored name and database from MigrateBegin; the message is green when err
		/// equals 0 and red otherwise.
		/// </summary>
		public void MigrateBeginEnd(string name, string db, TzCommandError err, string errMsg)
		{
			rtb_Log.AppendTimeText("Migrate client '", false);
			rtb_Log.AppendText(this.name, Color.Blue, false, false);
			rtb_Log.AppendText("' to database '");
			rtb_Log.AppendText(this.db, Color.Blue, false, false);
			rtb_Log.AppendText("' completed. Result: ", Color.Black, false, false);
			rtb_Log.AppendText(errMsg, err == 0 ? Color.Green : Color.Red, false, true);
		}

		#endregion

		#region Overrides methods

		/// <summary>
		/// Registers with the manager only after the base call, once the handle exists; the destroy
		/// override deregisters before the base call.
		/// </summary>
		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);

			if (!DesignMode && manager != null)
				manager.AllowHandle(this);
		}

		protected override void OnHandleDestroyed(EventArgs e)
		{
			if (!DesignMode && manager != null)
				manager.DeniedHandle(this);

			base.OnHandleDestroyed(e);
		}

		/// <summary>
		/// DoneControl runs only on explicit disposal, not from a finalizer.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
				DoneControl();

			base.Dispose(disposing);
		}

		#endregion

		#region Event Handlers

		/// <summary>
		/// Dispatches the four importer commands to their enqueue handlers; every other command is
		/// ignored.
		/// </summary>
		private void Manager_QueryProcessed(TzQuery query)
		{
			switch (query.Cmd)
			{
				case TzCommand.ImporterInit: Manager_OnImporterInited(query); break;
				case TzCommand.ImporterStart: Manager_OnImporterStarted(query); break;
				case TzCommand.ImporterProcess: Manager_OnImporterProcessing(query); break;
				case TzCommand.ImporterStop: Manager_OnImporterStoped(query); break;
			}
		}

		/// <summary>
		/// AutoDisposingDS is set to false so the query's DataSet stays alive after the event;
		/// ImportProcess later disposes it. The other three handlers follow the same pattern.
		/// </summary>
		private void Manager_OnImporterInited(TzQuery query)
		{
			lock (importQueue)
			{
				query.AutoDisposingDS = false;
				importQueue.Enqueue(new ImportQueueItem(ImportQueueType.INIT, query.DS));
			}
		}

		private void Manager_OnImporterStarted(TzQuery query)
		{
			lock (importQueue)
			{
				query.AutoDisposingDS = false;
				importQueue.Enqueue(new ImportQueueItem(ImportQueueType.START, query.DS));
			}
		}

		private void Manager_OnImporterProcessing(TzQuery query)
		{
			lock (importQueue)
			{
				query.AutoDisposingDS = false;
				importQueue.Enqueue(new ImportQueueItem(ImportQueueType.PROCESS, query.DS));
			}
		}

		private void Manager_OnImporterStoped(TzQuery query)
		{
			lock (importQueue)
			{
				query.AutoDisposingDS = false;
				importQueue.Enqueue(new ImportQueueItem(ImportQueueType.END, query.DS));
			}
		}

		#endregion

		#region Designer generated code

		/// <summary>
		/// Designer layout: the log tab is added first, then the process and error tabs, and both
		/// grids are read-only with no new-row line.
		/// </summary>
		private void InitializeComponent()
		{
			tab_ImportProcess = new PelriDor.TzTabPage();
			grid_ImportProcess = new PelriDor.TzGrid();
			tab_ImportErrors = new PelriDor.TzTabPage();
			grid_ImportErrors = new PelriDor.TzGrid();
			tab_Log = new PelriDor.TzTabPage();
			tab_ImportProcess.SuspendLayout();
			tab_ImportErrors.SuspendLayout();
			SuspendLayout();
			// 
			// tab_ImportProcess
			// 
			tab_ImportProcess.AccessArea = IxtaVik.TzAccessArea.None;
			tab_ImportProcess.BackColor = System.Drawing.Color.Transparent;
			tab_ImportProcess.Controls.Add(grid_ImportProcess);
			tab_ImportProcess.Location = new System.Drawing.Point(4, 24);
			tab_ImportProcess.Name = "tab_ImportProcess";
			tab_ImportProcess.Padding = new System.Windows.Forms.Padding(3);
			tab_ImportProcess.Size = new System.Drawing.Size(635, 562);
			tab_ImportProcess.TabIndex = 0;
			tab_ImportProcess.Text = "Process";
			tab_ImportProcess.TooltipText = "";
			tab_ImportProcess.UseVisualStyleBackColor = true;
			// 
			// grid_ImportProcess
			// 
			grid_ImportProcess.ActivateFirstCellOnEnter = true;
			grid_ImportProcess.AllowDelete = false;
			grid_ImportProcess.AllowDrop = true;
			grid_ImportProcess.AllowFiltering = false;
			grid_ImportProcess.AllowMultiSelect = true;
			grid_ImportProcess.BackColor = System.Drawing.Color.White;
			grid_ImportProcess.BorderStyle = BorderStyle.FixedSingle;
			grid_ImportProcess.CanAddNewRow = false;
			grid_ImportProcess.CanSearch = false;
			grid_ImportProcess.ColumnBackColor = System.Drawing.Color.LightGray;
			grid_ImportProcess.ConfigActive = true;
			grid_ImportProcess.ConfirmDelete = false;
			grid_ImportProcess.CopyCellVisibleWhenCreateNewRow = false;
			grid_ImportProcess.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
			grid_ImportProcess.Dock = DockStyle.Fill;
			grid_ImportProcess.DoNotShowCaptionCreateNewRow = false;
			grid_ImportProcess.FirstVisibleRowNumber = 0;
			grid_ImportProcess.LineColor = System.Drawing.Color.LightGray;
			grid_ImportProcess.Location = new System.Drawing.Point(3, 3);
			grid_ImportProcess.Name = "grid_ImportProcess";
			grid_ImportProcess.ReadOnly = true;
			grid_ImportProcess.RowsCount = 0;
			grid_ImportProcess.RowsCountToSendRequest = 5;
			grid_ImportProcess.ShowExportExcel = true;
			grid_ImportProcess.Size = new System.Drawing.Size(629, 556);
			grid_ImportProcess.Sortable = false;
			grid_ImportProcess.TabIndex = 2;
			grid_ImportProcess.UnFocusedSelectedColor = System.Drawing.Color.Gray;
			grid_ImportProcess.VirtualSorting = false;
			// 
			// tab_ImportErrors
			// 
			tab_ImportErrors.AccessArea = IxtaVik.TzAccessArea.None;
			tab_ImportErrors.BackColor = System.Drawing.Color.Transparent;
			tab_ImportErrors.Controls.Add(grid_ImportErrors);
			tab_ImportErrors.Location = new System.Drawing.Point(4, 24);
			tab_ImportErrors.Name = "tab_ImportErrors";
			tab_ImportErrors.Padding = new System.Windows.Forms.Padding(3);
			tab_ImportErrors.Size = new System.Drawing.Size(635, 562);
			tab_ImportErrors.TabIndex = 1;
			tab_ImportErrors.Text = "Errors";
			tab_ImportErrors.TooltipText = "";
			tab_ImportErrors.UseVisualStyleBackColor = true;
			// 
			// grid_ImportErrors
			// 
			grid_ImportErrors.ActivateFirstCellOnEnter = true;
			grid_ImportErrors.AllowDelete = false;
			grid_ImportErrors.AllowDrop = true;
			grid_ImportErrors.AllowFiltering = false;
			grid_ImportErrors.AllowMultiSelect = true;
			grid_ImportErrors.BackColor = System.Drawing.Color.White;
			grid_ImportErrors.BorderStyle = BorderStyle.FixedSingle;
			grid_ImportErrors.CanAddNewRow = false;
			grid_ImportErrors.CanSearch = false;
			grid_ImportErrors.ColumnBackColor = System.Drawing.Color.LightGray;
			grid_ImportErrors.ConfigActive = true;
			grid_ImportErrors.ConfirmDelete = false;
			grid_ImportErrors.CopyCellVisibleWhenCreateNewRow = false;
			grid_ImportErrors.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
			grid_ImportErrors.Dock = DockStyle.Fill;
			grid_ImportErrors.DoNotShowCaptionCreateNewRow = false;
			grid_ImportErrors.FirstVisibleRowNumber = 0;
			grid_ImportErrors.LineColor = System.Drawing.Color.LightGray;
			grid_ImportErrors.Location = new System.Drawing.Point(3, 3);
			grid_ImportErrors.Name = "grid_ImportErrors";
			grid_ImportErrors.ReadOnly = true;
			grid_ImportErrors.RowsCount = 0;
			grid_ImportErrors.RowsCountToSendRequest = 5;
			grid_ImportErrors.ShowExportExcel = true;
			grid_ImportErrors.Size = new System.Drawing.Size(629, 556);
			grid_ImportErrors.Sortable = false;
			grid_ImportErrors.TabIndex = 2;
			grid_ImportErrors.UnFocusedSelectedColor = System.Drawing.Color.Gray;
			grid_ImportErrors.VirtualSorting = false;
			// 
			// tab_Log
			// 
			tab_Log.Location = new System.Drawing.Point(4, 24);
			tab_Log.Name = "tab_Log";
			tab_Log.Size = new System.Drawing.Size(635, 562);
			tab_Log.TabIndex = 2;
			tab_Log.Text = "Migration log";
			tab_Log.UseVisualStyleBackColor = true;
			// 
			// TzImportProtocol
			// 
			Controls.Add(tab_Log);
			Controls.Add(tab_ImportProcess);
			Controls.Add(tab_ImportErrors);
			SelectedIndex = 0;
			Size = new System.Drawing.Size(643, 590);
			tab_ImportProcess.ResumeLayout(false);
			tab_ImportErrors.ResumeLayout(false);
			ResumeLayout(false);

		}

		#endregion

		#region Types: ImportQueueType, ImportQueueItem

		/// <summary>
		/// One value per importer command, set by the handler that received it.
		/// </summary>
		public enum ImportQueueType
		{
			INIT = 1,
			START = 2,
			PROCESS = 3,
			END = 4
		}

		/// <summary>
		/// Carries a command's DataSet from the event handler to ImportProcess; the other fields
		/// are filled from the "Manager" table while draining, and DS is set to null once it is
		/// disposed.
		/// </summary>
		public class ImportQueueItem
		{
			public ImportQueueType Type;
			public DataSet DS;
			public TzTable currTable;
			public int countRows = 0;
			public int counter = 0;
			public int countErrors = 0;
			/// <summary>
			/// Read only for END items, where it becomes the row's result text.
			/// </summary>
			public TzCommandError err = 0;
			public DataTable dt_Errors;

			public ImportQueueItem(ImportQueueType Type, DataSet DS)
			{
				this.Type = Type;
				this.DS = DS;
			}
		}

		#endregion
	}
}
