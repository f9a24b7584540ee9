namespace IxtaVik
{
	[TzSetupTable(TzTable.ZipCode)]
	public enum TzZipCodeFilter
	{
		ZipCodeID,
		ID = ZipCodeID,
		CityName,
		[TzField("CountryCode", TzFieldType.String)]
		CountryCode,
		[TzField("StateCode", TzFieldType.String)]
		StateCode,
		[TzField("ZipCode", TzFieldType.String)]
		ZipCode
	}
}
