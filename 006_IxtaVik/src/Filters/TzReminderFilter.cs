namespace IxtaVik
{
	[TzSetupTable(TzTable.Reminder)]
	public enum TzReminderFilter
	{
		dayOrderCron,
		isPrinted,
		reminderDate,
		ReminderFID,
		reminderID,
		reminderLevel,
		valueDate
	}
}
