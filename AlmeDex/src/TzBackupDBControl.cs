/*
 * Shows database backup options and results on top of a SQL Server server/database grid control.
 * Set-up adds columns and maps the overwrite and date-subdirectory checkboxes to and from the
 * shared _settings object. Before a run, each server row's chosen folder goes onto the server, and
 * each database gets a path from _settings. Backup progress returns on two paths: StartBackup
 * notifications update single database rows as they arrive, and a final result carries settings
 * XML whose per-database outcomes are copied back by ID. Both paths end by redrawing through
 * FillDatabases, which formats each row in FillDBRow.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Data;
using System.Reflection;
using System.Windows.Forms;
using System.ServiceProcess;

using IxtaVik;
using PelriDor;
using TelbeNix;

namespace AlmeDex
{
    public partial class TzBackupDBControl : TzSqlServerDBControl
    {        
        private TzCheckBox chb_UseZip;
        private TzCheckBox chb_SubDir;
        private TzCheckBox chb_Override;

        public TzButton btn_Backup;
        
        #region Public declarations

        public override void FillData(IDBInterface dbManager, TzDBSettings settings)
        {
            base.FillData(dbManager, settings);

            // The checkboxes mirror _settings, but ZIP is forced off here and in FillDBSettings
            // whatever _settings.UseZip holds.
            chb_Override.Checked = _settings.AllowOverwrite;
            chb_SubDir.Checked = _settings.UseDateSubdir;
            chb_UseZip.Checked = false;
        }
        #endregion

        #region Protected

        protected override void InitControl()
        {
            base.InitControl();

            InitializeComponent();

            // The column keys "backupPath", "backupSize", "backup" and "state" are the cell names
            // read and written in FillDBRow, ProcessServer and gtb_Path_Click, so renaming one
            // here means renaming it there too.
            TzColumn gcPath = new TzColumn("backupPath", "Backup Path");
            gcPath.CaptionID = 284322;
            gcPath.Width = 600;
            gridServers.Columns.Add(gcPath);

            // This narrow fixed-width column hosts the "..." button that opens the folder picker
            // for the selected server row.
            TzGridButton gb_Path = new TzGridButton();
            gb_Path.Text = "...";
            gb_Path.Click += new EventHandler(gtb_Path_Click);

            TzColumn gcBtn = new TzColumn("btnPath", "");
            gcBtn.Width = 20;
            gcBtn.EditControl = gb_Path;
            gcBtn.AllowResize = false;
            gridServers.Columns.Add(gcBtn);

            TzColumn gcSize = new TzColumn("backupSize", "Size");
            gcSize.CaptionID = 284327;
            gcSize.Width = 48;
            gcSize.AllowEdit = false;
            // The database result columns are read-only because they are filled only from backup
            // results.
            gridDatabases.Columns.Add(gcSize);

            TzColumn gcBackupPath = new TzColumn("backup", "Backup");
            gcBackupPath.CaptionID = 284326;
            gcBackupPath.Width = 600;
            gcBackupPath.AllowEdit = false;
            gridDatabases.Columns.Add(gcBackupPath);

            TzColumn gcState = new TzColumn("state", "State");
            gcState.CaptionID = 284324;
            gcState.Width = 600;
            gcState.AllowEdit = false;
            gridDatabases.Columns.Add(gcState);
        }

        protected override void Localization()
        {
            base.Localization();

            // These text IDs replace the designer's TextID of 0 when the control is localized.
            btn_Backup.TextID = 284308;

            chb_Override.TextID = 284328;
            chb_SubDir.TextID = 284329;
            chb_UseZip.TextID = 284330;           
        }

        protected override bool FillDBRow(TzRow row, ObbenixDB db, bool autoCheck = true)
        {
            base.FillDBRow(row, db, true);
            
            // Three cases: not yet processed clears the result cells; success with no message
            // shows the path, size and a blue "OK"; success with a message shows that message in
            // black; any other error shows the message in red and clears the size.
            if(db.Error == TzCommandError.Unprocessed)
            {
                row["backup"].ForeColor = Color.Black;
                row["backup"].Value = string.Empty;
                row["backupSize"].Value = string.Empty;
                row["state"].Value = null;
            }
            else if(db.Error == TzCommandError.None)
            {
                // A message on a successful database is the "Backup started..." note set by
                // _dbManager_SystemQueryProcessed, so the path and size cells keep their previous
                // values until the final result arrives.
                if(string.IsNullOrEmpty(db.Message))
                {
                    row["backup"].ForeColor = Color.Blue;
                    row["backup"].Value = db.BackupPath;
                    row["backupSize"].Value = db.BackupSize;
                    row["state"].Value = "OK";
                    row["state"].ForeColor = Color.Blue;
                }
                else
                {
                    row["backup"].ForeColor = Color.Black;
                    row["state"].Value = db.Message;
                    row["state"].ForeColor = Color.Black;
                }
            }
            else
            {
                row["backupSize"].Value = string.Empty;
                row["state"].Value = db.Message;
                row["state"].ForeColor = Color.Red;
            }

            // Every row is reported as filled, whatever its error state.
            return true;
        }

        protected override void FillDBSettings()
        {
            base.FillDBSettings();

            // This writes the checkbox state back into _settings, the reverse of FillData.
            _settings.AllowOverwrite = chb_Override.Checked;
            _settings.UseDateSubdir = chb_SubDir.Checked;
            _settings.UseZip = false;
        }
        
        protected override void ProcessServer(TzDBSettings dbSettings, ObbenixSQLServer server, TzRow row)
        {
            // The base runs first; then the trimmed text of the row's "backupPath" cell becomes
            // the server's path, and each database in that server gets its own path from
            // _settings.GetBackupPath.
            base.ProcessServer(dbSettings, server, row);

            //set backup path for the SQL Server ...
            server.BackupPath = row["backupPath"].StringTrimValue;

            //set backup path for the selected SQL databases ...
            foreach(ObbenixDB db in server.Databases)            
                db.BackupPath =_settings.GetBackupPath(db);
        }
        #endregion

        #region Private
        private void BackupCallback(TzQuery query)
        {
            try
            {
                // The callback can arrive after the control or grid is disposed; it then returns
                // early, and the finally block still runs.
                if(this.IsDisposed || gridServers.IsDisposed)
                    return;

                gridServers.ReadOnly = false;

                // On failure the query shows its own message and no database is updated.
                if(query.Result != TzCommandError.None)
                {
                    query.ShowMessage(this);
                    return;
                }

                // The "Result" table is expected to hold the whole settings as XML in its first
                // row, with the outcome of every database.
                DataTable dtResult = query.DS.Tables["Result"];

                TzDBSettings dbSettings = new TzDBSettings();
                dbSettings.FromXML(dtResult.Rows[0]["dbSettings"].ToString());

                Dictionary<string, ObbenixDB> dictSettings = dbSettings.GetDictionary();

                foreach(TzRow row in gridServers.Rows)
                {
                    // Every server row is expected to carry a ObbenixSQLServer in its Tag.
                    foreach(ObbenixDB db in (row.Tag as ObbenixSQLServer).Databases)
                    {
                        // Databases missing from the returned settings keep the error, message,
                        // path and size they already had.
                        if(dictSettings.ContainsKey(db.ID))
                        {
                            ObbenixDB settingsDB = dictSettings[db.ID];
                            
                            db.Error = settingsDB.Error;
                            db.Message = settingsDB.Message;
                            db.BackupPath = settingsDB.BackupPath;
                            db.BackupSize = settingsDB.BackupSize;
                        }
                    }
                }

                //show SQLInformation ...
                FillDatabases(true);
            }
            finally
            {
                // Whether the callback succeeds, fails or returns early, the Backup button is
                // enabled again here.
                if(btn_Backup != null)
                    btn_Backup.Enabled = true;
            }
        }

        private void gtb_Path_Click(object sender, EventArgs e)
        {
            string sPath = null;
            
            // Assumes a server row is selected and that it carries a ObbenixSQLServer in its Tag.
            ObbenixSQLServer server = gridServers.SelectedRow.Tag as ObbenixSQLServer;

            // Local servers get the extended dialog with an editable full-path box; other servers
            // get the standard folder dialog.
            if(server.IsLocal)
            {
                using(FolderBrowserDialogEx folderDialog = new FolderBrowserDialogEx())
                {
                    folderDialog.RootFolder = System.Environment.SpecialFolder.MyComputer;
                    folderDialog.ShowNewFolderButton = true;

                    folderDialog.ShowEditBox = true;
                    folderDialog.ShowFullPathInEditBox = true;

                    string sSelPath = gridServers.SelectedRow["backupPath"].StringTrimValue;

                    // Directory.Exists checks this machine's file system, so the current path is
                    // preselected only if it exists here.
                    if(!string.IsNullOrEmpty(sSelPath) && Directory.Exists(sSelPath))
                        folderDialog.SelectedPath = sSelPath;

                    // Cancelling leaves the row's path and the server untouched.
                    if(folderDialog.ShowDialog(this) != DialogResult.OK)
                        return;

                    sPath = folderDialog.SelectedPath;
                }
            }
            else
            {
                using(FolderBrowserDialog folderDialog = new FolderBrowserDialog())
                {
                    // The dialog's non-public rootFolder field is set by reflection instead of the
                    // RootFolder property; if that field name is absent, GetField returns null and
                    // the SetValue call throws.
                    folderDialog.GetType().GetField("rootFolder", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(folderDialog, 18);

                    folderDialog.ShowNewFolderButton = true;

                    string sSelPath = gridServers.SelectedRow["backupPath"].StringTrimValue;

                    if(!string.IsNullOrEmpty(sSelPath) && Directory.Exists(sSelPath))
                        folderDialog.SelectedPath = sSelPath;

                    if(folderDialog.ShowDialog(this) != DialogResult.OK)
                        return;

                    sPath = folderDialog.SelectedPath;
                }
            }

            // The cell write is wrapped in BeginUpdate/EndUpdate, then OnBackupPathChanged is told
            // of the new folder for this server.
            gridServers.BeginUpdate();
            gridServers.SelectedRow["backupPath"].Value = sPath;
            gridServers.EndUpdate();

            OnBackupPathChanged(server, sPath);
        }

        /// <summary>
        /// Button Click
        /// </summary>
        private void btn_Backup_Click(object sender, EventArgs e)
        {
            Backup();
        }

        private void btn_Cancel_Click(object sender, EventArgs e)
        {
            this.FindForm().Close();
        }

        /// <summary>
        /// Callback
        /// </summary>
        protected override void _dbManager_SystemQueryProcessed(TzQuery query)
        {
            base._dbManager_SystemQueryProcessed(query);

            // Only StartBackup notifications are handled; each one describes a single database in
            // the first row of its "DB" table.
            if(query.Cmd == TzCommand.StartBackup)
            {
                DataTable dtResult = query.DS.Tables["DB"];

                string sID = (string) dtResult.Rows[0]["dbID"];

                bool stateBool = (bool) dtResult.Rows[0]["state"];

                // Null "path" or "msg" columns become empty strings; "dbID" and "state" are cast
                // directly and must be present.
                string backupPath = dtResult.Rows[0].IsNull("path") ? string.Empty : (string) dtResult.Rows[0]["path"];
                string message = dtResult.Rows[0].IsNull("msg") ? string.Empty : (string) dtResult.Rows[0]["msg"];
                    
                // Notifications for IDs not shown in the database grid are ignored.
                if(dictGridDatabases.ContainsKey(sID))
                {
                    TzRow row = dictGridDatabases[sID];

                    ObbenixDB db = row.Tag as ObbenixDB;

                    db.BackupPath = backupPath;
                    db.Error = query.Result;

                    if(query.Result == TzCommandError.None)
                    {
                        // Example: Result None with state true clears the message, so FillDBRow
                        // shows a blue "OK"; state false sets "Backup started...", which shows in
                        // black. Any error result shows the server's message in red.
                        if(stateBool)
                            db.Message = string.Empty;
                        else
                            db.Message = "Backup started...";
                    }
                    else
                        db.Message = message;

                    FillDatabases(true);
                }
            } 
        }

        protected override void gridServers_MouseClick(object sender, MouseEventArgs e)
        {
            base.gridServers_MouseClick(sender, e);
            
            // Clicking below the last row, where no row is found, clears the server selection.
            if(gridServers.GetRowAt(e.Y) == null && gridServers.SelectedRow != null)
                gridServers.SelectedRow = null;           
        }
        #endregion      
  
        #region Windows Form Desginer generated code 
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.chb_UseZip = new TzCheckBox();
            this.chb_SubDir = new TzCheckBox();
            this.chb_Override = new TzCheckBox();
            this.btn_Backup = new TzButton();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer)).BeginInit();
            this.splitContainer.Panel1.SuspendLayout();
            this.splitContainer.Panel2.SuspendLayout();
            this.splitContainer.SuspendLayout();
            this.panel_Options.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer
            // 
            this.splitContainer.Size = new System.Drawing.Size(640, 400);
            this.splitContainer.SplitterDistance = 200;
            // 
            // gridServers
            // 
            this.gridServers.Size = new System.Drawing.Size(640, 172);
            // 
            // gridDatabases
            // 
            this.gridDatabases.Size = new System.Drawing.Size(640, 168);
            // 
            // panel_Options
            // 
            this.panel_Options.Controls.Add(this.chb_UseZip);
            this.panel_Options.Controls.Add(this.chb_SubDir);
            this.panel_Options.Controls.Add(this.chb_Override);
            this.panel_Options.Controls.Add(this.btn_Backup);
            this.panel_Options.Location = new System.Drawing.Point(0, 400);
            this.panel_Options.Size = new System.Drawing.Size(640, 80);
            // 
            // chb_UseZip
            // 
            this.chb_UseZip.AutoSize = true;
            this.chb_UseZip.Location = new System.Drawing.Point(17, 52);
            this.chb_UseZip.Name = "chb_UseZip";
            this.chb_UseZip.Size = new System.Drawing.Size(242, 17);
            this.chb_UseZip.TabIndex = 7;
            this.chb_UseZip.TabStop = false;
            this.chb_UseZip.Text = "Use ZIP archiving (only for local SQL Servers)";
            this.chb_UseZip.TextID = 0;
            this.chb_UseZip.UseVisualStyleBackColor = true;
            this.chb_UseZip.Visible = false;
            // 
            // chb_SubDir
            // 
            this.chb_SubDir.AutoSize = true;
            this.chb_SubDir.Location = new System.Drawing.Point(17, 30);
            this.chb_SubDir.Name = "chb_SubDir";
            this.chb_SubDir.Size = new System.Drawing.Size(186, 17);
            this.chb_SubDir.TabIndex = 6;
            this.chb_SubDir.TabStop = false;
            this.chb_SubDir.Text = "Use date subdirectory (YYMMDD)";
            this.chb_SubDir.TextID = 0;
            this.chb_SubDir.UseVisualStyleBackColor = true;
            // 
            // chb_Override
            // 
            this.chb_Override.AutoSize = true;
            this.chb_Override.Location = new System.Drawing.Point(17, 8);
            this.chb_Override.Name = "chb_Override";
            this.chb_Override.Size = new System.Drawing.Size(271, 17);
            this.chb_Override.TabIndex = 5;
            this.chb_Override.TabStop = false;
            this.chb_Override.Text = "Overwrite existing database backups at this location";
            this.chb_Override.TextID = 0;
            this.chb_Override.UseVisualStyleBackColor = true;
            // 
            // btn_Backup
            // 
            this.btn_Backup.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.btn_Backup.BackColor = System.Drawing.SystemColors.Control;
            this.btn_Backup.DialogResult = DialogResult.OK;
            this.btn_Backup.Location = new System.Drawing.Point(540, 50);
            this.btn_Backup.Name = "btn_Backup";
            this.btn_Backup.Size = new System.Drawing.Size(88, 23);
            this.btn_Backup.TabIndex = 8;
            this.btn_Backup.Text = "Backup";
            this.btn_Backup.TextID = 0;
            this.btn_Backup.TooltipText = "";
            this.btn_Backup.UseVisualStyleBackColor = false;
            this.btn_Backup.Click += new EventHandler(btn_Backup_Click);
            // 
            // TzBackupDBControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.Name = "TzBackupDBControl";
            this.splitContainer.Panel1.ResumeLayout(false);
            this.splitContainer.Panel1.PerformLayout();
            this.splitContainer.Panel2.ResumeLayout(false);
            this.splitContainer.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer)).EndInit();
            this.splitContainer.ResumeLayout(false);
            this.panel_Options.ResumeLayout(false);
            this.panel_Options.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
