namespace NLog.Layouts {
    using NLog.Config;
    using NLog.LayoutRenderers;

    /// <summary>
    /// Specifies allowed column delimiters.
    /// </summary>
    public enum CsvColumnDelimiterMode {
        /// <summary>
        /// Automatically detect from regional settings.
        /// </summary>
        Auto,

        /// <summary>
        /// Comma (ASCII 44).
        /// </summary>
        Comma,

        /// <summary>
        /// Semicolon (ASCII 59).
        /// </summary>
        Semicolon,

        /// <summary>
        /// Tab character (ASCII 9).
        /// </summary>
        Tab,

        /// <summary>
        /// Pipe character (ASCII 124).
        /// </summary>
        Pipe,

        /// <summary>
        /// Space character (ASCII 32).
        /// </summary>
        Space,

        /// <summary>
        /// Custom string, specified by the CustomColumnDelimiter string attribute.
        /// </summary>
        Custom,
    }

    /// <summary>
    /// Specifies allowed quoting modes for CSV files.
    /// </summary>
    public enum CsvQuotingMode {
        /// <summary>
        /// Quote all column.
        /// </summary>
        All,

        /// <summary>
        /// Quote nothing.
        /// </summary>
        Nothing,

        /// <summary>
        /// Quote only those columns which really need quoting. (default)
        /// </summary>
        Auto,
    }
}
