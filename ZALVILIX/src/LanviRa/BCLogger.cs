using NLog;

namespace LanviRa.BCLogger
{
	/// <summary>
	/// Log of the bank connections (SFTP, EBICS), written through NLog under the name "SelviRel".
	/// </summary>
	public static class Logger
	{
		private static readonly NLog.Logger _log = LogManager.GetLogger("SelviRel");

		public static void LogInfo(string message, params object[] args)
		{
			_log.Info(message, args);
		}
	}
}
