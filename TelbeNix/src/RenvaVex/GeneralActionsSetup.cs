/*
 * Three WinForms panels for setting up automation actions, each built as a UserControl that
 * implements IAutomationActionSetup. The host calls Setup first. Setup casts the given settings to
 * the panel's own settings type, keeps it in _settings and fills the controls from it. Control
 * events then write each edit straight back into that same object, so the panel edits the caller's
 * settings in place. CanSave returns localized warning text when saving must be blocked, or null
 * when it may go ahead.
 */
using System.ComponentModel;
using System.Windows.Forms;
using IxtaVik;

namespace RenvaVex
{
    public class SyncBankSetup : UserControl, IAutomationActionSetup
    {
        #region properties

        /// <summary>
        /// Set by Setup and changed in place by tb_Path_TextChanged, so the event handlers need
        /// Setup to have run first.
        /// </summary>
        private SyncBankSettings _settings;

        private System.ComponentModel.IContainer components;
        private PelriDor.TzGroupBox gb_SelectSource;
        private PelriDor.TzTextBox tb_Path;
        private PelriDor.TzLabel lbl_path;
        private PelriDor.TzButton btn_Reset;
        #endregion

        #region Constructors
        /// <summary>
        /// TextIDs are assigned after InitializeComponent, because the designer code sets them to
        /// 0.
        /// </summary>
        public SyncBankSetup()
        {
            InitializeComponent();

            gb_SelectSource.TextID = TzTextID.TextSyncBank;
            lbl_path.TextID = TzTextID.LabelSourcePath;
            btn_Reset.TextID = TzTextID.ButtonReset;
        }
        #endregion

        #region Methods
        public System.Collections.Generic.Dictionary<string, Control> Setup(AutomationTask task, ISettings settings,
            IQueryManager manager, System.Collections.Generic.List<string> dbs, SetupHelper helper)
        {
            _settings = settings as SyncBankSettings;

            // Assigning Text raises tb_Path_TextChanged when the text changes, which copies the
            // shown value into _settings.Path. A blank or whitespace Path is therefore replaced by
            // DefaultPath in the settings as well as in the box.
            tb_Path.Text = string.IsNullOrWhiteSpace(_settings.Path) ? _settings.DefaultPath : _settings.Path;

            // The returned dictionary maps one tab title to this panel.
            return new System.Collections.Generic.Dictionary<string, Control> { { TzLocalization.CreateText(TzTextID.TabCurrency, "Currency"), this } };
        }
        public string CanSave(AutomationTask task)
        {
            if (string.IsNullOrWhiteSpace(task.ClientName))
                return TzLocalization.CreateText(TzTextID.WarningClientNeeded, "This task require client, please select one");
            if (!System.Uri.TryCreate(_settings.Path, System.UriKind.Absolute, out var result) ||
                    !(result.Scheme == System.Uri.UriSchemeHttp || result.Scheme == System.Uri.UriSchemeHttps))
                return TzLocalization.CreateText(TzTextID.WarningIncorrectSourcePath, "Source path is not valid");
            // Null tells the caller that saving is allowed.
            return null;
        }
        #endregion

        #region Events
        private void tb_Path_TextChanged(object sender, System.EventArgs e)
        {
            _settings.Path = tb_Path.Text;
        }
        /// <summary>
        /// Setting Text raises TextChanged, and that handler stores DefaultPath in _settings.Path.
        /// </summary>
        private void btn_Reset_Click(object sender, System.EventArgs e)
        {
            tb_Path.Text = _settings.DefaultPath;
        }
        #endregion

        #region InitializeComponent
        /// <summary>
        /// The components container is disposed only on an explicit Dispose, not during
        /// finalization.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            this.gb_SelectSource = new PelriDor.TzGroupBox();
            this.tb_Path = new PelriDor.TzTextBox();
            this.lbl_path = new PelriDor.TzLabel();
            this.btn_Reset = new PelriDor.TzButton();
            this.gb_SelectSource.SuspendLayout();
            this.SuspendLayout();
            // 
            // gb_SelectSource
            // 
            this.gb_SelectSource.Controls.Add(this.btn_Reset);
            this.gb_SelectSource.Controls.Add(this.lbl_path);
            this.gb_SelectSource.Controls.Add(this.tb_Path);
            this.gb_SelectSource.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gb_SelectSource.Location = new System.Drawing.Point(0, 0);
            this.gb_SelectSource.Name = "gb_SelectSource";
            this.gb_SelectSource.Size = new System.Drawing.Size(454, 74);
            this.gb_SelectSource.TabIndex = 2;
            this.gb_SelectSource.TabStop = false;
            this.gb_SelectSource.Text = "Update Banks";
            // 
            // tb_Path
            // 
            this.tb_Path.AllowPaste = true;
            this.tb_Path.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.tb_Path.Location = new System.Drawing.Point(81, 31);
            this.tb_Path.Name = "tb_Path";
            this.tb_Path.Size = new System.Drawing.Size(246, 20);
            this.tb_Path.TabIndex = 5;
            this.tb_Path.TextChanged += new System.EventHandler(this.tb_Path_TextChanged);
            // 
            // lbl_path
            // 
            this.lbl_path.AutoEllipsis = true;
            this.lbl_path.AutoSize = true;
            this.lbl_path.Location = new System.Drawing.Point(6, 34);
            this.lbl_path.Name = "lbl_path";
            this.lbl_path.Size = new System.Drawing.Size(69, 13);
            this.lbl_path.TabIndex = 6;
            this.lbl_path.Text = "Source Path:";
            this.lbl_path.TextID = 0;
            this.lbl_path.TooltipText = "";
            // 
            // btn_Reset
            // 
            this.btn_Reset.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btn_Reset.BackColor = System.Drawing.SystemColors.Control;
            this.btn_Reset.Location = new System.Drawing.Point(333, 29);
            this.btn_Reset.Name = "btn_Reset";
            this.btn_Reset.Size = new System.Drawing.Size(115, 23);
            this.btn_Reset.TabIndex = 7;
            this.btn_Reset.Text = "Reset to Default";
            this.btn_Reset.TextID = 0;
            this.btn_Reset.TooltipText = "";
            this.btn_Reset.UseVisualStyleBackColor = false;
            this.btn_Reset.Click += new System.EventHandler(this.btn_Reset_Click);
            // 
            // SyncBankSetup
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.gb_SelectSource);
            this.Name = "SyncBankSetup";
            this.Size = new System.Drawing.Size(454, 74);
            this.gb_SelectSource.ResumeLayout(false);
            this.gb_SelectSource.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion
    }
    public class SyncCurrencySetup : UserControl, IAutomationActionSetup
    {
        #region properties

        /// <summary>
        /// Edited in place by rb_Daily_CheckedChanged.
        /// </summary>
        private SyncCurrencySettings _settings;

        private System.ComponentModel.IContainer components;
        private PelriDor.TzGroupBox gb_RateKind;
        private PelriDor.TzRadioButton rb_Daily;
        private PelriDor.TzRadioButton rb_Monthly;
        #endregion

        #region Constructors
        public SyncCurrencySetup()
        {
            InitializeComponent();

            gb_RateKind.TextID = TzTextID.TextSyncRate;
            rb_Daily.TextID = TzTextID.RadioDaily;
            rb_Monthly.TextID = TzTextID.RadioMonthly;
        }
        #endregion

        #region Methods
        public System.Collections.Generic.Dictionary<string, Control> Setup(AutomationTask task, ISettings settings,
            IQueryManager manager, System.Collections.Generic.List<string> dbs, SetupHelper helper)
        {
            _settings = settings as SyncCurrencySettings;

            // Both buttons are set explicitly, so the state in the settings replaces the designer
            // default, which checks Monthly.
            rb_Daily.Checked = _settings.IsDailyRate;
            rb_Monthly.Checked = !_settings.IsDailyRate;

            return new System.Collections.Generic.Dictionary<string, Control> { { TzLocalization.CreateText(TzTextID.TabCurrency, "Currency"), this } };
        }
        #endregion

        #region Events
        /// <summary>
        /// InitializeComponent wires the CheckedChanged of both radio buttons to this handler.
        /// Reading rb_Daily.Checked gives the correct flag whichever button fired, because the two
        /// buttons share a group box and only one can be checked.
        /// </summary>
        private void rb_Daily_CheckedChanged(object sender, System.EventArgs e)
        {
            _settings.IsDailyRate = rb_Daily.Checked;
        }
        /// <summary>
        /// The only rule here is that the task must name a client; the rate kind is never checked.
        /// </summary>
        public string CanSave(AutomationTask task)
        {
            if (string.IsNullOrWhiteSpace(task.ClientName))
                return TzLocalization.CreateText(TzTextID.WarningClientNeeded, "This task require client, please select one");
            return null;
        }
        #endregion

        #region InitializeComponent
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            this.gb_RateKind = new PelriDor.TzGroupBox();
            this.rb_Daily = new PelriDor.TzRadioButton();
            this.rb_Monthly = new PelriDor.TzRadioButton();
            this.gb_RateKind.SuspendLayout();
            this.SuspendLayout();
            // 
            // gb_RateKind
            // 
            this.gb_RateKind.Controls.Add(this.rb_Daily);
            this.gb_RateKind.Controls.Add(this.rb_Monthly);
            this.gb_RateKind.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gb_RateKind.Location = new System.Drawing.Point(0, 0);
            this.gb_RateKind.Name = "gb_RateKind";
            this.gb_RateKind.Size = new System.Drawing.Size(514, 90);
            this.gb_RateKind.TabIndex = 1;
            this.gb_RateKind.TabStop = false;
            this.gb_RateKind.Text = "Update Rates";
            // 
            // rb_Daily
            // 
            this.rb_Daily.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.rb_Daily.Location = new System.Drawing.Point(9, 44);
            this.rb_Daily.Name = "rb_Daily";
            this.rb_Daily.Size = new System.Drawing.Size(499, 24);
            this.rb_Daily.TabIndex = 1;
            this.rb_Daily.Text = "Daily Rates";
            this.rb_Daily.TextID = 0;
            this.rb_Daily.UseVisualStyleBackColor = true;
            this.rb_Daily.CheckedChanged += new System.EventHandler(this.rb_Daily_CheckedChanged);
            // 
            // rb_Monthly
            // 
            this.rb_Monthly.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.rb_Monthly.Checked = true;
            this.rb_Monthly.Location = new System.Drawing.Point(9, 20);
            this.rb_Monthly.Name = "rb_Monthly";
            this.rb_Monthly.Size = new System.Drawing.Size(499, 18);
            this.rb_Monthly.TabIndex = 0;
            this.rb_Monthly.Text = "Average Monthly Rates";
            this.rb_Monthly.TextID = 0;
            this.rb_Monthly.UseVisualStyleBackColor = true;
            this.rb_Monthly.CheckedChanged += new System.EventHandler(this.rb_Daily_CheckedChanged);
            // 
            // SyncCurrencySetup
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.gb_RateKind);
            this.Name = "SyncCurrencySetup";
            this.Size = new System.Drawing.Size(514, 90);
            this.gb_RateKind.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
    }
    public class ServerFilesProxySetup: UserControl, IAutomationActionSetup
    {
        #region proeprties
        /// <summary>
        /// Updated in place by chb_UseDateSubFolder_CheckedChanged.
        /// </summary>
        private ServerFilesProxySettings _settings;
        private System.ComponentModel.IContainer components;
        private PelriDor.TzCheckBox chb_UseDateSubFolder;
        #endregion

        #region ctor
        public ServerFilesProxySetup()
        {
            InitializeComponent();
        }
        #endregion

        #region Methods
        public System.Collections.Generic.Dictionary<string, Control> Setup(AutomationTask task, ISettings settings, IQueryManager manager, System.Collections.Generic.List<string> dbs, SetupHelper helper)
        {
            _settings = settings as ServerFilesProxySettings;
            // When the value differs from the box's current state, assigning Checked raises
            // CheckedChanged, which writes the same value back into the settings.
            chb_UseDateSubFolder.Checked = _settings.UseDatesSubFolder;
            return new System.Collections.Generic.Dictionary<string, Control> { { TzLocalization.CreateText(TzTextID.MenuProductName, "Obbenix DMS"), this } };
        }
        #endregion

        #region MyRegion
        private void chb_UseDateSubFolder_CheckedChanged(object sender, System.EventArgs e)
        {
            _settings.UseDatesSubFolder = chb_UseDateSubFolder.Checked;
        }
        /// <summary>
        /// This panel sets no precondition, so saving is always allowed.
        /// </summary>
        public string CanSave(AutomationTask task)
        {
            return null;
        }
        #endregion
        #region InitializeComponent
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.chb_UseDateSubFolder = new PelriDor.TzCheckBox();
            this.SuspendLayout();
            // 
            // chb_UseDateSubFolder
            // 
            this.chb_UseDateSubFolder.AutoSize = true;
            this.chb_UseDateSubFolder.Location = new System.Drawing.Point(8, 4);
            this.chb_UseDateSubFolder.Name = "chb_UseDateSubFolder";
            this.chb_UseDateSubFolder.Size = new System.Drawing.Size(124, 17);
            this.chb_UseDateSubFolder.TabIndex = 11;
            this.chb_UseDateSubFolder.TabStop = false;
            this.chb_UseDateSubFolder.Text = "Use Dates Subfolder";
            this.chb_UseDateSubFolder.TextID = 0;
            this.chb_UseDateSubFolder.UseVisualStyleBackColor = true;
            this.chb_UseDateSubFolder.CheckedChanged += new System.EventHandler(this.chb_UseDateSubFolder_CheckedChanged);
            // 
            // LocalFilesProxySetup
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.chb_UseDateSubFolder);
            this.Name = "LocalFilesProxySetup";
            this.Size = new System.Drawing.Size(400, 24);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
