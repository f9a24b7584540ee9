using System.Data;

using IxtaVik;

namespace AlmeDex
{
    public partial class TzBackupDBControl
    {
        /// <summary>
        /// Sends the checked databases to the server's batch backup (DBBackupBatch); the server
        /// reports each database as it goes and answers the settings with the outcome (BackupCallback).
        /// </summary>
        private void Backup()
        {
            FillDBSettings();
            btn_Backup.Enabled = false;
            gridServers.ReadOnly = true;
            TzQuery query = new TzQuery(this, TzCommand.DBBackupBatch);
            DataTable table = query.DS.Tables.Add("Settings");
            table.Columns.Add("dbSettings", typeof(string));
            table.Rows.Add(_settings.ToXML());
            ((IQueryManager)_dbManager).SendQueryAsync(this, query, BackupCallback, false, false, true);
        }
    }
}
