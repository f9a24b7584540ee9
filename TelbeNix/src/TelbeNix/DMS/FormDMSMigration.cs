/*
 * Runs a three-page wizard that copies DMS documents from storages or a zip file into storages or
 * a zip file, or syncs one active storage, by sending a single server query and showing its
 * progress. The source page lists the active storages of _manager. The target page lists storages
 * held by _newDMSManager, a working copy rebuilt each time that page is entered forwards. The
 * process page builds a one-row "Settings" table, sends it through _clientManager and listens to
 * SystemQueryProcessed only while the query runs. Up to three preset storages can be passed to the
 * constructor; they skip pages, make file dialogs move on or close the form, and keep the stored
 * settings unchanged.
 */
namespace TelbeNix.DMS
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;

    using PelriDor;
    using IxtaVik;

    using DataRow = System.Data.DataRow;
    using DataTable = System.Data.DataTable;

    /// <summary>
    /// A TzForm whose Localization and OnShowed overrides supply the captions and start the preset
    /// page jumps.
    /// </summary>
    public class FormDMSMigration : TzForm
    {
        #region Private Fields

        /// <summary>
        /// Holds the stored settings. The source list is filled from its three active storages, and
        /// it is reset from _newDMSManager only after a successful free run into storages.
        /// </summary>
        private DMSManager _manager;
        /// <summary>
        /// Created in pageTargetStorage_ShowFromNext. The create buttons, and Migrate with a
        /// storage target, read it afterwards, so they depend on that page having been entered.
        /// </summary>
        private DMSManager _newDMSManager;
        /// <summary>
        /// Sends the migration and sync queries, raises the progress events and supplies ClientName
        /// for requests and the default zip name.
        /// </summary>
        private IQueryManager _clientManager;

        /// <summary>
        /// One image list is shared by both list views; rows choose an image through _imageIndexes.
        /// </summary>
        private ImageList _il;
        /// <summary>
        /// Maps a provider type to its image index in _il. Only types that yielded a provider item
        /// have an entry.
        /// </summary>
        private Dictionary<DMSType, int> _imageIndexes = new Dictionary<DMSType, int>();

        /// <summary>
        /// Preset source. OnShowed checks the matching source row by ID, and the target page then
        /// asks for a zip path.
        /// </summary>
        IDMSFileSettings _selectedSourceStorage;
        /// <summary>
        /// Preset target. OnShowed asks for a source zip, and the target page checks the matching
        /// row by ID.
        /// </summary>
        IDMSFileSettings _selectedTargetStorage;
        /// <summary>
        /// Preset sync storage. pageProcess_ShowFromNext runs Sync instead of Migrate when it is
        /// set.
        /// </summary>
        private IDMSFileSettings _syncStorage;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Builds the designer controls and the image list only; managers, presets and list rows
        /// are left unset.
        /// </summary>
        public FormDMSMigration()
        {
            // InitializeComponent must run first so the controls exist before the rest of
            // construction uses them.
            InitializeComponent();
            _il = new ImageList();
            // Images are collected only for provider types that yield an item, and each index is
            // recorded so list rows can look it up by provider type.
            foreach (DMSType type in Enum.GetValues(typeof(DMSType)))
            {
                // When this runs through this(), the body of the parameterised constructor has not
                // run yet, so _clientManager is still null here.
                DMSProviderItem item = DMSProviderItem.GetByType(type, _clientManager);
                if (item != null)
                {
                    _il.Images.Add(item.GetImage());
                    _imageIndexes.Add(type, _il.Images.Count - 1);
                }
            }
        }

        /// <summary>
        /// Chains to the parameterless constructor, then stores the managers and presets and fills
        /// the source list. The default choice is a storage source and a zip target.
        /// </summary>
        public FormDMSMigration(DMSManager manager, IQueryManager clientManager, IDMSFileSettings sourceStorage = null, IDMSFileSettings targetStorage = null, IDMSFileSettings syncStorage = null)
            : this()
        {
            _manager = manager;
            _clientManager = clientManager;

            // Setting Checked raises the shared CheckedChanged handlers, which enable or disable
            // the matching path box, button and list.
            rb_FromStorage.Checked = true;
            rb_TargetFile.Checked = true;

            _selectedSourceStorage = sourceStorage;
            _selectedTargetStorage = targetStorage;
            _syncStorage = syncStorage;

            // InitListView must run before AddStorage, because AddStorage looks rows' groups up by
            // key.
            InitListView(lv_SelectStorage);

            // AddStorage adds nothing for null settings, so the source list holds at most three
            // rows, one per active storage type.
            AddStorage(lv_SelectStorage, "gb_Payables", _manager.PayablesSettings);
            AddStorage(lv_SelectStorage, "gb_Receivables", _manager.ReceivablesSettings);
            AddStorage(lv_SelectStorage, "gb_Transaction", _manager.TransactionSettings);
        }

        #endregion Public Constructors

        #region Protected Methods

        /// <summary>
        /// Assigns text IDs to the form title, both group boxes, the four radio buttons and the
        /// errors button.
        /// </summary>
        protected override void Localization()
        {
            base.Localization();

            TextID = 311900;

            gb_SelectSource.TextID = 311901;
            rb_FromFile.TextID = 311902;
            rb_FromStorage.TextID = 311903;

            gb_target.TextID = 311904;
            rb_TargetFile.TextID = 311905;
            rb_TargetStorage.TextID = 311906;

            btn_CopyErrors.TextID = 311912;
        }

        /// <summary>
        /// Disposes the designer's component container when disposing, then lets the base form
        /// finish.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Preset storages skip wizard pages: a source jumps to the target page, a target first
        /// asks for a source zip, and a sync storage goes straight to processing. The checks run in
        /// that order, so only the first non-null preset counts.
        /// </summary>
        protected override void OnShowed(EventArgs e)
        {
            // The base form handles the event first; the preset jumps follow.
            base.OnShowed(e);

            if (_selectedSourceStorage != null)
            {
                foreach (ListViewItem item in lv_SelectStorage.Items)
                {
                    // The source is matched by ID rather than reference because the list holds the
                    // manager's own settings objects.
                    if (item.Tag is IDMSFileSettings && (item.Tag as IDMSFileSettings).ID == _selectedSourceStorage.ID)
                    {
                        item.Checked = true;
                        // The loop stops at the first match. If no row carries the preset ID,
                        // nothing is checked and the wizard stays on the source page.
                        wizard.NextTo(pageTargetStorage);
                        break;
                    }
                }
            }
            else if (_selectedTargetStorage != null)
            {
                // Checking this radio button raises rb_FromStorage_CheckedChanged, which leaves
                // the dialog to the explicit click that follows.
                rb_FromFile.Checked = true;
                btn_ChooseFile.PerformClick();
                return;
            }
            else if (_syncStorage != null)
            {
                // The source and target pages are never filled in for a sync run; Sync reads
                // _manager directly.
                wizard.NextTo(pageProcess);
                return;
            }
        }
        #endregion Protected Methods

        #region Private Methods

        /// <summary>
        /// The button's Tag holds the storage type. The currently active storage of that type in
        /// the working manager is deactivated before the new-storage wizard runs, so the newly
        /// created one can become the active one.
        /// </summary>
        private void btn_CreateStorage_Click(object sender, EventArgs e)
        {
            // AddTargetStorage stores the storage type in the embedded button's Tag.
            DMSStorageType type = (DMSStorageType)(sender as TzButton).Tag;

            switch (type)
            {
                case DMSStorageType.Transaction:
                    if (_newDMSManager.TransactionSettings != null)
                    {
                        _newDMSManager.DeactivateSettings(_newDMSManager.TransactionSettings); 
                    }
                    break;
                case DMSStorageType.Payables:
                    if (_newDMSManager.PayablesSettings != null)
                    {
                        _newDMSManager.DeactivateSettings(_newDMSManager.PayablesSettings); 
                    }
                    break;
                case DMSStorageType.Receivables:
                    if (_newDMSManager.ReceivablesSettings != null)
                    {
                        _newDMSManager.DeactivateSettings(_newDMSManager.ReceivablesSettings); 
                    }
                    break;
            }

            // CompareRefreshTargetListView turns the Create row into a real row when
            // _newDMSManager now has a different active storage of this type. If none is active
            // afterwards, the row stays a Create row.
            DMSProfileWizardForm.ShowNewStorageWizard(_newDMSManager, _clientManager, type);
            CompareRefreshTargetListView();
        }

        /// <summary>
        /// Next needs a non-blank path for a zip source, or at least one checked storage otherwise.
        /// </summary>
        private void CheckSourceNextEnabled()
        {
            // Called after radio changes, list checks, file choices and returning to the source
            // page.
            if (rb_FromFile.Checked)
            {
                // A whitespace-only path counts as blank. The path is not checked for existence
                // here.
                wizard.NextEnabled = !string.IsNullOrWhiteSpace(tb_SourceFile.Text);
            }
            else
            {
                wizard.NextEnabled = lv_SelectStorage.CheckedItems.Count > 0;
            }
        }

        /// <summary>
        /// Mirrors CheckSourceNextEnabled for the target page. CheckedItems also counts checked
        /// Create rows, because they carry checkboxes too.
        /// </summary>
        private void CheckTargetNextEnabled()
        {
            if (rb_TargetFile.Checked)
            {
                wizard.NextEnabled = !string.IsNullOrWhiteSpace(tb_TargetFilePath.Text);
            }
            else
            {
                wizard.NextEnabled = lv_TargetStorage.CheckedItems.Count > 0;
            }
        }

        /// <summary>
        /// Returns the first checked target storage of the given type, or null; placeholder rows
        /// have no settings and are skipped.
        /// </summary>
        private IDMSFileSettings GetTargetFileStorage(DMSStorageType type)
        {
            // lv_TargetStorage_ItemChecked keeps at most one checked row per type, so the first
            // match is normally the only one.
            foreach (ListViewItem item in lv_TargetStorage.Items)
            {
                if (item.Checked)
                {
                    IDMSFileSettings settings = item.Tag as IDMSFileSettings;
                    // Placeholder rows are tagged with a DMSStorageType, so the as-cast gives null
                    // for them.
                    if (settings != null && DMSHelper.GetDMSType(settings) == type)
                    {
                        return settings;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Builds one DMSMigration request with a single settings row, sends it synchronously and,
        /// on success, places the result. Progress arrives meanwhile through
        /// netClient_SystemQueryProcessed, subscribed only between BeginProcess and EndProcess.
        /// </summary>
        private void Migrate()
        {
            // The finally block runs EndProcess even when building or sending the query throws, so
            // the progress subscription is always removed.
            try
            {
                // Text ID 312041 falls back to "Migration".
                BeginProcess(TzLocalization.CreateText(312041, "Migration"));

                using (TzQuery query = new TzQuery(this, Commands.DMSMigration))
                {
                    // The request carries one table named "Settings" with exactly one row.
                    DataTable settingsTable = query.DS.Tables.Add("Settings");
                    settingsTable.Columns.Add("clientName", typeof(string));
                    settingsTable.Columns.Add("sourceManagerSettings", typeof(string));
                    // The column name "targetMangerSettings" is spelt as the server reads it;
                    // renaming it here alone would break the request.
                    settingsTable.Columns.Add("targetMangerSettings", typeof(string));
                    settingsTable.Columns.Add("migratePayables", typeof(bool));
                    settingsTable.Columns.Add("migrateReceivables", typeof(bool));
                    settingsTable.Columns.Add("migrateTransaction", typeof(bool));

                    DataRow row = settingsTable.NewRow();
                    row["clientName"] = _clientManager.ClientName;
                    
                    // Example: with a storage target and only a Receivables storage checked, the
                    // three flags come out false, true and false. With a zip target all three are
                    // true, whatever rows are checked.
                    IDMSFileSettings settings = GetTargetFileStorage(DMSStorageType.Payables);
                    if (settings != null)
                    {
                        _newDMSManager.ActivateSettings(settings);
                    }
                    // A zip target takes every document type; a storage target migrates a type
                    // only when a storage of that type is checked. Each checked storage is also
                    // activated in the new manager before its settings are serialised below.
                    row["migratePayables"] = rb_TargetFile.Checked || settings != null;

                    settings = GetTargetFileStorage(DMSStorageType.Receivables);
                    if (settings != null)
                    {
                        _newDMSManager.ActivateSettings(settings);
                    }
                    row["migrateReceivables"] = rb_TargetFile.Checked || settings != null;

                    settings = GetTargetFileStorage(DMSStorageType.Transaction);
                    if (settings != null)
                    {
                        _newDMSManager.ActivateSettings(settings);
                    }
                    row["migrateTransaction"] = rb_TargetFile.Checked || settings != null;

                    // An empty string tells the server that the side is a zip file rather than a
                    // storage; the source zip itself travels as the "clientDocs" attachment.
                    row["sourceManagerSettings"] = rb_FromFile.Checked ? string.Empty : _manager.GetDMSManagerSettings();
                    row["targetMangerSettings"] = rb_TargetFile.Checked ? string.Empty : _newDMSManager.GetDMSManagerSettings();

                    // The row is added only after every column has its value.
                    settingsTable.Rows.Add(row);

                    if (rb_FromFile.Checked)
                    {
                        TzQueryAttachment attachment = new TzQueryAttachment("clientDocs", tb_SourceFile.Text, false);
                        query.Attachments.Add(attachment);
                    }

                    // Both the request and the result queries are disposed by their using blocks
                    // once handled.
                    using (TzQuery result = _clientManager.ProcessQuery(query))
                    {
                        // On an error result the message is shown, no file is moved and the stored
                        // settings stay as they were.
                        if (result.Result != TzCommandError.NoError)
                        {
                            result.ShowMessage(this);
                        }
                        else
                        {
                            TzQueryAttachment targetAttachment = null;
                            try
                            {
                                if (rb_TargetFile.Checked)
                                {
                                    // The result attachment is looked up by the same "clientDocs"
                                    // name that the source zip used.
                                    targetAttachment = result.Attachments["clientDocs"];
                                    // Marking the attachment not removable keeps its file on disk
                                    // after the result query is disposed, so the move below still
                                    // finds it.
                                    targetAttachment.removable = false;

                                    if (System.IO.File.Exists(tb_TargetFilePath.Text))
                                    {
                                        TzUtils.DeleteFile(tb_TargetFilePath.Text, true);
                                    }

                                    // The server returns the export as a query attachment named
                                    // "clientDocs"; it is moved to the chosen path rather than
                                    // copied, and any file already there was deleted first so the
                                    // move cannot fail on an existing name.
                                    System.IO.File.Move(targetAttachment.filePath, tb_TargetFilePath.Text);
                                }

                                // The stored settings are replaced with the new manager's only for
                                // a free run; a wizard opened for a preset source, target or sync
                                // storage never changes them.
                                if (rb_TargetStorage.Checked && _syncStorage == null  && _selectedSourceStorage == null && _selectedTargetStorage == null)
                                {
                                    // Serialising _newDMSManager carries over the storages created
                                    // or activated on the target page into _manager.
                                    _manager.ResetSettings(_newDMSManager.GetDMSManagerSettings());
                                }
                            }
                            catch
                            {
                                // On any failure after the result arrived, the temporary export
                                // file is removed, and the exception is rethrown so EndProcess
                                // still runs in the outer finally.
                                if (targetAttachment != null && System.IO.File.Exists(targetAttachment.filePath))
                                {
                                    TzUtils.DeleteFile(targetAttachment.filePath, false);
                                }
                                throw;
                            }
                        }
                    }
                }
            }
            finally
            {
                EndProcess();
            }
        }

        /// <summary>
        /// Progress messages carry an "Info" table whose first row holds the current value and the
        /// total count, for example 40 of 200. An optional "ErrorProtocol" table adds error lines
        /// to the progress control.
        /// </summary>
        private void netClient_SystemQueryProcessed(TzQuery query)
        {
            // Other system queries, and progress queries with an error result, are ignored.
            if (query.Cmd == Commands.DMSMigrationProgress && query.Result == TzCommandError.NoError)
            {
                // Only the first row of "Info" is read. The int casts need integer "value" and
                // "count" columns.
                DataRow progressInfo = query.DS.Tables["Info"].Rows[0];
                int value = (int)progressInfo["value"];
                int count = (int)progressInfo["count"];

                progressDocsControl.Progress(value, count);

                if (query.DS.Tables.Contains("ErrorProtocol"))
                {
                    // The protocol is built for the DMSDocuments table, filled from the received
                    // rows, and each item is passed to the progress control in order.
                    TzErrorProtocol protocol = new TzErrorProtocol(TzTable.DMSDocuments);
                    protocol.RefreshFromTable(query.DS.Tables["ErrorProtocol"]);

                    foreach (TzErrorItem item in protocol)
                    {
                        progressDocsControl.Error(item);
                    }
                }
            }
        }

        /// <summary>
        /// Subscribing here and unsubscribing in EndProcess keeps progress events from reaching the
        /// form outside a running migration or sync.
        /// </summary>
        private void BeginProcess(string text)
        {
            // The progress control is started before subscribing, so the first event finds it
            // running.
            progressDocsControl.BeginProcess(text);
            // The null check covers a form built with the parameterless constructor, where
            // _clientManager is never set.
            if (_clientManager != null)
            {
                _clientManager.SystemQueryProcessed += netClient_SystemQueryProcessed;
            }
        }

        /// <summary>
        /// Stops the progress control and removes the handler that BeginProcess added.
        /// </summary>
        private void EndProcess()
        {
            progressDocsControl.EndProcess();
            if (_clientManager != null)
            {
                _clientManager.SystemQueryProcessed -= netClient_SystemQueryProcessed;
            }
        }

        private void btn_CopyErrors_Click(object sender, EventArgs e)
        {
            // GetErrors returns the collected error text, which is empty when none were recorded.
            string errors = progressDocsControl.GetErrors();
            // Nothing is offered for saving when there are no errors. An existing file is deleted
            // first so the text fully replaces it.
            if (errors.Length > 0)
            {

                using (SaveFileDialog dlg = new SaveFileDialog())
                {
                    // The dialog starts in the user's Personal (documents) folder, with
                    // "DMSSyncErrors.txt" as the suggested name.
                    dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    dlg.DefaultExt = "txt";
                    dlg.Filter = "txt (*.txt)|*.txt";
                    dlg.FileName = "DMSSyncErrors.txt";

                    // Cancelling leaves any existing file untouched.
                    if (dlg.ShowDialog(this) != DialogResult.OK)
                    {
                        return;
                    }

                    if (System.IO.File.Exists(dlg.FileName))
                    {
                        System.IO.File.Delete(dlg.FileName);
                    }

                    System.IO.File.WriteAllText(dlg.FileName, errors);
                }
            }
        }

        /// <summary>
        /// Wired to both target radio buttons. It enables the path box and button only for the file
        /// option, and the list only for the storage option.
        /// </summary>
        private void rb_TargetStorage_CheckedChanged(object sender, EventArgs e)
        {
            tb_TargetFilePath.Enabled = btn_SelectTarget.Enabled = rb_TargetFile.Checked;
            lv_TargetStorage.Enabled = rb_TargetStorage.Checked;

            // The file dialog opens on its own only when the user picks the file option and no
            // path is set yet; with a preset source the target page opens it itself.
            if (rb_TargetFile.Checked 
                && sender != null && ((TzRadioButton)sender).Equals(rb_TargetFile) 
                && string.IsNullOrWhiteSpace(tb_TargetFilePath.Text) 
                && _selectedSourceStorage == null)
            {
                // A single switch raises CheckedChanged on both radio buttons. The sender test
                // lets only rb_TargetFile's event open the dialog, so it opens once.
                btn_SelectTarget.PerformClick();
            }

            // Next is re-evaluated after every switch, whichever option is now checked.
            CheckTargetNextEnabled();
        }

        /// <summary>
        /// Wired to both source radio buttons, with the same enabling pattern as the target
        /// handler.
        /// </summary>
        private void rb_FromStorage_CheckedChanged(object sender, EventArgs e)
        {
            tb_SourceFile.Enabled = btn_ChooseFile.Enabled = rb_FromFile.Checked;
            lv_SelectStorage.Enabled = rb_FromStorage.Checked;

            // With a preset target, OnShowed opens the dialog itself, so it is not opened a second
            // time here.
            if (rb_FromFile.Checked 
                && sender != null && ((TzRadioButton)sender).Equals(rb_FromFile) 
                && string.IsNullOrWhiteSpace(tb_SourceFile.Text)
                && _selectedTargetStorage == null)
            {
                // The sender test keeps the dialog to rb_FromFile's event only, for the same
                // reason as on the target page.
                btn_ChooseFile.PerformClick();
            }
            CheckSourceNextEnabled();
        }

        /// <summary>
        /// Only zip files are offered. The dialog is shown without an owner.
        /// </summary>
        private void btn_ChooseFile_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.Filter = "zip (*.zip)|*.zip";
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    tb_SourceFile.Text = dlg.FileName;
                    // With a preset target, choosing a file skips the source page; cancelling
                    // closes the whole wizard because there is nothing else to do.
                    if (_selectedTargetStorage != null)
                    {
                        wizard.NextTo(pageTargetStorage);
                    }
                }
                else if (_selectedTargetStorage != null)
                {
                    // The return skips CheckSourceNextEnabled, since the form is closing.
                    Close();
                    return;
                }
            }
            // Without a preset target, cancelling keeps any earlier path and just re-checks Next.
            CheckSourceNextEnabled();
        }

        /// <summary>
        /// The suggested name is the client name plus ".zip"; for example, a client named North
        /// gives "North.zip".
        /// </summary>
        private void btn_SelectTarget_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog dlg = new SaveFileDialog())
            {
                dlg.FileName = $"{_clientManager.ClientName}.zip";
                dlg.Filter = "zip (*.zip)|*.zip";
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    tb_TargetFilePath.Text = dlg.FileName;
                    // With a preset source, choosing a path goes straight to processing;
                    // cancelling closes the wizard.
                    if (_selectedSourceStorage != null)
                    {
                        wizard.NextTo(pageProcess);
                    }
                }
                else if (_selectedSourceStorage != null)
                {
                    // With a preset source there is no other target to pick, so cancelling ends
                    // the wizard.
                    Close();
                    return;
                }
            }
            CheckTargetNextEnabled();
        }

        /// <summary>
        /// Every check or uncheck on the source list updates Next.
        /// </summary>
        private void lv_SelectStorage_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            CheckSourceNextEnabled();
        }

        /// <summary>
        /// At most one storage per document type may stay checked: checking one unchecks the others
        /// of the same type. The nested uncheck raises this event again, but for an unchecked item
        /// it only updates the Next button.
        /// </summary>
        private void lv_TargetStorage_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            // Next is evaluated before others are unchecked. Each nested uncheck raises this
            // handler again and re-evaluates it.
            CheckTargetNextEnabled();

            if (e.Item.Checked)
            {
                IDMSFileSettings selectedItemSettings = e.Item.Tag as IDMSFileSettings;
                if (selectedItemSettings != null)
                {
                    foreach (ListViewItem item in lv_TargetStorage.Items)
                    {
                        IDMSFileSettings settings = item.Tag as IDMSFileSettings;

                        // The ID test spares the item itself. Rows without settings are never
                        // unchecked, and checking a Create row unchecks nothing.
                        if (settings != null && DMSHelper.GetDMSType(selectedItemSettings) == DMSHelper.GetDMSType(settings) && selectedItemSettings.ID != settings.ID)
                        {
                            item.Checked = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs every time the target page is entered forwards, so the target list and the working
        /// copy of the manager are rebuilt from the current stored settings and earlier edits on
        /// this page are dropped.
        /// </summary>
        private void pageTargetStorage_ShowFromNext(object sender, EventArgs e)
        {
            // The new manager starts as a copy of the current settings so that storages created or
            // activated here do not touch _manager until a successful migration.
            _newDMSManager = new DMSManager(_clientManager, _manager.GetDMSManagerSettings());

            // InitListView clears the rows and embedded state, so each forward entry starts with
            // an empty list.
            InitListView(lv_TargetStorage);
            // The target list uses a 10.25-point font of the form's family.
            lv_TargetStorage.Font = new System.Drawing.Font(this.Font.FontFamily, 10.25f);

            // A zip source can only go into storages; the file target is disabled and unchecked
            // for it.
            rb_TargetStorage.Checked = rb_FromFile.Checked;
            rb_TargetFile.Enabled = !rb_FromFile.Checked;
            tb_TargetFilePath.Enabled = !rb_FromFile.Checked;
            btn_SelectTarget.Enabled = !rb_FromFile.Checked;

            // For a zip source each type shows its active storage, or a "Create" row when there is
            // none.
            if (rb_FromFile.Checked)
            {
                // The rows below are tagged with _manager's own settings objects;
                // GetTargetFileStorage later passes them to _newDMSManager.ActivateSettings.
                rb_TargetFile.Checked = false;
                if (_manager.PayablesSettings == null)
                {
                    AddTargetStorage(lv_TargetStorage, "gb_Payables", null, DMSStorageType.Payables);
                }
                else
                {
                    AddStorage(lv_TargetStorage, "gb_Payables", _manager.PayablesSettings);
                }
                if (_manager.ReceivablesSettings == null)
                {
                    AddTargetStorage(lv_TargetStorage, "gb_Receivables", null, DMSStorageType.Receivables);
                }
                else
                {
                    AddStorage(lv_TargetStorage, "gb_Receivables", _manager.ReceivablesSettings);
                }
                if (_manager.TransactionSettings == null)
                {
                    AddTargetStorage(lv_TargetStorage, "gb_Transaction", null, DMSStorageType.Transaction);
                }
                else
                {
                    AddStorage(lv_TargetStorage, "gb_Transaction", _manager.TransactionSettings);
                }

            }
            else
            {
                // For a storage source only the types chosen on the source page are offered: a
                // "Create" row plus the inactive storages of that type, never the active one.
                rb_TargetStorage.Checked = true;

                // Example: with Payables and Transaction checked on the source page, only those
                // two groups get rows, and the Receivables group stays empty.
                if (IsSourceStorage(_manager.PayablesSettings))
                {
                    AddTargetStorage(lv_TargetStorage, "gb_Payables", null, DMSStorageType.Payables);
                    foreach (IDMSInvoiceFileSettings settings in _manager.GetInactivePayablesSettings())
                    {
                        AddStorage(lv_TargetStorage, "gb_Payables", settings);
                    }
                }
                if (IsSourceStorage(_manager.ReceivablesSettings))
                {
                    AddTargetStorage(lv_TargetStorage, "gb_Receivables", null, DMSStorageType.Receivables);
                    foreach (IDMSInvoiceFileSettings settings in _manager.GetInactiveReceivablesSettings())
                    {
                        AddStorage(lv_TargetStorage, "gb_Receivables", settings);
                    }
                }
                if (IsSourceStorage(_manager.TransactionSettings))
                {
                    AddTargetStorage(lv_TargetStorage, "gb_Transaction", null, DMSStorageType.Transaction);
                    foreach (IDMSTransactionFileSettings settings in _manager.GetInactiveTransactionSettings())
                    {
                        AddStorage(lv_TargetStorage, "gb_Transaction", settings);
                    }
                }
            }

            // A preset target is checked and the wizard moves on; a preset source instead asks for
            // a target zip path at once.
            if (_selectedTargetStorage != null)
            {
                // If the preset ID is not among the listed rows, nothing is checked and the wizard
                // stays on the target page.
                rb_TargetStorage.Checked = true;
                foreach (ListViewItem item in lv_TargetStorage.Items)
                {
                    if (item.Tag  is IDMSFileSettings && (item.Tag as IDMSFileSettings).ID == _selectedTargetStorage.ID)
                    {
                        item.Checked = true;
                        wizard.NextTo(pageProcess);
                        break;
                    }
                }
            }
            else if (_selectedSourceStorage != null)
            {
                // Checking this raises rb_TargetStorage_CheckedChanged, which skips its own dialog
                // for a preset source, so the explicit click opens it once.
                rb_TargetFile.Checked = true;
                btn_SelectTarget.PerformClick();
            }
        }

        /// <summary>
        /// Returning to the source page recomputes Next from that page's own state rather than
        /// keeping the target page's result.
        /// </summary>
        private void pageSourceStorage_ShowFromBack(object sender, EventArgs e)
        {
            CheckSourceNextEnabled();
        }

        private void pageProcess_BeforeCloseFromNext(object sender, PageEventArgs e)
        {

        }

        /// <summary>
        /// Processing runs synchronously as soon as the page appears. Back stays disabled for a
        /// preset run, since its earlier pages were skipped.
        /// </summary>
        private void pageProcess_ShowFromNext(object sender, EventArgs e)
        {
            // The process page becomes the finish page, and Next stays disabled until the
            // synchronous run returns.
            wizard.SetFinishPage(pageProcess, true);
            wizard.NextEnabled = false;

            if (_syncStorage != null)
            {
                Sync();
            }
            else
            {
                Migrate();
            }

            // The errors button lives in the wizard's own control collection, so BringToFront
            // keeps it above the page.
            btn_CopyErrors.Visible = progressDocsControl.ErrorsExists;
            btn_CopyErrors.BringToFront();
            wizard.BackEnabled = _syncStorage == null && _selectedSourceStorage == null && _selectedTargetStorage == null;
            // Next is enabled again after the run, whatever its outcome.
            wizard.NextEnabled = true;
        }

        /// <summary>
        /// Syncs only the active storage whose ID matches _syncStorage; all three flags are false
        /// when none matches. The result carries nothing further to read; a failed one is shown.
        /// </summary>
        private void Sync()
        {
            try
            {
                // Text ID 312040 falls back to "Synchronize".
                BeginProcess(TzLocalization.CreateText(312040, "Synchronize"));
                using (TzQuery query = new TzQuery(this, Commands.DMSSync))
                {
                    DataTable settingsTable = query.DS.Tables.Add("Settings");
                    settingsTable.Columns.Add("clientName", typeof(string));
                    settingsTable.Columns.Add("managerSettings", typeof(string));
                    settingsTable.Columns.Add("syncPayables", typeof(bool));
                    settingsTable.Columns.Add("syncReceivables", typeof(bool));
                    settingsTable.Columns.Add("syncTransaction", typeof(bool));

                    DataRow row = settingsTable.NewRow();
                    row["clientName"] = _clientManager.ClientName;
                    // The whole stored settings are sent; the three flags pick which type to sync.
                    row["managerSettings"] = _manager.GetDMSManagerSettings();
                    // Example: if _syncStorage has the ID of the active Receivables storage, only
                    // syncReceivables is true.
                    row["syncPayables"] = _manager.PayablesSettings != null && _manager.PayablesSettings.ID == _syncStorage.ID;
                    row["syncReceivables"] = _manager.ReceivablesSettings != null && _manager.ReceivablesSettings.ID == _syncStorage.ID;
                    row["syncTransaction"] = _manager.TransactionSettings != null && _manager.TransactionSettings.ID == _syncStorage.ID;
                    settingsTable.Rows.Add(row);

                    using (TzQuery result = _clientManager.ProcessQuery(query))
                    {
                        if (result.Result != TzCommandError.NoError)
                        {
                            result.ShowMessage(this);
                        }
                    }
                }
            }
            finally
            {
                EndProcess();
            }
        }

        /// <summary>
        /// Returning to the process page shows the errors button again if the last run recorded
        /// errors.
        /// </summary>
        private void pageProcess_ShowFromBack(object sender, EventArgs e)
        {
            btn_CopyErrors.Visible = progressDocsControl.ErrorsExists;
            btn_CopyErrors.BringToFront();
        }

        /// <summary>
        /// Leaving the process page in either direction hides the button, because as a wizard child
        /// it would otherwise show over the other pages.
        /// </summary>
        private void pageProcess_CloseFromBack(object sender, PageEventArgs e)
        {
            btn_CopyErrors.Visible = false;
        }

        private void pageProcess_CloseFromNext(object sender, PageEventArgs e)
        {
            btn_CopyErrors.Visible = false;
        }

        /// <summary>
        /// Prepares either list view: attaches _il, adds the "name" and "info" columns, hides the
        /// header and adds the three groups whose keys the Add methods use.
        /// </summary>
        void InitListView(ListView lv)
        {
            lv.Clear();
            lv.LargeImageList = _il;
            lv.SmallImageList = _il;
            lv.Columns.Add(new ColumnHeader { Name = "name" });
            lv.Columns.Add(new ColumnHeader { Name = "info" });

            lv.HeaderStyle = ColumnHeaderStyle.None;
            lv.HideSelection = false;
            lv.FullRowSelect = true;
            lv.View = View.Details;
            // ListView.Clear removes items and columns but not groups, so the groups are cleared
            // separately to avoid duplicates.
            lv.Groups.Clear();
            lv.Groups.Add("gb_Payables", TzLocalization.CreateText(311907, "Payables Storage"));
            lv.Groups.Add("gb_Receivables", TzLocalization.CreateText(311908, "Receivables Storage"));
            lv.Groups.Add("gb_Transaction", TzLocalization.CreateText(311909, "Transaction Storage"));
            lv.CheckBoxes = true;
        }

        /// <summary>
        /// Null settings add nothing. The provider type of the profile must have an image in
        /// _imageIndexes, otherwise the lookup throws.
        /// </summary>
        void AddStorage(ListView lv, string groupName, IDMSFileSettings storageSettings)
        {
            if (storageSettings != null)
            {
                // The profile comes from _manager even for target rows, so the settings must be
                // known to _manager.
                DMSProfileSettings profile = _manager.GetProfile(storageSettings);
                ListViewItem item = new ListViewItem
                {
                    Text = storageSettings.Name,
                    Group = lv.Groups[groupName],
                    Tag = storageSettings,
                    ImageIndex = _imageIndexes[profile.DMSSProviderType],
                };
                // The info string fills the second column.
                item.SubItems.Add(profile.GeneralSettings.InfoString);

                lv.Items.Add(item);
                // Columns are resized after each added row so they fit the widest content so far.
                lv.AutoResizeColumns(ColumnHeaderAutoResizeStyle.ColumnContent);
                lv.Select();
            }
        }

        /// <summary>
        /// With null settings the row is a placeholder tagged with the storage type and carries an
        /// embedded "Create Storage" button in column 0; CompareRefreshTargetListView relies on
        /// that tag to find it.
        /// </summary>
        void AddTargetStorage(TzListViewEx lv, string groupName, IDMSFileSettings storageSettings, DMSStorageType storageType)
        {
            ListViewItem item = new ListViewItem();
            // A placeholder row shows the localized "Create" text (ID 311910).
            item.Text = storageSettings == null ? TzLocalization.CreateText(311910, "Create") : storageSettings.Name;
            item.Group = lv.Groups[groupName];
            item.Tag = storageSettings;
            if (storageSettings == null)
            {
                item.Tag = storageType;
            }

            lv.Items.Add(item);

            if (storageSettings == null)
            {
                TzButton btn = new TzButton();
                btn.BackColor = System.Drawing.SystemColors.Control;
                btn.Font = this.Font;
                btn.Text = "Create Storage";
                btn.TextID = 311911;
                btn.Click += btn_CreateStorage_Click;
                btn.Tag = storageType;
                // The button is embedded in column 0 at the row's index and fills the cell.
                lv.AddEmbeddedControl(btn, 0, lv.Items.IndexOf(item), DockStyle.Fill);
            }
            else
            {
                DMSProfileSettings profile = _manager.GetProfile(storageSettings);
                item.SubItems.Add(profile.GeneralSettings.InfoString);
                item.ImageIndex = _imageIndexes[profile.DMSSProviderType];

            }


            lv.AutoResizeColumns(ColumnHeaderAutoResizeStyle.ColumnContent);
            lv.Select();
        }

        /// <summary>
        /// True when the storage with this ID is checked on the source page; null settings are
        /// never a source.
        /// </summary>
        bool IsSourceStorage(IDMSFileSettings settings)
        {
            // Rows are matched by ID, not by object reference.
            if (settings == null)
            {
                return false;
            }

            foreach (ListViewItem item in lv_SelectStorage.CheckedItems)
            {
                if (item.Tag is IDMSFileSettings && (item.Tag as IDMSClientFileSettings).ID == settings.ID)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when a checked target row carries settings with the same ID; null settings give
        /// false.
        /// </summary>
        bool IsTargetStorage(IDMSFileSettings settings)
        {
            if (settings == null)
            {
                return false;
            }

            foreach (ListViewItem item in lv_TargetStorage.CheckedItems)
            {
                if (item.Tag is IDMSFileSettings && (item.Tag as IDMSClientFileSettings).ID == settings.ID)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Turns "Create" rows into real entries once the working manager holds an active storage
        /// of that type that differs from the stored one. The row takes the settings as Tag, is
        /// checked and loses its embedded button; rows already tagged with settings are left alone.
        /// </summary>
        void CompareRefreshTargetListView()
        {
            // Rows already tagged with settings are skipped by the continue below.
            foreach (ListViewItem item in lv_TargetStorage.Items)
            {
                if (item.Tag is IDMSFileSettings)
                {
                    continue;
                }

                // Rows that are not tagged with settings were tagged with a DMSStorageType in
                // AddTargetStorage.
                DMSStorageType storageType = (DMSStorageType)item.Tag;
                IDMSFileSettings settings = null;
                switch (storageType)
                {
                    case DMSStorageType.Transaction:
                        if (_newDMSManager.TransactionSettings != null)
                        {
                            // Example: with no stored Transaction storage, a newly created active
                            // one fills the row. If the active one has the stored ID, the row
                            // stays a Create row.
                            if (_manager.TransactionSettings == null || _manager.TransactionSettings.ID != _newDMSManager.TransactionSettings.ID)
                            {
                                settings = _newDMSManager.TransactionSettings;
                            }
                        }
                        break;
                    case DMSStorageType.Payables:
                        if (_newDMSManager.PayablesSettings != null)
                        {
                            if (_manager.PayablesSettings == null || _manager.PayablesSettings.ID != _newDMSManager.PayablesSettings.ID)
                            {
                                settings = _newDMSManager.PayablesSettings;
                            }
                        }
                        break;
                    case DMSStorageType.Receivables:
                        if (_newDMSManager.ReceivablesSettings != null)
                        {
                            if (_manager.ReceivablesSettings == null || _manager.ReceivablesSettings.ID != _newDMSManager.ReceivablesSettings.ID)
                            {
                                settings = _newDMSManager.ReceivablesSettings;
                            }
                        }
                        break;
                }

                if (settings != null)
                {
                    item.Text = settings.Name;
                    item.Tag = settings;
                    // Checking the row raises lv_TargetStorage_ItemChecked, which unchecks any
                    // other row of the same type.
                    item.Checked = true;
                    // The profile is read from _newDMSManager, because a storage created in the
                    // wizard may not be known to _manager.
                    DMSProfileSettings profile = _newDMSManager.GetProfile(settings);
                    item.SubItems.Add(profile.GeneralSettings.InfoString);

                    item.ImageIndex = _imageIndexes[profile.DMSSProviderType];

                    // The Create button is removed so the cell shows the storage name.
                    Control ctrl = lv_TargetStorage.GetEmbeddedControl(0, lv_TargetStorage.Items.IndexOf(item));
                    if (ctrl != null)
                    {
                        lv_TargetStorage.RemoveEmbeddedControl(ctrl);
                    }
                }
            }

            // The columns are resized once after all conversions.
            lv_TargetStorage.AutoResizeColumns(ColumnHeaderAutoResizeStyle.ColumnContent);
            lv_TargetStorage.Select();
        }

        #endregion Private Methods

        #region Windows Form Designer generated code

        /// <summary>
        /// Disposed in Dispose when the form is disposed.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Holds the pages in the order source, target, process; btn_CopyErrors is also one of its
        /// child controls.
        /// </summary>
        private TzWizard wizard;
        private TzWizardPage pageSourceStorage;
        private TzGroupBox gb_SelectSource;
        private TzRadioButton rb_FromFile;
        private TzWizardPage pageTargetStorage;
        private TzButton btn_ChooseFile;
        private TzTextBox tb_SourceFile;
        /// <summary>
        /// A plain ListView, unlike the target list, so it can carry no embedded buttons.
        /// </summary>
        private ListView lv_SelectStorage;
        private TzRadioButton rb_FromStorage;
        private TzGroupBox gb_target;
        private TzButton btn_SelectTarget;
        private TzTextBox tb_TargetFilePath;
        /// <summary>
        /// The target list is a TzListViewEx, which provides the embedded-control calls used for
        /// the Create buttons.
        /// </summary>
        private TzListViewEx lv_TargetStorage;
        private TzRadioButton rb_TargetStorage;
        private TzRadioButton rb_TargetFile;
        private TzWizardPage pageProcess;
        /// <summary>
        /// Shows progress values and error items, and returns the collected errors as text.
        /// </summary>
        private ProgressDocsControl progressDocsControl;
        /// <summary>
        /// Hidden at start; the process page shows it only when errors exist.
        /// </summary>
        private TzButton btn_CopyErrors;

        /// <summary>
        /// Designer setup. Both source radio buttons share rb_FromStorage_CheckedChanged, both
        /// target radio buttons share rb_TargetStorage_CheckedChanged, and the page events are
        /// wired to the handlers above.
        /// </summary>
        private void InitializeComponent()
        {
            this.wizard = new PelriDor.TzWizard();
            this.btn_CopyErrors = new PelriDor.TzButton();
            this.pageProcess = new PelriDor.TzWizardPage();
            this.progressDocsControl = new TelbeNix.DMS.ProgressDocsControl();
            this.pageTargetStorage = new PelriDor.TzWizardPage();
            this.gb_target = new PelriDor.TzGroupBox();
            this.btn_SelectTarget = new PelriDor.TzButton();
            this.tb_TargetFilePath = new PelriDor.TzTextBox();
            this.lv_TargetStorage = new TelbeNix.DMS.TzListViewEx();
            this.rb_TargetStorage = new PelriDor.TzRadioButton();
            this.rb_TargetFile = new PelriDor.TzRadioButton();
            this.pageSourceStorage = new PelriDor.TzWizardPage();
            this.gb_SelectSource = new PelriDor.TzGroupBox();
            this.btn_ChooseFile = new PelriDor.TzButton();
            this.tb_SourceFile = new PelriDor.TzTextBox();
            this.lv_SelectStorage = new System.Windows.Forms.ListView();
            this.rb_FromStorage = new PelriDor.TzRadioButton();
            this.rb_FromFile = new PelriDor.TzRadioButton();
            this.wizard.SuspendLayout();
            this.pageProcess.SuspendLayout();
            this.pageTargetStorage.SuspendLayout();
            this.gb_target.SuspendLayout();
            this.pageSourceStorage.SuspendLayout();
            this.gb_SelectSource.SuspendLayout();
            this.SuspendLayout();
            // 
            // wizard
            // 
            this.wizard.Controls.Add(this.pageSourceStorage);
            this.wizard.Controls.Add(this.pageProcess);
            this.wizard.Controls.Add(this.pageTargetStorage);
            this.wizard.Controls.Add(this.btn_CopyErrors);
            this.wizard.Dock = System.Windows.Forms.DockStyle.Fill;
            this.wizard.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.wizard.Location = new System.Drawing.Point(0, 0);
            this.wizard.Name = "wizard";
            this.wizard.Pages.AddRange(new PelriDor.TzWizardPage[] {
            this.pageSourceStorage,
            this.pageTargetStorage,
            this.pageProcess});
            this.wizard.Size = new System.Drawing.Size(847, 468);
            this.wizard.TabIndex = 0;
            // 
            // btn_CopyErrors
            // 
            this.btn_CopyErrors.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btn_CopyErrors.BackColor = System.Drawing.SystemColors.Control;
            this.btn_CopyErrors.Location = new System.Drawing.Point(18, 434);
            this.btn_CopyErrors.Name = "btn_CopyErrors";
            this.btn_CopyErrors.Size = new System.Drawing.Size(137, 23);
            this.btn_CopyErrors.TabIndex = 4;
            this.btn_CopyErrors.Text = "Copy errors";
            this.btn_CopyErrors.TextID = 0;
            this.btn_CopyErrors.TooltipText = "";
            this.btn_CopyErrors.UseVisualStyleBackColor = false;
            this.btn_CopyErrors.Visible = false;
            this.btn_CopyErrors.Click += new System.EventHandler(this.btn_CopyErrors_Click);
            // 
            // pageProcess
            // 
            this.pageProcess.Controls.Add(this.progressDocsControl);
            this.pageProcess.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pageProcess.IsFinishPage = false;
            this.pageProcess.Location = new System.Drawing.Point(0, 0);
            this.pageProcess.Name = "pageProcess";
            this.pageProcess.Size = new System.Drawing.Size(847, 420);
            this.pageProcess.TabIndex = 3;
            this.pageProcess.CloseFromBack += new PelriDor.PageEventHandler(this.pageProcess_CloseFromBack);
            this.pageProcess.BeforeCloseFromNext += new PelriDor.PageEventHandler(this.pageProcess_BeforeCloseFromNext);
            this.pageProcess.CloseFromNext += new PelriDor.PageEventHandler(this.pageProcess_CloseFromNext);
            this.pageProcess.ShowFromBack += new System.EventHandler(this.pageProcess_ShowFromBack);
            this.pageProcess.ShowFromNext += new System.EventHandler(this.pageProcess_ShowFromNext);
            // 
            // progressDocsControl
            // 
            this.progressDocsControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.progressDocsControl.Location = new System.Drawing.Point(0, 0);
            this.progressDocsControl.Name = "progressDocsControl";
            this.progressDocsControl.Size = new System.Drawing.Size(847, 420);
            this.progressDocsControl.TabIndex = 0;
            // 
            // pageTargetStorage
            // 
            this.pageTargetStorage.Controls.Add(this.gb_target);
            this.pageTargetStorage.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pageTargetStorage.IsFinishPage = false;
            this.pageTargetStorage.Location = new System.Drawing.Point(0, 0);
            this.pageTargetStorage.Name = "pageTargetStorage";
            this.pageTargetStorage.Size = new System.Drawing.Size(847, 420);
            this.pageTargetStorage.TabIndex = 2;
            this.pageTargetStorage.ShowFromNext += new System.EventHandler(this.pageTargetStorage_ShowFromNext);
            // 
            // gb_target
            // 
            this.gb_target.Controls.Add(this.btn_SelectTarget);
            this.gb_target.Controls.Add(this.tb_TargetFilePath);
            this.gb_target.Controls.Add(this.lv_TargetStorage);
            this.gb_target.Controls.Add(this.rb_TargetStorage);
            this.gb_target.Controls.Add(this.rb_TargetFile);
            this.gb_target.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gb_target.Location = new System.Drawing.Point(0, 0);
            this.gb_target.Name = "gb_target";
            this.gb_target.Size = new System.Drawing.Size(847, 420);
            this.gb_target.TabIndex = 0;
            this.gb_target.TabStop = false;
            this.gb_target.Text = "Select Target ";
            // 
            // btn_SelectTarget
            // 
            this.btn_SelectTarget.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btn_SelectTarget.BackColor = System.Drawing.SystemColors.Control;
            this.btn_SelectTarget.Location = new System.Drawing.Point(799, 52);
            this.btn_SelectTarget.Name = "btn_SelectTarget";
            this.btn_SelectTarget.Size = new System.Drawing.Size(35, 23);
            this.btn_SelectTarget.TabIndex = 9;
            this.btn_SelectTarget.Text = "...";
            this.btn_SelectTarget.TextID = 0;
            this.btn_SelectTarget.TooltipText = "";
            this.btn_SelectTarget.UseVisualStyleBackColor = false;
            this.btn_SelectTarget.Click += new System.EventHandler(this.btn_SelectTarget_Click);
            // 
            // tb_TargetFilePath
            // 
            this.tb_TargetFilePath.AllowPaste = true;
            this.tb_TargetFilePath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tb_TargetFilePath.Location = new System.Drawing.Point(17, 54);
            this.tb_TargetFilePath.Name = "tb_TargetFilePath";
            this.tb_TargetFilePath.Size = new System.Drawing.Size(776, 21);
            this.tb_TargetFilePath.TabIndex = 8;
            // 
            // lv_TargetStorage
            // 
            this.lv_TargetStorage.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lv_TargetStorage.CheckBoxes = true;
            this.lv_TargetStorage.Location = new System.Drawing.Point(17, 116);
            this.lv_TargetStorage.Name = "lv_TargetStorage";
            this.lv_TargetStorage.Size = new System.Drawing.Size(817, 295);
            this.lv_TargetStorage.TabIndex = 7;
            this.lv_TargetStorage.UseCompatibleStateImageBehavior = false;
            this.lv_TargetStorage.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.lv_TargetStorage_ItemChecked);
            // 
            // rb_TargetStorage
            // 
            this.rb_TargetStorage.AutoSize = true;
            this.rb_TargetStorage.Location = new System.Drawing.Point(17, 81);
            this.rb_TargetStorage.Name = "rb_TargetStorage";
            this.rb_TargetStorage.Size = new System.Drawing.Size(78, 17);
            this.rb_TargetStorage.TabIndex = 6;
            this.rb_TargetStorage.TabStop = true;
            this.rb_TargetStorage.Text = "To Storage";
            this.rb_TargetStorage.TextID = 0;
            this.rb_TargetStorage.UseVisualStyleBackColor = true;
            this.rb_TargetStorage.CheckedChanged += new System.EventHandler(this.rb_TargetStorage_CheckedChanged);
            // 
            // rb_TargetFile
            // 
            this.rb_TargetFile.AutoSize = true;
            this.rb_TargetFile.Location = new System.Drawing.Point(17, 22);
            this.rb_TargetFile.Name = "rb_TargetFile";
            this.rb_TargetFile.Size = new System.Drawing.Size(56, 17);
            this.rb_TargetFile.TabIndex = 5;
            this.rb_TargetFile.TabStop = true;
            this.rb_TargetFile.Text = "To File";
            this.rb_TargetFile.TextID = 0;
            this.rb_TargetFile.UseVisualStyleBackColor = true;
            this.rb_TargetFile.CheckedChanged += new System.EventHandler(this.rb_TargetStorage_CheckedChanged);
            // 
            // pageSourceStorage
            // 
            this.pageSourceStorage.Controls.Add(this.gb_SelectSource);
            this.pageSourceStorage.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pageSourceStorage.IsFinishPage = false;
            this.pageSourceStorage.Location = new System.Drawing.Point(0, 0);
            this.pageSourceStorage.Name = "pageSourceStorage";
            this.pageSourceStorage.Size = new System.Drawing.Size(847, 420);
            this.pageSourceStorage.TabIndex = 1;
            this.pageSourceStorage.ShowFromBack += new System.EventHandler(this.pageSourceStorage_ShowFromBack);
            // 
            // gb_SelectSource
            // 
            this.gb_SelectSource.Controls.Add(this.btn_ChooseFile);
            this.gb_SelectSource.Controls.Add(this.tb_SourceFile);
            this.gb_SelectSource.Controls.Add(this.lv_SelectStorage);
            this.gb_SelectSource.Controls.Add(this.rb_FromStorage);
            this.gb_SelectSource.Controls.Add(this.rb_FromFile);
            this.gb_SelectSource.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gb_SelectSource.Location = new System.Drawing.Point(0, 0);
            this.gb_SelectSource.Name = "gb_SelectSource";
            this.gb_SelectSource.Size = new System.Drawing.Size(847, 420);
            this.gb_SelectSource.TabIndex = 0;
            this.gb_SelectSource.TabStop = false;
            this.gb_SelectSource.Text = "Select Source:";
            // 
            // btn_ChooseFile
            // 
            this.btn_ChooseFile.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btn_ChooseFile.BackColor = System.Drawing.SystemColors.Control;
            this.btn_ChooseFile.Location = new System.Drawing.Point(796, 52);
            this.btn_ChooseFile.Name = "btn_ChooseFile";
            this.btn_ChooseFile.Size = new System.Drawing.Size(35, 23);
            this.btn_ChooseFile.TabIndex = 4;
            this.btn_ChooseFile.Text = "...";
            this.btn_ChooseFile.TextID = 0;
            this.btn_ChooseFile.TooltipText = "";
            this.btn_ChooseFile.UseVisualStyleBackColor = false;
            this.btn_ChooseFile.Click += new System.EventHandler(this.btn_ChooseFile_Click);
            // 
            // tb_SourceFile
            // 
            this.tb_SourceFile.AllowPaste = true;
            this.tb_SourceFile.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tb_SourceFile.Location = new System.Drawing.Point(15, 54);
            this.tb_SourceFile.Name = "tb_SourceFile";
            this.tb_SourceFile.Size = new System.Drawing.Size(775, 21);
            this.tb_SourceFile.TabIndex = 3;
            // 
            // lv_SelectStorage
            // 
            this.lv_SelectStorage.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lv_SelectStorage.CheckBoxes = true;
            this.lv_SelectStorage.Location = new System.Drawing.Point(17, 118);
            this.lv_SelectStorage.Name = "lv_SelectStorage";
            this.lv_SelectStorage.Size = new System.Drawing.Size(816, 296);
            this.lv_SelectStorage.TabIndex = 2;
            this.lv_SelectStorage.UseCompatibleStateImageBehavior = false;
            this.lv_SelectStorage.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.lv_SelectStorage_ItemChecked);
            // 
            // rb_FromStorage
            // 
            this.rb_FromStorage.AutoSize = true;
            this.rb_FromStorage.Location = new System.Drawing.Point(17, 81);
            this.rb_FromStorage.Name = "rb_FromStorage";
            this.rb_FromStorage.Size = new System.Drawing.Size(90, 17);
            this.rb_FromStorage.TabIndex = 1;
            this.rb_FromStorage.TabStop = true;
            this.rb_FromStorage.Text = "From Storage";
            this.rb_FromStorage.TextID = 0;
            this.rb_FromStorage.UseVisualStyleBackColor = true;
            this.rb_FromStorage.CheckedChanged += new System.EventHandler(this.rb_FromStorage_CheckedChanged);
            // 
            // rb_FromFile
            // 
            this.rb_FromFile.AutoSize = true;
            this.rb_FromFile.Location = new System.Drawing.Point(17, 22);
            this.rb_FromFile.Name = "rb_FromFile";
            this.rb_FromFile.Size = new System.Drawing.Size(68, 17);
            this.rb_FromFile.TabIndex = 0;
            this.rb_FromFile.TabStop = true;
            this.rb_FromFile.Text = "From File";
            this.rb_FromFile.TextID = 0;
            this.rb_FromFile.UseVisualStyleBackColor = true;
            this.rb_FromFile.CheckedChanged += new System.EventHandler(this.rb_FromStorage_CheckedChanged);
            // 
            // FormDMSMigration
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(847, 468);
            this.Controls.Add(this.wizard);
            this.Name = "FormDMSMigration";
            this.Text = "FormDMSMigration";
            this.wizard.ResumeLayout(false);
            this.pageProcess.ResumeLayout(false);
            this.pageTargetStorage.ResumeLayout(false);
            this.gb_target.ResumeLayout(false);
            this.gb_target.PerformLayout();
            this.pageSourceStorage.ResumeLayout(false);
            this.gb_SelectSource.ResumeLayout(false);
            this.gb_SelectSource.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
