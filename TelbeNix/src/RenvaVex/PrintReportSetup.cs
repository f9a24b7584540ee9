/*
 * Provides the setup page for an automation action that prints a report. Setup binds the control
 * to a PrintReportSettings object and then fills the export types. It next loads the client's
 * report languages, and selecting a language loads that language's report jobs; after that it
 * derives a default report name and loads the client's storage settings. Event handlers write each
 * edit straight back into the shared settings object, and CanSave checks it. While the language
 * list is being refilled, lockRepLanguage keeps the handlers from clearing the stored report job.
 * Every server query carries the task's client name, and with no client name the lists stay empty.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Windows.Forms;
using RenvaVex;
using PelriDor;
using IxtaVik;

namespace RenvaVex
{
    /// <summary>
    /// Keeps the task, manager and settings from the latest Setup call so the event handlers can
    /// use them later.
    /// </summary>
    public class PrintReportSetup : UserControl, IAutomationActionSetup
    {
        private IQueryManager _manager;
        private PrintReportSettings _settings;
        private SetupHelper _helper;
        /// <summary>
        /// Held only inside RefreshReportLanguages; while it is held, the two selection handlers
        /// leave ReportCollectionID alone, so a saved job is reselected instead of reset.
        /// </summary>
        private TzEventLocker lockRepLanguage = new TzEventLocker(true);
        private TzToolStripComboBox cmb_repLang;
        private TelbeNix.DMSType _dmsType;
        /// <summary>
        /// Formatted with the job picker's text, so job text "Sales" gives "Sales-[date]"; the
        /// bracketed part stays as literal text here.
        /// </summary>
        private string reportNameMask = "{0}-[date]";
        /// <summary>
        /// The last name CheckReportName generated, used to tell an auto-filled name from one the
        /// user typed.
        /// </summary>
        private string defReportName;
        private AutomationTask _task;
        /// <summary>
        /// Only tested for null in Setup, so the toolbar controls are added just once per instance.
        /// </summary>
        private SetupHelper _setupHelper;

        /// <summary>
        /// Initializes a new instance of the <see cref="PrintReportSetup"/> class.
        /// </summary>
        public PrintReportSetup()
        {
            InitializeComponent();
            // The report job picker shows two columns, name and description, with captions taken
            // from localization IDs.
            TzColumn cl;
            cl = new TzColumn("name", "Name");
            cl.Width = 130;
            cl.CaptionID = 307064;
            be_ReporJob.Columns.Add(cl);
            cl = new TzColumn("description", "Description");
            cl.Width = 160;
            cl.CaptionID = 307063;
            be_ReporJob.Columns.Add(cl);
            be_ReporJob.DefaultColumnIndex = 0;
            be_ReporJob.ButtonTextID = 307062;
        }

        #region IAutomationActionSetup Members

        public Dictionary<string, Control> Setup(AutomationTask task, ISettings settings, IQueryManager manager, List<string> dbs, SetupHelper helper)
        {
            _helper = helper;
            _manager = manager;
            _task = task;

            // The toolbar label and combo are created and added only on the first call, while
            // _setupHelper is still null.
            if (_setupHelper == null)
            {
                cmb_repLang = new TzToolStripComboBox();
                cmb_repLang.SelectedIndexChanged += new EventHandler(cmb_repLanguage_SelectedIndexChanged);
                _setupHelper = helper;
                _helper.AddToolbarControl(new TzToolStripLabel() { Text = "Report Language" });
                _helper.AddToolbarControl(cmb_repLang);
            }


            // The settings must be a PrintReportSettings; any other type leaves _settings null,
            // and the next line would fail.
            _settings = settings as PrintReportSettings;
            // Assigning the text raises tb_ReportName_TextChanged, which writes the same value
            // back into settings.
            tb_ReportName.Text = _settings.ReportName;
            FillExportTypes();
            // Loading languages also loads the report jobs through the selection handler, so this
            // must run before CheckReportName, which reads the job picker's text.
            RefreshReportLanguages();
            CheckReportName();
            RefreshConfig();

            return new Dictionary<string, Control>
                   {
                       {TzLocalization.CreateText(307004, "Reports"), this}
                   };
        }

        /// <summary>
        /// Returns null when everything is valid, otherwise one localized line per problem; e.g. no
        /// storage and a blank name give two lines. It also copies the chosen storage's ID and name
        /// into settings, so it must run before saving.
        /// </summary>
        public string CanSave(AutomationTask task)
        {
            TelbeNix.IDMSReportFileSettings rep = dmsReportSettingsControl.GetReportSettings();
            StringBuilder ret = new StringBuilder();
            if (rep == null)
            {
                ret.AppendLine(TzLocalization.CreateText(307013, "Storage not selected"));
            }
            else
            {
                _settings.StorageID = rep.ID;
                _settings.StorageName = rep.Name;
            }
            // The handlers store -1 when no job is chosen, which fails this check.
            if (_settings.ReportCollectionID <= 0)
            { ret.AppendLine(TzLocalization.CreateText(307014, "You must select report job")); }
            if (String.IsNullOrWhiteSpace(task.ClientName))

            {
                ret.AppendLine(TzLocalization.CreateText(307015, "This task require client, please select one"));
            }
            if (String.IsNullOrWhiteSpace(_settings.ReportName))
            {
                ret.AppendLine(TzLocalization.CreateText(307016, "You must specify report name"));
            }
            return ret.Length == 0 ? null : ret.ToString();
        }

        #endregion

        #region Private Methods

        private void RefreshReportLanguages()
        {
            // Adding and selecting items below raises cmb_repLanguage_SelectedIndexChanged; the
            // lock makes that handler keep the saved job ID.
            lockRepLanguage.Lock();
            try
            {
                cmb_repLang.Items.Clear();
                // The early return still passes through finally, so the lock is always released;
                // the combo stays empty and no jobs are loaded.
                if (String.IsNullOrWhiteSpace(_task.ClientName)) return;

                using (TzQuery rep = new TzQuery(this, TzCommand.qmRepLanguageForClient))
                {
                    using (TzQuery query = _manager.ProcessQuery(rep))
                    {
                        if (query.Result != TzCommandError.None) return;
                        DataTable table = query.DS.Tables["RepLanguage"];
                        TzRepLanguageDataRow item = null;
                        List<TzRepLanguageDataRow> data = new List<TzRepLanguageDataRow>();
                        foreach (DataRow row in table.Rows)
                        {
                            TzRepLanguageDataRow repItem = new TzRepLanguageDataRow();
                            repItem.Import(row);
                            // A row with ID -1 is shown with the localized text "None" for both
                            // code and name.
                            if (repItem["repLanguageID"].IntValue == -1)
                            {
                                repItem["code"].Value = TzLocalization.CreateText(532800, "None");
                                repItem["name"].Value = TzLocalization.CreateText(532801, "None");
                            }

                            // If several rows carry the stored language ID, the last one is
                            // selected.
                            if (repItem["repLanguageID"].IntValue == _settings.ReportLanguage)
                                item = repItem;
                            data.Add(repItem);
                        }
                        cmb_repLang.Items.AddRange(data.ToArray());
                        // Either selection raises the handler, which stores the language and
                        // reloads the report jobs.
                        if (item != null)
                            cmb_repLang.SelectedItem = item;
                        else
                            cmb_repLang.SelectedIndex = 0;
                    }
                }
            }
            finally
            {
                lockRepLanguage.Unlock();
            }
        }

        private void RefreshReportCollections()
        {
            // Requires a selected language, because its ID is sent as a query parameter.
            if (cmb_repLang.SelectedIndex == -1) return;
            // Cleared before the client check, so jobs from an earlier client never remain.
            be_ReporJob.Items.Clear();
            if (String.IsNullOrWhiteSpace(_task.ClientName)) return;
            using (TzQuery q = new TzQuery(this, TzCommand.qmReportCollectionsForLanguageAndClient))
            {
                // The query parameters are sent as a one-row "Report" table holding the language
                // ID and the client name.
                q.DS.Tables.Add("Report");
                q.DS.Tables["Report"].Columns.Add("repLanguageFID", typeof(int));
                q.DS.Tables["Report"].Columns.Add("clientName", typeof(string));
                DataRow dr = q.DS.Tables["Report"].NewRow();
                dr["repLanguageFID"] = (cmb_repLang.SelectedItem as TzRepLanguageDataRow)[TzRepLanguageFilter.repLanguageID].IntValue;
                dr["clientName"] = _task.ClientName;
                q.DS.Tables["Report"].Rows.Add(dr);
                TzRow selRow = null;
                using (TzQuery rep = _manager.ProcessQuery(q))
                {
                    if (rep.Result != TzCommandError.None) return;
                    TzDataTable repColl = new TzDataTable(rep.DS.Tables["ReportCollection"]);
                    be_ReporJob.BeginUpdate();
                    be_ReporJob.Items.Clear();
                    List<TzRow> rows = new List<TzRow>();
                    foreach (TzDataRow item in repColl.Rows)
                    {
                        TzRow row = be_ReporJob.NewItem();
                        row["name"].Value = item[TzReportCollectionFilter.name].StringTrimValue;
                        row["description"].Value = item[TzReportCollectionFilter.generalCaption].StringTrimValue;
                        // The job picker's selection handler reads the reportCollectionID from the
                        // row kept in Tag.
                        row.Tag = item;
                        rows.Add(row);
                        // Reselects the stored job; if none matches, selRow stays null and nothing
                        // is selected.
                        if (_settings.ReportCollectionID == item[TzReportCollectionFilter.reportCollectionID].IntValue)
                            selRow = row;
                    }
                    be_ReporJob.Items.AddRange(rows);
                    // During a language refresh, the handler raised here is ignored. After a user
                    // changes the language, ReportCollectionID is already -1, so the selection is
                    // null.
                    be_ReporJob.SelectedItem = selRow;
                    be_ReporJob.EndUpdate();
                }
            }
        }

        /// <summary>
        /// With job text "Sales", an empty box or one still holding the previous default such as
        /// "Old-[date]" becomes "Sales-[date]". A name the user typed, such as "Monthly", is kept.
        /// The default is updated in every case.
        /// </summary>
        private void CheckReportName()
        {
            string repName = String.Format(reportNameMask, be_ReporJob.EditText);
            if (String.IsNullOrWhiteSpace(tb_ReportName.Text) || tb_ReportName.Text == defReportName)
            {
                tb_ReportName.Text = repName;
            }
            defReportName = repName;
        }

        private void RefreshConfig()
        {
            // Reset first, so a missing client or a failed query leaves the type at None; in those
            // cases the storage control is not initialized here.
            _dmsType = TelbeNix.DMSType.None;
            if (String.IsNullOrWhiteSpace(_task.ClientName)) return;
            using (TzQuery q = new TzQuery(this, TzCommand.qmClientSettigns))
            {
                q.DS.Tables.Add("Client");
                q.DS.Tables["Client"].Columns.Add("clientName", typeof(string));
                DataRow dr = q.DS.Tables["Client"].NewRow();
                dr["clientName"] = _task.ClientName;
                q.DS.Tables["Client"].Rows.Add(dr);
                String config = null;
                using (TzQuery rep = _manager.ProcessQuery(q))
                {
                    if (rep.Result == TzCommandError.None)
                    {
                        DataTable client = rep.DS.Tables["Client"];
                        // Reads only the first row of the returned "Client" table; dmsType must
                        // hold a boxed int for the cast to succeed.
                        config = client.Rows[0]["dmsSettings"].ToString();
                        _dmsType = (TelbeNix.DMSType)((int)client.Rows[0]["dmsType"]);
                        TelbeNix.DMSManager mng = new TelbeNix.DMSManager(_manager, config);
                        // Initializes the storage control with a manager built from the client's
                        // config and preselects the storage stored in settings.
                        dmsReportSettingsControl.Init(_manager, mng, mng.FindSettings(_settings.StorageID) as TelbeNix.IDMSReportFileSettings);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Offers a fixed set of export targets, given by their numeric values. It selects the one
        /// matching settings.FileType, or the first one if none matches.
        /// </summary>
        private void FillExportTypes()
        {
            cmb_ExportTo.Items.Clear();
            cmb_ExportTo.Items.Add(new TelbeNix.TzFormReportExport.LLExportExtItem((combit.ListLabel21.LlExportTarget)0));
            cmb_ExportTo.Items.Add(new TelbeNix.TzFormReportExport.LLExportExtItem((combit.ListLabel21.LlExportTarget)1));
            cmb_ExportTo.Items.Add(new TelbeNix.TzFormReportExport.LLExportExtItem((combit.ListLabel21.LlExportTarget)2));
            cmb_ExportTo.Items.Add(new TelbeNix.TzFormReportExport.LLExportExtItem((combit.ListLabel21.LlExportTarget)3));
            cmb_ExportTo.Items.Add(new TelbeNix.TzFormReportExport.LLExportExtItem((combit.ListLabel21.LlExportTarget)6));
            cmb_ExportTo.Items.Add(new TelbeNix.TzFormReportExport.LLExportExtItem((combit.ListLabel21.LlExportTarget)7));
            cmb_ExportTo.Items.Add(new TelbeNix.TzFormReportExport.LLExportExtItem((combit.ListLabel21.LlExportTarget)8));
            cmb_ExportTo.Items.Add(new TelbeNix.TzFormReportExport.LLExportExtItem((combit.ListLabel21.LlExportTarget)9));
            cmb_ExportTo.Items.Add(new TelbeNix.TzFormReportExport.LLExportExtItem((combit.ListLabel21.LlExportTarget)10));
            cmb_ExportTo.Items.Add(new TelbeNix.TzFormReportExport.LLExportExtItem((combit.ListLabel21.LlExportTarget)12));
            cmb_ExportTo.Items.Add(new TelbeNix.TzFormReportExport.LLExportExtItem((combit.ListLabel21.LlExportTarget)13));
            cmb_ExportTo.Items.Add(new TelbeNix.TzFormReportExport.LLExportExtItem((combit.ListLabel21.LlExportTarget)14));
            cmb_ExportTo.Items.Add(new TelbeNix.TzFormReportExport.LLExportExtItem((combit.ListLabel21.LlExportTarget)17));
            cmb_ExportTo.Items.Add(new TelbeNix.TzFormReportExport.LLExportExtItem((combit.ListLabel21.LlExportTarget)18));
            TelbeNix.TzFormReportExport.LLExportExtItem exportTypeItem = null;
            foreach (TelbeNix.TzFormReportExport.LLExportExtItem item in cmb_ExportTo.Items)
            {
                if (item.target == _settings.FileType)
                {
                    exportTypeItem = item;
                    break;
                }
            }
            // Either selection raises cmb_ExportTo_SelectedIndexChanged; with the fallback, the
            // first target's value is written into settings.
            if (exportTypeItem != null)
                cmb_ExportTo.SelectedItem = exportTypeItem;
            else
                cmb_ExportTo.SelectedIndex = 0;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Event Handlers

        private void cmb_repLanguage_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Only a change made by the user clears the stored job, because the job list depends
            // on the language.
            if (lockRepLanguage.Unlocked)
            {
                _settings.ReportCollectionID = -1;
            }
            // Always stores the chosen language and reloads the jobs, whether or not the lock is
            // held.
            _settings.ReportLanguage = (cmb_repLang.SelectedItem as TzRepLanguageDataRow)[TzRepLanguageFilter.repLanguageID].IntValue;
            RefreshReportCollections();
        }

        private void tb_ReportName_TextChanged(object sender, EventArgs e)
        {
            // Writes on every keystroke with no checks; CanSave rejects blank or whitespace names.
            _settings.ReportName = tb_ReportName.Text;
        }

        #endregion

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.pn_Adapter = new PelriDor.TzPanel();
            this.dmsReportSettingsControl = new TelbeNix.DMSReportSettingsControl();
            this.panelMain = new PelriDor.TzPanel();
            this.be_ReporJob = new PelriDor.TzButtonFixedEdit();
            this.cmb_ExportTo = new PelriDor.TzComboBox();
            this.tb_ReportName = new PelriDor.TzTextBox();
            this.lbl_ReportName = new PelriDor.TzLabel();
            this.pn_Adapter.SuspendLayout();
            this.panelMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // pn_Adapter
            // 
            this.pn_Adapter.Controls.Add(this.dmsReportSettingsControl);
            this.pn_Adapter.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pn_Adapter.Location = new System.Drawing.Point(0, 60);
            this.pn_Adapter.Name = "pn_Adapter";
            this.pn_Adapter.Size = new System.Drawing.Size(400, 31);
            this.pn_Adapter.TabIndex = 15;
            // 
            // dmsReportSettingsControl
            // 
            this.dmsReportSettingsControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dmsReportSettingsControl.Location = new System.Drawing.Point(0, 0);
            this.dmsReportSettingsControl.Margin = new System.Windows.Forms.Padding(0);
            this.dmsReportSettingsControl.Name = "dmsReportSettingsControl";
            this.dmsReportSettingsControl.Size = new System.Drawing.Size(400, 31);
            this.dmsReportSettingsControl.TabIndex = 0;
            // 
            // panelMain
            // 
            this.panelMain.Controls.Add(this.cmb_ExportTo);
            this.panelMain.Controls.Add(this.be_ReporJob);
            this.panelMain.Controls.Add(this.tb_ReportName);
            this.panelMain.Controls.Add(this.lbl_ReportName);
            this.panelMain.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelMain.Location = new System.Drawing.Point(0, 0);
            this.panelMain.Margin = new System.Windows.Forms.Padding(0);
            this.panelMain.Name = "panelMain";
            this.panelMain.Size = new System.Drawing.Size(400, 60);
            this.panelMain.TabIndex = 14;
            // 
            // be_ReporJob
            // 
            this.be_ReporJob.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.be_ReporJob.ButtonText = "Report Job";
            this.be_ReporJob.ButtonWidth = 148;
            this.be_ReporJob.ButtonWidthPercent = 98;
            this.be_ReporJob.Caption = "";
            this.be_ReporJob.DefaultColumnIndex = -1;
            this.be_ReporJob.DefaultValue = null;
            this.be_ReporJob.EditStyle = PelriDor.TzButtonEditStyle.ButtonLeft;
            this.be_ReporJob.EditText = "";
            this.be_ReporJob.FixedButton = true;
            this.be_ReporJob.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.be_ReporJob.IsBindingGrid = false;
            this.be_ReporJob.Location = new System.Drawing.Point(1, 1);
            this.be_ReporJob.Name = "be_ReporJob";
            this.be_ReporJob.ReadOnly = false;
            this.be_ReporJob.Selectable = true;
            this.be_ReporJob.SelectedItem = null;
            this.be_ReporJob.Size = new System.Drawing.Size(398, 23);
            this.be_ReporJob.TabIndex = 0;
            this.be_ReporJob.UpdateDataHandler = null;
            this.be_ReporJob.Value = null;
            this.be_ReporJob.SelectedItemChanged += new System.EventHandler(this.be_ReporJob_SelectedItemChanged);
            // 
            // cmb_ExportTo
            // 
            this.cmb_ExportTo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cmb_ExportTo.FormattingEnabled = true;
            this.cmb_ExportTo.IsLocalizableItems = true;
            this.cmb_ExportTo.Location = new System.Drawing.Point(340, 30);
            this.cmb_ExportTo.Name = "cmb_ExportTo";
            this.cmb_ExportTo.Size = new System.Drawing.Size(59, 21);
            this.cmb_ExportTo.TabIndex = 3;
            this.cmb_ExportTo.SelectedIndexChanged += new System.EventHandler(this.cmb_ExportTo_SelectedIndexChanged);
            // 
            // tb_ReportName
            // 
            this.tb_ReportName.AllowPaste = true;
            this.tb_ReportName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tb_ReportName.Location = new System.Drawing.Point(150, 30);
            this.tb_ReportName.Name = "tb_ReportName";
            this.tb_ReportName.Size = new System.Drawing.Size(188, 20);
            this.tb_ReportName.TabIndex = 2;
            this.tb_ReportName.TextChanged += new System.EventHandler(this.tb_ReportName_TextChanged);
            // 
            // lbl_ReportName
            // 
            this.lbl_ReportName.AutoEllipsis = true;
            this.lbl_ReportName.Location = new System.Drawing.Point(3, 31);
            this.lbl_ReportName.Name = "lbl_ReportName";
            this.lbl_ReportName.Size = new System.Drawing.Size(142, 20);
            this.lbl_ReportName.TabIndex = 1;
            this.lbl_ReportName.Text = "Report Name";
            this.lbl_ReportName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lbl_ReportName.TextID = 0;
            this.lbl_ReportName.TooltipText = "";
            // 
            // PrintReportSetup
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pn_Adapter);
            this.Controls.Add(this.panelMain);
            this.Name = "PrintReportSetup";
            this.Size = new System.Drawing.Size(400, 91);
            this.pn_Adapter.ResumeLayout(false);
            this.panelMain.ResumeLayout(false);
            this.panelMain.PerformLayout();
            this.ResumeLayout(false);
        }

        private IContainer components;
        private TzPanel pn_Adapter;
        private TelbeNix.DMSReportSettingsControl dmsReportSettingsControl;
        private TzPanel panelMain;
        private TzComboBox cmb_ExportTo;
        private TzTextBox tb_ReportName;
        private TzLabel lbl_ReportName;
        private TzButtonFixedEdit be_ReporJob;
        #endregion

        private void cmb_ExportTo_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Keeps settings.FileType equal to the selected export target.
            _settings.FileType = (cmb_ExportTo.SelectedItem as TelbeNix.TzFormReportExport.LLExportExtItem).target;
        }

        private void be_ReporJob_SelectedItemChanged(object sender, EventArgs e)
        {
            // Ignored while the language list is being refilled. A null selection stores -1, and
            // any selection regenerates the default report name.
            if (lockRepLanguage.Unlocked)
            {
                _settings.ReportCollectionID = be_ReporJob.SelectedItem == null ? -1 :
                (be_ReporJob.SelectedItem.Tag as TzDataRow)[TzReportCollectionFilter.reportCollectionID].IntValue;
                CheckReportName();
            }
        }
    }

}
