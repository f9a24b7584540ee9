namespace IxtaVik
{
	[TzSetupTable(TzTable.Reminder, true)]
	public enum TzReminderFrnFilter
	{
		cmID,
		currencyCode,
		freePartyNum,
		InvoiceClientFID,
		isMaxReminder,
		partyCountry,
		partyLine1,
		partyLine2,
		partyNum,
		partyShortName
	}
}
