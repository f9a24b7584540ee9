/*
 * Shows the profile wizard control in a modal dialog that works on a separate DMSManager. ShowForm
 * builds that manager from the caller's manager settings, finds the given profile and file
 * settings in it by ID, and the form passes them to the control when it is first shown. The copy's
 * settings go back into the caller's manager through ResetSettings only when the dialog returns
 * OK. The public Show methods differ only in which profile, settings and storage type they preset.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using PelriDor;
using IxtaVik;

namespace TelbeNix.DMS
{
    public class DMSProfileWizardForm : TzForm
    {
        private DMSProfileSettings _currentProfile;
        private DMSManager _manager;
        private IQueryManager _clientManager;
        private IDMSFileSettings _settings;
        private DMSStorageType _settingType;
        private IContainer components;
        private DMSProfileWizardControl dmsProfileWizardControl;

        public DMSProfileWizardForm()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Only stores the arguments; the control receives them later in OnShowed, once it has been
        /// created by InitializeComponent through this().
        /// </summary>
        private DMSProfileWizardForm(DMSManager manager,IQueryManager clientManager, DMSProfileSettings currentProfile, IDMSFileSettings settings, DMSStorageType settingType) : this()
        {
            _currentProfile = currentProfile;
            _manager = manager;
            _clientManager = clientManager;
            _settings = settings;
            _settingType = settingType;

        }

        protected override void Localization()
        {
            base.Localization();
            TextID = 312008;
        }
        /// <summary>
        /// Gets current profile
        /// </summary>
        public DMSProfileSettings CurrentProfile
        {
            get
            {
                // Reads the control rather than _currentProfile, so it reflects what the wizard
                // currently holds, not the value passed in.
                return dmsProfileWizardControl.CurrentProfile;
            }
        }

        /// <summary>
        /// Gets current profile item
        /// </summary>
        public IDMSFileSettings CurrentSettings
        {
            get
            {
                return dmsProfileWizardControl.CurrentSettings;
            }
        }
        /// <summary>
        /// Ensures Init runs once even if OnShowed is raised again, so the control is not reset
        /// when the form is shown a second time.
        /// </summary>
        bool firstshow = true;
        protected override void OnShowed(EventArgs e)
        {
            if (firstshow)
            {
                dmsProfileWizardControl.Init(_manager, _clientManager, _currentProfile, _settings, _settingType);
                firstshow = false;
            }
            base.OnShowed(e);
        }

        private static void ShowForm(DMSManager manager, IQueryManager clientManager, DMSProfileSettings currentProfile,IDMSFileSettings settings,DMSStorageType settingType)
        {
            // The dialog edits this manager, built from the same client manager and the caller's
            // current settings, instead of the caller's own.
            DMSManager tempManager = new DMSManager(clientManager, manager.GetDMSManagerSettings());
            // Looks up the passed objects by ID so the wizard edits entries of the new manager; a
            // null argument stays null.
            DMSProfileSettings tempCurrentProfile = currentProfile==null?null: tempManager.GetProfile(currentProfile.ID);
            IDMSFileSettings tempSettings = settings == null ? null : tempManager.FindSettings(settings.ID);

            using (DMSProfileWizardForm profileWizzForm = new DMSProfileWizardForm(tempManager,clientManager, tempCurrentProfile,tempSettings, settingType))
            {
                if (profileWizzForm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // Any result other than OK skips this, so the caller's manager keeps its
                    // earlier settings.
                    manager.ResetSettings(tempManager.GetDMSManagerSettings());
                }
            }
        }

        public static void ShowProfileWizard(DMSManager manager, IQueryManager clientManager)
        {
            // With no profile, no settings and None, nothing is preset in the wizard.
            ShowForm(manager, clientManager, null,null, DMSStorageType.None);
        }
        public static void ShowProfileWizard(DMSManager manager,IQueryManager clientManager, DMSProfileSettings profile)
        {
            ShowForm(manager, clientManager, profile, null, DMSStorageType.None);
        }
        public static void ShowSettingsWizard(DMSManager manager, IQueryManager clientManager, IDMSFileSettings settings)
        {
            ShowForm(manager, clientManager, null, settings, DMSStorageType.None);
        }

        public static void ShowTransactionSettingsWizard(DMSManager manager, IQueryManager clientManager, DMSProfileSettings profile)
        {
            ShowForm(manager, clientManager, profile, null, DMSStorageType.Transaction);
        }

        public static void ShowReceivablesSettingsWizard(DMSManager manager, IQueryManager clientManager, DMSProfileSettings profile)
        {
            ShowForm(manager, clientManager, profile, null, DMSStorageType.Receivables);
        }

        public static void ShowPayablesSettingsWizard(DMSManager manager, IQueryManager clientManager, DMSProfileSettings profile)
        {
            ShowForm(manager, clientManager, profile, null, DMSStorageType.Payables);
        }

        /// <summary>
        /// Presets only the storage type, with no profile or settings, for creating a new storage.
        /// </summary>
        public static void ShowNewStorageWizard(DMSManager manager, IQueryManager clientManager,  DMSStorageType type)
        {
            ShowForm(manager, clientManager, null, null, type);
        }

        public static void ShowReportSettingsWizard(DMSManager manager, IQueryManager clientManager, DMSProfileSettings profile)
        {
            ShowForm(manager, clientManager, profile, null, DMSStorageType.Report);
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes the designer container only on explicit disposal, not when called from a
            // finalizer.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.dmsProfileWizardControl = new DMSProfileWizardControl();
            this.SuspendLayout();
            // 
            // dmsProfileWizardControl
            // 
            this.dmsProfileWizardControl.Dock = DockStyle.Fill;
            this.dmsProfileWizardControl.Location = new Point(0, 0);
            this.dmsProfileWizardControl.Name = "dmsProfileWizardControl";
            this.dmsProfileWizardControl.Size = new Size(702, 425);
            this.dmsProfileWizardControl.TabIndex = 0;
            // 
            // DMSProfileWizardForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(702, 425);
            this.Controls.Add(this.dmsProfileWizardControl);
            this.Name = "DMSProfileWizardForm";
            this.Text = "DMSProfileWizardForm";
            this.ResumeLayout(false);
        }
    }
}
