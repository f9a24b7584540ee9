namespace IxtaVik {

    /// <summary>
    /// Each member carries a Description string and a localization id, running from 537200 for
    /// Unknown to 537214 for RestServer in declaration order. Only Unknown is marked
    /// LogVisibility(false). Most Description strings are the member name prefixed with Obbenix,
    /// but BankCommunication adds a Log suffix and Unknown has no prefix, so the string cannot be
    /// rebuilt from the name.
    /// </summary>
    public enum LogType {
        /// <summary>
        /// Unknown Log
        /// </summary>
        [System.ComponentModel.Description("Unknown")]
        [LogVisibility(false)]
        [TzLocalization(537200, "Unknown Log")]
        Unknown,

        /// <summary>
        /// Client Log
        /// </summary>
        [System.ComponentModel.Description("PelvaTor")]
        [TzLocalization(537201, "Client Log")]
        Client,

        /// <summary>
        /// Client Error Log
        /// </summary>
        [System.ComponentModel.Description("PelvaTorError")]
        [TzLocalization(537202, "Client Error Log")]
        ClientError,

        /// <summary>
        /// ServerAgent Log
        /// </summary>
        [System.ComponentModel.Description("AlmeDex")]
        [TzLocalization(537203, "Server Agent Log")]
        ServerAgent,

        /// <summary>
        /// ServerAgent Error Log
        /// </summary>
        [System.ComponentModel.Description("AlmeDexError")]
        [TzLocalization(537204, "Server Agent Error Log")]
        ServerAgentError,

        /// <summary>
        /// Server Service Log
        /// </summary>
        [System.ComponentModel.Description("FenvaVikService")]
        [TzLocalization(537205, "Server Service Log")]
        ServerService,

        /// <summary>
        /// Server Log
        /// </summary>
        [System.ComponentModel.Description("FenvaVik")]
        [TzLocalization(537206, "Server Log")]
        Server,

        /// <summary>
        /// Server Error Log
        /// </summary>
        [System.ComponentModel.Description("FenvaVikError")]
        [TzLocalization(537207, "Server Error Log")]
        ServerError,

        /// <summary>
        /// Import Log
        /// </summary>
        [System.ComponentModel.Description("ObbenixImport")]
        [TzLocalization(537208, "Import Log")]
        Import,

        /// <summary>
        /// Utility Service Log
        /// </summary>
        [System.ComponentModel.Description("BelraZoService")]
        [TzLocalization(537209, "Utility Service Log")]
        UtilityService,

        /// <summary>
        /// Report Log
        /// </summary>
        [System.ComponentModel.Description("ObbenixReport")]
        [TzLocalization(537210, "Report Log")]
        Report,

        /// <summary>
        /// SQL Error Log
        /// </summary>
        [System.ComponentModel.Description("ObbenixSQLError")]
        [TzLocalization(537211, "SQL Error Log")]
        SQLError,

        /// <summary>
        /// Bank Communication Log
        /// </summary>
        [System.ComponentModel.Description("SelviRelLog")]
        [TzLocalization(537212, "Bank Communication Log")]
        BankCommunication,

        /// <summary>
        /// Scan Log
        /// </summary>
        [System.ComponentModel.Description("ObbenixScan")]
        [TzLocalization(537213, "Scan Log")]
        Scan,

        /// <summary>
        /// REST Server Log
        /// </summary>
        [System.ComponentModel.Description("IxvaLia")]
        [TzLocalization(537214, "REST Server Log")]
        RestServer
    };
}
