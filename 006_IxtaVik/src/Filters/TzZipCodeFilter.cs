namespace IxtaVik
{
	[TzSetupTable(TzTable.ZipCode)]
	public enum TzZipCodeFilter
	{
		CityName,
		CountryCode,
		ID,
		StateCode,
		ZipCode,
		ZipCodeID
	}
}
