/*
 * Handles the main form's database actions: registering a new database, starting client migration,
 * and copying a changed SQL Server backup path into the agent settings. Registration builds a new
 * database from the selected grid row through Next, or from defaults, and adds it to the form only
 * if agent.CreateDB succeeds.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;
using IxtaVik;
using PelriDor;

namespace AlmeDex
{
	public partial class TzFormMain : TzForm
	{
        private void mi_RegisterNewDatabase_Click(object sender, EventArgs e)
        {
            this.GetTreeNode("obbenix_database");
            var databases = new List<ObbenixDB>();
            foreach (TzRow row in this.gridDB.Rows)
            {
                databases.Add(row.Tag as ObbenixDB);
            }
            var toolStrip = (ToolStrip)obbenix_database.Controls[nameof(toolStripDB)];
            ObbenixDB db = null;
            // A selected row whose Tag is not a ObbenixDB falls through to a fresh default
            // database, like having no selection.
            if ((this.gridDB.SelectedRow != null) && (this.gridDB.SelectedRow.Tag is ObbenixDB))
            {
                // Next receives every database in the grid, including any null entries from rows
                // without a ObbenixDB tag.
                db = (gridDB.SelectedRow.Tag as ObbenixDB).Next(databases);
            }
            else
            {
                db = new ObbenixDB();
            }
            // Template clients are included only for the first database, when the settings hold
            // none yet.
            db.IncludeTemplateClients = agent.settings.dbSettings.Databases.Count == 0;
            if (agent.CreateDB(this, db, true))
            {
                NewDB(db);
            }

        }

        private void mi_ClientMigration_Click(object sender, EventArgs e)
        {
            Migrate(null, null);
        }

        private void SqlServer_BackupPathChanged(ObbenixSQLServer server)
        {
            var agentServer = agent.settings.dbSettings.GetServer(server.Name);
            // The comparison ignores case, so a path that differs only in letter case leaves the
            // settings and apply state unchanged.
            if ((agentServer != null) && !TzIxtaVikHelper.EqualNoCase(agentServer.BackupPath, server.BackupPath))
            {
                agentServer.BackupPath = server.BackupPath;
                applyInfoProvider.SetError(btn_Apply, TzLocalization.CreateText(284300, "SQL Server Backup Path changed"));
                // The error mark on the Apply button and this flag both show a pending, unapplied
                // settings change.
                IsSettingApplied = false;
            }
        }
    }
}
