namespace IxtaVik
{
	[TzSetupTable(TzTable.VATRate, true)]
	public enum TzVATRateFrnFilter
	{
		// The client of the rate's VAT code.
		[TzReference("ClientFID", TzVATRateFilter.VatFID, TzVATFilter.ClientFID)]
		ClientFID,
		IsFRNTable,
		TzClientID,
		VATKind,
		VATPeriodDate
	}
}
