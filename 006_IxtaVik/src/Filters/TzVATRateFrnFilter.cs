namespace IxtaVik
{
	[TzSetupTable(TzTable.VATRate, true)]
	public enum TzVATRateFrnFilter
	{
		ClientFID,
		IsFRNTable,
		TzClientID,
		VATKind,
		VATPeriodDate
	}
}
