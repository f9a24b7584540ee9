namespace IxtaVik
{
	[TzSetupTable(TzTable.ESRDetail)]
	public enum TzESRDetailFilter
	{
		[TzField("ESRDetailID", TzFieldType.Integer1m)]
		ID,
		// The settings' every column (SaveESRDetail selects them by it and updates all but it).
		All,
		AllFilters = All,
		[TzField("ClientFID", TzFieldType.Integer1m)]
		ClientFID,
		ClientID = ClientFID,
		[TzField("InvoiceNumIndex", TzFieldType.Integer0)]
		InvoiceNumIndex,
		[TzField("InvoiceNumLength", TzFieldType.Integer0)]
		InvoiceNumLength,
		[TzField("PartyNumIndex", TzFieldType.Integer0)]
		PartyNumIndex,
		[TzField("PartyNumLength", TzFieldType.Integer0)]
		PartyNumLength,
		[TzField("TrimInvoiceFreeNumber", TzFieldType.False)]
		TrimInvoiceFreeNumber,
		[TzField("TrimPartyFreeNumber", TzFieldType.False)]
		TrimPartyFreeNumber,
		[TzField("UseInvoiceFreeNumber", TzFieldType.False)]
		UseInvoiceFreeNumber,
		[TzField("UsePartyFreeNumber", TzFieldType.False)]
		UsePartyFreeNumber,
		[TzField("UseReferenceNumber", TzFieldType.False)]
		UseReferenceNumber
	}
}
