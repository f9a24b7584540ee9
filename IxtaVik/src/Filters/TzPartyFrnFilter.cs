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
		// A role's columns come from the party's Debtor (Creditor) row: its own pay method (the first it was saved with),
		// that pay method's account (the role's account, as a payment books the party on it), its pay term.
		[TzReference("creditorAccountCode", TzPartyFrnFilter.CreditorAccountFID, TzAccountFilter.Code)]
		CreditorAccountCode = 6,
		[TzReference("creditorAccountFID", TzPartyFrnFilter.CreditorPaymethodFID, TzPayMethodFilter.AccountFID)]
		CreditorAccountFID,
		creditorBillerID,
		creditorCreditLine,
		creditorFreeCode,
		// The client's defaults name a default debtor party (IsDefaultDebtorPartyFID), no creditor.
		[TzField("creditorIsDefault", TzFieldType.False)]
		CreditorIsDefault,
		[TzField("CreditorIsEmployee", TzFieldType.False)]
		CreditorIsEmployee,
		// A creditor keeps no such flag (a debtor's list sets it false).
		[TzField("creditorNoDefaultVAT", TzFieldType.False)]
		CreditorNoDefaultVAT,
		creditorNoPaymentRun,
		[TzField("creditorPaymethodFID", TzFieldType.Integer1m)]
		[TzReference("creditorPaymethodFID", "(SELECT TOP 1 c.[PayMethodFID] FROM [Creditor] c WHERE c.[PartyFID] = <?>)", TzPartyFilter.PartyID, TzPartyFilter.PartyID)]
		CreditorPaymethodFID,
		[TzReference("creditorPayTermCaption", TzPartyFrnFilter.CreditorPayTermFID, TzPayTermFilter.description)]
		CreditorPayTermCaption,
		[TzField("creditorPayTermFID", TzFieldType.Integer1m)]
		[TzReference("creditorPayTermFID", "(SELECT TOP 1 c.[PayTermFID] FROM [Creditor] c WHERE c.[PartyFID] = <?>)", TzPartyFilter.PartyID, TzPartyFilter.PartyID)]
		CreditorPayTermFID,
		[TzReference("debtorAccountCode", TzPartyFrnFilter.DebtorAccountFID, TzAccountFilter.Code)]
		DebtorAccountCode = 19,
		[TzReference("debtorAccountFID", TzPartyFrnFilter.DebtorPaymethodFID, TzPayMethodFilter.AccountFID)]
		DebtorAccountFID,
		debtorCreditLine,
		debtorFreeCode,
		debtorNoReminders,
		[TzField("debtorPaymethodFID", TzFieldType.Integer1m)]
		[TzReference("debtorPaymethodFID", "(SELECT TOP 1 d.[PayMethodFID] FROM [Debtor] d WHERE d.[PartyFID] = <?>)", TzPartyFilter.PartyID, TzPartyFilter.PartyID)]
		DebtorPaymethodFID,
		[TzReference("debtorPayTermCaption", TzPartyFrnFilter.DebtorPayTermFID, TzPayTermFilter.description)]
		DebtorPayTermCaption,
		[TzField("debtorPayTermFID", TzFieldType.Integer1m)]
		[TzReference("debtorPayTermFID", "(SELECT TOP 1 d.[PayTermID] FROM [Debtor] d WHERE d.[PartyFID] = <?>)", TzPartyFilter.PartyID, TzPartyFilter.PartyID)]
		DebtorPayTermFID,
		Employee,
		Empty,
		Freight,
		iban,
		// Whether the party is the client's default debtor (its defaults' IsDefaultDebtorPartyFID).
		[TzField("isDefault", TzFieldType.False)]
		[TzReference("isDefault", "CAST(CASE WHEN EXISTS (SELECT 1 FROM [IsDefault] i WHERE i.[ClientFID] = <@>.[ClientFID] AND i.[IsDefaultDebtorPartyFID] = <?>) THEN 1 ELSE 0 END AS bit)", TzPartyFilter.PartyID, TzPartyFilter.PartyID)]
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
		// The parties GeneratePayment lists for a creditor's invoice are those without a debtor (person role 2).
		PartyIscreditorCheckFID2 = IsHaveDebtor,
		[TzField("isHaveCreditor", TzFieldType.False)]
		[TzReference("isHaveCreditor", "CAST(CASE WHEN EXISTS (SELECT 1 FROM [Creditor] c WHERE c.[PartyFID] = <?>) THEN 1 ELSE 0 END AS bit)", TzPartyFilter.PartyID, TzPartyFilter.PartyID)]
		IsHaveCreditor,
		ISCREDITOR = IsHaveCreditor,
		ffIsCreditor = IsHaveCreditor,
		Creditor = IsHaveCreditor,
		PartyIsCreditorCheck = IsHaveCreditor,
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
		// Keeps its number: the two party checks stood before it.
		personEmail = Partner + 3,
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
