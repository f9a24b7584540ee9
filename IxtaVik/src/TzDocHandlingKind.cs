namespace IxtaVik
{
	public enum TzDocHandlingKind
	{
		CalculateFromDocDate,
		Cancel,
		CANCEL = Cancel,
		Free_ID,
		IncreaseDocNum,
		KeepBooking,
		Mandalink
	}
}
