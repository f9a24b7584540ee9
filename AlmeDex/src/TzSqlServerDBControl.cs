using System;
using System.Collections.Generic;
using System.Windows.Forms;

using IxtaVik;
using PelriDor;

namespace AlmeDex
{
    /// <summary>
    /// The SQL Servers of the server's database settings (upper grid) and the databases of the
    /// checked servers (lower grid); descendants add their columns and options and send the job.
    /// </summary>
    public class TzSqlServerDBControl : UserControl
    {
        protected IDBInterface _dbManager;
        protected TzDBSettings _settings;

        protected SplitContainer splitContainer;
        protected TzGrid gridServers;
        protected TzGrid gridDatabases;
        protected TzPanel panel_Options;

        /// <summary>The database rows of the lower grid by database ID.</summary>
        protected Dictionary<string, TzRow> dictGridDatabases = new Dictionary<string, TzRow>();

        /// <summary>A server's backup folder was changed in the grid.</summary>
        public event Action<ObbenixSQLServer> BackupPathChanged;

        public TzSqlServerDBControl()
        {
            InitControl();
            Localization();
        }

        public virtual void FillData(IDBInterface dbManager, TzDBSettings settings)
        {
            IQueryManager manager = _dbManager as IQueryManager;
            if (manager != null)
                manager.SystemQueryProcessed -= _dbManager_SystemQueryProcessed;
            _dbManager = dbManager;
            _settings = settings;
            manager = _dbManager as IQueryManager;
            if (manager != null)
                manager.SystemQueryProcessed += _dbManager_SystemQueryProcessed;
        }

        /// <summary>Shows the servers of the settings, then their databases.</summary>
        public void FillServers()
        {
            gridServers.BeginUpdate();
            gridServers.Rows.Clear();
            if (_settings != null)
            {
                foreach (ObbenixSQLServer server in _settings.Servers)
                {
                    TzRow row = gridServers.NewRow();
                    row.Tag = server;
                    row["check"].Value = server.Checked;
                    row["server"].Value = server.Name;
                    if (gridServers.Columns["backupPath"] != null)
                        row["backupPath"].Value = server.BackupPath;
                    gridServers.Rows.Add(row);
                }
            }
            gridServers.EndUpdate();
            FillDatabases(false);
        }

        protected virtual void InitControl()
        {
            splitContainer = new SplitContainer();
            gridServers = new TzGrid();
            gridDatabases = new TzGrid();
            panel_Options = new TzPanel();

            splitContainer.Dock = DockStyle.Fill;
            splitContainer.Orientation = Orientation.Horizontal;
            gridServers.Dock = DockStyle.Fill;
            gridDatabases.Dock = DockStyle.Fill;
            panel_Options.Dock = DockStyle.Bottom;
            splitContainer.Panel1.Controls.Add(gridServers);
            splitContainer.Panel2.Controls.Add(gridDatabases);
            Controls.Add(splitContainer);
            Controls.Add(panel_Options);

            gridServers.Columns.Add(CheckColumn());
            TzColumn c = new TzColumn("server", "SQL Server");
            c.Width = 160;
            c.AllowEdit = false;
            gridServers.Columns.Add(c);
            gridServers.AfterRowEdited += (s, e) => FillDatabases(true);
            gridServers.MouseClick += gridServers_MouseClick;

            gridDatabases.Columns.Add(CheckColumn());
            c = new TzColumn("database", "Database");
            c.Width = 160;
            c.AllowEdit = false;
            gridDatabases.Columns.Add(c);
        }

        private static TzColumn CheckColumn()
        {
            TzColumn c = new TzColumn("check", "");
            c.Width = 20;
            c.EditControl = new TzGridCheckBox();
            c.AllowResize = false;
            return c;
        }

        protected virtual void Localization()
        {
        }

        /// <summary>Shows the databases of the checked servers; keepChecks takes the checks from the grid first.</summary>
        protected void FillDatabases(bool keepChecks)
        {
            if (keepChecks)
                FillDBSettings();
            gridDatabases.BeginUpdate();
            gridDatabases.Rows.Clear();
            dictGridDatabases.Clear();
            foreach (TzRow serverRow in gridServers.Rows)
            {
                ObbenixSQLServer server = serverRow.Tag as ObbenixSQLServer;
                if (!server.Checked) continue;
                foreach (ObbenixDB db in server.Databases)
                {
                    TzRow row = gridDatabases.NewRow();
                    if (FillDBRow(row, db))
                    {
                        gridDatabases.Rows.Add(row);
                        dictGridDatabases[db.ID] = row;
                    }
                }
            }
            gridDatabases.EndUpdate();
        }

        protected virtual bool FillDBRow(TzRow row, ObbenixDB db, bool autoCheck = true)
        {
            row.Tag = db;
            row["check"].Value = db.Checked;
            row["database"].Value = db.ID;
            return true;
        }

        /// <summary>Takes the checks of both grids into the settings.</summary>
        protected virtual void FillDBSettings()
        {
            foreach (TzRow row in gridServers.Rows)
                ProcessServer(_settings, row.Tag as ObbenixSQLServer, row);
        }

        protected virtual void ProcessServer(TzDBSettings dbSettings, ObbenixSQLServer server, TzRow row)
        {
            server.Checked = row["check"].BoolValue;
            foreach (ObbenixDB db in server.Databases)
            {
                TzRow dbRow;
                if (dictGridDatabases.TryGetValue(db.ID, out dbRow))
                    db.Checked = dbRow["check"].BoolValue;
            }
        }

        protected void OnBackupPathChanged(ObbenixSQLServer server, string path)
        {
            server.BackupPath = path;
            if (BackupPathChanged != null)
                BackupPathChanged(server);
        }

        protected virtual void _dbManager_SystemQueryProcessed(TzQuery query)
        {
        }

        protected virtual void gridServers_MouseClick(object sender, MouseEventArgs e)
        {
        }

        protected override void Dispose(bool disposing)
        {
            IQueryManager manager = _dbManager as IQueryManager;
            if (disposing && manager != null)
                manager.SystemQueryProcessed -= _dbManager_SystemQueryProcessed;
            base.Dispose(disposing);
        }
    }
}
