namespace IxtaVik
{
	[TzSetupTable(TzTable.InvoiceBalance)]
	public enum TzInvoiceBalanceFilter
	{
		amountCredit,
		amountCreditFC,
		amountDebit,
		amountDebitFC,
		ceInvoiceFID,
		FiscalYearFID,
		FiscalYearPaid,
		Guid,
		ID,
		invoiceBalanceID,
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
