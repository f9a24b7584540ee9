namespace IxtaVik
{
	[TzSetupTable(TzTable.PaymentRun, true)]
	public enum TzPaymentRunFrnFilter
	{
		// The run's client is its transaction's (a run, its payment and their transaction have one ID; a client's
		// deletion takes the payments before the runs).
		[TzReference("ClientFID", TzPaymentRunFilter.PaymentRunID, TzTransactionFrnFilter.ClientFID)]
		ClientFID,
		// The export limits the runs to the client by ExportKind.
		ExportKind = ClientFID,
		// The run's date (its payment's document date, as SavePayment writes it), as the payment order reads it.
		[TzReference("docDate", TzPaymentRunFilter.PaymentRunID, TzPaymentRunFilter.PaymentRunDate)]
		docDate,
		EffectiveDate,
		FiscalYear,
		FiscalYearID,
		IsDocVoid,
		[TzField("IsFRNTable", TzFieldType.False)]
		IsFRNTable
	}
}
