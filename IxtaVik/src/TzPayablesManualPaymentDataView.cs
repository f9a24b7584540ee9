namespace IxtaVik
{
	/// <summary>
	/// The columns of the creditors' manual payments data view (DATAVIEW_PAYABLES_MANUAL_PAYMENTS): the
	/// client's payments of one creditor's invoices (type Standard; the payment runs are CashOut) by date,
	/// confirmed (posted) or not, with their ID and amount.
	/// </summary>
	public enum TzPayablesManualPaymentDataView
	{
		[TzItem(TzPaymentFrnFilter.IsConfirmed)]
		[TzSelectField(true, 4)]
		[TzCriteriaField(TzFilterDependentType.Client)]
		Confirmed,

		[TzItem(TzPaymentFrnFilter.Date)]
		[TzSelectField(true, 1)]
		[TzCriteriaField(TzFilterDependentType.Client)]
		[TzOrderField(true, true)]
		Date,

		[TzItem(TzPaymentFilter.PaymentTransactionTypeFID)]
		[TzSelectField(true, 2)]
		[TzCriteriaField(TzFilterDependentType.Client, SingleValue = (int)TzPaymentTransactionType.Standard)]
		PaymentType_PAMAP,

		// The payments of creditors.
		[TzItem(TzPaymentFilter.PersonRoleFID)]
		[TzSelectField(true, 5)]
		[TzCriteriaField(TzFilterDependentType.Client, SingleValue = (int)TzPersonRole.Creditor)]
		PersonRole,

		[TzItem(TzPaymentFilter.PaymentID)]
		[TzSelectField(true, 0)]
		PaymentID,

		[TzItem(TzPaymentFilter.Amount)]
		[TzSelectField(true, 3)]
		Amount,

		// A deleted payment (its booking deleted) is left out.
		[TzItem(TzPaymentFrnFilter.MarkedToDelete)]
		[TzCriteriaField(TzFilterDependentType.Client, SingleValue = false)]
		MarkedToDelete
	}
}
