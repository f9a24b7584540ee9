namespace IxtaVik
{
	[TzSetupTable(TzTable.PayMethod, true)]
	public enum TzPayMethodFrnFilter
	{
		[TzField("AccNr", TzFieldType.String)]
		AccNr,
		[TzField("AccountCode", TzFieldType.String)]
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
		CurrencyCode,
		currencyCode = CurrencyCode,
		CurrencyFID,
		currencyFID = CurrencyFID,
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
		IsToCredit,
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
		[TzField("ReportGroupFID", TzFieldType.Integer1m)]
		ReportGroupFID,
		tz_ID
	}
}
