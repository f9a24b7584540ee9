namespace IxtaVik
{
	[TzSetupTable(TzTable.Party, true)]
	public enum TzPartyFrnFilter
	{
		accountNum,
		Active,
		BLOCKPOSTING,
		CopyPartyFreeNumStatus,
		// The ISO code of the party's country (none: empty), and of its language: by them an export finds another client's.
		[TzReference("CountryCode", "IsNull(<?>, '')", TzPartyFilter.CountryFID, TzCountryFilter.CountryIsoCode), TzValidationField]
		CountryCode,
		CreditorAccountCode = 6,
		CreditorAccountFID,
		creditorBillerID,
		creditorCreditLine,
		creditorFreeCode,
		CreditorIsDefault,
		[TzField("CreditorIsEmployee", TzFieldType.False)]
		CreditorIsEmployee,
		CreditorNoDefaultVAT,
		creditorNoPaymentRun,
		CreditorPaymethodFID,
		CreditorPayTermCaption,
		CreditorPayTermFID,
		DebtorAccountCode = 19,
		DebtorAccountFID,
		debtorCreditLine,
		debtorFreeCode,
		debtorNoReminders,
		DebtorPaymethodFID,
		DebtorPayTermCaption,
		DebtorPayTermFID,
		Employee,
		Empty,
		Freight,
		iban,
		IsDefault,
		// No party is an employee here (the parties for an invoice leave employees out).
		[TzField("IsEmployee", TzFieldType.False)]
		IsEmployee,
		[TzField("isHaveBuyingBranch", TzFieldType.False)]
		IsHaveBuyingBranch,
		// Whether the party has a debtor (a creditor): a row of the Debtor (Creditor) table.
		[TzField("isHaveDebtor", TzFieldType.False)]
		[TzReference("isHaveDebtor", "CAST(CASE WHEN EXISTS (SELECT 1 FROM [Debtor] d WHERE d.[PartyFID] = <?>) THEN 1 ELSE 0 END AS bit)", TzPartyFilter.PartyID, TzPartyFilter.PartyID)]
		IsHaveDebtor,
		IsHaveDebitor = IsHaveDebtor,
		ISDEBITOR = IsHaveDebtor,
		ffIsDebtor = IsHaveDebtor,
		Debtor = IsHaveDebtor,
		[TzField("isHaveCreditor", TzFieldType.False)]
		[TzReference("isHaveCreditor", "CAST(CASE WHEN EXISTS (SELECT 1 FROM [Creditor] c WHERE c.[PartyFID] = <?>) THEN 1 ELSE 0 END AS bit)", TzPartyFilter.PartyID, TzPartyFilter.PartyID)]
		IsHaveCreditor,
		ISCREDITOR = IsHaveCreditor,
		ffIsCreditor = IsHaveCreditor,
		Creditor = IsHaveCreditor,
		// A debtor or creditor is not deactivated (the schema keeps no such flag).
		[TzField("ISDEACTIVATED", TzFieldType.False)]
		ISDEACTIVATED,
		[TzField("ISCREDITORDEACTIVATED", TzFieldType.False)]
		ISCREDITORDEACTIVATED,
		[TzReference("LanguageCode", "IsNull(<?>, '')", TzPartyFilter.LanguageFID, TzLanguageFilter.ISOCode), TzValidationField]
		LanguageCode,
		languageFID,
		Other,
		ourCustomerNum,
		Partner,
		PartyIsCreditorCheck,
		PartyIscreditorCheckFID2,
		personEmail,
		personFirstName,
		personJobTitle,
		personLastName,
		personMiddleName,
		personMobile,
		personTelephone,
		personTitle,
		personTitleSuffix
	}
}
