/*
 * A WinForms user control that lists scheduled automation tasks in a grid and lets the user add,
 * edit, delete, run, abort and inspect them, with a second tab showing the automation log. Each
 * request is built as a TzQuery, most of them carrying a one-row "Settings" table with the
 * client-mode flag, and sent through the client manager. Replies arrive asynchronously and lead to
 * a grid refresh. Task lists pushed through the manager's SystemQueryProcessed event are handled
 * the same way. GetData fills the client, fiscal-year and database lists that the edit form
 * receives, and disposal unsubscribes, sends an AutomationUpdate notification and releases the
 * help provider and log control.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Xml.Serialization;
using FenvaVikAPI;
using PelriDor;
using IxtaVik;

namespace RenvaVex
{
    /// <summary>
    /// Implements ITzAccessItem so the access manager can enable or disable the whole control
    /// through ItemEnums and Accessed.
    /// </summary>
    public class AutomationControl : UserControl, ITzAccessItem
    {
        /// <summary>
        /// Set in Dispose before Done runs; OnRefreshTasks checks it so a late asynchronous reply
        /// does not touch a disposed grid.
        /// </summary>
        private bool isDisposed;
        /// <summary>
        /// Created in Init rather than by the designer; each row's Tag holds the AutomationTask it
        /// shows, which the click, delete and double-click handlers read back.
        /// </summary>
        private TzGrid tasksGrid;

        private TzBaseClientManager _manager;
        /// <summary>
        /// Filled by GetData and handed to FormTask; they stay null until GetData has run.
        /// </summary>
        private List<Client> _clients;
        private List<string> _dbs;
        private List<TzFiscalYearDataRow> _fiscalYears;
        private AutomationLogControl _logControl;

        /// <summary>
        /// Copied into every PrintReportSettings this control creates, from the menu or by drag and
        /// drop.
        /// </summary>
        public int reportLanguageID;

        /// <summary>
        /// Chooses the access area in ItemEnums, hides the add-task dropdown in Init and is sent to
        /// the server in each "Settings" table.
        /// </summary>
        bool _clientMode = false;
        string _userName = String.Empty;

        private TzHelpProvider helpProvider;

        /// <summary>
        /// Held while a delete request is pending and released in that request's reply callback;
        /// BeforeRowsDeleted returns early while it is held.
        /// </summary>
        TzEventLocker _deleteLock = new TzEventLocker(true);

        /// <summary>
        /// True while AccessManager_AccessUpdated is subscribed, so OnParentChanged never
        /// subscribes twice or unsubscribes without a subscription.
        /// </summary>
        bool signed = false;

        private IContainer components;
        private TzToolStrip toolBar;
        private TzToolStripButton btn_Refresh;
        private TzToolStripDropDownButton btn_addTask;
        private Panel panel;
        private TzMenuItem reportToolStripMenuItem;
        private TzMenuItem synchronizeRatesToolStripMenuItem;
        private TzTabControl tabControl;
        private TzTabPage pageTasks;
        private TzTabPage pageLog;
        private TzMenuItem synchronizeBanksToolStripMenuItem;
        private TzMenuItem databaseMaintainsTaskToolStripMenuItem;
        private TzMenuItem rebuildDBIndexesToolStripMenuItem;
        private TzMenuItem backupDBToolStripMenuItem;
        private ToolStripSeparator toolStripMenuItem1;
        private TzMenuItem backupDBSettingsToolStripMenuItem;


        /// <summary>
        /// Builds only the designer layout; without Init there is no grid, log control, manager or
        /// help provider.
        /// </summary>
        public AutomationControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to this() first because Init sets properties on designer-created items and adds
        /// the grid to the designer's panel.
        /// </summary>
        public AutomationControl(TzBaseClientManager manager, string userName, bool clientMode): this()
        {
            _manager = manager;
            _clientMode = clientMode;
            _userName = userName;
            Init();
        }


        /// <summary>
        /// Builds the task grid in code, assigns localized text IDs to designer items, creates the
        /// log control and subscribes to the manager.
        /// </summary>
        private void Init()
        {
            tasksGrid = new TzGrid();
            tasksGrid.CanAddNewRow = false;
  
            tasksGrid.DragEnter += tasksGrid_DragEnter;
            tasksGrid.DragOver += tasksGrid_DragOver;
            tasksGrid.DragDrop += tasksGrid_DragDrop;

            pageTasks.TextID = TextID.SchedulerTasksPage;
            pageLog.TextID = TextID.SchedulerLogPage;

            btn_Refresh.TextID = TextID.Refresh;
            btn_addTask.TextID = TextID.SchedulerAddTask;

            reportToolStripMenuItem.TextID = TextID.SchedulerReportTask;
            synchronizeRatesToolStripMenuItem.TextID = TextID.SchedulerSynchCurrency;
            synchronizeBanksToolStripMenuItem.TextID = TextID.SchedulerSynchBanks;
            databaseMaintainsTaskToolStripMenuItem.TextID = TextID.SchedulerDatabaseMaintains;
            rebuildDBIndexesToolStripMenuItem.TextID = TextID.SchedulerDBRebuildIndexes;
            backupDBToolStripMenuItem.TextID = TextID.SchedulerBackupDatabase;
            backupDBSettingsToolStripMenuItem.TextID = TextID.SchedulerBackupDatabaseSettings;

            // Columns are added between BeginUpdate and EndUpdate so the grid lays out once
            // instead of after each column.
            tasksGrid.BeginUpdate();

            // The execute column holds a picture button; FillData sets its image per row to a run
            // or stop icon, and btn_Execute_Click acts on the selected row.
            TzGridPictureButton btn_Execute = new TzGridPictureButton();
            btn_Execute.Click += btn_Execute_Click;
            btn_Execute.Text = "Run";
            TzColumn col = new TzColumn("execute", "");
            col.EditControl = btn_Execute;
            col.Width = 20;
            col.TextAlign = HorizontalAlignment.Center;
            col.AllowResize = false;
            col.AllowEdit = true;
            col.CaptionID = TextID.None;
            tasksGrid.Columns.Add(col);


            col = new TzColumn("name", "Name");
            col.Width = 80;
            col.AllowEdit = false;
            col.TextAlign = HorizontalAlignment.Left;
            col.CaptionID = TextID.SchedulerColumnName;
            tasksGrid.Columns.Add(col);

            col = new TzColumn("clientName", "Client Name");
            col.Width = 80;
            col.AllowEdit = false;
            col.TextAlign = HorizontalAlignment.Left;
            col.CaptionID = TextID.SchedulerColumnClientName;
            tasksGrid.Columns.Add(col);

            col = new TzColumn("details", "Details");
            col.Width = 120;
            col.AllowEdit = false;
            col.TextAlign = HorizontalAlignment.Left;
            col.CaptionID = TextID.SchedulerColumnDetails;
            tasksGrid.Columns.Add(col);

            col = new TzColumn("frequency", "Frequency");
            col.Width = 80;
            col.AllowEdit = false;
            col.TextAlign = HorizontalAlignment.Left;
            col.CaptionID = TextID.SchedulerColumnFrequency;
            tasksGrid.Columns.Add(col);

            // One date picker with a day.month.two-digit-year hour:minute format is shared by the
            // next-execution, last-execution and created columns.
            TzGridDatePicker ctrlDate = new TzGridDatePicker();
            ctrlDate.DateFormat = "dd.MM.yy HH:mm";
            col = new TzColumn("nextExecution", "Next Execution");
            col.Width = 100;
            col.AllowEdit = false;
            col.TextAlign = HorizontalAlignment.Left;
            col.EditControl = ctrlDate;
            col.CaptionID = TextID.SchedulerColumnNextExecution;
            tasksGrid.Columns.Add(col);

            col = new TzColumn("lastExecution", "Last Executed");
            col.Width = 100;
            col.AllowEdit = false;
            col.TextAlign = HorizontalAlignment.Left;
            col.EditControl = ctrlDate;
            col.CaptionID = TextID.SchedulerColumnLastExecution;
            tasksGrid.Columns.Add(col);

            col = new TzColumn("created", "Created");
            col.Width = 100;
            col.AllowEdit = false;
            col.TextAlign = HorizontalAlignment.Left;
            col.EditControl = ctrlDate;
            col.CaptionID = TextID.SchedulerColumnDateCreated;
            tasksGrid.Columns.Add(col);

            col = new TzColumn("userName", "User Name");
            col.Width = 80;
            col.AllowEdit = false;
            col.TextAlign = HorizontalAlignment.Left;
            col.CaptionID = TextID.SchedulerColumnUserName;
            tasksGrid.Columns.Add(col);


            // The result cell shows the status icon chosen in FillData; clicking it shows the last
            // error only for a failed task.
            TzGridPictureButton btn_Result = new TzGridPictureButton();
            btn_Result.Click += btn_Result_Click;
            btn_Result.Text = "result";
            col = new TzColumn("result", "result");
            col.EditControl = btn_Result;
            col.Width = 20;
            col.TextAlign = HorizontalAlignment.Center;
            col.AllowResize = false;
            col.CaptionID = TextID.SchedulerColumnResult;
            tasksGrid.Columns.Add(col);

            tasksGrid.EndUpdate();

            // Grid events are hooked after the columns exist; deletion goes through
            // BeforeRowsDeleted, which sends the delete to the server.
            tasksGrid.MouseDoubleClicked += tasksGrid_MouseDoubleClicked;
            tasksGrid.AfterRowsDeleted += tasksGrid_AfterRowsDeleted;
            tasksGrid.BeforeRowsDeleted += tasksGrid_BeforeRowsDeleted;

            tasksGrid.Dock = DockStyle.Fill;
            panel.Controls.Add(tasksGrid);

            // The log control uses the same manager and fills the whole log page.
            _logControl = new AutomationLogControl(_manager);
            pageLog.Controls.Add(_logControl);
            _logControl.Dock = DockStyle.Fill;

            // The help provider is created only at run time, so designer hosting does not create
            // one.
            if (!DesignMode)
            {
                helpProvider = new TzHelpProvider();
                helpProvider.SetHelpKeyword(this, TzHelpTopic.Scheduler);
            }

            // In client mode the add-task dropdown is hidden, and the report item is added to the
            // toolbar so it is directly reachable; a ToolStripItem belongs to one owner, so this
            // moves it out of the dropdown.
            if (_clientMode)
            {
                btn_addTask.Visible = false;
                reportToolStripMenuItem.Text = "Add Report";
                reportToolStripMenuItem.TextID = TextID.AutomationAddReport;
                toolBar.Items.Add(reportToolStripMenuItem);
            }

            // Lets AutomationGetTasks replies that reach the manager outside this control's own
            // requests refresh the grid too.
            if (_manager != null)
                _manager.SystemQueryProcessed += _manager_SystemQueryProcessed;


        }

        /// <summary>
        /// Unsubscribes before sending anything so no pushed reply reaches a disposing control,
        /// then sends a notification whose reply is ignored, unregisters this control's callbacks
        /// and clears _manager, after which RefreshTasks returns at once.
        /// </summary>
        private void Done()
        {
            if (_manager != null)
            {
                _manager.SystemQueryProcessed -= _manager_SystemQueryProcessed;

                using (TzQuery sendQuery = new TzQuery(TzCommand.AutomationUpdate))
                {
                    sendQuery.QueryType = TzQueryType.Notification;

                    _manager.SendQueryAsync(this, sendQuery, (readQuery) =>
                        {
                            /* do nothing*/
                        }, true, true, true);
                }

                _manager.UnregisterCallbacks(this, null);
                _manager = null;
            }

            if (helpProvider != null)
            {
                helpProvider.Dispose();
                helpProvider = null;
            }

            if (_logControl != null)
            {
                _logControl.Dispose();
                _logControl = null;
            }
        }
        /// <summary>
        /// isDisposed is set before Done so any reply handled during or after teardown is dropped
        /// by OnRefreshTasks.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null) components.Dispose();
                isDisposed = true;
                Done();
            }
            base.Dispose(disposing);
        }

        #region Data operations

        /// <summary>
        /// Returns without doing anything if no manager is set. The reply is handed to
        /// OnRefreshTasks, which may run off the UI thread and marshals itself back.
        /// </summary>
        public void RefreshTasks()
        {
            if (_manager == null)
                return;

            using (TzQuery sendQuery = new TzQuery(TzCommand.AutomationGetTasks))
            {
                sendQuery.QueryType = TzQueryType.Notification;
                AddModeTable(sendQuery);

                _manager.SendQueryAsync(this, sendQuery, (readQuery) =>
                    {
                        OnRefreshTasks(readQuery);
                    }, true, true, true);
            }
        }

        /// <summary>
        /// Adds a table named "Settings" with a single bool column and one row holding _clientMode,
        /// letting the server tell client-mode requests apart.
        /// </summary>
        private void AddModeTable(TzQuery sendQuery)
        {
            DataTable dt = sendQuery.DS.Tables.Add("Settings");
            dt.Columns.Add("clientMode", typeof (bool));
            DataRow dr = dt.NewRow();
            dr["clientMode"] =  _clientMode;
            dt.Rows.Add(dr);
        }

        /// <summary>
        /// Sends a synchronous request, so the caller waits for the reply. The lists are replaced
        /// first, so after a failed reply they are empty rather than stale. On success the reply
        /// must contain the "Client", "FiscalYear" and "DataBase" tables, and only the first column
        /// of each database row is kept as text. The task list is requested afterwards whatever the
        /// result.
        /// </summary>
        public void GetData()
        {
            _clients = new List<Client>();
            _dbs = new List<string>();
            _fiscalYears = new List<TzFiscalYearDataRow>();

            using (TzQuery query = new TzQuery(this, TzCommand.AutomationGetRelatedClients))
            {
                using (TzQuery readQuery = _manager.ProcessQuery(query))
                {
                    if (readQuery.Result == TzCommandError.None)
                    {
                        foreach(DataRow row in readQuery.DS.Tables["Client"].Rows)
                        {
                            Client c = new Client();
                            c.Import(row);
                            _clients.Add(c);
                        }
                        
                        foreach (DataRow row in readQuery.DS.Tables["FiscalYear"].Rows)
                        {
                            _fiscalYears.Add(new TzFiscalYearDataRow(row));
                        }

                        foreach (DataRow row in readQuery.DS.Tables["DataBase"].Rows)
                        {
                            _dbs.Add(row[0].ToString());
                        }

                    }
                }
            }

            RefreshTasks();
        }

        /// <summary>
        /// Rebuilds every row from the given tasks while keeping the selection: the selected task's
        /// ID is remembered and the new row with the same ID is selected again.
        /// </summary>
        private void FillData(List<AutomationTask> tasks)
        {
            // store selected row id
            Guid selectedID = Guid.Empty;
            if (tasksGrid.SelectedRow != null)
                selectedID = (tasksGrid.SelectedRow.Tag as AutomationTask).ID;

            tasksGrid.BeginUpdate();

            tasksGrid.ClearRows();

            TzRow rowToSelect = null;
            List<TzRow> rows = new List<TzRow>();
            foreach (AutomationTask task in tasks)
            {
                // Rows are built first and added in one AddRange call inside
                // BeginUpdate/EndUpdate.
                TzRow row = tasksGrid.NewRow();

                if (task.ID == selectedID)
                    rowToSelect = row;

                row["name"].Value = task.Name;
                row["clientName"].Value = task.ClientName;
                row["details"].Value = task.Details;
                row["frequency"].Value = AutomationHelper.GetFrequencyAttribute(task.Frequency).Name;
                row["lastExecution"].Value = task.LastExecution;
                row["nextExecution"].Value = task.ExecutionDate;
                row["created"].Value = task.CreationDate;
                row["userName"].Value = task.UserName;

                // A running task shows a stop icon so the same button aborts it; otherwise it
                // shows a run icon.
                if (task.IsExecuting)
                    row["execute"].Value = TelbeNix.Properties.Resources.automationStop;
                else
                    row["execute"].Value = TelbeNix.Properties.Resources.automationRun;

                // Status icon order: executing wins; a LastExecution of DateTime.MinValue means
                // never run and shows nothing; otherwise a failed last run shows the error icon
                // and a successful one the done icon.
                if (task.IsExecuting)
                    row["result"].Value = TelbeNix.Properties.Resources.automationExecuting;
                else if (task.LastExecution == DateTime.MinValue)
                    row["result"].Value = null;
                else if (!task.IsLastSuccessfull)
                    row["result"].Value = TelbeNix.Properties.Resources.automationError;
                else if (task.LastExecution != DateTime.MinValue)
                    row["result"].Value = TelbeNix.Properties.Resources.automationDone;

                // DateTime.MinValue and DateTime.MaxValue act as "no date", so those cells are
                // hidden instead of showing a meaningless date.
                row["lastExecution"].Visible = task.LastExecution != DateTime.MinValue;
                row["nextExecution"].Visible = task.ExecutionDate != DateTime.MaxValue && task.ExecutionDate != DateTime.MinValue;
                row.Tag = task;
                rows.Add(row);
            }

            tasksGrid.Rows.AddRange(rows);

            if (rowToSelect != null)
                tasksGrid.SelectedRow = rowToSelect;

            tasksGrid.EndUpdate();
        }


        #endregion

        #region Ctrl Events

        /// <summary>
        /// Called from reply callbacks and the SystemQueryProcessed handler, so it re-invokes
        /// itself on the UI thread when needed. The reply holds all tasks as one string in the
        /// "tasks" column of the first row of the "Tasks" table, parsed by
        /// AutomationHelper.LoadTasks.
        /// </summary>
        void OnRefreshTasks(TzQuery readQuery)
        {
            if (isDisposed)
                return;

            if (InvokeRequired == true)
                this.Invoke(new QueryEventHandler(OnRefreshTasks), new object[] { readQuery });
            else
            {
                if (readQuery.Result == TzCommandError.None)
                {
                    string allTasks = readQuery.DS.Tables["Tasks"].Rows[0]["tasks"].ToString();
                    FillData(AutomationHelper.LoadTasks(allTasks));

                    CheckRefreshLogs();

                }
            }
        }

        /// <summary>
        /// Logs are reloaded only when the log tab is showing; otherwise they are loaded when the
        /// tab is selected.
        /// </summary>
        void CheckRefreshLogs()
        {
            if (tabControl.SelectedTab == pageLog)
                _logControl.RefreshLogs();
        }

        /// <summary>
        /// Gives the new task a localized prefix plus the next row number, for example "Task_4"
        /// when the grid has 3 rows, takes the client name from the manager and opens the edit
        /// dialog.
        /// </summary>
        public void CreateTask(IActionSettings settings)
        {
            AutomationTask task = new AutomationTask(settings);
            task.Name = TzLocalization.CreateText(TextID.AutomationTask, "Task") + "_" + (tasksGrid.Rows.Count + 1);
            task.ClientName = _manager.ClientName;
            EditTask(task);
        }

        /// <summary>
        /// Used for new tasks and for edited copies alike; both go to the server as
        /// AutomationAddTask with the serialized task in a "Tasks" table. After the reply any error
        /// is shown and the grid is refreshed either way, so it reflects what the server stored.
        /// </summary>
        public void EditTask(AutomationTask task)
        {
            using (FormTask frm = new FormTask(task, _manager, _userName, _clients, _fiscalYears, _dbs))
            {
                if (frm.ShowDialog() == DialogResult.OK)
                {

                    using (TzQuery sendQuery = new TzQuery(TzCommand.AutomationAddTask))
                    {
                        AddModeTable(sendQuery);

                        sendQuery.QueryType = TzQueryType.Notification;
                        DataTable data = sendQuery.DS.Tables.Add("Tasks");
                        data.Columns.Add("task", typeof (string));
                        data.Rows.Add(task.Serialize());

                        _manager.SendQueryAsync(this, sendQuery, (readQuery) =>
                            {
                                if (readQuery.Result != TzCommandError.None)
                                    readQuery.ShowMessage();

                                RefreshTasks();
                            }, true, true, true);
                    }
                }
            }
        }


        #endregion

        #region Events

        /// <summary>
        /// Accepts a ListViewItem whose Tag is a TzDataRow and creates a report task for the report
        /// collection ID read from that row.
        /// </summary>
        private void tasksGrid_DragDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(ListViewItem)))
            {
                ListViewItem item = (ListViewItem)e.Data.GetData(typeof(ListViewItem));

                PrintReportSettings settings = new PrintReportSettings();
                settings.ReportCollectionID = (item.Tag as TzDataRow)[TzReportCollectionFilter.ID].IntValue;
                settings.ReportLanguage = reportLanguageID;
                CreateTask(settings);
            }
        }

        /// <summary>
        /// Only ListViewItem data gets the Move effect; other data keeps the effect it already has.
        /// </summary>
        private void tasksGrid_DragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(ListViewItem)))
                e.Effect = DragDropEffects.Move;
        }

        private void tasksGrid_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(ListViewItem)))
                e.Effect = DragDropEffects.Move;
        }


        private void tasksGrid_AfterRowsDeleted(TzRow[] rows)
        {

        }

        /// <summary>
        /// Cancels the grid's own deletion and removes the rows only after the server confirms. The
        /// lock is released only after Rows.Remove, so if that call raises this event again the
        /// held lock makes it return without cancelling and the removal goes through. On failure
        /// the rows stay and the server's message is shown.
        /// </summary>
        private void tasksGrid_BeforeRowsDeleted(GridRowsEventArgs args, TzRow[] rows)
        {
            if (_deleteLock.Locked)
                return;

            _deleteLock.Lock();
            args.Cancel = true;

            // get the tasks to delete
            List<AutomationTask> tasks = new List<AutomationTask>();

            foreach (TzRow row in rows)
                tasks.Add(row.Tag as AutomationTask);

            using (TzQuery sendQuery = new TzQuery(TzCommand.AutomationDeleteTasks))
            {
                AddModeTable(sendQuery);

                sendQuery.QueryType = TzQueryType.Notification;
                DataTable data = sendQuery.DS.Tables.Add("Tasks");
                data.Columns.Add("tasks", typeof(string));
                data.Rows.Add(AutomationHelper.SaveTasks(tasks));

                _manager.SendQueryAsync(this, sendQuery, (readQuery) =>
                    {
                        if (readQuery.Result == TzCommandError.None)
                        {
                            tasksGrid.Rows.Remove(rows);
                        }
                        else
                            readQuery.ShowMessage();

                        _deleteLock.Unlock();
                    }, true, true, true);
            }
        }

        /// <summary>
        /// The task is copied by a serialize/deserialize round trip so that cancelling the dialog
        /// leaves the grid's task object unchanged; saved changes appear after the refresh that
        /// EditTask triggers.
        /// </summary>
        private void tasksGrid_MouseDoubleClicked(object sender, EventArgs e)
        {
            if (tasksGrid.SelectedRow != null)
            {
                // edit a copy
                AutomationTask task = AutomationTask.Deserialize((tasksGrid.SelectedRow.Tag as AutomationTask).Serialize());
                EditTask(task);
            }
        }


        private void btn_Refresh_Click(object sender, EventArgs e)
        {
            RefreshTasks();
        }

        /// <summary>
        /// A running task is aborted after a Yes/No confirmation; any other task is started.
        /// Neither request has a reply callback, so the grid is not refreshed here.
        /// </summary>
        private void btn_Execute_Click(object sender, EventArgs e)
        {
            tasksGrid.ControlLostFocus(false, true);

            if (tasksGrid.SelectedRow == null || tasksGrid.SelectedRow.Tag == null)
                return;

            AutomationTask task = tasksGrid.SelectedRow.Tag as AutomationTask;

            if (task.IsExecuting)
            {
                if (MessageBox.Show(this.FindForm(), TzLocalization.CreateToolTipText(TextID.AutomationAbortTask, "Do you really want to interrupt task?"), 
                    TzLocalization.CreateText(TextID.AutomationAbortTask,"Abort Task"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                    return;

                using (TzQuery sendQuery = new TzQuery(TzCommand.AutomationAbortTask))
                {
                    sendQuery.QueryType = TzQueryType.Notification;
                    DataTable data = sendQuery.DS.Tables.Add("Tasks");
                    data.Columns.Add("task", typeof(string));
                    data.Rows.Add(task.Serialize());

                    _manager.SendQueryAsync(this, sendQuery, null, true, true, true);
                }
            }
            else
            {
                using (TzQuery sendQuery = new TzQuery(TzCommand.AutomationExecuteTask))
                {
                    sendQuery.QueryType = TzQueryType.Notification;
                    DataTable data = sendQuery.DS.Tables.Add("Tasks");
                    data.Columns.Add("task", typeof(string));
                    data.Rows.Add(task.Serialize());

                    _manager.SendQueryAsync(this, sendQuery, null, true, true, true);
                }
            }
        }
        /// <summary>
        /// Shows a message only for a task that has run, is not running and failed; a null
        /// LastError is replaced by a localized "Unknown Error" text.
        /// </summary>
        void btn_Result_Click(object sender, EventArgs e)
        {
            if (tasksGrid.SelectedRow == null || tasksGrid.SelectedRow.Tag == null)
                return;

            tasksGrid.ControlLostFocus(false, true);

            AutomationTask task = tasksGrid.SelectedRow.Tag as AutomationTask;

            if (task.IsLastSuccessfull || task.IsExecuting || task.LastExecution == DateTime.MinValue)
                return;

            string lastError = task.LastError == null ? TzLocalization.CreateText(TextID.UnknownError, "Unknown Error") : task.LastError;

            MessageBox.Show(this.FindForm(), TzLocalization.CreateToolTipText(TextID.AutomationLastError, 
                "There was an error during task execution:{x}{0}", lastError), TzLocalization.CreateText(TextID.AutomationLastError,"Task Error"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        private void reportToolStripMenuItem_Click(object sender, EventArgs e)
        {
            PrintReportSettings settings = new PrintReportSettings();
            settings.ReportLanguage = reportLanguageID;
            CreateTask(settings);
        }

        private void synchronizeRatesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            CreateTask(new SyncCurrencySettings());
        }

        private void synchronizeBanksToolStripMenuItem_Click(object sender, EventArgs e)
        {
            CreateTask(new SyncBankSettings());
        }

        private void rebuildDBIndexesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            CreateTask(new DBRebuildIndexesSettings());
        }

        private void backupDBToolStripMenuItem_Click(object sender, EventArgs e)
        {
            CreateTask(new DBBackupSettings());
        }


        /// <summary>
        /// Only task-list replies are handled here; every other system query is ignored.
        /// </summary>
        private void _manager_SystemQueryProcessed(TzQuery query)
        {
            if (query.Cmd != TzCommand.AutomationGetTasks)
                return;

            OnRefreshTasks(query);
        }

        /// <summary>
        /// Reloads the log each time the log tab is selected, so it is current whenever it becomes
        /// visible.
        /// </summary>
        private void tabControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (tabControl.SelectedTab == pageLog)
                _logControl.RefreshLogs();
        }


        private void backupDBSettingsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            CreateTask(new BackupDBSettingsSettings());
        }
        #endregion

        #region Signing of Control in Access Areas
        /// <summary>
        /// Subscribes to access updates while the control has a parent and unsubscribes when it is
        /// removed, then applies the current access right each time.
        /// </summary>
        protected override void OnParentChanged(EventArgs e)
        {
            if(Parent == null)
            {
                if (signed)
                {
                    TzAccessManager.Instance.AccessUpdated -= AccessManager_AccessUpdated;
                    signed = false;
                }
            }
            else if(!signed)
            {
                TzAccessManager.Instance.AccessUpdated += AccessManager_AccessUpdated;
                signed = true;
            }

            UpdateAccess();

            base.OnParentChanged(e);
        }

        private void UpdateAccess()
        {
            Enabled = Accessed;
        }

        /// <summary>
        /// Access updates may be raised off the UI thread, so when the parent needs it the update
        /// is marshalled through the parent's Invoke.
        /// </summary>
        void AccessManager_AccessUpdated()
        {
            if (Parent != null && Parent.InvokeRequired == true)
            {
                Parent.Invoke(new NullEventHandler(UpdateAccess));
                return;
            }

            UpdateAccess();
        }

        /// <summary>
        /// Always returns exactly one area: ClientAutomation in client mode, Scheduler otherwise.
        /// </summary>
        public Enum[] ItemEnums
        {
            get
            {
                return new Enum[] { _clientMode ? TzAccessArea.ClientAutomation : TzAccessArea.Scheduler };
            }
        }

        /// <summary>
        /// Asks TzAccessManager about this item, which reads ItemEnums; UpdateAccess copies the
        /// answer into Enabled.
        /// </summary>
        public bool Accessed
        {
            get
            {
                return TzAccessManager.Accessed(this);
            }
        }

        #endregion

        #region Component Designer generated code

        /// <summary>
        /// Designer layout: the add-task dropdown holds report, rates, banks and a database submenu
        /// with rebuild, backup, a separator and backup settings. The TextID of -1 set here is
        /// replaced in Init.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(AutomationControl));
            this.toolBar = new TzToolStrip();
            this.btn_Refresh = new TzToolStripButton();
            this.btn_addTask = new TzToolStripDropDownButton();
            this.reportToolStripMenuItem = new TzMenuItem();
            this.synchronizeRatesToolStripMenuItem = new TzMenuItem();
            this.synchronizeBanksToolStripMenuItem = new TzMenuItem();
            this.databaseMaintainsTaskToolStripMenuItem = new TzMenuItem();
            this.rebuildDBIndexesToolStripMenuItem = new TzMenuItem();
            this.backupDBToolStripMenuItem = new TzMenuItem();
            this.panel = new Panel();
            this.tabControl = new TzTabControl();
            this.pageTasks = new TzTabPage();
            this.pageLog = new TzTabPage();
            this.toolStripMenuItem1 = new ToolStripSeparator();
            this.backupDBSettingsToolStripMenuItem = new TzMenuItem();
            this.toolBar.SuspendLayout();
            this.tabControl.SuspendLayout();
            this.pageTasks.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolBar
            // 
            this.toolBar.ConfigActive = true;
            this.toolBar.Items.AddRange(new ToolStripItem[] {
            this.btn_Refresh,
            this.btn_addTask});
            this.toolBar.Location = new Point(0, 0);
            this.toolBar.Name = "toolBar";
            this.toolBar.Size = new Size(781, 25);
            this.toolBar.TabIndex = 0;
            this.toolBar.Text = "tzToolStrip1";
            this.toolBar.TextID = -1;
            // 
            // btn_Refresh
            // 
            this.btn_Refresh.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.btn_Refresh.Image = ((Image)(resources.GetObject("btn_Refresh.Image")));
            this.btn_Refresh.ImageTransparentColor = Color.Magenta;
            this.btn_Refresh.Name = "btn_Refresh";
            this.btn_Refresh.Size = new Size(50, 22);
            this.btn_Refresh.Text = "Refresh";
            this.btn_Refresh.TextID = -1;
            this.btn_Refresh.Click += new EventHandler(this.btn_Refresh_Click);
            // 
            // btn_addTask
            // 
            this.btn_addTask.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.btn_addTask.DropDownItems.AddRange(new ToolStripItem[] {
            this.reportToolStripMenuItem,
            this.synchronizeRatesToolStripMenuItem,
            this.synchronizeBanksToolStripMenuItem,
            this.databaseMaintainsTaskToolStripMenuItem});
            this.btn_addTask.Image = ((Image)(resources.GetObject("btn_addTask.Image")));
            this.btn_addTask.ImageTransparentColor = Color.Magenta;
            this.btn_addTask.Name = "btn_addTask";
            this.btn_addTask.Size = new Size(68, 22);
            this.btn_addTask.Text = "Add Task";
            this.btn_addTask.TextID = -1;
            // 
            // reportToolStripMenuItem
            // 
            this.reportToolStripMenuItem.Name = "reportToolStripMenuItem";
            this.reportToolStripMenuItem.Size = new Size(203, 22);
            this.reportToolStripMenuItem.Text = "Report";
            this.reportToolStripMenuItem.TextID = -1;
            this.reportToolStripMenuItem.Click += new EventHandler(this.reportToolStripMenuItem_Click);
            // 
            // synchronizeRatesToolStripMenuItem
            // 
            this.synchronizeRatesToolStripMenuItem.Name = "synchronizeRatesToolStripMenuItem";
            this.synchronizeRatesToolStripMenuItem.Size = new Size(203, 22);
            this.synchronizeRatesToolStripMenuItem.Text = "Synchronize Rates";
            this.synchronizeRatesToolStripMenuItem.TextID = -1;
            this.synchronizeRatesToolStripMenuItem.Click += new EventHandler(this.synchronizeRatesToolStripMenuItem_Click);
            // 
            // synchronizeBanksToolStripMenuItem
            // 
            this.synchronizeBanksToolStripMenuItem.Name = "synchronizeBanksToolStripMenuItem";
            this.synchronizeBanksToolStripMenuItem.Size = new Size(203, 22);
            this.synchronizeBanksToolStripMenuItem.Text = "Synchronize Banks";
            this.synchronizeBanksToolStripMenuItem.TextID = -1;
            this.synchronizeBanksToolStripMenuItem.Click += new EventHandler(this.synchronizeBanksToolStripMenuItem_Click);
            // 
            // databaseMaintainsTaskToolStripMenuItem
            // 
            this.databaseMaintainsTaskToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            this.rebuildDBIndexesToolStripMenuItem,
            this.backupDBToolStripMenuItem,
            this.toolStripMenuItem1,
            this.backupDBSettingsToolStripMenuItem});
            this.databaseMaintainsTaskToolStripMenuItem.Name = "databaseMaintainsTaskToolStripMenuItem";
            this.databaseMaintainsTaskToolStripMenuItem.Size = new Size(203, 22);
            this.databaseMaintainsTaskToolStripMenuItem.Text = "Database Maintains Task";
            this.databaseMaintainsTaskToolStripMenuItem.TextID = -1;
            // 
            // rebuildDBIndexesToolStripMenuItem
            // 
            this.rebuildDBIndexesToolStripMenuItem.Name = "rebuildDBIndexesToolStripMenuItem";
            this.rebuildDBIndexesToolStripMenuItem.Size = new Size(176, 22);
            this.rebuildDBIndexesToolStripMenuItem.Text = "Rebuild DB Indexes";
            this.rebuildDBIndexesToolStripMenuItem.TextID = -1;
            this.rebuildDBIndexesToolStripMenuItem.Click += new EventHandler(this.rebuildDBIndexesToolStripMenuItem_Click);
            // 
            // backupDBToolStripMenuItem
            // 
            this.backupDBToolStripMenuItem.Name = "backupDBToolStripMenuItem";
            this.backupDBToolStripMenuItem.Size = new Size(176, 22);
            this.backupDBToolStripMenuItem.Text = "Backup DB";
            this.backupDBToolStripMenuItem.TextID = -1;
            this.backupDBToolStripMenuItem.Click += new EventHandler(this.backupDBToolStripMenuItem_Click);
            // 
            // panel
            // 
            this.panel.Dock = DockStyle.Fill;
            this.panel.Location = new Point(3, 3);
            this.panel.Name = "panel";
            this.panel.Size = new Size(767, 341);
            this.panel.TabIndex = 0;
            // 
            // tabControl
            // 
            this.tabControl.Controls.Add(this.pageTasks);
            this.tabControl.Controls.Add(this.pageLog);
            this.tabControl.Dock = DockStyle.Fill;
            this.tabControl.ItemSize = new Size(20, 20);
            this.tabControl.Location = new Point(0, 25);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new Size(781, 375);
            this.tabControl.TabIndex = 1;
            this.tabControl.SelectedIndexChanged += new EventHandler(this.tabControl_SelectedIndexChanged);
            // 
            // pageTasks
            // 
            this.pageTasks.AccessArea = TzAccessArea.None;
            this.pageTasks.BackColor = Color.Transparent;
            this.pageTasks.Controls.Add(this.panel);
            this.pageTasks.Location = new Point(4, 24);
            this.pageTasks.Name = "pageTasks";
            this.pageTasks.Padding = new Padding(3);
            this.pageTasks.Size = new Size(773, 347);
            this.pageTasks.TabIndex = 0;
            this.pageTasks.Text = "Tasks";
            this.pageTasks.TooltipText = "";
            this.pageTasks.UseVisualStyleBackColor = true;
            // 
            // pageLog
            // 
            this.pageLog.AccessArea = TzAccessArea.None;
            this.pageLog.BackColor = Color.Transparent;
            this.pageLog.Location = new Point(4, 24);
            this.pageLog.Name = "pageLog";
            this.pageLog.Padding = new Padding(3);
            this.pageLog.Size = new Size(773, 347);
            this.pageLog.TabIndex = 1;
            this.pageLog.Text = "Log";
            this.pageLog.TooltipText = "";
            this.pageLog.UseVisualStyleBackColor = true;
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new Size(173, 6);
            // 
            // backupDBSettingsToolStripMenuItem
            // 
            this.backupDBSettingsToolStripMenuItem.Name = "backupDBSettingsToolStripMenuItem";
            this.backupDBSettingsToolStripMenuItem.Size = new Size(176, 22);
            this.backupDBSettingsToolStripMenuItem.Text = "Backup DB Settings";
            this.backupDBSettingsToolStripMenuItem.Click += new EventHandler(this.backupDBSettingsToolStripMenuItem_Click);
            // 
            // AutomationControl
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.tabControl);
            this.Controls.Add(this.toolBar);
            this.Name = "AutomationControl";
            this.Size = new Size(781, 400);
            this.toolBar.ResumeLayout(false);
            this.toolBar.PerformLayout();
            this.tabControl.ResumeLayout(false);
            this.pageTasks.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
