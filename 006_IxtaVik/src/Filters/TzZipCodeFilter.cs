namespace IxtaVik
{
	[TzSetupTable(TzTable.ZipCode)]
	public enum TzZipCodeFilter
	{
		ZipCodeID,
		ID = ZipCodeID,
		CityName,
		CountryCode,
		StateCode,
		ZipCode
	}
}
