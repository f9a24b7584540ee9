namespace IxtaVik
{
	[TzSetupTable(TzTable.InvoiceBalance)]
	public enum TzInvoiceBalanceFilter
	{
		[TzField("invoiceBalanceID", TzFieldType.Guid)]
		invoiceBalanceID,
		ID = invoiceBalanceID,
		[TzField("amountCredit", TzFieldType.Decimal0)]
		amountCredit,
		[TzField("amountCreditFC", TzFieldType.Decimal0)]
		amountCreditFC,
		[TzField("amountDebit", TzFieldType.Decimal0)]
		amountDebit,
		[TzField("amountDebitFC", TzFieldType.Decimal0)]
		amountDebitFC,
		ceInvoiceFID,
		[TzField("FiscalYearFID", TzFieldType.Integer1m)]
		FiscalYearFID,
		FiscalYearPaid,
		Guid,
		[TzField("invoicePersonRoleFID", TzFieldType.Integer1m)]
		invoicePersonRoleFID,
		LastPostingFID,
		lastPostingFID = LastPostingFID,
		[TzField("newAmountCredit", TzFieldType.Decimal0)]
		newAmountCredit,
		[TzField("newAmountCreditFC", TzFieldType.Decimal0)]
		newAmountCreditFC,
		[TzField("newAmountDebit", TzFieldType.Decimal0)]
		newAmountDebit,
		[TzField("newAmountDebitFC", TzFieldType.Decimal0)]
		newAmountDebitFC,
		[TzField("OriginalBalance", TzFieldType.Decimal0)]
		OriginalBalance,
		[TzField("OriginalOpening", TzFieldType.Decimal0)]
		OriginalOpening,
		[TzField("OriginalOpeningWkz", TzFieldType.Decimal0)]
		OriginalOpeningWkz,
		[TzField("OriginalSimBalance", TzFieldType.Decimal0)]
		OriginalSimBalance,
		[TzField("OriginalSimOpening", TzFieldType.Decimal0)]
		OriginalSimOpening,
		[TzField("OriginalSimOpeningWkz", TzFieldType.Decimal0)]
		OriginalSimOpeningWkz,
		[TzField("OriginalSimWkzBalance", TzFieldType.Decimal0)]
		OriginalSimWkzBalance,
		[TzField("OriginalWkzBalance", TzFieldType.Decimal0)]
		OriginalWkzBalance,
		[TzField("PostingFID", TzFieldType.Guid)]
		PostingFID,
		TransactionID
	}
}
