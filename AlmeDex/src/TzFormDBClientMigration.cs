using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;

using IxtaVik;
using PelriDor;
using PelvaTor;

namespace AlmeDex
{
    /// <summary>
    /// Moves clients to another database of the instance (SetClientDatabase for each checked
    /// client); the protocol shows each move and its result.
    /// </summary>
    public class TzFormDBClientMigration : TzForm
    {
        private readonly CheckedListBox lb_Clients = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };
        private readonly TzComboBox cb_Database = new TzComboBox { Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList };
        private TzServerAgent agent;
        private TzImportProtocol protocol;

        private class ClientItem
        {
            public Guid ID;
            public string Name;

            public override string ToString()
            {
                return Name;
            }
        }

        public TzFormDBClientMigration()
        {
            Text = "Migrate";
            Width = 560;
            Height = 480;
            StartPosition = FormStartPosition.CenterParent;
        }

        /// <summary>
        /// The clients of the answer's Client table (those of clientGUIDs checked, all when none
        /// given) and the databases other than db, migrateDB chosen.
        /// </summary>
        public DialogResult ShowDialog(IWin32Window owner, TzServerAgent agent, DataSet ds, ObbenixDB db, List<Guid> clientGUIDs, ObbenixDB migrateDB)
        {
            this.agent = agent;
            protocol = new TzImportProtocol(agent) { Dock = DockStyle.Bottom, Height = 200 };
            TzButton btn_Migrate = new TzButton { Text = "Migrate", Dock = DockStyle.Bottom };
            btn_Migrate.Click += btn_Migrate_Click;
            Controls.Add(lb_Clients);
            Controls.Add(cb_Database);
            Controls.Add(btn_Migrate);
            Controls.Add(protocol);

            foreach (TzDataRow row in new TzDataTable(TzTable.Client, ds).Rows)
            {
                Guid id = row[TzClientFilter.GUID].GuidValue;
                lb_Clients.Items.Add(new ClientItem { ID = id, Name = row[TzClientFilter.Name].StringTrimValue }, clientGUIDs == null || clientGUIDs.Count == 0 || clientGUIDs.Contains(id));
            }
            foreach (ObbenixDB target in agent.settings.dbSettings.Databases)
            {
                if (db != null && target.EqualID(db)) continue;
                cb_Database.Items.Add(target);
                if (migrateDB != null && target.EqualID(migrateDB)) cb_Database.SelectedItem = target;
            }
            return ShowDialog(owner);
        }

        private void btn_Migrate_Click(object sender, EventArgs e)
        {
            ObbenixDB target = cb_Database.SelectedItem as ObbenixDB;
            if (target == null) return;
            foreach (ClientItem client in lb_Clients.CheckedItems)
            {
                protocol.MigrateBegin(client.Name, target.ID);
                using (TzQuery query = new TzQuery(this, TzCommand.SetClientDatabase))
                {
                    DataTable table = query.DS.Tables.Add("Client");
                    table.Columns.Add("GUID", typeof(Guid));
                    table.Columns.Add("dbID", typeof(string));
                    table.Rows.Add(client.ID, target.ID);
                    using (TzQuery answer = agent.ProcessQuery(query))
                        protocol.MigrateBeginEnd(client.Name, target.ID, answer.Result, agent.GetErrorMessage(answer.Result));
                }
            }
        }
    }
}
