namespace IxtaVik
{
	public enum TzTextID
	{
		ButtonReset,
		LabelSourcePath,
		MenuProductName,
		RadioDaily,
		RadioMonthly,
		TabCurrency,
		TextSyncBank,
		TextSyncRate,
		WarningClientNeeded,
		WarningIncorrectSourcePath
	}
}
