namespace IxtaVik
{
	[TzSetupTable(TzTable.Country)]
	public enum TzCountryFilter
	{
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
		CountryID,
		CountryIsoCode,
		CountryName,
		ID,
		Instance,
		IsDefaultLanguageFID,
		tz_ID
	}
}
