namespace IxtaVik
{
	[TzSetupTable(TzTable.Bank, true)]
	public enum TzBankFrnFilter
	{
		// The ISO code of the bank's country.
		[TzReference("countryCode", "IsNull(<?>, '')", TzBankFilter.bnkInvCountryFID, TzCountryFilter.CountryIsoCode)]
		CountryCode,
		// The bank's country and BIC under the names a payment order's record (CreateOrderRecord) reads them by.
		[TzReference("countryFID", "IsNull(<?>, -1)", TzBankFilter.ID, TzBankFilter.bnkInvCountryFID)]
		countryFID,
		name,
		[TzReference("swift", TzBankFilter.ID, TzBankFilter.DirectoryEntry)]
		swift
	}
}
