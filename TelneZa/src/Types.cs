using IxtaVik;

namespace TelneZa
{
	/// <summary>
	/// Defaults of the TelneZa transport (times in milliseconds).
	/// </summary>
	public static class Types
	{
		public static string Server { get { return TzTypesSettings.ServerIP; } }
		public static int ServerPort { get { return TzTypesSettings.ServerPort; } }
		public const int NetWaitEndTasks = 5000;
		public const int NetWaitEndReceive = 5000;
		public const int NetWaitSendTimeout = 30000;
		/// <summary>How long automatic reconnecting is tried.</summary>
		public const int NetReconnectTime = 60000;
		/// <summary>Pause between two reconnect tries.</summary>
		public const int NetReconnectTimeout = 5000;
	}
}
