/*
 * Shows automation log entries in a grid and lets the user open the document attached to an entry.
 * Init builds the columns once at construction. RefreshLogs sends an asynchronous query through
 * the client manager, and OnRefreshLogs fills the rows from the answer, keeping each deserialized
 * AutomationLogEntry in its row's Tag. The row button reads that Tag back to open the document
 * viewer. Disposal sets _isDisposed, so a query answer that arrives late is dropped, and then
 * unregisters this control's callbacks from the manager and disposes the grid.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Collections.Generic;
using PelriDor;
using IxtaVik;
using TelbeNix;

namespace RenvaVex
{
	public class AutomationLogControl : UserControl
	{
		#region public Functions/Procedures
		public AutomationLogControl()
		{
			InitializeComponent(); 
			Init();
		}
		/// <summary>
		/// _manager is set before Init runs. RefreshLogs and the document viewer both need it, so a
		/// control built with the parameterless constructor never loads any logs.
		/// </summary>
		public AutomationLogControl(TzBaseClientManager manager)
        {
            _manager = manager;
			InitializeComponent(); 
			Init();
        }
		private void Init()
        {
            // This overrides the CanAddNewRow = true that InitializeComponent sets, so Init must
            // run after InitializeComponent.
            gridLog.CanAddNewRow = false;
			gridLog.BeginUpdate();
			TzColumn tcHandled = new TzColumn("name", "Task Name");
			tcHandled.Width = 100;
			tcHandled.AllowEdit = false;
			tcHandled.TextAlign = HorizontalAlignment.Left;
			tcHandled.CaptionID = 307030;
			gridLog.Columns.Add(tcHandled);

			tcHandled = new TzColumn("clientName", "Client Name");
			tcHandled.Width = 140;
			tcHandled.AllowEdit = false;
			tcHandled.TextAlign = HorizontalAlignment.Left;
			tcHandled.CaptionID = 307031;
			gridLog.Columns.Add(tcHandled);

			// The date picker is one shared instance used by both date columns, so this one format
			// string applies to both the start and finish columns.
			TzGridDatePicker dp = new TzGridDatePicker();
			dp.DateFormat = "dd.MM.yyyy HH:mm:ss";

			tcHandled = new TzColumn("startDate", "Started at");
			tcHandled.Width = 120;
			tcHandled.AllowEdit = false;
			tcHandled.TextAlign = HorizontalAlignment.Left;
			tcHandled.EditControl = dp;
			tcHandled.CaptionID = 307032;
			gridLog.Columns.Add(tcHandled);

			tcHandled = new TzColumn("endDate", "Finished at");
			tcHandled.Width = 120;
			tcHandled.AllowEdit = false;
			tcHandled.TextAlign = HorizontalAlignment.Left;
			tcHandled.EditControl = dp;
			tcHandled.CaptionID = 307033;
			gridLog.Columns.Add(tcHandled);

			TzGridButton btnGetFile = new TzGridButton();
			btnGetFile.Click += btn_GetFile_Click;
			btnGetFile.Text = "Get Document";
			btnGetFile.LocalizationID = 307034;
			btnGetFile.Alignment = System.Drawing.StringAlignment.Center;

			// This is the only column with AllowEdit true and an empty caption. OnRefreshLogs
			// shows or hides its button row by row.
			tcHandled = new TzColumn("execute", "");
			tcHandled.EditControl = btnGetFile;
			tcHandled.Width = 120;
			tcHandled.TextAlign = HorizontalAlignment.Center;
			tcHandled.AllowResize = false;
			tcHandled.AllowEdit = true;
			gridLog.Columns.Add(tcHandled);
            // The sort puts the most recently finished runs at the top.
            gridLog.Sort("endDate", SortOrder.Descending);
			gridLog.EndUpdate();
        }
		/// <summary>
		/// Dispose calls this method. It removes this control's registrations from the manager,
		/// then disposes the grid and clears the field.
		/// </summary>
		private void Done()
		{
            if (_manager != null)
            {
                _manager.UnregisterCallbacks(this, null);
            }
			if (gridLog != null)
			{
				gridLog.Dispose();
				gridLog = null;
			}
        }
        private void btn_GetFile_Click(object send, EventArgs e)
        {
            // The Tag was set to an AutomationLogEntry in OnRefreshLogs. The button is only shown
            // when that entry has FileSettings.
            if (gridLog.SelectedRow != null)
            {
                AutomationLogEntry logEntry = gridLog.SelectedRow.Tag as AutomationLogEntry;
                TzFormImageViewer.ShowDocument(FindForm(), _manager, logEntry.ClientName, logEntry.FileSettings);
            }
        }

        /// <summary>
        /// Without a manager the method returns silently. The result arrives later through
        /// OnRefreshLogs, not through a return value.
        /// </summary>
        public void RefreshLogs()
		{
			if (_manager == null)
			{
				return;
			}

            // The using block disposes the query as soon as SendQueryAsync returns, not when the
            // answer arrives.
            using (TzQuery query = new TzQuery(TzCommand.IC_GET_AUTOMATION_LOGS))
            {
                query.QueryType = TzQueryType.QT_FAST;
                _manager.SendQueryAsync(this, query, readQuery => OnRefreshLogs(readQuery), true, true, true);
            }
		}
		#endregion

		#region Private Functions/Procedures
        /// <summary>
        /// This can run on a worker thread. The disposed check comes first so an answer that
        /// arrives after Dispose never touches the released grid.
        /// </summary>
        private void OnRefreshLogs(TzQuery readQuery)
        {
            if (_isDisposed)
            {
                return;
            }

            if (InvokeRequired)
            {
                // Invoke re-enters this method on the UI thread with the same query and blocks
                // until it finishes.
                Invoke(new QueryEventHandler(OnRefreshLogs), readQuery);
            }
            else
            {
                // Only a successful result replaces the rows; any other result leaves the current
                // grid contents unchanged.
                if (readQuery.Result == TzCommandError.CE_ENoAbort)
                {
                    gridLog.BeginUpdate();
                    // The old rows are cleared, so each refresh replaces the list instead of
                    // appending to it.
                    gridLog.ClearRows();

                    List<TzRow> rows = new List<TzRow>();
                    foreach (DataRow dr in readQuery.DS.Tables["LogEntries"].Rows)
                    {
                        AutomationLogEntry logEntry = Settings.Deserialize<AutomationLogEntry>(dr["logEntry"].ToString());
                        // Entries that deserialize to null are skipped. For example, 5 table rows
                        // with one null entry give 4 grid rows.
                        if (logEntry != null)
                        {
                            TzRow row = gridLog.NewRow();
                            row["name"].Value = logEntry.TaskName;
                            row["clientName"].Value = logEntry.ClientName;
                            row["startDate"].Value = logEntry.StartDate;
                            row["endDate"].Value = logEntry.FinishDate;
                            row["execute"].Visible = logEntry.FileSettings != null;

                            row.Tag = logEntry;
                            rows.Add(row);
                        }
                    }
                    // All rows are added in one call while updates are suspended.
                    gridLog.Rows.AddRange(rows);

                    gridLog.EndUpdate();
                }
            }
        }

        #endregion

        #region Member Data

        TzBaseClientManager _manager = null;
        /// <summary>
        /// Dispose sets this flag before Done runs, and OnRefreshLogs checks it.
        /// </summary>
        private bool _isDisposed = false;
        #endregion

        #region Dispose

        /// <summary>
        /// The flag is set first, then the designer components and the grid are released, then the
        /// base control is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
		{ 
			if (disposing)
            {
				_isDisposed = true;
                if (components != null)
				{
					components.Dispose();
				}
                Done();
            }
			base.Dispose(disposing);
        }
		#endregion

		#region Windows Form Designer generated code
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private TzGrid gridLog;

		private void InitializeComponent()
		{
            this.gridLog = new PelriDor.TzGrid();
            this.SuspendLayout();
            // 
            // gridLog
            // 
            this.gridLog.ActivateFirstCellOnEnter = true;
            this.gridLog.AllowDelete = true;
            this.gridLog.AllowDrop = true;
            this.gridLog.AllowFiltering = true;
            this.gridLog.AllowMultiSelect = true;
            this.gridLog.BackColor = System.Drawing.Color.White;
            this.gridLog.CanAddNewRow = true;
            this.gridLog.CanSearch = false;
            this.gridLog.ColumnBackColor = System.Drawing.Color.LightGray;
            this.gridLog.ConfigActive = true;
            this.gridLog.ConfirmDelete = true;
            this.gridLog.CopyCellVisibleWhenCreateNewRow = false;
            this.gridLog.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
            this.gridLog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridLog.DoNotShowCaptionCreateNewRow = false;
            this.gridLog.FirstVisibleRowNumber = 0;
            this.gridLog.LineColor = System.Drawing.Color.LightGray;
            this.gridLog.Location = new System.Drawing.Point(0, 0);
            this.gridLog.Name = "gridLog";
            this.gridLog.ReadOnly = false;
            this.gridLog.RowsCount = 0;
            this.gridLog.RowsCountToSendRequest = 5;
            this.gridLog.ShowExportExcel = true;
            this.gridLog.Size = new System.Drawing.Size(860, 443);
            this.gridLog.Sortable = true;
            this.gridLog.TabIndex = 0;
            this.gridLog.UnFocusedSelectedColor = System.Drawing.Color.Gray;
            this.gridLog.VirtualSorting = false;
            // 
            // AutomationLogControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.gridLog);
            this.Name = "AutomationLogControl";
            this.Size = new System.Drawing.Size(860, 443);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
