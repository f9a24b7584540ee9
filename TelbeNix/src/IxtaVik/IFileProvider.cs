namespace IxtaVik {
    using System;
    using System.IO;

    /// <summary>
    /// Implements file provider, like FTP.
    /// </summary>
    public interface IFileProvider {
        /// <summary>
        /// Sends about end of file copiing.
        /// </summary>
        int CopyStatus { get; }

        /// <summary>
        /// Provides as combine path 1 and 2.
        /// </summary>
        /// <param name="path1">Connection.</param>
        /// <param name="path2">Folder.</param>
        /// <returns>Returns combined path.</returns>
        string CombinePath(string path1, string path2);

        /// <summary>
        /// Returns available folders.
        /// </summary>
        /// <returns>Array of path of folders.</returns>
        string[] GetFolders();

        /// <summary>
        /// File copiing.
        /// </summary>
        /// <param name="pathFrom">Path to source file.</param>
        /// <param name="pathTo">Path to destination file.</param>
        void CopyFile(string pathFrom, string pathTo);

        /// <summary>
        /// Cancel copiing.
        /// </summary>
        void Cancel();

        /// <summary>
        /// Connects to provider.
        /// </summary>
        /// <param name="message">Connection error messsage.</param>
        /// <returns>true - if success.</returns>
        bool Connect(out string message);

        /// <summary>
        /// Disconnects from provider.
        /// </summary>
        void Disconnect();
    }
}
