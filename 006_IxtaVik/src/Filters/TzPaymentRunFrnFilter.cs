namespace IxtaVik
{
	[TzSetupTable(TzTable.PaymentRun, true)]
	public enum TzPaymentRunFrnFilter
	{
		// The run's client is its payment's (a run and its payment have one ID).
		[TzReference("ClientFID", TzPaymentRunFilter.PaymentRunID, TzPaymentFrnFilter.ClientFID)]
		ClientFID,
		// The run's date (its payment's document date, as SavePayment writes it), as the payment order reads it.
		[TzReference("docDate", TzPaymentRunFilter.PaymentRunID, TzPaymentRunFilter.PaymentRunDate)]
		docDate,
		EffectiveDate,
		ExportKind,
		FiscalYear,
		FiscalYearID,
		IsDocVoid,
		[TzField("IsFRNTable", TzFieldType.False)]
		IsFRNTable
	}
}
