namespace NLog.Targets {
    /// <summary>
    /// Used to specify the way the archive file names are numbered.
    /// </summary>
    public enum ArchiveNumberingMode {
        /// <summary>
        /// Sequence style numbering. The most recent archive has the highest number.
        /// </summary>
        Sequence,

        /// <summary>
        /// Rolling style numbering (the most recent is always #0 then #1, ..., #N.
        /// </summary>
        Rolling
    }

    /// <summary>
    /// Representation of how often should we perform the archive.
    /// </summary>
    public enum FileArchivePeriod {
        /// <summary>
        /// Do not perform the archive.
        /// </summary>
        None,

        /// <summary>
        /// Archive every year.
        /// </summary>
        Year,

        /// <summary>
        /// Archive every month.
        /// </summary>
        Month,

        /// <summary>
        /// Archive every day.
        /// </summary>
        Day,

        /// <summary>
        /// Archive every hour.
        /// </summary>
        Hour,

        /// <summary>
        /// Archive every minute
        /// </summary>
        Minute
    }

    /// <summary>
    /// Line ending mode.
    /// </summary>
    public enum LineEndingMode {
        /// <summary>
        /// Insert platform-dependent end-of-line sequence after each line.
        /// </summary>
        Default,

        /// <summary>
        /// Insert CR LF (ASCII <c>13</c> + ASCII <c>10</c>) after each line.
        /// </summary>
        CRLF,

        /// <summary>
        /// Insert CR (ASCII <c>13</c>) after each line.
        /// </summary>
        CR,

        /// <summary>
        /// Insert LF (ASCII <c>10</c>) after each line.
        /// </summary>
        LF,

        /// <summary>
        /// Don't insert any line ending.
        /// </summary>
        None,
    }

    /// <summary>
    /// Network target overflow action.
    /// </summary>
    public enum NetworkTargetOverflowAction {
        /// <summary>
        /// Throws exception when there is no available space in the queue.
        /// </summary>
        Error,

        /// <summary>
        /// Splits the message according to underlying protocol limits and send it partially without waiting for space to become available.
        /// </summary>
        Split,

        /// <summary>
        /// Discards the message when there is no available space in the queue.
        /// </summary>
        Discard
    }

    /// <summary>
    /// Defines the authentication mode for email sending
    /// </summary>
    public enum SmtpAuthenticationMode {
        /// <summary>
        /// No authentication
        /// </summary>
        None = 0,

        /// <summary>
        /// Basic authentication with username and password
        /// </summary>
        Basic = 1,

        /// <summary>
        /// Browser will use login credentials of user
        /// MsExchange Server: Exch2003, Exch2007, Exch2010
        /// </summary>
        Ntlm = 2
    }

    /// <summary>
    /// WebService call protocol
    /// </summary>
    public enum WebServiceProtocol {
        /// <summary>
        /// Soap 1.1 protocol - uses HttpRequest text/xml ContentType for serialization
        /// </summary>
        Soap11 = 0,

        /// <summary>
        /// Soap 1.2 protocol - uses HttpRequest application/soap+xml ContentType for serialization
        /// </summary>
        Soap12 = 1,

        /// <summary>
        /// HTTP POST protocol - uses HttpRequest application/x-www-form-urlencoded ContentType for serialization
        /// </summary>
        HttpPost = 2,

        /// <summary>
        /// HTTP GET protocol - uses HttpRequest application/x-www-form-urlencoded ContentType for serialization
        /// </summary>
        HttpGet = 3
    }
}
