namespace IxtaVik
{
	[TzSetupTable(TzTable.Country)]
	public enum TzCountryFilter
	{
		CountryID,
		ID = CountryID,
		Caption,
		Client,
		ClientFID,
		Client_FID = ClientFID,
		ClientID,
		cntID,
		[TzField("cntKFZKZ", TzFieldType.String)]
		cntKFZKZ,
		code,
		Country_Guid,
		CountryCode,
		countryFID,
		[TzField("CountryIsoCode", TzFieldType.String)]
		CountryIsoCode,
		CountryName,
		Instance,
		IsDefaultLanguageFID,
		tz_ID
	}
}
