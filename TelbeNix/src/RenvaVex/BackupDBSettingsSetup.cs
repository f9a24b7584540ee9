using System.Collections.Generic;
using System.Windows.Forms;
using IxtaVik;

namespace RenvaVex
{
    /// <summary>
    /// Panel of the database settings backup: the target file and, when encrypted, its password.
    /// </summary>
    public class BackupDBSettingsSetup : UserControl, IAutomationActionSetup
    {
        private BackupDBSettingsSettings _settings;
        private TextBox tb_Path;
        private Button btn_Browse;
        private CheckBox cb_Encrypt;
        private TextBox tb_Password;

        public BackupDBSettingsSetup()
        {
            tb_Path = new TextBox { Name = "tb_Path", Dock = DockStyle.Top };
            btn_Browse = new Button { Name = "btn_Browse", Dock = DockStyle.Top, Text = "..." };
            cb_Encrypt = new CheckBox { Name = "cb_Encrypt", Dock = DockStyle.Top, Text = TzLocalization.CreateText(307074, "Encrypt") };
            tb_Password = new TextBox { Name = "tb_Password", Dock = DockStyle.Top, UseSystemPasswordChar = true };
            Controls.Add(tb_Password);
            Controls.Add(cb_Encrypt);
            Controls.Add(btn_Browse);
            Controls.Add(tb_Path);
            tb_Path.TextChanged += (s, e) => ApplySettings();
            cb_Encrypt.CheckedChanged += (s, e) => ApplySettings();
            tb_Password.TextChanged += (s, e) => ApplySettings();
            btn_Browse.Click += (s, e) =>
            {
                using (SaveFileDialog dialog = new SaveFileDialog { FileName = tb_Path.Text })
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                        tb_Path.Text = dialog.FileName;
            };
        }

        public Dictionary<string, Control> Setup(AutomationTask task, ISettings settings, IQueryManager manager, List<string> dbs, SetupHelper helper)
        {
            _settings = null;
            BackupDBSettingsSettings backupSettings = (BackupDBSettingsSettings)settings;
            tb_Path.Text = backupSettings.BackupFilePath;
            cb_Encrypt.Checked = backupSettings.Encrypt;
            tb_Password.Text = backupSettings.Password;
            _settings = backupSettings;
            ApplySettings();
            return new Dictionary<string, Control> { { TzLocalization.CreateText(307069, "DB Settings Backup:").TrimEnd(':'), this } };
        }

        public string CanSave(AutomationTask task)
        {
            if (string.IsNullOrWhiteSpace(_settings.BackupFilePath))
                return TzLocalization.CreateText(307075, "Enter the backup file");
            if (_settings.Encrypt && string.IsNullOrEmpty(_settings.Password))
                return TzLocalization.CreateText(307076, "Enter the password of the encrypted backup");
            return null;
        }

        private void ApplySettings()
        {
            tb_Password.Enabled = cb_Encrypt.Checked;
            if (_settings == null)
                return;
            _settings.BackupFilePath = tb_Path.Text;
            _settings.Encrypt = cb_Encrypt.Checked;
            _settings.Password = cb_Encrypt.Checked ? tb_Password.Text : null;
        }
    }
}
