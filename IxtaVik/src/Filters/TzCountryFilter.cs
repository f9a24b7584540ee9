namespace IxtaVik
{
	[TzSetupTable(TzTable.Country)]
	public enum TzCountryFilter
	{
		[TzField("CountryID", TzFieldType.Integer1m)]
		CountryID,
		ID = CountryID,
		Country_Guid = CountryID,
		Caption,
		// An import finds a country the client has by its client and code (a copy of another client's defaults).
		[TzCoincedenceField]
		ClientFID,
		Client_FID = ClientFID,
		Client = ClientFID,
		ClientID = ClientFID,
		Instance = ClientFID,
		cntID,
		[TzField("cntKFZKZ", TzFieldType.String)]
		cntKFZKZ,
		countryFID,
		// The country's ISO code, named as the party's save and the payment files read it.
		[TzField("code", TzFieldType.String), TzCoincedenceField]
		CountryIsoCode,
		code = CountryIsoCode,
		CountryCode = CountryIsoCode,
		CountryName,
		IsDefaultLanguageFID,
		tz_ID
	}
}
