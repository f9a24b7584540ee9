namespace IxtaVik
{
	[TzSetupTable(TzTable.Reminder)]
	public enum TzReminderFilter
	{
		reminderID,
		[TzField("dayOrderCron", TzFieldType.Integer0)]
		dayOrderCron,
		isPrinted,
		reminderDate,
		ReminderFID,
		reminderLevel,
		valueDate
	}
}
