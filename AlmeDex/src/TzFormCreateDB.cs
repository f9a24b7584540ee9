using System;
using System.Windows.Forms;

using IxtaVik;
using PelriDor;

namespace AlmeDex
{
    /// <summary>
    /// The database of an instance: SQL Server instance, name, login; creates a new database, or
    /// (allowSelect) takes an existing one of the instance (DBSelected), or (allowDelete) deletes it.
    /// </summary>
    public class TzFormCreateDB : TzForm
    {
        private readonly TzServerAgent agent;
        private readonly ObbenixDB db;
        private readonly TzComboBox cb_Instance = new TzComboBox();
        private readonly TzComboBox cb_Database = new TzComboBox();
        private readonly TzTextBox tb_Login = new TzTextBox();
        private readonly TzTextBox tb_Password = new TzTextBox();
        private readonly TzCheckBox chb_SSPI = new TzCheckBox { Text = "SSPI" };
        private readonly TzCheckBox chb_WithData = new TzCheckBox { Text = "With data" };
        private readonly TzCheckBox chb_Existing = new TzCheckBox { Text = "Existing database" };

        public event Action<ObbenixDB> OnDatabaseDeleted;

        public TzFormCreateDB(TzServerAgent agent, ObbenixDB db, bool allowSelect, bool allowDelete)
        {
            this.agent = agent;
            this.db = db;
            Text = db.ID;
            Width = 360;
            Height = 320;
            StartPosition = FormStartPosition.CenterParent;
            string err;
            cb_Instance.Items.AddRange(agent.GetSQLInstances(true, out err).ToArray());
            cb_Instance.Text = db.Instance;
            cb_Database.Text = db.Database;
            tb_Login.Text = db.Login;
            tb_Password.Text = db.Password;
            tb_Password.UseSystemPasswordChar = true;
            chb_SSPI.Checked = db.SSPI;
            chb_WithData.Checked = db.WithData;
            chb_Existing.Visible = allowSelect;
            cb_Database.DropDown += (s, e) => FillDatabases();

            TzButton btn_OK = new TzButton { Text = "OK", DialogResult = DialogResult.OK };
            btn_OK.Click += (s, e) => Apply();
            TzButton btn_Delete = new TzButton { Text = "Delete", Visible = allowDelete };
            btn_Delete.Click += btn_Delete_Click;
            FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown };
            panel.Controls.AddRange(new Control[] {
                new TzLabel { Text = "SQL Server", AutoSize = true }, cb_Instance,
                new TzLabel { Text = "Database", AutoSize = true }, cb_Database,
                new TzLabel { Text = "Login", AutoSize = true }, tb_Login,
                new TzLabel { Text = "Password", AutoSize = true }, tb_Password,
                chb_SSPI, chb_WithData, chb_Existing, btn_OK, btn_Delete });
            Controls.Add(panel);
            AcceptButton = btn_OK;
        }

        /// <summary>An existing database of the instance was chosen (none is created).</summary>
        public bool DBSelected { get; private set; }

        private void Apply()
        {
            db.Instance = cb_Instance.Text.Trim();
            db.Database = cb_Database.Text.Trim();
            db.Login = tb_Login.Text.Trim();
            db.Password = tb_Password.Text;
            db.SSPI = chb_SSPI.Checked;
            db.WithData = chb_WithData.Checked;
            DBSelected = chb_Existing.Visible && chb_Existing.Checked;
        }

        private void FillDatabases()
        {
            Apply();
            string dbPath, err;
            bool? isLocal;
            cb_Database.Items.Clear();
            var databases = agent.GetSQLDatabases(db, out dbPath, out isLocal, out err);
            if (databases != null)
                cb_Database.Items.AddRange(databases.ToArray());
        }

        private void btn_Delete_Click(object sender, EventArgs e)
        {
            Apply();
            using (TzQuery query = new DeleteDBQueryData().ClientSend(db))
            using (TzQuery answer = agent.ProcessQuery(query))
            {
                if (answer.Result != TzCommandError.None)
                {
                    answer.ShowMessage(this);
                    return;
                }
            }
            if (OnDatabaseDeleted != null)
                OnDatabaseDeleted(db);
            DialogResult = DialogResult.Cancel;
        }
    }
}
