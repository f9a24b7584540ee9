namespace IxtaVik
{
	[TzSetupTable(TzTable.ReminderMessageTitle)]
	public enum TzReminderMessageTitleFilter
	{
		[TzField("reminderMessageTitleID", TzFieldType.Integer1m)]
		ReminderMessageTitleID
	}
}
