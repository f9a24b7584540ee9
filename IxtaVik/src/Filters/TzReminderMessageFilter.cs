namespace IxtaVik
{
	[TzSetupTable(TzTable.ReminderMessage)]
	public enum TzReminderMessageFilter
	{
		[TzField("reminderMessageID", TzFieldType.Integer1m)]
		ReminderMessageID
	}
}
