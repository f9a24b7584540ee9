namespace IxtaVik
{
	[TzSetupTable(TzTable.ReminderMessageTitle, true)]
	public enum TzReminderMessageTitleFrnFilter
	{
		InvoiceClientFID
	}
}
