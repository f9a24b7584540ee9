namespace IxtaVik
{
	[TzSetupTable(TzTable.ESRDetail)]
	public enum TzESRDetailFilter
	{
		AllFilters,
		ClientFID,
		ClientID,
		InvoiceNumIndex,
		InvoiceNumLength,
		PartyNumIndex,
		PartyNumLength,
		TrimInvoiceFreeNumber,
		TrimPartyFreeNumber,
		UseInvoiceFreeNumber,
		UsePartyFreeNumber,
		UseReferenceNumber
	}
}
