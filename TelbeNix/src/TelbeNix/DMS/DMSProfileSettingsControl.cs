/*
 * Hosts a login control supplied by the provider beneath a profile-name box, and passes its
 * settings, login state and relogin calls through to it. Init must run before Settings, Relogin or
 * Logined are used, because all three go through the login control that Init creates. Init also
 * keeps the provider, so every edit of the name box is written, trimmed, into the provider's
 * current general settings.
 */
namespace TelbeNix.DMS
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using PelriDor;
    using IxtaVik;

    /// <summary>
    /// Allgemeine Einstellungen eines Profils.
    /// </summary>
    public class DMSProfileSettingsControl : UserControl
    {
        /// <summary>
        /// DMS-Provider.
        /// </summary>
        private DMSProviderItem _provider;
        /// <summary>
        /// Login-Control
        /// </summary>
        private DMSLoginControl _control;
        private IContainer components;
        private TzPanel pnl_ProfileName;
        private Line line_Caption;
        private TzTextBox tb_ProfileName;
        private TzLabel lbl_ProfileName;
        private TzPanel panelControl;
        public event EventHandler OnRelogin;
        protected List<IDMSFileSettings> fileSettings = new List<IDMSFileSettings>();

        public DMSProfileSettingsControl()
        {
            this.InitializeComponent();
            // This runs after InitializeComponent, which sets TextID to 0, so this ID replaces the
            // designer value.
            this.lbl_ProfileName.TextID = 312007;
        }
        /// <summary>
        /// Initialisiert die Control.
        /// </summary>
        public void Init(IQueryManager clientManager, DMSProviderItem provider, DMSProfileSettings settings, bool autoInit)
        {
            _provider = provider;
            _control = provider.GetLoginControl(clientManager, settings, autoInit);
            // The handler raises this control's own OnRelogin whenever the login control reports a
            // relogin.
            _control.OnRelogin += loginControl_OnAfterLogin;
            _control.Dock = DockStyle.Fill;
            this.panelControl.Controls.Add(_control);
            // The login control is docked to fill, so it is moved to the top of the panel's
            // z-order and drawn above any other child.
            _control.BringToFront();

            // Setting Text raises TextChanged, which reads _provider, so _provider must already be
            // assigned.
            this.tb_ProfileName.Text = settings.Name;            
        }
        /// <summary>
        /// Gibt die Einstellungen zurück.
        /// </summary>
        public DMSProfileSettings Settings
        {
            get
            {
                // Without a prior Init, _control is null and this throws a NullReferenceException.
                return _control.Settings;
            }
            set
            {
                _control.Settings = value;
            }
        }
        /// <summary>
        /// Meldet einen Benutzer an.
        /// </summary>
        public void Relogin()
        {
            _control.Relogin();
        }

        /// <summary>
        /// Gibt an ob der Anwender angemeldet ist oder nicht.
        /// </summary>
        public bool Logined
        {
            get
            {
                return _control.Logined;
            }
        }
        /// <summary>
        ///  Nach einem Login wird OnRelogin ausgelöst.
        /// </summary>
        private void loginControl_OnAfterLogin(object sender, EventArgs e)
        {
            // With no subscribers the event delegate is null, so it is checked before Invoke.
            if (OnRelogin != null)
            {
                OnRelogin.Invoke(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Übernimmt den eingegebenen Profilnamen in die aktuellen Einstellungen.
        /// </summary>
        private void tb_ProfileName_TextChanged(object sender, EventArgs e)
        {
            // Only the stored name is trimmed: typing "  Main " stores "Main", while the box still
            // shows the spaces.
            _provider.Settings.CurrentGeneralSettings.Name = this.tb_ProfileName.Text.Trim();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// panelControl is added before pnl_ProfileName, so the top-docked panel claims its 41
        /// pixels first and the fill panel gets the remaining 326 of the 367.
        /// </summary>
        private void InitializeComponent()
        {
            this.pnl_ProfileName = new TzPanel();
            this.line_Caption = new Line();
            this.tb_ProfileName = new TzTextBox();
            this.lbl_ProfileName = new TzLabel();
            this.panelControl = new TzPanel();
            this.pnl_ProfileName.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnl_ProfileName
            // 
            this.pnl_ProfileName.Controls.Add(this.line_Caption);
            this.pnl_ProfileName.Controls.Add(this.tb_ProfileName);
            this.pnl_ProfileName.Controls.Add(this.lbl_ProfileName);
            this.pnl_ProfileName.Dock = DockStyle.Top;
            this.pnl_ProfileName.Location = new Point(0, 0);
            this.pnl_ProfileName.Name = "pnl_ProfileName";
            this.pnl_ProfileName.Size = new Size(770, 41);
            this.pnl_ProfileName.TabIndex = 1;
            // 
            // line_Caption
            // 
            this.line_Caption.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.line_Caption.Caption = "";
            this.line_Caption.LineColor = Color.DarkGray;
            this.line_Caption.LineOrientation = LineOrientation.Horizontal;
            this.line_Caption.LineStyle = System.Drawing.Drawing2D.DashStyle.Solid;
            this.line_Caption.LineWidth = 1;
            this.line_Caption.Location = new Point(11, 32);
            this.line_Caption.Name = "line_Caption";
            this.line_Caption.Size = new Size(747, 10);
            this.line_Caption.TabIndex = 9;
            this.line_Caption.TextID = 0;
            // 
            // tb_ProfileName
            // 
            this.tb_ProfileName.AllowPaste = true;
            this.tb_ProfileName.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.tb_ProfileName.Location = new Point(123, 7);
            this.tb_ProfileName.Name = "tb_ProfileName";
            this.tb_ProfileName.Size = new Size(635, 20);
            this.tb_ProfileName.TabIndex = 7;
            this.tb_ProfileName.TextChanged += new EventHandler(this.tb_ProfileName_TextChanged);
            // 
            // lbl_ProfileName
            // 
            this.lbl_ProfileName.AutoEllipsis = true;
            this.lbl_ProfileName.AutoSize = true;
            this.lbl_ProfileName.Location = new Point(8, 10);
            this.lbl_ProfileName.Name = "lbl_ProfileName";
            this.lbl_ProfileName.Size = new Size(67, 13);
            this.lbl_ProfileName.TabIndex = 8;
            this.lbl_ProfileName.Text = "Profile Name";
            this.lbl_ProfileName.TextID = 0;
            this.lbl_ProfileName.TooltipText = "";
            // 
            // panelControl
            // 
            this.panelControl.Dock = DockStyle.Fill;
            this.panelControl.Location = new Point(0, 41);
            this.panelControl.Name = "panelControl";
            this.panelControl.Size = new Size(770, 326);
            this.panelControl.TabIndex = 2;
            // 
            // DMSProfileSettingsControl
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.panelControl);
            this.Controls.Add(this.pnl_ProfileName);
            this.Name = "DMSProfileSettingsControl";
            this.Size = new Size(770, 367);
            this.pnl_ProfileName.ResumeLayout(false);
            this.pnl_ProfileName.PerformLayout();
            this.ResumeLayout(false);
        }
    }

}
