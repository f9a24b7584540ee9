namespace IxtaVik
{
	[TzSetupTable(TzTable.ReminderMessage, true)]
	public enum TzReminderMessageFrnFilter
	{
		ClientFID
	}
}
