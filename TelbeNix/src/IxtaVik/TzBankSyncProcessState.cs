namespace IxtaVik {

    /// <summary>
    /// Initializes the stage of process.
    /// </summary>
    public enum TzBankSyncProcessState {
        /// <summary>
        /// Stage downloads file from source ftp to local computer.
        /// </summary>
        [TzLocalization(282014, "Downloading file: ")] 
        Download,

        /// <summary>
        /// If needed do prepare before processing: unzip file and decrypt it, if option was set.
        /// </summary>
        [TzLocalization(282015, "Preparing file: ")]
        Prepare
    }
}
