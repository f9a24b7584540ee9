namespace IxtaVik
{
	[TzSetupTable(TzTable.Country)]
	public enum TzCountryFilter
	{
		CountryID,
		ID = CountryID,
		Caption,
		Client,
		Client_FID,
		ClientFID,
		ClientID,
		cntID,
		cntKFZKZ,
		code,
		Country_Guid,
		CountryCode,
		countryFID,
		CountryIsoCode,
		CountryName,
		Instance,
		IsDefaultLanguageFID,
		tz_ID
	}
}
