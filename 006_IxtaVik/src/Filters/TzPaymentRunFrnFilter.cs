namespace IxtaVik
{
	[TzSetupTable(TzTable.PaymentRun, true)]
	public enum TzPaymentRunFrnFilter
	{
		ClientFID,
		EffectiveDate,
		ExportKind,
		FiscalYear,
		FiscalYearID,
		IsDocVoid,
		[TzField("IsFRNTable", TzFieldType.False)]
		IsFRNTable
	}
}
