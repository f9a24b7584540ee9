namespace IxtaVik
{
	/// <summary>
	/// Text ids of the scheduler screens, given to the controls' int TextID/CaptionID
	/// (None: not localized).
	/// </summary>
	public static class TextID
	{
		public const int None = 0;
		public const int Refresh = 307100;
		public const int UnknownError = 307101;
		public const int SchedulerTasksPage = 307102;
		public const int SchedulerLogPage = 307103;
		public const int SchedulerAddTask = 307104;
		public const int SchedulerReportTask = 307105;
		public const int SchedulerSynchCurrency = 307106;
		public const int SchedulerSynchBanks = 307107;
		public const int SchedulerDatabaseMaintains = 307108;
		public const int SchedulerDBRebuildIndexes = 307109;
		public const int SchedulerBackupDatabase = 307110;
		public const int SchedulerBackupDatabaseSettings = 307111;
		public const int SchedulerColumnName = 307112;
		public const int SchedulerColumnClientName = 307113;
		public const int SchedulerColumnDetails = 307114;
		public const int SchedulerColumnFrequency = 307115;
		public const int SchedulerColumnNextExecution = 307116;
		public const int SchedulerColumnLastExecution = 307117;
		public const int SchedulerColumnDateCreated = 307118;
		public const int SchedulerColumnUserName = 307119;
		public const int SchedulerColumnResult = 307120;
		public const int AutomationAddReport = 307121;
		public const int AutomationTask = 307122;
		public const int AutomationAbortTask = 307123;
		public const int AutomationLastError = 307124;
	}
}
