namespace IxtaVik
{
	/// <summary>
	/// Text ids of the task setup controls. Callers give them straight to the controls' int TextID,
	/// so they are int constants, not enum members.
	/// </summary>
	public static class TzTextID
	{
		public const int ButtonReset = 0;
		public const int LabelSourcePath = 1;
		public const int MenuProductName = 2;
		public const int RadioDaily = 3;
		public const int RadioMonthly = 4;
		public const int TabCurrency = 5;
		public const int TextSyncBank = 6;
		public const int TextSyncRate = 7;
		public const int WarningClientNeeded = 8;
		public const int WarningIncorrectSourcePath = 9;
	}
}
