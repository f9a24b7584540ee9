namespace IxtaVik
{
	/// <summary>
	/// The columns of the debtors' payments data view (DATAVIEW_RECEIVABLES_MANUAL_PAYMENTS): the
	/// client's payments of debtors by date, confirmed (posted) or not, of a payment type.
	/// </summary>
	public enum TzReceivablesManualPaymentDataView
	{
		[TzItem(TzPaymentFrnFilter.IsConfirmed)]
		[TzCriteriaField(TzFilterDependentType.Client)]
		Confirmed,

		[TzItem(TzPaymentFrnFilter.Date)]
		[TzSelectField(true, 0)]
		[TzCriteriaField(TzFilterDependentType.Client)]
		[TzOrderField(true, true)]
		Date,

		[TzItem(TzPaymentFilter.PaymentTransactionTypeFID)]
		[TzSelectField(true, 1)]
		[TzCriteriaField(TzFilterDependentType.Client)]
		PaymentType,

		// The payments of debtors.
		[TzItem(TzPaymentFilter.PersonRoleFID)]
		[TzCriteriaField(TzFilterDependentType.Client, SingleValue = (int)TzPersonRole.Debtor)]
		PersonRole
	}
}
