using System;
using System.Data;
using System.IO;
using System.Windows.Forms;

using IxtaVik;
using PelriDor;

namespace AlmeDex
{
    /// <summary>
    /// Restores the selected database from a backup file (DBRestore, the file as attachment "backup").
    /// </summary>
    public class TzRestoreDBControl : TzSqlServerDBControl
    {
        public TzButton btn_Refresh;
        private TzButton btn_Restore;

        protected override void InitControl()
        {
            base.InitControl();
            btn_Refresh = new TzButton();
            btn_Restore = new TzButton();
            btn_Refresh.Text = "Refresh";
            btn_Refresh.Dock = DockStyle.Left;
            btn_Refresh.Click += (s, e) => FillServers();
            btn_Restore.Text = "Restore";
            btn_Restore.Dock = DockStyle.Right;
            btn_Restore.Click += btn_Restore_Click;
            panel_Options.Height = 30;
            panel_Options.Controls.Add(btn_Refresh);
            panel_Options.Controls.Add(btn_Restore);
        }

        private void btn_Restore_Click(object sender, EventArgs e)
        {
            ObbenixDB db = gridDatabases.SelectedRow == null ? null : gridDatabases.SelectedRow.Tag as ObbenixDB;
            if (db == null) return;
            string file;
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                if (db.Server != null && Directory.Exists(db.Server.BackupPath))
                    dlg.InitialDirectory = db.Server.BackupPath;
                if (dlg.ShowDialog(this) != DialogResult.OK) return;
                file = dlg.FileName;
            }
            using (TzQuery query = new TzQuery(this, TzCommand.DBRestore))
            {
                DataTable table = query.DS.Tables.Add("Settings");
                table.Columns.Add("instance", typeof(string));
                table.Columns.Add("database", typeof(string));
                table.Columns.Add("withCompression", typeof(bool));
                table.Rows.Add(db.Instance, db.Database, Path.GetExtension(file).Equals(".zip", StringComparison.OrdinalIgnoreCase));
                query.Attachments.Add(new TzQueryAttachment("backup", file, true));
                using (TzQuery answer = ((IQueryManager)_dbManager).ProcessQuery(query))
                    if (answer.Result != TzCommandError.None)
                        answer.ShowMessage(this);
            }
        }
    }
}
