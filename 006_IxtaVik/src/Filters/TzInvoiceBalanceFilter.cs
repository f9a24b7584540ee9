namespace IxtaVik
{
	[TzSetupTable(TzTable.InvoiceBalance)]
	public enum TzInvoiceBalanceFilter
	{
		invoiceBalanceID,
		ID = invoiceBalanceID,
		amountCredit,
		amountCreditFC,
		amountDebit,
		amountDebitFC,
		ceInvoiceFID,
		FiscalYearFID,
		FiscalYearPaid,
		Guid,
		invoicePersonRoleFID,
		LastPostingFID,
		lastPostingFID = LastPostingFID,
		newAmountCredit,
		newAmountCreditFC,
		newAmountDebit,
		newAmountDebitFC,
		OriginalBalance,
		OriginalOpening,
		OriginalOpeningWkz,
		OriginalSimBalance,
		OriginalSimOpening,
		OriginalSimOpeningWkz,
		OriginalSimWkzBalance,
		OriginalWkzBalance,
		PostingFID,
		TransactionID
	}
}
