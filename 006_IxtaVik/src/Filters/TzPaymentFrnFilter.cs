namespace IxtaVik
{
	[TzSetupTable(TzTable.Payment, true)]
	public enum TzPaymentFrnFilter
	{
		All,
		BankCustomerNumber,
		ChangerFiscalID,
		ClientFID,
		ClientID,
		ClientName,
		CreditIsPayable,
		CreditorComment,
		Date,
		debFID,
		DebitorComment,
		DebitorCustomDate,
		DebitorCustomDateComment,
		DebitorKRComment,
		DocDate,
		docDate = DocDate,
		docNumber,
		Empty,
		ExportKind,
		FiscalYear,
		Fiscalyear = FiscalYear,
		FiscalYearFID,
		FiscalYearID,
		FormattedForeign,
		FormattedMoney,
		[TzField("HasValidatedTransaction", TzFieldType.False)]
		HasValidatedTransaction,
		InvoiceReference,
		IsConfirmed,
		IsDocVoid,
		IsDraft,
		[TzField("IsFRNTable", TzFieldType.False)]
		IsFRNTable,
		MarkedToDelete,
		MoneyCurrencyCode_ISO4217_Alpha,
		NonESRDebitBlanco,
		NonESRIsPredefine,
		PaymentApportionmentDrawdate,
		[TzField("PaymentBookingDate", TzFieldType.Date)]
		PaymentBookingDate,
		PaymentForeignCurrency,
		PaymentIsBusy,
		PaymentIsHidden,
		PaymentOperationDescription,
		PaymentOperationPartner,
		PaymentRate,
		PaymentReference,
		PaymentToHide,
		PaymentValueDate,
		PostalAccount,
		SalesMarketing_NumberComment,
		WithoutRegard
	}
}
