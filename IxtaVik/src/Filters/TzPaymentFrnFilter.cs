namespace IxtaVik
{
	[TzSetupTable(TzTable.Payment, true)]
	public enum TzPaymentFrnFilter
	{
		All,
		BankCustomerNumber,
		// The debtors' payment-run report lists the payments of the year by it: the payment's fiscal year.
		ChangerFiscalID = FiscalYearFID,
		// A payment's client and date are its transaction's.
		[TzReference("ClientFID", TzPaymentFilter.TransactionFID, TzTransactionFrnFilter.ClientFID), TzJoin(TzClientFilter.ID)]
		ClientFID = BankCustomerNumber + 2,
		ClientID = ClientFID,
		// The export limits the payments to the client by ExportKind.
		ExportKind = ClientFID,
		// The payment reports select the client's payments by debFID.
		debFID = ClientFID,
		ClientName,
		CreditIsPayable,
		CreditorComment,
		// The payment's currency, which a payment's detail takes from its first invoice posting.
		CurrencyCode,
		// The payment's date, its transaction's docDate (the payment reports read it by that name).
		[TzReference("docDate", TzPaymentFilter.TransactionFID, TzTransactionFilter.DocDate)]
		Date,
		// The payment's booking date (SavePaymentOrder numbers an order's payments per booking date).
		PaymentBookingDate = Date,
		DocDate = Date,
		docDate = Date,
		DebitorComment,
		DebitorCustomDate,
		DebitorCustomDateComment,
		DebitorKRComment,
		// The payment's number, its transaction's (the advice reads it as paymentNum).
		[TzReference("paymentNum", TzPaymentFilter.TransactionFID, TzTransactionFilter.DocNum)]
		docNumber,
		Empty,
		[TzReference("FiscalYearFID", TzPaymentFilter.TransactionFID, TzTransactionFilter.FiscalYearFID), TzJoin(TzFiscalYearFilter.ID)]
		FiscalYearFID,
		// The payment's fiscal year (its transaction's), by which the advice selects and the year's deletion deletes payments.
		FiscalYear = FiscalYearFID,
		Fiscalyear = FiscalYearFID,
		FiscalYearID,
		FormattedForeign,
		FormattedMoney,
		[TzField("HasValidatedTransaction", TzFieldType.False)]
		HasValidatedTransaction,
		InvoiceReference,
		// The payment is confirmed when its booking is (the transaction's isPosted, as TzTransactionFilter.IsConfirmed).
		[TzReference("IsConfirmed", TzPaymentFilter.TransactionFID, TzTransactionFilter.isPosted)]
		IsConfirmed,
		IsDocVoid,
		// No payment is a draft (the payment reports list and print the payments that are none).
		[TzField("IsDraft", TzFieldType.False)]
		IsDraft,
		[TzField("IsFRNTable", TzFieldType.False)]
		IsFRNTable,
		[TzReference("MarkedToDelete", TzPaymentFilter.TransactionFID, TzTransactionFilter.IsDeleted)]
		MarkedToDelete,
		MoneyCurrencyCode_ISO4217_Alpha,
		NonESRDebitBlanco,
		NonESRIsPredefine,
		PaymentApportionmentDrawdate,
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
		// A payment the advice leaves out (a flag no payment sets).
		[TzField("WithoutRegard", TzFieldType.False)]
		WithoutRegard
	}
}
