namespace IxtaVik
{
	[TzSetupTable(TzTable.PayMethod, true)]
	public enum TzPayMethodFrnFilter
	{
		[TzField("AccNr", TzFieldType.String)]
		AccNr,
		// The code of the pay method's account, and that account's currency.
		[TzReference("AccountCode", TzPayMethodFilter.AccountFID, TzAccountFilter.Code)]
		AccountCode,
		accountCode = AccountCode,
		AccountCurrencyFID,
		AccountName,
		accountName = AccountName,
		AccountNo,
		bankAccountName,
		BankBIC,
		bankCode,
		BankCountry,
		BankLocation,
		BankName,
		bankName = BankName,
		bankSwift,
		BankZipCode,
		[TzReference("ClientFID", TzPayMethodFilter.PartyFID, TzPartyFilter.ClientFID)]
		ClientFID,
		CltID = ClientFID,
		CodeCaption,
		CompPartyName,
		[TzReference("CurrencyCode", TzPayMethodFilter.AccountFID, TzAccountFrnFilter.CurrencyCode)]
		CurrencyCode,
		currencyCode = CurrencyCode,
		[TzReference("CurrencyFID", TzPayMethodFilter.AccountFID, TzAccountFilter.CurrencyFID)]
		CurrencyFID,
		currencyFID = CurrencyFID,
		[TzReference("currencyUnit", TzPayMethodFilter.AccountFID, TzAccountFilter.currencyUnit)]
		currencyUnit,
		[TzField("ExtBnkID", TzFieldType.String)]
		ExtBnkID,
		freePartyNum,
		[TzField("IsHidden", TzFieldType.False)]
		IsHidden,
		IsInvoicePayMethod,
		IsMy,
		[TzField("IsSpecialCheck", TzFieldType.False)]
		IsSpecialCheck,
		// Whether the pay method's pay type is a creditor's (a payment to the party) or a debtor's (a collection
		// from it): a pay type of both roles, or none, is neither (GetExtParties leaves out the other role's).
		[TzField("IsToCredit", TzFieldType.False)]
		[TzReference("IsToCredit", "CAST(CASE WHEN <?> = 3 THEN 1 ELSE 0 END AS bit)", TzPayMethodFilter.payTypeFID, TzPayTypeFilter.PersonRoleFID)]
		IsToCredit,
		[TzField("IsToDebit", TzFieldType.False)]
		[TzReference("IsToDebit", "CAST(CASE WHEN <?> = 2 THEN 1 ELSE 0 END AS bit)", TzPayMethodFilter.payTypeFID, TzPayTypeFilter.PersonRoleFID)]
		IsToDebit,
		IsWishedInvoicePayMethod,
		MyBankNr,
		PayFee,
		PaymentMethodKind,
		PaySeq,
		PayTxt,
		PayType,
		PayTypeFID,
		PersonIntNr,
		// The pay method a payment of its invoices goes through (GeneratePayment): the pay method itself.
		[TzReference("ReportGroupFID", TzPayMethodFilter.ID, TzPayMethodFilter.ID)]
		ReportGroupFID,
		tz_ID
	}
}
