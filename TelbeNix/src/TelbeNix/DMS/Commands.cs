using IxtaVik;

namespace TelbeNix.DMS
{
    /// <summary>
    /// Server commands of the DMS migration: moving a client's documents between storages or
    /// zip files, progress messages of a running one, and syncing a storage (the server's
    /// MigrateDocuments, ClientProgress and SyncDocuments).
    /// </summary>
    public static class Commands
    {
        public const TzCommand DMSMigration = TzCommand.MigrateDocuments;
        public const TzCommand DMSMigrationProgress = TzCommand.ClientProgress;
        public const TzCommand DMSSync = TzCommand.SyncDocuments;
    }
}
