namespace IxtaVik {
	/// <summary>
	/// Provides information for available logs - loading logs, deleting them.
	/// </summary>
	public interface ILogRetreiver {
		/// <summary>
		/// Gets list of available logs.
		/// </summary>
		/// <returns>List of LogInfo objects.</returns>
		LogInfo[] GetExistingLogs();

		/// <summary>
		/// Gets list of archives for specified log.
		/// </summary>
		/// <param name="log">LogInfo.</param>
		/// <returns>List of archives.</returns>
		LogInfo[] GetLogArchives(LogInfo log);

		/// <summary>
		/// Loads content by LogInfo record. It can be specified in archive.
		/// </summary>
		/// <param name="log">LogInfo object.</param>
		/// <returns>Content of the log.</returns>
		string GetLogContent(LogInfo log);

		/// <summary>
		/// Removes content from specified log.
		/// </summary>
		/// <param name="log"></param>
		void ClearLog(LogInfo log);
	}
}
