using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;

using IxtaVik;
using PelriDor;
using TelbeNix.UserManagement;

namespace AlmeDex
{
    /// <summary>The clients of a database (DBClients); the selected ones can be moved to another database.</summary>
    public class TzFormDBClients : TzFormDBUsers
    {
        private Action<List<Guid>, ObbenixDB> migrate;

        public TzFormDBClients()
        {
            TzButton btn_Migrate = new TzButton();
            btn_Migrate.Text = "Migrate";
            btn_Migrate.Dock = DockStyle.Bottom;
            btn_Migrate.Click += (s, e) => {
                List<Guid> clients = new List<Guid>();
                foreach (TzRow row in grid.SelectedRows)
                {
                    DataRow dataRow = (DataRow)row.Tag;
                    foreach (string column in new[] { "ClientGUID", "GUID" })
                        if (dataRow.Table.Columns.Contains(column) && dataRow[column] is Guid)
                        {
                            clients.Add((Guid)dataRow[column]);
                            break;
                        }
                }
                migrate(clients, null);
            };
            Controls.Add(btn_Migrate);
        }

        public void FillData(DataTable clients, Action<List<Guid>, ObbenixDB> migrate)
        {
            this.migrate = migrate;
            TzQueryListControl.Fill(grid, clients);
        }
    }
}
