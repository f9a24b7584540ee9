namespace IxtaVik
{
	[TzSetupTable(TzTable.Reminder)]
	public enum TzReminderFilter
	{
		/// <summary>The key, a Guid as the details' reminderFID that joins it.</summary>
		[TzField("reminderID", TzFieldType.Guid)]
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
