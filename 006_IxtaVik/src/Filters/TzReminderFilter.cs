namespace IxtaVik
{
	[TzSetupTable(TzTable.Reminder)]
	public enum TzReminderFilter
	{
		reminderID,
		dayOrderCron,
		isPrinted,
		reminderDate,
		ReminderFID,
		reminderLevel,
		valueDate
	}
}
