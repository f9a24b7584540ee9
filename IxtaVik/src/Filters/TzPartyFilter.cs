namespace IxtaVik
{
	[TzSetupTable(TzTable.Party)]
	public enum TzPartyFilter
	{
		[TzField("PartyID", TzFieldType.Integer1m)]
		PartyID,
		partyID = PartyID,
		ID = PartyID,
		ceLocalFID = PartyID,
		PartyFID = PartyID,
		partyFID = PartyID,
		// The party list reports' address columns (TzTable.AddressView, the parties) are the party's own.
		pfID = PartyID,
		// The party reports' and the statements' party key.
		FID = PartyID,
		// The advice selects its details' parties by Party.
		Party = PartyID,
		address1,
		pfAddress = address1,
		Street = address1,
		address2,
		Childs,
		[TzField("City", TzFieldType.String)]
		City,
		CITY = City,
		city = City,
		pfCity = City,
		[TzField("ClientFID", TzFieldType.Integer1m), TzJoin(TzClientFilter.ID, TzRemoveConstraint.Auto)]
		ClientFID,
		CLIENTFID = ClientFID,
		pfClient = ClientFID,
		CompanyName1,
		CompanyName2,
		[TzField("CountryFID", TzFieldType.Integer1m)]
		CountryFID,
		country_FID = CountryFID,
		countryFID = CountryFID,
		pfCountry = CountryFID,
		DunningBlock,
		Email,
		FirstCommuncationFIDEmail,
		FirstName,
		freePartyNum,
		// The party's free number, as FindFreeParty finds it.
		PartyFreeNumber = freePartyNum,
		HOMEPAGE,
		IDFactorer,
		[TzField("ISACTIVATED", TzFieldType.False)]
		ISACTIVATED,
		[TzField("IsEInvoicing", TzFieldType.False)]
		IsEInvoicing,
		[TzField("LanguageFID", TzFieldType.Integer1m)]
		LanguageFID,
		language_FID = LanguageFID,
		LastName,
		MAILTO,
		[TzField("Name", TzFieldType.String, 1, 255)]
		Name,
		NAME = Name,
		name = Name,
		ceTechNotation = Name,
		pfSearchName = Name,
		[TzField("PartyName", TzFieldType.String)]
		PartyName,
		PartyNameLine1,
		PartyNameLine2,
		[TzField("PartyNum", TzFieldType.Integer0)]
		PartyNum,
		partyNum = PartyNum,
		ceLocalNum = PartyNum,
		// The party's number, as the import numbers it (address number) and FindParty finds it.
		ADDResSNUMBER = PartyNum,
		PartyNumber = PartyNum,
		PARTYNUMBER = PartyNum,
		pfCode = PartyNum,
		[TzField("PartyShortName", TzFieldType.String)]
		PartyShortName,
		payslipCode,
		[TzField("PersonTypeFID", TzFieldType.Integer1m)]
		PersonTypeFID,
		PHONE,
		POBox,
		Remarks,
		Salutation,
		pfTitle = Salutation,
		shortName,
		ceShortName = shortName,
		Telephone,
		TicketPrinter,
		[TzField("tz_ClientFID", TzFieldType.Integer1m)]
		tz_ClientFID,
		tz_Email,
		tz_EmailFrn,
		[TzField("tz_ID", TzFieldType.Integer1m)]
		tz_ID,
		tz_Web,
		tz_WebFrn,
		VIRTUALFULLTYPENAME,
		[TzField("Zip", TzFieldType.String)]
		Zip,
		ZIP = Zip,
		zip = Zip,
		pfPostCode = Zip
	}
}
