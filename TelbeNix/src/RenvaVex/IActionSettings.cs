namespace RenvaVex {
    using System.Xml.Serialization;
    
    public interface IActionSettings : ISettings, IXmlSerializable {
        /// <summary>
        /// If action have some dependency on client, it should return true.
        /// </summary>
        bool ClientDependent { get; }

        ActionType ActionType { get; }

        string Details { get; }
    }

    /// <summary>
    /// Values are implicit from 0 in declaration order. Inserting or reordering members changes the
    /// numbers of every member after that point.
    /// </summary>
    public enum ActionType {
        Custom,
        ReportAction,
        SyncCurrency,
        SyncBanks,
        DatabaseRebuildIndexes,
        DatabaseBackup,
        BackupDBSettings,
        /// <summary>The tasks a client's user manages himself (client mode): reports.</summary>
        Client = ReportAction
    }
}
