/*
 * A WinForms user control that logs in to a DMS by sending serialized profile settings through a
 * query manager and caching what comes back. Relogin calls RefreshSettings, which skips the round
 * trip when already logged in with unchanged general settings, and otherwise sends an
 * ApplicationRequest query holding one "Settings" row. On an OK answer it replaces the general
 * settings, keeps a separate copy for the next comparison and rebuilds the file settings list.
 * Subclasses override the virtual hooks to move settings to and from their UI.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;

using IxtaVik;

namespace TelbeNix
{
    public class DMSLoginControl : UserControl
    {
        public event EventHandler OnRelogin;

        /// <summary>
        /// Rebuilt on each successful login; left as it was when login is skipped or the answer is
        /// not OK.
        /// </summary>
        protected List<IDMSFileSettings> fileSettings = new List<IDMSFileSettings>();

        private IQueryManager _clientManager = null;
        private DMSProfileSettings _settings;
        /// <summary>
        /// Deserialized separately from the same answer string, so later edits to
        /// Settings.GeneralSettings do not change the copy that AreSame compares against.
        /// </summary>
        private IDMSGeneralSettings _lastSettings;

        /// <summary>
        /// Leaves the query manager and settings null; Settings must be assigned before Relogin
        /// reads it.
        /// </summary>
        public DMSLoginControl()
        {
            InitializeComponent();
        }

        public DMSLoginControl(IxtaVik.IQueryManager clientManager, DMSProfileSettings settings)
        {
            this.Logined = false;
            this._clientManager = clientManager;
            this._settings = settings;
            InitializeComponent();
        }

        public bool Logined
        {
            get;
            private set;
        }

        protected virtual void OnSetSettings(DMSProfileSettings settings)
        { }

        protected virtual void OnGetSettings(DMSProfileSettings settings)
        {}

        protected virtual void OnBeforeLogin()
        {}

        protected virtual void OnAfterLogin()
        {}

        /// <summary>
        /// The getter first lets OnGetSettings pull current values into the object, so each read
        /// reflects the control; the setter pushes the new object out through OnSetSettings.
        /// </summary>
        public DMSProfileSettings Settings
        {
            get
            {
                OnGetSettings(_settings);
                return _settings;
            }
            set
            {
                _settings = value;
                OnSetSettings(_settings);
            }
        }

        /// <summary>
        /// OnRelogin is raised after every call, even when login was skipped or failed, so handlers
        /// should check Logined.
        /// </summary>
        public void Relogin()
        {
            RefreshSettings(_clientManager);

            if (OnRelogin != null)
            {
                OnRelogin(this, new EventArgs());
            }
        }

        /// <summary>
        /// Login to the DMS
        /// </summary>
        private void RefreshSettings(IQueryManager clientManager)
        {
            try
            {
                OnBeforeLogin();

                if (_lastSettings != null)
                {
                    // Reading Settings runs OnGetSettings here, so edits made in the control since
                    // the last login take part in the comparison.
                    if (this.Logined && _lastSettings.AreSame(this.Settings.GeneralSettings))
                    {
                        return;
                    }
                }

                // Cleared before validation so incorrect settings leave the control logged out.
                this.Logined = false;

                if (!this.Settings.GeneralSettings.IsCorrect)
                {
                    return;
                }

                // First send general settings to the DMS
                // making sure to get the informations coming
                // from the DMS

                using (TzQuery ApplicationRequest = new TzQuery(TzCommand.ApplicationRequest))
                {
                    DataTable dtSettings = ApplicationRequest.DS.Tables.Add("Settings");
                    dtSettings.Columns.Add("dmsSettings", typeof(string));

                    DataRow drSettings = dtSettings.NewRow();
                    drSettings["dmsSettings"] = RenvaVex.Settings.Serialize<DMSProfileSettings>(Settings);
                    dtSettings.Rows.Add(drSettings);

                    using (TzQuery ApplicationAnswer = clientManager.ProcessQuery(ApplicationRequest))
                    {
                        if (ApplicationAnswer.Result == TzCommandError.clOK) //check action
                        {
                            this.Logined = true;
                            // Expects a Settings table with at least one row and a FileSettings
                            // table in the answer; if one is missing this throws, and OnAfterLogin
                            // still runs.
                            Settings.GeneralSettings = RenvaVex.Settings.Deserialize<IDMSGeneralSettings>(ApplicationAnswer.DS.Tables["Settings"].Rows[0]["dmsSettings"].ToString());
                            _lastSettings = RenvaVex.Settings.Deserialize<IDMSGeneralSettings>(ApplicationAnswer.DS.Tables["Settings"].Rows[0]["dmsSettings"].ToString());
                            this.OnSetSettings(Settings);
                            fileSettings.Clear();

                            foreach (DataRow drFileSettings in ApplicationAnswer.DS.Tables["FileSettings"].Rows) //store settings into dataset
                            {
                                IDMSFileSettings fileSetting = RenvaVex.Settings.Deserialize<IDMSFileSettings>(drFileSettings["fileSettings"].ToString());
                                fileSettings.Add(fileSetting);
                            }
                        }
                        else
                        {
                            this.Logined = false;
                        }
                    }
                }
            }
            finally
            {
                // Runs on every path, including both early returns and exceptions.
                OnAfterLogin();
            }
        }

        private System.ComponentModel.IContainer components;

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
            this.SuspendLayout();
            // 
            // DMSLoginControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "DMSLoginControl";
            this.Size = new System.Drawing.Size(390, 61);
            this.ResumeLayout(false);

        }
    }
}
