namespace NLog.Internal.FileAppenders {
    /// <summary>
    /// Creates file appenders.
    /// </summary>
    internal interface IFileAppenderFactory {
        /// <summary>
        /// Opens the appender for the specified file.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="parameters">Creation parameters.</param>
        /// <returns>The file appender.</returns>
        BaseFileAppender Open(string fileName, ICreateFileParameters parameters);
    }
}
