/*
 * Backs the main server administration window. A timer tick mirrors the agent's server state onto
 * the start and stop buttons and keeps a capped grid of running commands in step with the agent's
 * command list. The link, button and menu handlers send admin queries through the agent for logs,
 * the archive path, certificates and database maintenance, and open what comes back. Many handlers
 * set IsSettingApplied to false and put a marker on the Apply button, so those changes wait for an
 * Apply step. Lock objects keep handlers from re-entering, including re-entry caused by their own
 * checkbox writes. dictCommandRow maps command ids to grid rows, so later ticks update existing
 * rows instead of adding new ones.
 */
namespace AlmeDex {
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Diagnostics;
    using System.IO;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;
    using System.Windows.Forms;
    using TelbeNix;
    using PelriDor;
    using IxtaVik;
    using IxtaVik.Encryption;

    public partial class TzFormMain : TzForm {
        private void timer_Tick(object sender, EventArgs e) {
            // The whole tick is skipped while an earlier tick still holds timerLocker, so a slow
            // GetCommands call or grid update cannot overlap the next tick.
            if (!this.timerLocker.Locked) {
                this.timerLocker.Lock();
                var fAddItem = false;
                // Painting is held back until the finally block, which redraws the full grid only
                // if a Processing command was seen on this tick and redraws nothing otherwise.
                this.gridCommands.BeginUpdate();

                try {
                    // The state's enum value is used directly as an image index, so the order of
                    // the TzServerState values must match the order of the button's image list.
                    this.btn_State.ImageIndex = (int)this.agent.State;

                    switch (this.agent.State) {
                        case TzServerState.Unknown:
                            // Unknown and Init both disable start and stop, so neither can be
                            // pressed while the state is unclear or starting.
                            this.btn_Start.Enabled = this.btn_Stop.Enabled = false;
                            break;

                        case TzServerState.Init:
                            this.btn_Start.Enabled = this.btn_Stop.Enabled = false;
                            break;

                        case TzServerState.Running:
                            this.btn_Start.Enabled = false;
                            this.btn_Stop.Enabled = true;
                            break;

                        case TzServerState.Stoped:
                            this.btn_Start.Enabled = true;
                            this.btn_Stop.Enabled = false;
                            break;
                    }

                    var list = this.agent.GetCommands();
                    var newRows = new List<TzRow>();

                    foreach (var x in list) {
                        // Only Processing entries reach the grid; other states fall through the
                        // switch and leave any row they already have unchanged.
                        switch (x.state) {
                            case CmdState.Processing: {
                                    fAddItem = true;
                                    // A command counts as finished once its result is no longer
                                    // PROCESS; until then the stop time stays hidden and the
                                    // result columns show placeholders.
                                    var isFinished = x.cmdResult != TzCommandError.PROCESS;
                                    TzRow row = null;

                                    if (this.dictCommandRow.ContainsKey(x.cmdID)) {
                                        row = this.dictCommandRow[x.cmdID];
                                    }

                                    // The first time a command id appears, it gets a new row
                                    // numbered by the running cmdCounter, and its fixed columns
                                    // are filled once. New rows are collected and added in one
                                    // AddRange after the loop.
                                    if (row == null) {
                                        this.cmdCounter++;
                                        row = this.gridCommands.NewRow();
                                        this.dictCommandRow.Add(x.cmdID, row);
                                        newRows.Add(row);
                                        row["number"].Value = this.cmdCounter;
                                        row["number"].Editable = false;
                                        row["cmd"].Value = x.cmd;
                                        row["cmd"].Editable = false;
                                        row["command"].Value = x.CommandText;
                                        row["command"].Editable = false;
                                        row["startTime"].Value = x.startTime;
                                        row["startTime"].Editable = false;
                                    }

                                    // Tag is refreshed with the latest CmdInfo on every tick; the
                                    // trimming step below reads the command id back from it.
                                    row.Tag = x;

                                    // These columns are rewritten on every tick because the login,
                                    // end time and result can change while the command runs.
                                    row["client"].Value = x.login;
                                    row["client"].Editable = false;
                                    row["stopTime"].Value = x.endTime;
                                    row["stopTime"].Editable = false;
                                    row["stopTime"].Visible = isFinished;
                                    row["res"].Value = isFinished ? x.cmdResult.ToString() : "PROCESS";
                                    row["res"].Editable = false;
                                    row["result"].Value = isFinished ? x.cmdResult.GetEnumText() : this.PROCESSING;
                                    row["result"].Editable = false;
                                }

                                break;
                        }
                    }

                    // Trimming only runs on ticks that added rows, since only those can push the
                    // count over the limit.
                    if (newRows.Count > 0) {
                        this.gridCommands.Rows.AddRange(newRows);

                        if (this.gridCommands.Rows.Count > this.agent.AgentSettings.MaxCountVisibleCommands) {
                            var forDelete = new List<TzRow>();

                            // The oldest rows at the top are dropped. For example, with a limit of
                            // 100 and 103 rows, i is 3 and rows 0 to 2 go. Their ids also leave
                            // dictCommandRow, so a later tick cannot look up a row that is no
                            // longer in the grid and write to it.
                            for (int i = this.gridCommands.Rows.Count - this.agent.AgentSettings.MaxCountVisibleCommands, j = 0; j < i; j++) {
                                var row = this.gridCommands.Rows[j];
                                var cmd = (CmdInfo)row.Tag;

                                if (this.dictCommandRow.ContainsKey(cmd.cmdID)) {
                                    this.dictCommandRow.Remove(cmd.cmdID);
                                }

                                forDelete.Add(row);
                            }

                            if (forDelete.Count > 0) {
                                this.gridCommands.Rows.Remove(forDelete);
                            }
                        }
                    }
                } catch (Exception ex) {
                    // Errors are shown to the user, and the finally block still releases the lock
                    // so later ticks keep running.
                    TzFormException.ShowException(ex);
                } finally {
                    // The lock is released before EndUpdate, so the lock is still freed if the
                    // redraw throws.
                    this.timerLocker.Unlock();
                    this.gridCommands.EndUpdate(fAddItem ? TzGridRedrawObjectType.FULLGRID : TzGridRedrawObjectType.NONE);
                }
            }
        }

        private void ll_XMLBackup_Clicked(object sender, EventArgs e) {
            // Opens the backup wizard modally with a fixed settings key path, and disposes it once
            // the dialog closes.
            using (var f = TzXMLWizardForm.GetWizardWindow(TzXMLWizardType.BACKUP, this.agent, @"Software\Obbenix Software\Obbenix\AlmeDex")) {
                f.ShowDialog(this);
            }
        }

        private void ll_XMLRestore_Clicked(object sender, EventArgs e) {
            // Uses the same key path as the backup link, with the RESTORE wizard type.
            using (var f = TzXMLWizardForm.GetWizardWindow(TzXMLWizardType.RESTORE, this.agent, @"Software\Obbenix Software\Obbenix\AlmeDex")) {
                f.ShowDialog(this);
            }
        }

        private void ll_UpdateLicense_Clicked(object sender, EventArgs e) {
            // Starts a license update of the SERVER type for this agent.
            TzUtils.LicenseUpdate(this, this.agent, TzGetLicenseType.SERVER);
        }

        private void ll_LicenseEmergency_Clicked(object sender, EventArgs e) {
            TzUtils.LicenseEmergency(this, this.agent);
        }

        private void ll_SetSetupFile_Clicked(object sender, EventArgs e) {
            this.agent.SelectSetupFile();
        }

        private void ll_ViewErrorLog_Clicked(object sender, EventArgs e) {
            // The server returns the log as an attachment named "log". It is copied to a fixed
            // temp name and handed to Process.Start. Any earlier copy is deleted first because
            // File.Copy without overwrite throws when the target exists.
            using (var query = new TzQuery(this, TzCommand.ADMIN_SERVER_VIEW_ERROR_LOG)) {
                using (var q = this.agent.ProcessQuery(query)) {
                    // If the query fails or returns no attachments, nothing happens and no message
                    // is shown.
                    if (q.Result == TzCommandError.OK && q.Attachments.Count > 0) {
                        var a = q.Attachments[@"log"];
                        var logPath = TzTypesSettings.GetTempLogPath(@"FenvaVikErrors.log");

                        TzUtils.DeleteFile(logPath);
                        File.Copy(a.filePath, logPath);
                        Process.Start(logPath);
                    }
                }
            }
        }

        private void ll_ClearErrorLog_Clicked(object sender, EventArgs e) {
            // Only OK goes on to the clear query; Cancel leaves the log untouched.
            if (MessageBox.Show(this, TzLocalization.CreateToolTipText(284212, "Do you really want to clear Obbenix Server Error log?"), TzLocalization.CreateText(284212, "Clear Log"), MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.Cancel) {
                return;
            }

            using (var query = new TzQuery(this, TzCommand.ADMIN_SERVER_CLEAR_ERROR_LOG)) {
                // The response is only disposed; its result is not read, so the user gets no
                // feedback either way.
                using (var q = this.agent.ProcessQuery(query)) {
                }
            }
        }

        private void ll_ViewCommandLog_Clicked(object sender, EventArgs e) {
            // Works like the error log viewer but uses a different temp file name, so both logs
            // can be open at the same time.
            using (var query = new TzQuery(this, TzCommand.ADMIN_SERVER_VIEW_COMMAND_LOG)) {
                using (var q = this.agent.ProcessQuery(query)) {
                    if (q.Result == TzCommandError.OK && q.Attachments.Count > 0) {
                        var a = q.Attachments[@"log"];
                        var logPath = TzTypesSettings.GetTempLogPath(@"FenvaVik.log");

                        TzUtils.DeleteFile(logPath);
                        File.Copy(a.filePath, logPath);
                        Process.Start(logPath);
                    }
                }
            }
        }

        private void ll_ClearCommandLog_Clicked(object sender, EventArgs e) {
            // Same confirmation pattern as clearing the error log.
            if (MessageBox.Show(this, TzLocalization.CreateToolTipText(284216, "Do you really want to clear Obbenix Server Command log?"), TzLocalization.CreateText(284216, "Clear Log"), MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.Cancel) {
                return;
            }

            using (var query = new TzQuery(this, TzCommand.ADMIN_SERVER_CLEAR_COMMAND_LOG)) {
                using (var q = this.agent.ProcessQuery(query)) {
                }
            }
        }

        private void ll_ViewLocalLogFolder_Clicked(object sender, EventArgs e) {
            // Starts from the local default log folder. That folder is replaced by the
            // server-reported folder only when the agent is logged in to a local server and the
            // query succeeds; otherwise the default is opened.
            var logDir = TzTypesSettings.LogDirectory2;

            if (this.agent != null && this.agent.IsLogined && this.agent.settings.IsLocalServer) {
                using (var query = new TzQuery(this, TzCommand.ADMIN_SERVER_VIEW_LOG_FOLDER)) {
                    using (var q = this.agent.ProcessQuery(query)) {
                        if (q.Result == TzCommandError.OK) {
                            // The folder comes from the logDir column of the first row in the
                            // response's Info table.
                            logDir = q.DS.Tables[@"Info"].Rows[0][@"logDir"].ToString();
                        }
                    }
                }
            }

            Process.Start(logDir);
        }

        private void ll_SetArchivePath_Clicked(object sender, EventArgs e) {
            // Does nothing unless the agent is logged in to a local server.
            if (this.agent != null && this.agent.IsLogined && this.agent.settings.IsLocalServer) {
                var archivePath = this.agent.settings.archivePath;

                using (var dlg = new FolderBrowserDialogEx()) {
                    dlg.ShowEditBox = true;
                    dlg.ShowFullPathInEditBox = true;
                    dlg.Description = TzLocalization.CreateText(284244, "Choose Archive path");
                    // The folder dialog opens at the currently stored archive path.
                    dlg.SelectedPath = archivePath;

                    if (dlg.ShowDialog() == DialogResult.OK) {
                        archivePath = dlg.SelectedPath;

                        // The request carries a Settings table with one row and one archivePath
                        // column holding the chosen folder.
                        using (var query = new TzQuery(TzCommand.ADMIN_SERVER_ARCHIVE_PATH_WRITE)) {
                            query.DS.Tables.Add(@"Settings");
                            query.DS.Tables[@"Settings"].Columns.Add(@"archivePath", typeof(string));
                            var row = query.DS.Tables[@"Settings"].NewRow();
                            row[@"archivePath"] = archivePath;
                            query.DS.Tables[@"Settings"].Rows.Add(row);

                            using (var q = this.agent.ProcessQuery(query)) {
                                if (q.Result == TzCommandError.OK) {
                                    // The cached path changes only after the server reports OK, so
                                    // a failed write leaves the local setting matching the server.
                                    this.agent.settings.archivePath = archivePath;
                                }
                            }
                        }
                    }
                }
            }
        }

        private void ll_ViewArchive_Clicked(object sender, EventArgs e) {
            if (this.agent != null && this.agent.IsLogined && this.agent.settings.IsLocalServer) {
                // Opens the stored archive folder, again only for a logged-in local server.
                Process.Start(this.agent.settings.archivePath);
            }
        }

        private void chb_UseSSLServer_CheckedChanged(object sender, EventArgs e) {
            // lockSSL stops the Checked write on the following lines from running this handler
            // again.
            if (!this.lockSSL.Locked) {
                try {
                    this.lockSSL.Lock();
                    var useSSL = this.chb_UseSSLServer.Checked;
                    this.SetCertificate(useSSL);
                    // After SetCertificate, the checkbox is reset from the stored thumbprint
                    // rather than from the user's click, so it stays checked only when a
                    // thumbprint is actually set.
                    this.chb_UseSSLServer.Checked = !string.IsNullOrEmpty(this.agent.settings.certThumbprint);
                    // The view and change links follow the checkbox's final state.
                    this.lbl_ViewCertificate.Enabled = this.lbl_ChangeCertificate.Enabled = this.chb_UseSSLServer.Checked;
                } finally {
                    this.lockSSL.Unlock();
                }
            }
        }

        private void chb_OnlySSL_CheckedChanged(object sender, EventArgs e) {
        }

        private void lbl_ViewCertificate_Clicked(object sender, EventArgs e) {
            var cm = new ServerCertificateManager(this, this.agent, this.agent.Instance);
            // Looks up the server certificate by its stored thumbprint and shows it.
            var cert = cm.GetCertificate(this.agent.settings.certThumbprint);
            TzTypesSettings.ShowCertificate(cert);
        }

        private void lbl_ChangeCertificate_Clicked(object sender, EventArgs e) {
            // Changing the certificate always passes true, meaning SSL stays on.
            SetCertificate(true);
        }

        private void btn_SysChangeCert_Click(object sender, EventArgs e) {
            SetSysCertificate(true);
        }

        private void btn_SysViewCert_Click(object sender, EventArgs e) {
            // The manager receives a fresh user account row with only IS_SUPER set to true; no
            // stored account is loaded.
            var userRow = new TzUserAccountDataRow();
            userRow[TzUserAccountFrnFilter.IS_SUPER].Value = true;
            var cm = new UserCertificateManager(this, this.agent, userRow);
            var cert = cm.GetCertificate(this.agent.settings.sysCertThumbprint);
            TzTypesSettings.ShowCertificate(cert);
        }

        private void chb_SysUseSSL_CheckedChanged(object sender, EventArgs e) {
            // Follows the same pattern as the server SSL checkbox, using lockSASSL, chb_SAUseSSL
            // and sysCertThumbprint.
            if (!this.lockSASSL.Locked) {
                try {
                    this.lockSASSL.Lock();
                    var useSSL = this.chb_SAUseSSL.Checked;
                    this.SetSysCertificate(useSSL);
                    this.chb_SAUseSSL.Checked = !string.IsNullOrEmpty(this.agent.settings.sysCertThumbprint);
                    // The view and change buttons are enabled only while a system certificate
                    // thumbprint is stored.
                    this.btn_CAViewCert.Enabled = this.btn_SAChangeCert.Enabled = this.chb_SAUseSSL.Checked;
                } finally {
                    this.lockSASSL.Unlock();
                }
            }
        }

        private void xmlWizardControl_OnStartAction(TzXMLWizardAction e) {
            // The status label shows the action's text, and the progress bar runs as a marquee
            // because no amount of progress is reported.
            this.toolStripStatusLabel.Text = e.GetEnumText();
            this.toolStripProgressBar.Visible = true;
            this.toolStripProgressBar.Style = ProgressBarStyle.Marquee;
        }

        private void xmlWizardControl_OnFinishAction(TzXMLWizardAction e) {
            this.toolStripStatusLabel.Text = string.Empty;
            // Hides the bar that the start action showed.
            this.toolStripProgressBar.Visible = false;
        }

        private void xmlWizardControl_OnStopActions(TzXMLWizardAction e) {
            // Only the text is cleared here; the progress bar's visibility is left as it was.
            this.toolStripStatusLabel.Text = string.Empty;
        }

        private void tsb_Break_Click(object sender, EventArgs e) {
            this.agent.Abort(this, false);
        }

        private void miExit_Click(object sender, EventArgs e) {
            Application.Exit();
        }

        private void miAutoStart_Click(object sender, EventArgs e) {
            // The menu item's checked state is written to AutoStart and saved right away.
            this.agent.AgentSettings.AutoStart = this.miAutoStart.Checked;
            this.agent.AgentSettings.Save(false);
        }

        private void miHelp_Click(object sender, EventArgs e) {
            this.helpProvider.ShowHelp();
        }

        private void miDisconnect_Click(object sender, EventArgs e) {
            this.agent.NewConnect();
        }

        private void btn_SwitchVersion_Click(object sender, EventArgs e) {
            this.agent.SwitchVersion();
        }

        private void gbtn_Click(object sender, EventArgs e) {
            // Each database button handler returns early when no row is selected, then calls
            // ControlLostFocus before using the row's object.
            if (this.gridDB.SelectedRow != null) {
                this.gridDB.ControlLostFocus(true, true);

                var db = new ObbenixDB((ObbenixDB)this.gridDB.SelectedRow.Tag, false, false);
                // Template clients are included only when no databases are configured yet.
                db.IncludeTemplateClients = this.agent.settings.dbSettings.Databases.Count == 0;
                // The id is captured before CreateDB runs, so the later lookup uses the id the row
                // had.
                var dbid = db.ID;

                if (this.agent.CreateDB(this, db, true)) {
                    // After a successful create, a database not yet in the settings is added as
                    // new; otherwise the existing entry is refreshed from the created one.
                    var oldDb = this.agent.settings.dbSettings.GetDB(dbid);
                    if (oldDb == null) {
                        this.NewDB(db);
                    } else {
                        this.RefreshDB(db, oldDb);
                    }
                }
            }
        }

        private void gbtnUsers_Click(object sender, EventArgs e) {
            if (this.gridDB.SelectedRow != null) {
                this.gridDB.ControlLostFocus(true, true);

                var db = new ObbenixDB((ObbenixDB)this.gridDB.SelectedRow.Tag, false, false);
                // The query data object builds the request and later parses the response into
                // q.users.
                var q = new DBUsersQueryData();

                using (var query = q.ClientSend(db.ID)) {
                    // The reply arrives asynchronously, so the callback checks that the form and
                    // grid are still alive before showing the users dialog.
                    this.agent.SendQueryAsync(null, query, (response) => {
                        try {
                            if (response.Result == TzCommandError.OK && !this.IsDisposed && !this.gridDB.IsDisposed) {
                                q.ClientRead(response);

                                using (var form = new TzFormDBUsers()) {
                                    form.Text = $@"{db.ID} Users";
                                    form.FillData(q.users);
                                    form.ShowDialog(this);
                                }
                            } else {
                                response.Dispose();
                            }
                        } catch (Exception ex) {
                            // Errors inside the callback are logged under a fixed tag rather than
                            // shown to the user.
                            TzTypesSettings.OnLogException(@"DBUsersCallback", ex, true);
                        }
                    }, false, false, true);
                }
            }
        }

        private void gbtnClients_Click(object sender, EventArgs e) {
            if (this.gridDB.SelectedRow != null) {
                this.gridDB.ControlLostFocus(true, true);

                var db = new ObbenixDB((ObbenixDB)this.gridDB.SelectedRow.Tag, false, false);
                // Same flow as the users button; the clients dialog also receives Migrate to call
                // back into this form.
                var q = new DBClientsQueryData();

                using (var query = q.ClientSend(db.ID)) {
                    this.agent.SendQueryAsync(null, query, (response) => {
                        try {
                            if (response.Result == TzCommandError.OK && !this.IsDisposed && !this.gridDB.IsDisposed) {
                                q.ClientRead(response);

                                using (var form = new TzFormDBClients()) {
                                    form.Text = $@"{db.ID} Clients";
                                    form.FillData(q.clients, this.Migrate);
                                    form.ShowDialog(this);
                                }
                            } else {
                                response.Dispose();
                            }
                        } catch (Exception ex) {
                            TzTypesSettings.OnLogException(@"DBClientsCallback", ex, true);
                        }
                    }, false, false, true);
                }
            }
        }

        private void GridDB_BeforeRowEdited(GridEventArgs args, TzRow row, string columnName) {
            // Only the active column is handled. Its checked state is the inverse of IsInactive,
            // so unchecking a row sets IsInactive to true and marks the settings as not applied.
            if (columnName == @"active") {
                ((ObbenixDB)row.Tag).IsInactive = !row[columnName].BoolValue;
                this.applyInfoProvider.SetError(this.btn_Apply, TzLocalization.CreateText(284296, "Database activity changed"));
                this.IsSettingApplied = false;
            }
        }

        private void tsbtn_Refresh_Click(object sender, EventArgs e) {
            // Reloads the database list.
            this.RefreshDatabases();
        }

        private void gbtnShrinkDB_Click(object sender, EventArgs e) {
            var selectedRow = this.gridDB.SelectedRow;
            if (selectedRow == null) {
                return;
            }

            this.gridDB.BeginUpdate();
            this.gridDB.ControlLostFocus(true, true);

            try {
                var db = selectedRow.Tag as ObbenixDB;
                // Reuses the ShrinkDBQueryData stored in the database's Tag when there is one, and
                // otherwise creates a new one.
                var q = (ShrinkDBQueryData)(db.Tag ?? new ShrinkDBQueryData());
                // The state, count and size cells are cleared so old figures are not shown while
                // the shrink runs.
                selectedRow["state"].Value = null;
                selectedRow["countUsers"].Value = null;
                selectedRow["countClients"].Value = null;
                selectedRow["dbSize"].Value = null;
                this.ShrinkDB(db, q);
            } finally {
                this.gridDB.EndUpdate();
            }
        }

        private void gbtnUnregisterDB_Click(object sender, EventArgs e) {
            var selectedRow = this.gridDB.SelectedRow;
            if (selectedRow == null) {
                return;
            }

            var db = selectedRow.Tag as ObbenixDB;
            // The confirmation message puts the database object into the {0} placeholder.
            if (MessageBox.Show(this, TzLocalization.CreateToolTipText(284295, "Do you really want to unregister Database: '{0}'?", db), TzLocalization.CreateText(284295, "Unregister Database"), MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation) == DialogResult.Cancel) {
                return;
            }

            this.gridDB.BeginUpdate();
            this.gridDB.ControlLostFocus(true, true);

            try {
                // This only flags the database for removal; the unregister itself happens in
                // Apply, which runs after the grid update ends.
                db.IsRemoveNeeded = true;
            } finally {
                this.gridDB.EndUpdate();
            }

            this.Apply();
        }

        private void gbtnDeleteDB_Click(object sender, EventArgs e) {
            var selectedRow = this.gridDB.SelectedRow;
            if (selectedRow == null) {
                return;
            }

            var db = selectedRow.Tag as ObbenixDB;
            if (MessageBox.Show(this, TzLocalization.CreateToolTipText(260076, "Do you really want to delete Database: '{0}'?", db), TzLocalization.CreateText(260076, "Delete Database"), MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation) == DialogResult.Cancel) {
                return;
            }

            this.gridDB.BeginUpdate();
            this.gridDB.ControlLostFocus(true, true);

            try {
                // The delete is started, then every cell of the row is made read-only so the
                // database cannot be edited while it is being deleted.
                this.DeleteDB(db, new DeleteDBQueryData());

                foreach (TzColumn col in this.gridDB.Columns) {
                    selectedRow[col].Editable = false;
                }
            } finally {
                this.gridDB.EndUpdate();
            }
        }

        private void btn_RestApiChangeCertificate_Click(object sender, EventArgs e) {
            this.SetRestCertificate(true);
        }

        private void btn_RestApiViewCertificate_Click(object sender, EventArgs e) {
            var cm = new RestServerSertificateManager(this, this.agent, this.agent.Instance);
            // Shows the REST server certificate found by its stored thumbprint.
            var cert = cm.GetCertificate(this.agent.settings.restCertThumbprint);
            TzTypesSettings.ShowCertificate(cert);
        }

        private void chb_RestApi_CheckedChanged(object sender, EventArgs e) {
            // Only the certificate step is guarded by the lock; the enabling code below runs
            // either way, so the controls always follow the checkbox.
            if (this.lockRestSSL.Unlocked) {
                try {
                    this.lockRestSSL.Lock();
                    var useSSL = this.chb_HostRestApi.Checked;
                    this.SetRestCertificate(useSSL);
                } finally {
                    this.lockRestSSL.Unlock();
                }
            }

            // Turning the REST API on also checks and enables the web app option; turning it off
            // clears and disables it. The certificate buttons need both the REST API and HTTPS.
            this.chb_HostWebApp.Checked = this.chb_HostWebApp.Enabled = this.chb_HostRestApi.Checked;
            this.chb_UseHttps.Enabled = this.chb_HostRestApi.Checked;
            this.btn_RestApiViewCertificate.Enabled = this.btn_RestApiChangeCertificate.Enabled = this.chb_HostRestApi.Checked && this.chb_UseHttps.Checked;
            this.btn_GetToken.Enabled = this.chb_HostRestApi.Checked;
            this.lbl_VisitApiPage.Enabled = this.chb_HostRestApi.Checked;
            this.lbl_VisitWebApp.Enabled = this.chb_HostRestApi.Checked;
            // Marks the REST settings as changed and not yet applied.
            this.applyInfoProvider.SetError(this.btn_Apply, TzLocalization.CreateText(284297, "Rest API settings changed"));
            this.IsSettingApplied = false;
        }

        private void lbl_VisitApiPage_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
            // Opens the Swagger UI path under the web URL.
            Process.Start(GetWebUrl() + @"swagger/ui/index");
        }

        private void lbl_VisitWebApp_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
            Process.Start(GetWebUrl());
        }

        private void btn_GetToken_Click(object sender, EventArgs e) {
            // GetWebUrl's result is used directly as the app address and followed by
            // "swagger/ui/index" in the API page link. This appends "api/v1/Token" the same
            // way.
            using (var form = new TzFormGetToken(GetWebUrl() + @"api/v1/Token")) {
                // The token dialog is shown modally without an owner window.
                form.ShowDialog();
            }
        }

        private void chb_HostWebApp_CheckedChanged(object sender, EventArgs e) {
            this.lbl_VisitWebApp.Enabled = this.chb_HostWebApp.Checked;
            // Marks the settings as not applied but, unlike the REST checkbox, puts no marker on
            // the Apply button.
            this.IsSettingApplied = false;
        }

        private void chb_UseHttps_CheckedChanged(object sender, EventArgs e) {
            // The certificate buttons here follow HTTPS alone and ignore the REST API checkbox.
            this.btn_RestApiChangeCertificate.Enabled = this.btn_RestApiViewCertificate.Enabled = this.chb_UseHttps.Checked;

            // When the REST checkbox handler already holds the lock, the certificate step and the
            // change marking are both skipped.
            if (!this.lockRestSSL.Locked) {
                if (this.chb_UseHttps.Checked) {
                    try {
                        this.lockRestSSL.Lock();

                        // When SetRestCertificate reports failure, the handler returns without
                        // marking a change; the finally block still unlocks.
                        if (!this.SetRestCertificate(this.chb_HostRestApi.Checked)) {
                            return;
                        }
                    } finally {
                        this.lockRestSSL.Unlock();
                    }
                }

                this.applyInfoProvider.SetError(this.btn_Apply, TzLocalization.CreateText(284297, "Rest API settings changed"));
                this.IsSettingApplied = false;
            }
        }

        private void mi_ExportSettings_Click(object sender, EventArgs e) {
            using (var dlg = new SaveFileDialog()) {
                // A .tds file is written encrypted with a password and a .xml file is written as
                // plain text; the extension check ignores case.
                dlg.DefaultExt = @".tds";
                dlg.Filter = @"tds (*.tds)|*.tds|xml (*.xml)|*.xml";
                dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);
                dlg.FileName = @"dbsettings.tds";

                if (dlg.ShowDialog(this) == DialogResult.OK) {
                    var oldtxt = this.agent.settings.dbSettings.ToXML(new TzSettingsKey[1]);

                    if (TzIxtaVikHelper.EqualNoCase(Path.GetExtension(dlg.FileName), ".XML")) {
                        File.WriteAllText(dlg.FileName, oldtxt);
                    } else {
                        using (var pwd = new TzFormPassword()) {
                            if (pwd.ShowDialog(this) == DialogResult.OK) {
                                try {
                                    var ep = new EncryptionProvider();
                                    // The settings XML is encrypted as UTF-8 bytes with the
                                    // entered password. Errors are shown in a message, and
                                    // cancelling the password prompt writes nothing.
                                    var data = ep.Encrypt(pwd.Password, Encoding.UTF8.GetBytes(oldtxt));
                                    File.WriteAllBytes(dlg.FileName, data);
                                } catch (Exception ex) {
                                    MessageBox.Show(this, ex.Message, TzLocalization.CreateText(284298, "Backup encripted settings"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                                }
                            }
                        }
                    }
                }
            }
        }

        private void mi_ImportSettings_Click(object sender, EventArgs e) {
            using (var dlg = new OpenFileDialog()) {
                dlg.DefaultExt = @".tds";
                dlg.Filter = @"tds (*.tds)|*.tds|xml (*.xml)|*.xml";
                dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);
                dlg.FileName = @"dbsettings.tds";

                if (dlg.ShowDialog(this) == DialogResult.OK) {
                    var oldtxt = string.Empty;

                    // A .xml file is read as plain text; any other extension is treated as an
                    // encrypted file.
                    if (TzIxtaVikHelper.EqualNoCase(Path.GetExtension(dlg.FileName), ".XML")) {
                        oldtxt = File.ReadAllText(dlg.FileName);
                    } else {
                        var retry = false;

                        // Asks for the password again until decryption succeeds or the user
                        // cancels. Any exception, including a failed file read, is reported as a
                        // wrong password.
                        do {
                            retry = false;

                            using (var pwd = new TzFormPassword()) {
                                if (pwd.ShowDialog(this) != DialogResult.OK) {
                                    return;
                                }

                                try {
                                    var ep = new EncryptionProvider();
                                    var data = File.ReadAllBytes(dlg.FileName);
                                    data = ep.Decrypt(pwd.Password, data);
                                    oldtxt = Encoding.UTF8.GetString(data);
                                } catch (Exception) {
                                    if (MessageBox.Show(this, TzLocalization.CreateText(284299, "Wrong password. Retry?"), TzLocalization.CreateToolTipText(284299, "Restore encripted settings"), MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK) {
                                        return;
                                    }

                                    retry = true;
                                }
                            }
                        } while (retry);
                    }

                    // The imported XML replaces the in-memory database settings and refills the
                    // grid. The change is only marked as not applied, so it waits for the Apply
                    // step.
                    this.agent.settings.dbSettings.FromXML(oldtxt);
                    this.FillDBSettings();
                    this.applyInfoProvider.SetError(this.btn_Apply, TzLocalization.CreateText(284294, "Database settings changed"));
                    this.IsSettingApplied = false;
                }
            }
        }
    }
}
