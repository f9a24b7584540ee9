using System.Collections.Generic;
using System.Windows.Forms;
using IxtaVik;

namespace RenvaVex
{
    /// <summary>
    /// Panel of the database jobs (backup, rebuild indexes): all databases or the checked ones
    /// of the server's list, and whether the users are dropped first.
    /// </summary>
    public abstract class DatabaseJobSetup : UserControl, IAutomationActionSetup
    {
        private DatabaseJobSettings _settings;
        private CheckBox cb_AllDatabases;
        private CheckBox cb_DropAllUsers;
        private CheckedListBox lb_DataBases;

        protected DatabaseJobSetup()
        {
            cb_AllDatabases = new CheckBox { Name = "cb_AllDatabases", Dock = DockStyle.Top, Text = TzLocalization.CreateText(307071, "All databases") };
            cb_DropAllUsers = new CheckBox { Name = "cb_DropAllUsers", Dock = DockStyle.Top, Text = TzLocalization.CreateText(307072, "Drop all users") };
            lb_DataBases = new CheckedListBox { Name = "lb_DataBases", Dock = DockStyle.Fill, CheckOnClick = true };
            Controls.Add(lb_DataBases);
            Controls.Add(cb_DropAllUsers);
            Controls.Add(cb_AllDatabases);
            cb_AllDatabases.CheckedChanged += (s, e) => ApplySettings();
            cb_DropAllUsers.CheckedChanged += (s, e) => ApplySettings();
            lb_DataBases.ItemCheck += (s, e) => BeginInvokeApply();
        }

        protected abstract string Caption { get; }

        public Dictionary<string, Control> Setup(AutomationTask task, ISettings settings, IQueryManager manager, List<string> dbs, SetupHelper helper)
        {
            _settings = null;
            DatabaseJobSettings jobSettings = (DatabaseJobSettings)settings;
            lb_DataBases.Items.Clear();
            foreach (string db in dbs ?? new List<string>())
                lb_DataBases.Items.Add(db, jobSettings.DataBases.Contains(db));
            cb_AllDatabases.Checked = jobSettings.AllDatabases;
            cb_DropAllUsers.Checked = jobSettings.DropAllUsers;
            _settings = jobSettings;
            ApplySettings();
            return new Dictionary<string, Control> { { Caption, this } };
        }

        public string CanSave(AutomationTask task)
        {
            if (!_settings.AllDatabases && _settings.DataBases.Count == 0)
                return TzLocalization.CreateText(307073, "Select at least one database");
            return null;
        }

        private void BeginInvokeApply()
        {
            // ItemCheck comes before the check state changes.
            if (IsHandleCreated)
                BeginInvoke(new MethodInvoker(ApplySettings));
        }

        private void ApplySettings()
        {
            lb_DataBases.Enabled = !cb_AllDatabases.Checked;
            if (_settings == null)
                return;
            _settings.AllDatabases = cb_AllDatabases.Checked;
            _settings.DropAllUsers = cb_DropAllUsers.Checked;
            _settings.DataBases = new List<string>();
            foreach (object db in lb_DataBases.CheckedItems)
                _settings.DataBases.Add(db.ToString());
        }
    }

    public class DBBackupSetup : DatabaseJobSetup
    {
        protected override string Caption { get { return TzLocalization.CreateText(307070, "Backup Databases"); } }
    }

    public class DBRebuildIndexesSetup : DatabaseJobSetup
    {
        protected override string Caption { get { return TzLocalization.CreateText(284336, "Reindex/Shrink DB"); } }
    }
}
