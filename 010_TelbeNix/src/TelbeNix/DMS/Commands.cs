using IxtaVik;

namespace TelbeNix.DMS
{
    /// <summary>
    /// Server commands of the DMS migration: moving a client's documents between storages or
    /// zip files, progress messages of a running one, and syncing a storage.
    /// </summary>
    public static class Commands
    {
        public const TzCommand DMSMigration = (TzCommand)6601;
        public const TzCommand DMSMigrationProgress = (TzCommand)6602;
        public const TzCommand DMSSync = (TzCommand)6603;
    }
}
